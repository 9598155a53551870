// Stand-in for Unity's ImageConversion (UnityEngine): LoadImage reads a PNG (8-bit grey/RGB/RGBA/palette,
// non-interlaced, decoded for real; other PNGs only set the size from the IHDR header and a plain grey),
// EncodeToPNG writes an RGBA PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        /// <summary>
        /// markNonReadable is ignored in this stub, whereas in Unity true drops the CPU-side copy
        /// so the texture can no longer be read from scripts.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Only PNG data is recognised here, so anything else returns false and leaves the
            // texture as it was, whereas Unity also loads JPG.
            if (tex == null || data == null || data.Length < 33 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G')
                return false;
            int w = BE(data, 16), h = BE(data, 20);
            int depth = data[24], colorType = data[25], interlace = data[28];
            if (w <= 0 || h <= 0) return false;
            tex.Reinitialize(w, h);
            Color32[] px = null;
            if (depth == 8 && interlace == 0)
            {
                try { px = Decode(data, w, h, colorType); } catch (Exception) { px = null; }
            }
            if (px == null) { px = new Color32[w * h]; Array.Fill(px, new Color32(128, 128, 128, 255)); }
            tex.SetPixels32(px);
            return true;
        }

        static int BE(byte[] d, int o) => d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3];

        static Color32[] Decode(byte[] data, int w, int h, int colorType)
        {
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0) return null;
            var idat = new MemoryStream();
            byte[] palette = null, trns = null;
            for (int o = 8; o + 8 <= data.Length;)
            {
                int len = BE(data, o);
                string type = System.Text.Encoding.ASCII.GetString(data, o + 4, 4);
                if (type == "IDAT") idat.Write(data, o + 8, len);
                else if (type == "PLTE") palette = data.AsSpan(o + 8, len).ToArray();
                else if (type == "tRNS") trns = data.AsSpan(o + 8, len).ToArray();
                else if (type == "IEND") break;
                o += 12 + len;
            }
            idat.Position = 0;
            int stride = w * channels;
            var raw = new byte[(stride + 1) * h];
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) return null;
            }
            var cur = new byte[stride];
            var prev = new byte[stride];
            var px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int add = f switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 };
                    cur[i] = (byte)(cur[i] + add);
                }
                int row = (h - 1 - y) * w;     // Unity's pixel rows start at the bottom
                for (int x = 0; x < w; x++)
                {
                    int i = x * channels;
                    px[row + x] = colorType switch
                    {
                        0 => new Color32(cur[i], cur[i], cur[i], 255),
                        2 => new Color32(cur[i], cur[i + 1], cur[i + 2], 255),
                        3 => new Color32(palette[cur[i] * 3], palette[cur[i] * 3 + 1], palette[cur[i] * 3 + 2], trns != null && cur[i] < trns.Length ? trns[cur[i]] : (byte)255),
                        4 => new Color32(cur[i], cur[i], cur[i], cur[i + 1]),
                        _ => new Color32(cur[i], cur[i + 1], cur[i + 2], cur[i + 3])
                    };
                }
                (cur, prev) = (prev, cur);
            }
            return px;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var line = new byte[w * 4 + 1];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = tex.Pixel(x, y);
                        line[1 + x * 4] = c.r; line[2 + x * 4] = c.g; line[3 + x * 4] = c.b; line[4 + x * 4] = c.a;
                    }
                    z.Write(line, 0, line.Length);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, w); WriteBE(ihdr, 4, h);
            // Always 8-bit RGBA (colour type 6) whatever the texture format, whereas Unity writes
            // no alpha channel for RGB24 textures.
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void WriteBE(byte[] d, int o, int v) { d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBE(head, 0, body.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in body) crc = Crc(crc, b);
            var tail = new byte[4];
            WriteBE(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }
}
