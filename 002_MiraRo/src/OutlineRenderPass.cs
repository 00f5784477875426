/*
 * HDRP custom pass that draws outlines in two steps. First, every entry in
 * OutlineRenderer.outlinedRenderers is drawn into a screen-sized mask texture. Then a fullscreen
 * material composites that mask onto the camera colour using the tint, weight and brightness from
 * OutlineRenderSettings. Setup allocates the mask and the material, and Cleanup frees both.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace MiraRo {

    public class OutlineRenderPass : CustomPass {
        [SerializeField, HideInInspector] private Shader outlineShader;

        public LayerMask outlineLayer = 1 << 10;
        [ColorUsage(false, true)] public Color outlineColor = Color.white;
        public float threshold = 0.01f;

        private Material fullscreenMaterial;
        private RTHandle maskRT;
        private int shaderPassId;

        public OutlineRenderPass() {
            name = "Outline Render Pass";
            // The settings asset must load at construction, and the pass index found on the shared
            // MaskMaterial is used with every outline's own material in Execute.
            shaderPassId = OutlineRenderSettings.MaskMaterial.FindPass("ForwardOnly");
        }

        protected override void Setup(ScriptableRenderContext renderContext, CommandBuffer cmd) {
            // A scale of Vector2.one makes the mask follow the camera's resolution. It has no
            // depth and a point-filtered, clamped 8-bit RGBA colour format.
            maskRT = RTHandles.Alloc(
                Vector2.one, 
                TextureXR.slices, 
                DepthBits.None, 
                UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm, 
                FilterMode.Point, 
                TextureWrapMode.Clamp, 
                TextureXR.dimension, 
                false, false, 
                true, 
                false, 1, 
                0f, 
                MSAASamples.None, 
                false, true, 
                false, 
                RenderTextureMemoryless.None, 
                VRTextureUsage.None, 
                "Outline Buffer"
            );
            fullscreenMaterial = CoreUtils.CreateEngineMaterial(OutlineRenderSettings.FullscreenShader);
        }

        protected override void Execute(CustomPassContext ctx) {
            // The pass is skipped only when a UserInterface exists and is hidden; with no
            // UserInterface, outlines still draw.
            if (UserInterface.Instance && !UserInterface.Instance.Visible) return;

            // The colour clear wipes the previous frame's mask before the new outlines are drawn.
            CoreUtils.SetRenderTarget(ctx.cmd, maskRT, ClearFlag.Color);
            {
                foreach (var outline in OutlineRenderer.outlinedRenderers) {
                    // Entries without a material are skipped. A renderer wins over a mesh, and an
                    // entry with neither draws nothing.
                    if (!outline.material) continue;
                    if (outline.renderer) {
                        ctx.cmd.DrawRenderer(outline.renderer, outline.material, 0, shaderPassId);
                    } else if (outline.mesh) {
                        ctx.cmd.DrawMesh(outline.mesh, outline.matrix, outline.material, 0, shaderPassId);
                    }
                }
            }
            ctx.propertyBlock.SetTexture("_OutlineMask", maskRT);
            ctx.propertyBlock.SetColor("_OutlineTint", OutlineRenderSettings.LineTint);
            ctx.propertyBlock.SetFloat("_OutlineWeight", OutlineRenderSettings.LineWeight);
            ctx.propertyBlock.SetFloat("_OutlineBrightness", OutlineRenderSettings.Brightness);

            // ClearFlag.None keeps the rendered scene so the fullscreen draw lands on top of it.
            CoreUtils.SetRenderTarget(ctx.cmd, ctx.cameraColorBuffer, ClearFlag.None);
            CoreUtils.DrawFullScreen(ctx.cmd, fullscreenMaterial, ctx.propertyBlock, 0);
        }

        protected override void Cleanup() {
            CoreUtils.Destroy(fullscreenMaterial);
            maskRT.Release();
        }
    }
}
