// Stand-in for Unity's textures (UnityEngine): Texture, Texture2D holding its pixels, RenderTexture (a pixel
// buffer, blank until blitted into), Sprite, Graphics.Blit (real nearest-pixel copy with scale/offset),
// ScreenCapture (a blank image of the screen size) and Screen. No renderer: nothing is ever drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Shadowmap, RGB565, ARGB4444, ARGB1555, Default, ARGB2101010, DefaultHDR, ARGBFloat = 11 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        [NonSerialized] internal int m_width, m_height;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        /// <summary>
        /// Always true in this stub; in Unity it is false for textures imported without Read/Write
        /// enabled.
        /// </summary>
        public virtual bool isReadable => true;

        // The pixels, bottom row first (Unity's order); null when never written (then every pixel is Fill).
        [NonSerialized] internal Color32[] m_pixels;
        internal virtual Color32 Fill => new Color32(0, 0, 0, 0);

        internal Color32 Pixel(int x, int y) => m_pixels != null ? m_pixels[y * m_width + x] : Fill;
        internal Color32[] Pixels()
        {
            if (m_pixels == null)
            {
                m_pixels = new Color32[m_width * m_height];
                Array.Fill(m_pixels, Fill);
            }
            return m_pixels;
        }
        internal override void AfterClone() { if (m_pixels != null) m_pixels = (Color32[])m_pixels.Clone(); }

        // Nearest-pixel sample at a uv, with the wrap mode.
        internal Color32 Sample(float u, float v)
        {
            if (m_width <= 0 || m_height <= 0) return new Color32(0, 0, 0, 0);
            return Pixel(Wrap(u, m_width), Wrap(v, m_height));
        }
        int Wrap(float t, int size)
        {
            int i = (int)MathF.Floor(t * size);
            if (wrapMode == TextureWrapMode.Repeat) return ((i % size) + size) % size;
            return Math.Clamp(i, 0, size - 1);
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_width = Math.Max(1, width);
            m_height = Math.Max(1, height);
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)MathF.Floor(MathF.Log2(Math.Max(m_width, m_height))) : 1;
            wrapMode = TextureWrapMode.Repeat;
        }

        // A fresh Unity texture is a light grey, half transparent.
        internal override Color32 Fill => new Color32(205, 205, 205, 205);

        public static Texture2D whiteTexture => Solid("UnityWhite", new Color32(255, 255, 255, 255));
        public static Texture2D blackTexture => Solid("UnityBlack", new Color32(0, 0, 0, 255));
        static Texture2D Solid(string n, Color32 c)
        {
            var t = new Texture2D(4, 4) { name = n };
            t.SetPixels32(Array.ConvertAll(new int[16], _ => c));
            return t;
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped here; Unity clamps or repeats them according
        /// to the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => Pixel(Math.Clamp(x, 0, m_width - 1), Math.Clamp(y, 0, m_height - 1));
        /// <summary>
        /// Takes the nearest pixel here, with no filtering; Unity's GetPixelBilinear blends the
        /// four nearest pixels.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => Sample(u, v);
        public Color[] GetPixels() => Array.ConvertAll(Pixels(), c => (Color)c);
        public Color32[] GetPixels32() => (Color32[])Pixels().Clone();
        public void SetPixel(int x, int y, Color c)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            Pixels()[y * m_width + x] = c;
        }
        public void SetPixels(Color[] colors) => SetPixels32(Array.ConvertAll(colors, c => (Color32)c));
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != m_width * m_height) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of the texture");
            m_pixels = (Color32[])colors.Clone();
        }
        /// <summary>
        /// Empty here, as there is no GPU; Unity uploads the pixels, and with makeNoLongerReadable
        /// frees the CPU copy.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Reinitialize(int width, int height)
        {
            m_width = Math.Max(1, width);
            m_height = Math.Max(1, height);
            m_pixels = null;
            return true;
        }
        public bool Reinitialize(int width, int height, TextureFormat textureFormat, bool hasMipMap) { format = textureFormat; return Reinitialize(width, height); }

        // Copies from the active RenderTexture (blank black when none is active, like an empty screen).
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            Color32[] dst = Pixels();
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j, dx = destX + i, dy = destY + j;
                    if (dx < 0 || dy < 0 || dx >= m_width || dy >= m_height) continue;
                    bool inside = rt != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height;
                    dst[dy * m_width + dx] = inside ? rt.Pixel(sx, sy) : new Color32(0, 0, 0, 255);
                }
        }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        /// <summary>
        /// Always true here; in Unity it is false until Create runs or the texture is first used.
        /// </summary>
        public bool IsCreated() => true;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_width = width;
            m_height = height;
            this.depth = depth;
            this.format = format;
            wrapMode = TextureWrapMode.Clamp;
        }
        /// <summary>
        /// readWrite is ignored here; Unity uses it to choose linear or sRGB.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }

        internal override Color32 Fill => new Color32(0, 0, 0, 0);
        internal void Clear(Color c) { m_pixels = null; Array.Fill(Pixels(), (Color32)c); }

        public bool Create() => true;
        public void Release() => m_pixels = null;
        public void DiscardContents() => m_pixels = null;

        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            // A pooled texture is matched on size and format only, ignoring depth; Unity matches
            // on depth as well.
            RenderTexture rt = s_pool.Find(r => r && r.width == width && r.height == height && r.format == format);
            if (rt != null) s_pool.Remove(rt);
            else rt = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            rt.m_pixels = null;
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_pool.Contains(temp)) s_pool.Add(temp);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);
        /// <summary>
        /// The material is ignored here; Unity draws the source through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest, Vector2.one, Vector2.zero);
        // dest pixel (x, y) takes the source at uv = (x + 0.5) / size * scale + offset.
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            RenderTexture target = dest ?? RenderTexture.active;
            if (target == null || source == null) return;
            Color32[] px = target.Pixels();
            for (int y = 0; y < target.height; y++)
                for (int x = 0; x < target.width; x++)
                    px[y * target.width + x] = source.Sample((x + 0.5f) / target.width * scale.x + offset.x, (y + 0.5f) / target.height * scale.y + offset.y);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; }
        /// <summary>
        /// Fixed at 96 here; Unity reports the device's dpi, or 0 when it is unknown.
        /// </summary>
        public static float dpi => 96f;
    }

    public static class ScreenCapture
    {
        // Nothing is rendered: the file is a blank (black) PNG of the screen size.
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        /// <summary>
        /// superSize is ignored here; Unity scales the capture's resolution by it.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            var t = new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
            t.SetPixels32(Array.ConvertAll(new int[t.width * t.height], _ => new Color32(0, 0, 0, 255)));
            try { File.WriteAllBytes(filename, t.EncodeToPNG()); }
            catch (Exception e) { Debug.LogError($"ScreenCapture: {e.Message}"); }
            Object.DestroyImmediate(t);
        }
        /// <summary>
        /// Gives a texture of the grey default fill, not the screen; Unity returns the rendered
        /// frame.
        /// </summary>
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
    }
}
