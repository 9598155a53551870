// Stand-in for Unity's UI types (UnityEngine, UnityEngine.UI): RectTransform, Canvas, CanvasGroup, Font,
// and the Graphic family (Image, RawImage, Text) plus Outline/Shadow; they hold their values and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // Anchors, pivot, anchored position and size delta; the rect uses the parent RectTransform's size
    // (a root RectTransform has a zero-size parent). Unity's offset formulas hold exactly.
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f), m_pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_anchoredPosition, m_sizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        public Vector2 anchorMin { get => m_anchorMin; set => m_anchorMin = value; }
        public Vector2 anchorMax { get => m_anchorMax; set => m_anchorMax = value; }
        public Vector2 pivot { get => m_pivot; set => m_pivot = value; }
        public Vector2 anchoredPosition { get => m_anchoredPosition; set => m_anchoredPosition = value; }
        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_anchoredPosition.x, m_anchoredPosition.y, localPosition.z);
            set { m_anchoredPosition = new Vector2(value.x, value.y); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }

        public Vector2 offsetMin
        {
            get => m_anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot);
            set
            {
                Vector2 d = value - offsetMin;
                m_sizeDelta -= d;
                m_anchoredPosition += Vector2.Scale(d, Vector2.one - m_pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => m_anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
            set
            {
                Vector2 d = value - offsetMax;
                m_sizeDelta += d;
                m_anchoredPosition += Vector2.Scale(d, m_pivot);
            }
        }

        Vector2 ParentSize => m_parent is RectTransform p ? p.rect.size : Vector2.zero;
        public Rect rect
        {
            get
            {
                Vector2 size = m_sizeDelta + Vector2.Scale(ParentSize, m_anchorMax - m_anchorMin);
                return new Rect(-Vector2.Scale(m_pivot, size), size);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 sd = m_sizeDelta;
            sd[i] = size - ParentSize[i] * (m_anchorMax[i] - m_anchorMin[i]);
            m_sizeDelta = sd;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Vector2 a = m_anchorMin, b = m_anchorMax, sd = m_sizeDelta, ap = m_anchoredPosition;
            a[axis] = b[axis] = end ? 1f : 0f;
            sd[axis] = size;
            ap[axis] = end ? -inset - size * (1f - m_pivot[axis]) : inset + size * m_pivot[axis];
            m_anchorMin = a; m_anchorMax = b; m_sizeDelta = sd; m_anchoredPosition = ap;
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public Camera worldCamera;
        public float scaleFactor = 1f;
        public bool overrideSorting, pixelPerfect;
        /// <summary>
        /// Empty in this stub, whereas Unity forces a layout and canvas update of all canvases at
        /// once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }

    public sealed class Font : Object
    {
        public int fontSize;
        public Font() { }
        public Font(string name) { this.name = name; }
        /// <summary>
        /// No OS font is loaded here: only the name and size are stored on a new Font, whereas
        /// Unity builds a dynamic font from the installed font.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        /// <summary>
        /// These three methods are empty in this stub, whereas Unity marks the graphic for a
        /// layout, vertex or material rebuild at the next canvas update.
        /// </summary>
        public void SetAllDirty() { }
        public void SetVerticesDirty() { }
        public void SetMaterialDirty() { }
        /// <summary>
        /// Sets the alpha of the color field at once and ignores duration and ignoreTimeScale,
        /// whereas Unity tweens the CanvasRenderer color over the duration and leaves the color
        /// field unchanged.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => color = new Color(color.r, color.g, color.b, alpha);
        /// <summary>
        /// Also sets the color field at once, keeping the current alpha when useAlpha is false,
        /// whereas Unity tweens the CanvasRenderer color over the duration.
        /// </summary>
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite, overrideSprite;
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        public float fillAmount = 1f, pixelsPerUnitMultiplier = 1f;
        public bool preserveAspect, fillCenter = true, fillClockwise = true;
        public Texture mainTexture => sprite != null ? sprite.texture : null;
        public void SetNativeSize()
        {
            // Copies the sprite's pixel rect straight into sizeDelta and ignores
            // pixelsPerUnitMultiplier, whereas Unity divides by the sprite's pixels per unit
            // relative to the canvas's reference pixels per unit.
            if (sprite != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14, resizeTextMinSize = 10, resizeTextMaxSize = 40;
        public FontStyle fontStyle;
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public bool supportRichText = true, resizeTextForBestFit, alignByGeometry;
        public float lineSpacing = 1f;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        // a rough single-line measure: half the font size per character
        public float preferredWidth => (text ?? "").Length * fontSize * 0.5f;
        /// <summary>
        /// The line count times fontSize times lineSpacing, with no font metrics: "a\nb" at size 14
        /// and spacing 1 gives 2 × 14 × 1 = 28, whereas Unity measures the laid-out text.
        /// </summary>
        public float preferredHeight => fontSize * lineSpacing * (1 + (text ?? "").Split('\n').Length - 1);
    }

    public class Shadow : Behaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
        public bool useGraphicAlpha = true;
    }

    public class Outline : Shadow { }

    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float scaleFactor = 1f, matchWidthOrHeight;
    }

    public class GraphicRaycaster : Behaviour
    {
        public bool ignoreReversedGraphics = true;
    }
}
