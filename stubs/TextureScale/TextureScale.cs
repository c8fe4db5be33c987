// Stand-in for TextureScale (community Unity script, absent here): scales a Texture2D's pixels in place, by bilinear filtering or nearest point.
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

public class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        Scale(tex, newWidth, newHeight, true);
    }

    public static void Point(Texture2D tex, int newWidth, int newHeight)
    {
        Scale(tex, newWidth, newHeight, false);
    }

    static void Scale(Texture2D tex, int newWidth, int newHeight, bool bilinear)
    {
        if (tex == null) throw new ArgumentNullException("tex");
        if (newWidth <= 0 || newHeight <= 0) throw new ArgumentException("Texture dimensions must be positive");
        int w = tex.width, h = tex.height;
        Color32[] src = tex.GetPixels32();
        Color32[] dst = new Color32[newWidth * newHeight];
        float rx = (float)w / newWidth, ry = (float)h / newHeight;
        for (int y = 0; y < newHeight; y++)
        {
            // Sample at the destination texel's centre, mapped into the source.
            float fy = (y + 0.5f) * ry - 0.5f;
            for (int x = 0; x < newWidth; x++)
            {
                float fx = (x + 0.5f) * rx - 0.5f;
                dst[y * newWidth + x] = bilinear ? SampleBilinear(src, w, h, fx, fy) : SamplePoint(src, w, h, fx, fy);
            }
        }
        Replace(tex, newWidth, newHeight, dst);
    }

    static Color32 SamplePoint(Color32[] src, int w, int h, float fx, float fy)
    {
        int x = Clamp((int)Math.Floor(fx + 0.5f), w), y = Clamp((int)Math.Floor(fy + 0.5f), h);
        return src[y * w + x];
    }

    static Color32 SampleBilinear(Color32[] src, int w, int h, float fx, float fy)
    {
        int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
        float tx = fx - x0, ty = fy - y0;
        int xa = Clamp(x0, w), xb = Clamp(x0 + 1, w), ya = Clamp(y0, h), yb = Clamp(y0 + 1, h);
        Color32 a = src[ya * w + xa], b = src[ya * w + xb], c = src[yb * w + xa], d = src[yb * w + xb];
        return new Color32(
            Mix(a.r, b.r, c.r, d.r, tx, ty),
            Mix(a.g, b.g, c.g, d.g, tx, ty),
            Mix(a.b, b.b, c.b, d.b, tx, ty),
            Mix(a.a, b.a, c.a, d.a, tx, ty));
    }

    static byte Mix(byte a, byte b, byte c, byte d, float tx, float ty)
    {
        float bottom = a + (b - a) * tx, top = c + (d - c) * tx;
        float v = bottom + (top - bottom) * ty;
        return (byte)Math.Max(0, Math.Min(255, (int)Math.Round(v)));
    }

    static int Clamp(int v, int size)
    {
        return v < 0 ? 0 : v >= size ? size - 1 : v;
    }

    // Texture2D has no call in this stand-in to change its size other than LoadImage (which, as in Unity, takes
    // the image's size), so the scaled pixels are handed over as an uncompressed-filter 8-bit RGBA PNG.
    static void Replace(Texture2D tex, int w, int h, Color32[] pixels)
    {
        if (!tex.LoadImage(EncodePng(w, h, pixels)))
            throw new InvalidOperationException("TextureScale: the texture did not take the scaled pixels");
    }

    static byte[] EncodePng(int w, int h, Color32[] pixels)
    {
        byte[] raw = new byte[h * (1 + w * 4)];
        int o = 0;
        for (int row = h - 1; row >= 0; row--) // PNG rows run top-down; the pixels are stored bottom row first.
        {
            raw[o++] = 0;
            for (int x = 0; x < w; x++)
            {
                Color32 c = pixels[row * w + x];
                raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
            }
        }
        byte[] compressed;
        using (MemoryStream ms = new MemoryStream())
        {
            using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
            compressed = ms.ToArray();
        }
        using (MemoryStream png = new MemoryStream())
        {
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)w);
            BigEndian(ihdr, 4, (uint)h);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 6;  // RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", compressed);
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] len = new byte[4];
        BigEndian(len, 0, (uint)data.Length);
        s.Write(len, 0, 4);
        byte[] body = new byte[4 + data.Length];
        for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
        Buffer.BlockCopy(data, 0, body, 4, data.Length);
        s.Write(body, 0, body.Length);
        byte[] crc = new byte[4];
        BigEndian(crc, 0, Crc32(body));
        s.Write(crc, 0, 4);
    }

    static void BigEndian(byte[] b, int at, uint v)
    {
        b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
    }

    static uint Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in data)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
        return ~crc;
    }
}
