// Stand-in for Jotunn's GUIManager (Jotunn.Managers): not headless; CustomGUIFront, a screen canvas made on
// first use (Jotunn makes it when the game's GUI loads); the game's fonts and orange; CreateText making a
// GameObject with a RectTransform and a Text.
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public class GUIManager
    {
        private static GUIManager _instance;
        private static GameObject _front;
        private static GameObject _back;

        public static GUIManager Instance => _instance ?? (_instance = new GUIManager());

        /// <summary>
        /// Fixed to false here. Jotunn reports headless when the graphics device is null, as on a
        /// dedicated server.
        /// </summary>
        public static bool IsHeadless() => false;

        public static GameObject CustomGUIFront => _front != null ? _front : (_front = MakeCanvas("CustomGUIFront", 1));
        public static GameObject CustomGUIBack => _back != null ? _back : (_back = MakeCanvas("CustomGUIBack", 0));

        public Font AveriaSerif { get; } = new Font("AveriaSerifLibre-Regular");
        public Font AveriaSerifBold { get; } = new Font("AveriaSerifLibre-Bold");
        public Color ValheimOrange { get; } = new Color(1f, 0.631f, 0.235f, 1f);

        private static GameObject MakeCanvas(string name, int order)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Canvas));
            go.GetComponent<Canvas>().sortingOrder = order;
            var rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = new Vector2(1920f, 1080f);
            Object.DontDestroyOnLoad(go);
            return go;
        }

        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            var go = new GameObject("Text", typeof(RectTransform), typeof(Text));
            var rt = (RectTransform)go.transform;
            if (parent != null) rt.SetParent(parent, false);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.anchoredPosition = position;
            rt.sizeDelta = new Vector2(width, height);
            var t = go.GetComponent<Text>();
            t.text = text;
            t.font = font;
            t.fontSize = fontSize;
            t.color = color;
            if (outline) go.AddComponent<Outline>().effectColor = outlineColor;
            // The addContentSizeFitter argument is ignored here. Jotunn adds a ContentSizeFitter
            // to the text when it is true.
            return go;
        }
    }
}
