/*
 * An HDRP custom pass that renders each registered outline renderer, with its per-color mask
 * material, into an RGBA8 mask texture. The texture is cleared to transparent each execution and
 * published as the global _OutlineMaskRT. Setup allocates the texture and sets the global, and
 * Cleanup releases it.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
namespace MiraRo
{
    public class OutlineMaskPass : CustomPass
    {
        /// <summary>
        /// MASK_NAME is a compile-time constant, so this static field can use it even though it is
        /// declared earlier.
        /// </summary>
        private static readonly int MASK_ID = Shader.PropertyToID(MASK_NAME);

        private const string MASK_NAME = "_OutlineMaskRT";
        private RTHandle _maskRT;
        /// <summary>
        /// The mask has a fixed size of 1920×1080, which does not follow the camera's resolution.
        /// </summary>
        Vector2Int TEXTURE_SIZE = new(1920, 1080);

        public OutlineMaskPass()
        {
            name = "Outline Mask Pass";
            targetColorBuffer = TargetBuffer.Custom;
            targetDepthBuffer = TargetBuffer.Custom;
            clearFlags = ClearFlag.None;
        }

        protected override void Setup(ScriptableRenderContext renderContext, CommandBuffer cmd)
        {
            // Allocates a single-slice 2D color target with no depth buffer and no MSAA, using
            // point filtering and clamped wrapping.
            _maskRT = RTHandles.Alloc(
                TEXTURE_SIZE.x,
                TEXTURE_SIZE.y,
                1,
                UnityEngine.Rendering.DepthBits.None,
                UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm,
                FilterMode.Point,
                TextureWrapMode.Clamp,
                TextureDimension.Tex2D,
                false,
                false,
                true,
                false,
                1,
                0,
                MSAASamples.None,
                false,
                false,
                false,
                RenderTextureMemoryless.None,
                VRTextureUsage.None,
                MASK_NAME
            );

            // Publishing the texture at setup makes the global available before the first
            // execution.
            Shader.SetGlobalTexture(MASK_NAME, _maskRT);
        }

        protected override void Execute(CustomPassContext ctx)
        {
            if (_maskRT == null || ctx.hdCamera == null)
                return;

            // Clear mask to black, keep depth from game.
            UnityEngine.Rendering.CoreUtils.SetRenderTarget(ctx.cmd, _maskRT, ClearFlag.Color, Color.clear);

            // Only entries with a renderer are drawn. Mesh-and-matrix entries carry a null
            // renderer and are skipped here. Each renderer is drawn with submesh 0 and pass index
            // 6 of its material.
            foreach (var data in OutlineRenderer.outlinedRenderers)
            {
                if (data.renderer && data.material)
                {
                    // draw the outlinable object with the OutlineMask material
                    ctx.cmd.DrawRenderer(data.renderer, data.material, 0, 6);
                }
            }

            // The mask now stays on the GPU and can be accessed in the other passes!
            Shader.SetGlobalTexture(MASK_ID, _maskRT);
        }

        protected override void Cleanup()
        {
            if (_maskRT != null)
                RTHandles.Release(_maskRT);
        }
    }
}
