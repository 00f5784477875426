// Stand-in for UnityEngine.Experimental.Rendering's GraphicsFormat and DefaultFormat enums.
namespace UnityEngine.Experimental.Rendering
{
    /// <summary>
    /// Only part of Unity's list; the values after R8G8B8A8_UNorm differ from Unity's.
    /// </summary>
    public enum GraphicsFormat
    {
        None = 0, R8_SRGB, R8G8_SRGB, R8G8B8_SRGB, R8G8B8A8_SRGB, R8_UNorm, R8G8_UNorm, R8G8B8_UNorm, R8G8B8A8_UNorm,
        R16_UNorm, R16G16_UNorm, R16G16B16A16_UNorm, R16_SFloat, R16G16_SFloat, R16G16B16A16_SFloat,
        R32_SFloat, R32G32_SFloat, R32G32B32A32_SFloat, B8G8R8A8_SRGB, B8G8R8A8_UNorm, B10G11R11_UFloatPack32,
        A2B10G10R10_UNormPack32, D16_UNorm, D24_UNorm_S8_UInt, D32_SFloat, D32_SFloat_S8_UInt,
    }

    public enum DefaultFormat { LDR, HDR, DepthStencil, Shadow, Video }
}
