// Stand-in for Unity's textures and images (Texture, Texture2D, TextureFormat, TextureWrapMode, FilterMode,
// ImageConversion, Sprite): Texture2D keeps a real pixel array (SetPixel/SetPixels32/GetPixels32), LoadImage
// reads the size from a PNG or JPEG header (the pixels are not decoded and stay clear), EncodeToPNG writes
// a valid PNG of the pixels. Nothing is uploaded to a GPU.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D keeps its pixels in a managed array sized by Resize. The constructors and
    /// LoadImage both call Resize, so a load replaces the pixels with a new array of the header's
    /// size. EncodeToPNG writes that array through WriteChunk, which builds its CRC table on first
    /// use.
    /// </summary>
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public enum TextureWrapMode { Clamp = 1 }

    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private int m_Width;
        private int m_Height;
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// textureFormat is only stored, and mipChain and linear are ignored, so no mip levels
        /// exist here, unlike Unity, which builds a mip chain when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Resize(width, height);
        }

        internal TextureFormat format { get; private set; }

        public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D.width is read-only"); } }
        public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D.height is read-only"); } }

        private void Resize(int w, int h)
        {
            m_Width = Math.Max(w, 0);
            m_Height = Math.Max(h, 0);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        /// <summary>
        /// A coordinate outside the texture is dropped here, unlike Unity, which clamps or repeats
        /// it according to the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        public void Apply() { }

        // Sizes from the image header; the pixel data is not decoded.
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ReadImageSize(data, out w, out h)) return false;
            Resize(w, h);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                byte[] ihdr = new byte[13];
                PutBE(ihdr, 0, (uint)m_Width);
                PutBE(ihdr, 4, (uint)m_Height);
                ihdr[8] = 8;  // bit depth
                ihdr[9] = 6;  // RGBA
                WriteChunk(png, "IHDR", ihdr);
                using (MemoryStream raw = new MemoryStream())
                {
                    using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                    {
                        byte[] row = new byte[1 + m_Width * 4];
                        // PNG rows run top to bottom; Unity's pixel rows run bottom to top.
                        for (int y = m_Height - 1; y >= 0; y--)
                        {
                            for (int x = 0; x < m_Width; x++)
                            {
                                Color32 c = m_Pixels[y * m_Width + x];
                                int o = 1 + x * 4;
                                row[o] = c.r; row[o + 1] = c.g; row[o + 2] = c.b; row[o + 3] = c.a;
                            }
                            z.Write(row, 0, row.Length);
                        }
                    }
                    WriteChunk(png, "IDAT", raw.ToArray());
                }
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        internal static bool ReadImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 137 && d[1] == 80 && d[2] == 78 && d[3] == 71)
            {
                w = (int)GetBE(d, 16);
                h = (int)GetBE(d, 20);
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    int len = (d[i + 2] << 8) | d[i + 3];
                    bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (sof)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        private static uint GetBE(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }

        private static void PutBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        private static uint[] s_Crc;

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            if (s_Crc == null)
            {
                uint[] t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                s_Crc = t;
            }
            byte[] head = new byte[8];
            PutBE(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = s_Crc[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (byte b in data) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            byte[] tail = new byte[4];
            PutBE(tail, 0, crc ^ 0xFFFFFFFFu);
            s.Write(tail, 0, 4);
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) { return tex.LoadImage(data); }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is ignored and the sprite keeps no pivot, unlike Unity's Sprite,
        /// which stores it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }
}
