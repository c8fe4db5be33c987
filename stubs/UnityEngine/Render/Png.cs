// Stand-in helper: the PNG codec behind Texture2D.EncodeToPNG/LoadImage (Unity engine, absent here).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static readonly uint[] CrcTable = MakeCrcTable();

        // RGBA8, one filter-0 scanline per row, top row first (texture row 0 is the bottom one).
        public static byte[] Encode(int width, int height, Color32[] pixels)
        {
            var raw = new byte[height * (1 + width * 4)];
            int o = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            byte[] idat;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                idat = ms.ToArray();
            }
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)width); WriteBE(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 6; ihdr[10] = 0; ihdr[11] = 0; ihdr[12] = 0;
            using (var png = new MemoryStream())
            {
                png.Write(Signature, 0, Signature.Length);
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", idat);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        // 8-bit truecolour (RGB or RGBA), non-interlaced; anything else is refused.
        public static bool TryDecode(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0; pixels = null;
            try
            {
                if (data.Length < 8) return false;
                // Only PNG bytes get past this signature test, so JPG data makes the method return
                // false, whereas Unity's LoadImage also decodes JPG.
                for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
                int pos = 8, colorType = -1;
                var idat = new MemoryStream();
                bool sawHeader = false, sawEnd = false;
                while (pos + 8 <= data.Length && !sawEnd)
                {
                    int len = (int)ReadBE(data, pos);
                    string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                    int body = pos + 8;
                    if (len < 0 || body + len + 4 > data.Length) return false;
                    switch (type)
                    {
                        case "IHDR":
                            width = (int)ReadBE(data, body); height = (int)ReadBE(data, body + 4);
                            int depth = data[body + 8]; colorType = data[body + 9];
                            int interlace = data[body + 12];
                            // Grayscale and palette PNGs end the decode here with false; Unity's
                            // LoadImage loads those kinds too.
                            if (depth != 8 || (colorType != 2 && colorType != 6) || interlace != 0 || width <= 0 || height <= 0) return false;
                            sawHeader = true;
                            break;
                        case "IDAT": idat.Write(data, body, len); break;
                        case "IEND": sawEnd = true; break;
                    }
                    pos = body + len + 4;
                }
                if (!sawHeader) return false;
                int bpp = colorType == 6 ? 4 : 3;
                int stride = width * bpp;
                var raw = new byte[height * (stride + 1)];
                idat.Position = 0;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0, n;
                    while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                    if (read < raw.Length) return false;
                }
                var prev = new byte[stride];
                var cur = new byte[stride];
                pixels = new Color32[width * height];
                for (int row = 0; row < height; row++)
                {
                    int start = row * (stride + 1);
                    int filter = raw[start];
                    Buffer.BlockCopy(raw, start + 1, cur, 0, stride);
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                        switch (filter)
                        {
                            case 0: break;
                            case 1: cur[i] = (byte)(cur[i] + a); break;
                            case 2: cur[i] = (byte)(cur[i] + b); break;
                            case 3: cur[i] = (byte)(cur[i] + ((a + b) >> 1)); break;
                            case 4: cur[i] = (byte)(cur[i] + Paeth(a, b, c)); break;
                            default: return false;
                        }
                    }
                    int y = height - 1 - row;
                    for (int x = 0; x < width; x++)
                    {
                        int p = x * bpp;
                        pixels[y * width + x] = new Color32(cur[p], cur[p + 1], cur[p + 2], bpp == 4 ? cur[p + 3] : (byte)255);
                    }
                    var t = prev; prev = cur; cur = t;
                }
                return true;
            }
            catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                return false;
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = CrcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (byte b in body) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var tail = new byte[4];
            WriteBE(tail, 0, crc ^ 0xFFFFFFFFu);
            s.Write(tail, 0, 4);
        }

        private static uint[] MakeCrcTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        private static void WriteBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        private static uint ReadBE(byte[] b, int o)
        {
            return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
        }
    }
}
