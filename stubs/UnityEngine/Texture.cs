// Stand-in for the Unity engine: Texture, Texture2D with real pixels (rows from the bottom; PNG/JPEG through
// StbImageSharp and StbImageWriteSharp), Sprite, RenderTexture and TextAsset.
using System;
using System.IO;
using System.Text;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        int m_W, m_H;
        byte[] m_Px; // RGBA, row 0 at the bottom
        TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored: no mip levels are kept, and every read and write uses the single
        /// full-size pixel array, whereas Unity builds a mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Format = textureFormat;
            Alloc(width, height);
        }

        void Alloc(int w, int h)
        {
            m_W = Math.Max(w, 1); m_H = Math.Max(h, 1);
            m_Px = new byte[m_W * m_H * 4];
            if (!HasAlpha) for (int i = 3; i < m_Px.Length; i += 4) m_Px[i] = 255;
        }
        bool HasAlpha => m_Format != TextureFormat.RGB24 && m_Format != TextureFormat.RGB565 && m_Format != TextureFormat.ETC_RGB4;

        public override int width { get => m_W; set { } }
        public override int height { get => m_H; set { } }

        static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        int Wrap(int c, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp: return c < 0 ? 0 : c >= size ? size - 1 : c;
                case TextureWrapMode.Mirror:
                    {
                        int p = ((c % (2 * size)) + 2 * size) % (2 * size);
                        return p < size ? p : 2 * size - 1 - p;
                    }
                case TextureWrapMode.MirrorOnce: { int a = c < 0 ? -c - 1 : c; return a >= size ? size - 1 : a; }
                default: return ((c % size) + size) % size;
            }
        }
        Color At(int x, int y)
        {
            int i = (Wrap(y, m_H) * m_W + Wrap(x, m_W)) * 4;
            return new Color(m_Px[i] / 255f, m_Px[i + 1] / 255f, m_Px[i + 2] / 255f, m_Px[i + 3] / 255f);
        }
        void Put(int x, int y, Color c)
        {
            if (x < 0 || y < 0 || x >= m_W || y >= m_H) return;
            int i = (y * m_W + x) * 4;
            m_Px[i] = B(c.r); m_Px[i + 1] = B(c.g); m_Px[i + 2] = B(c.b); m_Px[i + 3] = HasAlpha ? B(c.a) : (byte)255;
        }

        public Color GetPixel(int x, int y) => At(x, y);
        public void SetPixel(int x, int y, Color color) => Put(x, y, color);

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_W - 0.5f, y = v * m_H - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(At(x0, y0), At(x0 + 1, y0), fx);
            Color b = Color.Lerp(At(x0, y0 + 1), At(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_W, m_H, colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) Put(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Pixels live only in the managed array, so the Apply overloads have nothing to upload and
        /// do nothing; makeNoLongerReadable is ignored, so GetPixel keeps working, where Unity
        /// discards the readable copy.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // The renderer is not rebuilt, so what is read back is blank (opaque black).
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++) Put(destX + i, destY + j, Color.black);
        }

        // ---- ImageConversion ----
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored. Any format StbImageSharp decodes loads here, not only PNG
        /// and JPEG, and every non-PNG source is tagged RGB24; PNG becomes RGBA32 where Unity
        /// reports ARGB32.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null || img.Data == null) return false;
            bool png = data.Length > 3 && data[0] == 0x89 && data[1] == 'P';
            m_Format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            m_W = img.Width; m_H = img.Height;
            m_Px = new byte[m_W * m_H * 4];
            int row = m_W * 4;
            for (int y = 0; y < m_H; y++) Buffer.BlockCopy(img.Data, (m_H - 1 - y) * row, m_Px, y * row, row);
            return true;
        }

        byte[] TopDown(int comps)
        {
            var r = new byte[m_W * m_H * comps];
            for (int y = 0; y < m_H; y++)
            {
                int src = (m_H - 1 - y) * m_W * 4, dst = y * m_W * comps;
                for (int x = 0; x < m_W; x++)
                    for (int c = 0; c < comps; c++) r[dst + x * comps + c] = m_Px[src + x * 4 + c];
            }
            return r;
        }
        public byte[] EncodeToPNG()
        {
            bool a = HasAlpha;
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WritePng(TopDown(a ? 4 : 3), m_W, m_H,
                    a ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, ms);
                return ms.ToArray();
            }
        }
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality)
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDown(3), m_W, m_H, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, Math.Max(1, Math.Min(100, quality)));
                return ms.ToArray();
            }
        }

        internal override Object CloneAsset()
        {
            var t = (Texture2D)MemberwiseClone();
            t.m_Px = (byte[])m_Px.Clone();
            return t;
        }
        internal override void DestroyNow() { base.DestroyNow(); m_Px = new byte[4]; m_W = m_H = 1; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        /// <summary>
        /// pixelsPerUnit is accepted but not stored, so nothing here derives world-unit bounds from
        /// it as Unity does.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentException("Texture must not be null");
            // pivot is normalised in the call, in pixels on the sprite (as Unity reports it)
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name };
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }

        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        /// <summary>
        /// Empty: there is no GPU memory to free, and width, height and depth stay readable
        /// afterwards.
        /// </summary>
        public void Release() { }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text
        {
            get
            {
                var b = m_Bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
    }
}
