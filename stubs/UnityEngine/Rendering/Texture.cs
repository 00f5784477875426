// Stand-in for UnityEngine's Texture, Texture2D, Texture3D and Texture2DArray: sizes, settings and CPU-side pixels kept in memory.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        BC4 = 26, BC5 = 27, BC6H = 24, BC7 = 25, RG16 = 62, R8 = 63, RG32 = 72, RGB48 = 73, RGBA64 = 74,
    }

    public class Texture : Object
    {
        protected int m_Width, m_Height;

        protected Texture() { }

        public virtual int width { get => m_Width; set => throw new NotImplementedException("Texture.width can only be set on a RenderTexture."); }
        public virtual int height { get => m_Height; set => throw new NotImplementedException("Texture.height can only be set on a RenderTexture."); }
        public virtual TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public TextureWrapMode wrapModeW { get; set; }
        public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = wrapModeV = wrapModeW = value; } }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual int mipmapCount => 1;
        /// <summary>
        /// Always true here, whereas in Unity a texture imported without Read/Write enabled, or
        /// applied with makeNoLongerReadable, reports false.
        /// </summary>
        public virtual bool isReadable => true;
        public Vector2 texelSize => new Vector2(1f / Math.Max(1, width), 1f / Math.Max(1, height));

        internal virtual Color SamplePixel(int x, int y) => default;

        internal static int Wrap(int i, int size, TextureWrapMode mode)
        {
            if (mode == TextureWrapMode.Repeat) { i %= size; return i < 0 ? i + size : i; }
            return i < 0 ? 0 : i >= size ? size - 1 : i;
        }

        // What a texture of this format can hold: missing channels read back as 0 (alpha as 1), 8- and 16-bit channels are quantised.
        internal static Color Store(TextureFormat f, Color c)
        {
            switch (f)
            {
                case TextureFormat.R8: case TextureFormat.R16: case TextureFormat.RHalf: case TextureFormat.RFloat: case TextureFormat.BC4:
                    c = new Color(c.r, 0, 0, 1); break;
                case TextureFormat.RG16: case TextureFormat.RG32: case TextureFormat.RGHalf: case TextureFormat.RGFloat: case TextureFormat.BC5:
                    c = new Color(c.r, c.g, 0, 1); break;
                case TextureFormat.RGB24: case TextureFormat.RGB565: case TextureFormat.DXT1: case TextureFormat.RGB48: case TextureFormat.BC6H:
                    c.a = 1; break;
                case TextureFormat.Alpha8:
                    c = new Color(0, 0, 0, c.a); break;
            }
            switch (f)
            {
                case TextureFormat.RHalf: case TextureFormat.RFloat: case TextureFormat.RGHalf: case TextureFormat.RGFloat:
                case TextureFormat.RGBAHalf: case TextureFormat.RGBAFloat: case TextureFormat.BC6H:
                    return c;
                case TextureFormat.R16: case TextureFormat.RG32: case TextureFormat.RGB48: case TextureFormat.RGBA64:
                    return new Color(Q(c.r, 65535f), Q(c.g, 65535f), Q(c.b, 65535f), Q(c.a, 65535f));
                default:
                    return new Color(Q(c.r, 255f), Q(c.g, 255f), Q(c.b, 255f), Q(c.a, 255f));
            }
        }

        private static float Q(float v, float steps) => (float)Math.Round(Math.Clamp(v, 0f, 1f) * steps) / steps;
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private bool m_MipChain;
        private static Texture2D s_White, s_Black, s_Gray, s_Normal, s_Red;

        public TextureFormat format { get; private set; }
        public override int mipmapCount => m_MipChain ? (int)Math.Floor(Math.Log2(Math.Max(1, Math.Max(width, height)))) + 1 : 1;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The linear flag is ignored here, whereas Unity uses it to sample the texture without
        /// sRGB conversion.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            m_MipChain = mipChain;
        }

        private Color[] Pixels => m_Pixels ??= new Color[m_Width * m_Height];

        private static Texture2D Solid(ref Texture2D cache, string name, Color c)
        {
            if (cache != null) return cache;
            cache = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
            Array.Fill(cache.Pixels, c);
            return cache;
        }

        public static Texture2D whiteTexture => Solid(ref s_White, "UnityWhite", new Color(1, 1, 1, 1));
        public static Texture2D blackTexture => Solid(ref s_Black, "UnityBlack", new Color(0, 0, 0, 0));
        public static Texture2D grayTexture => Solid(ref s_Gray, "UnityGrey", new Color(0.5f, 0.5f, 0.5f, 0.5f));
        public static Texture2D redTexture => Solid(ref s_Red, "UnityRed", new Color(1, 0, 0, 1));
        public static Texture2D normalTexture => Solid(ref s_Normal, "UnityNormalMap", new Color(0.5f, 0.5f, 1f, 0.5f));

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, format, m_MipChain);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Width = width;
            m_Height = height;
            this.format = format;
            m_MipChain = hasMipMap;
            m_Pixels = null;
            return true;
        }

        internal override Color SamplePixel(int x, int y) => Pixels[Wrap(y, m_Height, wrapModeV) * m_Width + Wrap(x, m_Width, wrapModeU)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = Store(format, color);
        }

        public Color GetPixel(int x, int y) => SamplePixel(x, y);

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            var bottom = Color.LerpUnclamped(SamplePixel(x0, y0), SamplePixel(x0 + 1, y0), tx);
            var top = Color.LerpUnclamped(SamplePixel(x0, y0 + 1), SamplePixel(x0 + 1, y0 + 1), tx);
            return Color.LerpUnclamped(bottom, top, ty);
        }

        public Color[] GetPixels() => (Color[])Pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var a = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) a[j * blockWidth + i] = Pixels[(y + j) * m_Width + x + i];
            return a;
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) Pixels[(y + j) * m_Width + x + i] = Store(format, colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32() => Array.ConvertAll(Pixels, c => (Color32)c);
        public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));

        /// <summary>
        /// Does nothing here, because the pixels are read straight from the CPU array; Unity
        /// uploads them to the GPU and, when makeNoLongerReadable is true, frees the CPU copy,
        /// which never happens here.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        // Copies from the active render texture (the screen, which shows nothing, when none is active).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j, dx = destX + i, dy = destY + j;
                    if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
                    Color c = rt != null ? (sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height ? rt.SamplePixel(sx, sy) : default) : new Color(0, 0, 0, 1);
                    Pixels[dy * m_Width + dx] = Store(format, c);
                }
        }
    }

    public sealed class Texture3D : Texture
    {
        private Color[] m_Pixels;

        public int depth { get; }
        public TextureFormat format { get; }

        /// <summary>
        /// The mipChain flag is ignored, so mipmapCount stays 1 here, unlike Unity, which builds
        /// the chain when the flag is true.
        /// </summary>
        public Texture3D(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            format = textureFormat;
            dimension = TextureDimension.Tex3D;
        }

        private Color[] Pixels => m_Pixels ??= new Color[m_Width * m_Height * depth];
        public void SetPixel(int x, int y, int z, Color color) => Pixels[(z * m_Height + y) * m_Width + x] = Store(format, color);
        public Color GetPixel(int x, int y, int z) => Pixels[(z * m_Height + y) * m_Width + x];
        public void SetPixels(Color[] colors) { for (int i = 0; i < Pixels.Length; i++) Pixels[i] = Store(format, colors[i]); }
        public Color[] GetPixels() => (Color[])Pixels.Clone();
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }

    public sealed class Texture2DArray : Texture
    {
        private Color[][] m_Slices;

        public int depth { get; }
        public TextureFormat format { get; }

        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain) : this(width, height, depth, textureFormat, mipChain, false) { }
        /// <summary>
        /// As with Texture3D, mipChain and linear are ignored here.
        /// </summary>
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            format = textureFormat;
            dimension = TextureDimension.Tex2DArray;
            m_Slices = new Color[depth][];
        }

        private Color[] Slice(int i) => m_Slices[i] ??= new Color[m_Width * m_Height];
        public void SetPixels(Color[] colors, int arrayElement) { var s = Slice(arrayElement); for (int i = 0; i < s.Length; i++) s[i] = Store(format, colors[i]); }
        public Color[] GetPixels(int arrayElement) => (Color[])Slice(arrayElement).Clone();
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }
}
