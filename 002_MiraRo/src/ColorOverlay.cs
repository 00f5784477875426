/*
 * Volume effect that runs after HDRP post-processing and passes two values to its shader on every
 * render: the overlay color as _Color and alphaDelay as _AlphaDelay.
 */
using UnityEngine.Rendering;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEssentials;

namespace MiraRo
{
    [AlwaysIncludeShader(SHADER_NAME)]
    public class ColorOverlay : CustomPostProcessEffect
    {
        private const string SHADER_NAME = "Hidden/PostProcess/ColorOverlay";

        /// <summary>
        /// Defaults to Color.clear, with all four channels zero.
        /// </summary>
        public ColorParameter color = new ColorParameter(Color.clear);
        /// <summary>
        /// The parameter clamps its own value to 0..1, so the shader never receives a value outside
        /// that range.
        /// </summary>
        public ClampedFloatParameter alphaDelay = new ClampedFloatParameter(0f, 0f, 1f);

        protected override string ShaderName => SHADER_NAME;

        public override CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.AfterPostProcess;

        protected override void SetMaterialParameters(Material m)
        {
            m.SetColor("_Color", color.value);
            m.SetFloat("_AlphaDelay", alphaDelay.value);
        }
    }
}
