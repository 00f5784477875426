// Stand-in for UnityEngine's RenderTexture: size, format and the active target kept; pixels exist only where something clears or copies into it.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8,
        DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, ARGBInt = 17,
        RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23, RGBAUShort = 24, RG16 = 25, R16 = 28,
    }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum RenderTextureMemoryless { None = 0, Color = 1, Depth = 2, MSAA = 4 }
    public enum VRTextureUsage { None = 0, OneEye = 1, TwoEyes = 2, DeviceSpecific = 3 }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_FreeTemporaries = new List<RenderTexture>();
        private Color[] m_Pixels;
        private bool m_Created;

        public static RenderTexture active { get; set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            active = null;
            s_FreeTemporaries.Clear();
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
            graphicsFormat = format switch
            {
                RenderTextureFormat.RFloat => GraphicsFormat.R32_SFloat,
                RenderTextureFormat.RGFloat => GraphicsFormat.R32G32_SFloat,
                RenderTextureFormat.ARGBFloat => GraphicsFormat.R32G32B32A32_SFloat,
                RenderTextureFormat.RHalf => GraphicsFormat.R16_SFloat,
                RenderTextureFormat.RGHalf => GraphicsFormat.R16G16_SFloat,
                RenderTextureFormat.ARGBHalf or RenderTextureFormat.DefaultHDR => GraphicsFormat.R16G16B16A16_SFloat,
                RenderTextureFormat.R8 => GraphicsFormat.R8_UNorm,
                RenderTextureFormat.RGB111110Float => GraphicsFormat.B10G11R11_UFloatPack32,
                _ => readWrite == RenderTextureReadWrite.Linear ? GraphicsFormat.R8G8B8A8_UNorm : GraphicsFormat.R8G8B8A8_SRGB,
            };
        }
        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth, RenderTextureFormat.Default)
        {
            graphicsFormat = format;
            this.format = format switch
            {
                GraphicsFormat.R32_SFloat => RenderTextureFormat.RFloat,
                GraphicsFormat.R32G32_SFloat => RenderTextureFormat.RGFloat,
                GraphicsFormat.R32G32B32A32_SFloat => RenderTextureFormat.ARGBFloat,
                GraphicsFormat.R16_SFloat => RenderTextureFormat.RHalf,
                GraphicsFormat.R16G16_SFloat => RenderTextureFormat.RGHalf,
                GraphicsFormat.R16G16B16A16_SFloat => RenderTextureFormat.ARGBHalf,
                GraphicsFormat.R8_UNorm => RenderTextureFormat.R8,
                GraphicsFormat.B10G11R11_UFloatPack32 => RenderTextureFormat.RGB111110Float,
                _ => RenderTextureFormat.ARGB32,
            };
        }
        public RenderTexture(int width, int height, int depth, DefaultFormat format)
            : this(width, height, depth, format == DefaultFormat.HDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default) { }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format)
        {
            graphicsFormat = textureToCopy.graphicsFormat;
            dimension = textureToCopy.dimension;
            volumeDepth = textureToCopy.volumeDepth;
            antiAliasing = textureToCopy.antiAliasing;
        }

        public override int width { get => m_Width; set => Resize(value, ref m_Width, "width"); }
        public override int height { get => m_Height; set => Resize(value, ref m_Height, "height"); }

        private void Resize(int value, ref int field, string what)
        {
            if (m_Created && value != field) { Debug.LogError($"Setting the {what} of already created RenderTexture is not supported!"); return; }
            field = value;
            m_Pixels = null;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public GraphicsFormat graphicsFormat { get; set; }
        public int volumeDepth { get; set; } = 1;
        public int antiAliasing { get; set; } = 1;
        public bool enableRandomWrite { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool useDynamicScale { get; set; }
        public bool bindTextureMS { get; set; }
        public RenderTextureMemoryless memorylessMode { get; set; }
        public VRTextureUsage vrUsage { get; set; }
        internal bool isTemporary;

        /// <summary>
        /// Unity allocates the texture on the GPU and can return false. This stub only sets a flag
        /// and always returns true, and it makes no pixels until Fill or CopyFrom runs, so sampling
        /// before then gives the default colour.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        public bool IsCreated() => m_Created;
        public void Release() { m_Created = false; m_Pixels = null; }
        /// <summary>
        /// This does nothing, so the pixels stay readable, whereas in Unity the contents are
        /// undefined after this call.
        /// </summary>
        public void DiscardContents() { }

        internal override Color SamplePixel(int x, int y) => m_Pixels == null ? default : m_Pixels[Wrap(y, m_Height, wrapModeV) * m_Width + Wrap(x, m_Width, wrapModeU)];

        internal void Fill(Color c)
        {
            m_Created = true;
            m_Pixels ??= new Color[m_Width * m_Height];
            Array.Fill(m_Pixels, c);
        }

        // A plain copy, scaled to fit with nearest sampling at pixel centres.
        internal void CopyFrom(Texture source)
        {
            m_Created = true;
            m_Pixels ??= new Color[m_Width * m_Height];
            if (source == null) return;
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                    m_Pixels[y * m_Width + x] = source.SamplePixel((int)((x + 0.5f) * source.width / m_Width), (int)((y + 0.5f) * source.height / m_Height));
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            for (int i = 0; i < s_FreeTemporaries.Count; i++)
            {
                var rt = s_FreeTemporaries[i];
                // The match ignores readWrite, so a pooled texture made as sRGB can be handed back
                // for a Linear request, which Unity would not do. A reused texture also keeps its
                // old pixels.
                if (rt != null && rt.width == width && rt.height == height && rt.depth == depthBuffer && rt.format == format && rt.antiAliasing == antiAliasing)
                {
                    s_FreeTemporaries.RemoveAt(i);
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format, readWrite) { antiAliasing = antiAliasing, isTemporary = true, name = "TempBuffer" };
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, GraphicsFormat format)
        {
            for (int i = 0; i < s_FreeTemporaries.Count; i++)
            {
                var rt = s_FreeTemporaries[i];
                if (rt != null && rt.width == width && rt.height == height && rt.depth == depthBuffer && rt.graphicsFormat == format)
                {
                    s_FreeTemporaries.RemoveAt(i);
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format) { isTemporary = true, name = "TempBuffer" };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || !temp.isTemporary || s_FreeTemporaries.Contains(temp)) return;
            // The pool only grows, unlike Unity, which destroys temporaries that stay unused for a
            // few frames.
            s_FreeTemporaries.Add(temp);
        }
    }
}
