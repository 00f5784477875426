// Stand-in for the UnityEngine.Rendering enums, render target identifiers and render context the game's render code names.
using System;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
    [Flags] public enum ClearFlag { None = 0, Color = 1, Depth = 2, Stencil = 4, DepthStencil = Depth | Stencil, ColorStencil = Color | Stencil, All = Color | Depth | Stencil }
    public enum DepthBits { None = 0, Depth8 = 8, Depth16 = 16, Depth24 = 24, Depth32 = 32 }
    public enum MSAASamples { None = 1, MSAA2x = 2, MSAA4x = 4, MSAA8x = 8 }
    public enum CubemapFace { Unknown = -1, PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }
    public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2, Depth = 3 }

    public struct RenderTargetIdentifier : IEquatable<RenderTargetIdentifier>
    {
        private readonly Texture m_Texture;
        private readonly BuiltinRenderTextureType m_Type;
        private readonly int m_NameID;

        public RenderTargetIdentifier(Texture tex) { m_Texture = tex; m_Type = BuiltinRenderTextureType.None; m_NameID = 0; }
        public RenderTargetIdentifier(BuiltinRenderTextureType type) { m_Texture = null; m_Type = type; m_NameID = 0; }
        public RenderTargetIdentifier(int nameID) { m_Texture = null; m_Type = BuiltinRenderTextureType.None; m_NameID = nameID; }

        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);

        internal Texture texture => m_Texture;
        internal BuiltinRenderTextureType type => m_Type;
        internal int nameID => m_NameID;

        public bool Equals(RenderTargetIdentifier other) => ReferenceEquals(m_Texture, other.m_Texture) && m_Type == other.m_Type && m_NameID == other.m_NameID;
        public override bool Equals(object obj) => obj is RenderTargetIdentifier o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(m_Texture, m_Type, m_NameID);
        public static bool operator ==(RenderTargetIdentifier a, RenderTargetIdentifier b) => a.Equals(b);
        public static bool operator !=(RenderTargetIdentifier a, RenderTargetIdentifier b) => !a.Equals(b);
    }

    public struct ScriptableRenderContext
    {
        /// <summary>
        /// The commands run at once in this stub and Submit does nothing, whereas the engine only
        /// queues the buffer and executes it on Submit.
        /// </summary>
        public void ExecuteCommandBuffer(CommandBuffer commandBuffer) => commandBuffer.Execute();
        public void Submit() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class VolumeComponentMenuAttribute : Attribute
    {
        public readonly string menu;
        public VolumeComponentMenuAttribute(string menu) { this.menu = menu; }
    }

    public interface IPostProcessComponent
    {
        bool IsActive();
    }
}
