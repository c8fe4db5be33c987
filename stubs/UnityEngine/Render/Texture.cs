// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, Sprite and their enums (Unity engine, absent here).
using System;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        [SerializeField] private FilterMode m_FilterMode = FilterMode.Bilinear;
        [SerializeField] private TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get { return m_FilterMode; } set { m_FilterMode = value; } }
        public TextureWrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
    }

    // Pixels are kept (8 bits a channel, bottom row first, as Unity stores them); nothing is uploaded anywhere.
    public sealed class Texture2D : Texture
    {
        private int m_Width, m_Height;
        private Color32[] m_Pixels;

        // Stand-in only: the blank texture made by Activator (Resources placeholders) is 1x1 white.
        public Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture dimensions must be positive");
            Allocate(width, height);
        }

        public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D.width can't be set"); } }
        public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D.height can't be set"); } }

        private void Allocate(int w, int h)
        {
            m_Width = w; m_Height = h;
            m_Pixels = new Color32[w * h];
            var white = new Color32(255, 255, 255, 255);
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = white;
        }

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x %= m_Width; if (x < 0) x += m_Width;
                y %= m_Height; if (y < 0) y += m_Height;
            }
            else
            {
                x = Math.Max(0, Math.Min(m_Width - 1, x));
                y = Math.Max(0, Math.Min(m_Height - 1, y));
            }
            return y * m_Width + x;
        }

        private static Color32 Store(Color c) { return new Color32(Quantize(c.r), Quantize(c.g), Quantize(c.b), Quantize(c.a)); }

        private static byte Quantize(float v)
        {
            if (!(v > 0f)) return 0;
            if (v >= 1f) return 255;
            return (byte)Math.Round(v * 255f);
        }

        public Color GetPixel(int x, int y) { return m_Pixels[Index(x, y)]; }
        public void SetPixel(int x, int y, Color color) { m_Pixels[Index(x, y)] = Store(color); }

        // Bilinear sample at normalized coordinates (texel centres at (i + 0.5) / size), wrapping as wrapMode says.
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            return Color.Lerp(Color.Lerp(a, b, tx), Color.Lerp(c, d, tx), ty);
        }

        public Color[] GetPixels()
        {
            var r = new Color[m_Pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i];
            return r;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = Store(colors[i]);
        }

        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            m_Pixels = (Color32[])colors.Clone();
        }

        public void Apply() { }

        // As Unity: a new size; the pixels are not kept (here they become white).
        public bool Resize(int width, int height)
        {
            if (width <= 0 || height <= 0) return false;
            Allocate(width, height);
            return true;
        }

        // Nothing is ever rendered, so what is read from the active render target is blank (transparent black).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int px = destX + x, py = destY + y;
                    if (px >= 0 && py >= 0 && px < m_Width && py < m_Height) m_Pixels[py * m_Width + px] = new Color32(0, 0, 0, 0);
                }
        }

        public byte[] EncodeToPNG()
        {
            return Png.Encode(m_Width, m_Height, m_Pixels);
        }

        // Decodes a PNG (8-bit RGB/RGBA, not interlaced); the texture takes its size and becomes ARGB32.
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w, h; Color32[] px;
            if (data == null || !Png.TryDecode(data, out w, out h, out px)) return false;
            m_Width = w; m_Height = h; m_Pixels = px;
            return true;
        }
    }

    // A render target: it has a size and can be made active; nothing is ever drawn into it.
    public class RenderTexture : Texture
    {
        private static RenderTexture s_Active;
        static RenderTexture() { Engine.OnReset += () => s_Active = null; }

        public RenderTexture() : this(256, 256, 24, RenderTextureFormat.ARGB32) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }

        public static RenderTexture active { get { return s_Active; } set { s_Active = value; } }
        public bool Create() { return true; }
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit = 100f;

        public Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            var s = new Sprite();
            s.m_Texture = texture; s.m_Rect = rect; s.m_PixelsPerUnit = pixelsPerUnit;
            s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);   // in pixels, as Unity keeps it
            return s;
        }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }

        // Local-space bounds: the rect in units, placed so that the pivot is at the origin (depth 0.2 as Unity gives sprites).
        public Bounds bounds
        {
            get
            {
                float w = m_Rect.width / m_PixelsPerUnit, h = m_Rect.height / m_PixelsPerUnit;
                var center = new Vector3(w * 0.5f - m_Pivot.x / m_PixelsPerUnit, h * 0.5f - m_Pivot.y / m_PixelsPerUnit, 0f);
                return new Bounds(center, new Vector3(w, h, 0.2f));
            }
        }
    }
}
