// Stand-in for TextureScale (community Unity script, absent here): scales a Texture2D's pixels in place, by bilinear filtering or nearest point.
using System;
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

    // As the Unity script does: the texture takes the new size, then the scaled pixels.
    static void Replace(Texture2D tex, int w, int h, Color32[] pixels)
    {
        if (!tex.Resize(w, h)) throw new InvalidOperationException("TextureScale: the texture could not be resized");
        // Unlike the community script, which calls Apply after setting the pixels, this stub
        // leaves the texture's GPU copy unchanged until the caller applies it.
        tex.SetPixels32(pixels);
    }
}
