/*
 * An HDRP custom pass that draws one fullscreen pass over the camera's color buffer. It uses a
 * material built from OutlineRenderSettings.FullscreenShader. Setup creates the material and
 * Cleanup destroys it. Each execution passes the current tint, weight and brightness through the
 * context's property block.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace MiraRo
{
    public class OutlineFullscreenPass : CustomPass
    {
        private Material fullscreenMaterial;

        public OutlineFullscreenPass()
        {
            name = "Outline Fullscreen Pass";
            targetColorBuffer = TargetBuffer.Camera;
            targetDepthBuffer = TargetBuffer.Camera;
            // With no clear, the rendered frame stays in place and the fullscreen draw composites
            // onto it.
            clearFlags = UnityEngine.Rendering.ClearFlag.None;
        }

        protected override void Setup(UnityEngine.Rendering.ScriptableRenderContext renderContext, UnityEngine.Rendering.CommandBuffer cmd)
        {
            fullscreenMaterial = UnityEngine.Rendering.CoreUtils.CreateEngineMaterial(OutlineRenderSettings.FullscreenShader);
        }

        protected override void Execute(CustomPassContext ctx)
        {
            // The settings are read on every execution, so changes to them show up on the next
            // frame.
            ctx.propertyBlock.SetColor("_OutlineTint", OutlineRenderSettings.LineTint);
            ctx.propertyBlock.SetFloat("_OutlineWeight", OutlineRenderSettings.LineWeight);
            ctx.propertyBlock.SetFloat("_OutlineBrightness", OutlineRenderSettings.Brightness);

            UnityEngine.Rendering.CoreUtils.SetRenderTarget(ctx.cmd, ctx.cameraColorBuffer);
            UnityEngine.Rendering.CoreUtils.DrawFullScreen(ctx.cmd, fullscreenMaterial, ctx.propertyBlock, 0);
        }

        protected override void Cleanup()
        {
            UnityEngine.Rendering.CoreUtils.Destroy(fullscreenMaterial);
        }
    }
}
