// Stand-in for UnityEngine.Rendering's RTHandle, RTHandles and TextureXR: handles that own a RenderTexture, sized absolutely or by a scale of the screen.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Rendering
{
    public class RTHandle
    {
        public RenderTexture rt { get; internal set; }
        public string name { get; internal set; }
        public bool useScaling { get; internal set; }
        public Vector2 scaleFactor { get; internal set; } = Vector2.one;
        public Vector2Int referenceSize { get; internal set; }
        public RenderTargetIdentifier nameID => rt;

        public void Release() => RTHandles.Release(this);

        public static implicit operator RenderTargetIdentifier(RTHandle handle) => handle != null ? handle.nameID : default;
        public static implicit operator Texture(RTHandle handle) => handle?.rt;
        public static implicit operator RenderTexture(RTHandle handle) => handle?.rt;
    }

    public static class RTHandles
    {
        /// <summary>
        /// Unlike the library, where isShadowMap gives a shadow-map depth texture, this stub
        /// ignores isShadowMap and useDynamicScaleExplicit.
        /// </summary>
        public static RTHandle Alloc(int width, int height, int slices = 1, DepthBits depthBufferBits = DepthBits.None, GraphicsFormat colorFormat = GraphicsFormat.R8G8B8A8_SRGB,
            FilterMode filterMode = FilterMode.Point, TextureWrapMode wrapMode = TextureWrapMode.Repeat, TextureDimension dimension = TextureDimension.Tex2D, bool enableRandomWrite = false,
            bool useMipMap = false, bool autoGenerateMips = true, bool isShadowMap = false, int anisoLevel = 1, float mipMapBias = 0f, MSAASamples msaaSamples = MSAASamples.None,
            bool bindTextureMS = false, bool useDynamicScale = false, bool useDynamicScaleExplicit = false, RenderTextureMemoryless memoryless = RenderTextureMemoryless.None,
            VRTextureUsage vrUsage = VRTextureUsage.None, string name = "")
        {
            var handle = new RTHandle { name = name, referenceSize = new Vector2Int(width, height) };
            handle.rt = Create(width, height, slices, depthBufferBits, colorFormat, filterMode, wrapMode, dimension, enableRandomWrite, useMipMap, autoGenerateMips, anisoLevel, mipMapBias, msaaSamples, bindTextureMS, useDynamicScale, memoryless, vrUsage, name);
            return handle;
        }

        public static RTHandle Alloc(Vector2 scaleFactor, int slices = 1, DepthBits depthBufferBits = DepthBits.None, GraphicsFormat colorFormat = GraphicsFormat.R8G8B8A8_SRGB,
            FilterMode filterMode = FilterMode.Point, TextureWrapMode wrapMode = TextureWrapMode.Repeat, TextureDimension dimension = TextureDimension.Tex2D, bool enableRandomWrite = false,
            bool useMipMap = false, bool autoGenerateMips = true, bool isShadowMap = false, int anisoLevel = 1, float mipMapBias = 0f, MSAASamples msaaSamples = MSAASamples.None,
            bool bindTextureMS = false, bool useDynamicScale = false, bool useDynamicScaleExplicit = false, RenderTextureMemoryless memoryless = RenderTextureMemoryless.None,
            VRTextureUsage vrUsage = VRTextureUsage.None, string name = "")
        {
            // The size is read once from Screen at allocation and then stays fixed, whereas the
            // library scales from its own reference size and reallocates as that grows. For
            // example, a scale of (0.5, 0.5) on a 1920x1080 screen gives 960x540, and any scale
            // small enough to round to 0 still gives 1 pixel.
            var reference = new Vector2Int(Screen.width, Screen.height);
            int width = Math.Max(1, (int)Math.Round(scaleFactor.x * reference.x));
            int height = Math.Max(1, (int)Math.Round(scaleFactor.y * reference.y));
            var handle = new RTHandle { name = name, useScaling = true, scaleFactor = scaleFactor, referenceSize = reference };
            handle.rt = Create(width, height, slices, depthBufferBits, colorFormat, filterMode, wrapMode, dimension, enableRandomWrite, useMipMap, autoGenerateMips, anisoLevel, mipMapBias, msaaSamples, bindTextureMS, useDynamicScale, memoryless, vrUsage, name);
            return handle;
        }

        private static RenderTexture Create(int width, int height, int slices, DepthBits depth, GraphicsFormat format, FilterMode filterMode, TextureWrapMode wrapMode, TextureDimension dimension,
            bool enableRandomWrite, bool useMipMap, bool autoGenerateMips, int anisoLevel, float mipMapBias, MSAASamples msaa, bool bindTextureMS, bool useDynamicScale,
            RenderTextureMemoryless memoryless, VRTextureUsage vrUsage, string name)
        {
            var rt = new RenderTexture(width, height, (int)depth, format)
            {
                name = name,
                filterMode = filterMode,
                wrapMode = wrapMode,
                dimension = dimension,
                volumeDepth = slices,
                enableRandomWrite = enableRandomWrite,
                useMipMap = useMipMap,
                autoGenerateMips = autoGenerateMips,
                anisoLevel = anisoLevel,
                mipMapBias = mipMapBias,
                antiAliasing = (int)msaa,
                bindTextureMS = bindTextureMS,
                useDynamicScale = useDynamicScale,
                memorylessMode = memoryless,
                vrUsage = vrUsage,
            };
            rt.Create();
            return rt;
        }

        public static void Release(RTHandle rth)
        {
            if (rth == null || rth.rt == null) return;
            rth.rt.Release();
            CoreUtils.Destroy(rth.rt);
            rth.rt = null;
        }
    }

    // No XR device: one slice of a plain 2D texture.
    public static class TextureXR
    {
        public static int slices => 1;
        public static TextureDimension dimension => TextureDimension.Tex2D;
    }
}
