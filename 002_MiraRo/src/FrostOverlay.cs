/*
 * Frost effect drawn after HDRP post-processing, active only while blend is above zero. When
 * active, blend is reshaped by responseCurve and sent along with the vignette and frost texture
 * settings. A missing texture is replaced by Unity's default white texture or flat normal texture,
 * so the shader always has a texture bound.
 */
using UnityEngine.Rendering;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEssentials;

namespace MiraRo
{
    [AlwaysIncludeShader(SHADER_NAME)]
    public class FrostOverlay : CustomPostProcessEffect
    {
        private const string SHADER_NAME = "Hidden/PostProcess/FrostOverlay";

        public ClampedFloatParameter blend = new ClampedFloatParameter(0, 0f, 1f);
        /// <summary>
        /// Both keys are built with flat tangents, so the default curve eases in and out: 0.5 maps
        /// to 0.5, but 0.25 maps to about 0.16.
        /// </summary>
        public AnimationCurveParameter responseCurve = new AnimationCurveParameter(new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
        public FloatParameter vignettePower = new FloatParameter(2f);
        public ColorParameter vignetteColor = new ColorParameter(new Color(1, 1, 1));
        public FloatParameter frostTextureTiling = new FloatParameter(1f);
        public TextureParameter frostTexture = new TextureParameter(null);
        public TextureParameter frostNormalMap = new TextureParameter(null);
        public FloatParameter frostNormalMapStrength = new FloatParameter(1f);

        protected override string ShaderName => SHADER_NAME;

        public override CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.AfterPostProcess;

        /// <summary>
        /// At a blend of exactly 0 the effect is skipped entirely, rather than rendered at zero
        /// strength.
        /// </summary>
        public override bool IsActive() => blend.value > 0;

        protected override void SetMaterialParameters(Material m)
        {
            m.SetFloat("_Blend", responseCurve.value.Evaluate(blend.value));
            m.SetTexture("_FrostTex", frostTexture.value ? frostTexture.value : Texture2D.whiteTexture);
            m.SetFloat("_FrostTexTiling", frostTextureTiling.value);
            m.SetTexture("_FrostNormalMap", frostNormalMap.value ? frostNormalMap.value : Texture2D.normalTexture);
            m.SetFloat("_FrostNormalMapStrength", frostNormalMapStrength.value);
            m.SetFloat("_VignettePower", vignettePower.value);
            m.SetColor("_VignetteColor", vignetteColor.value);
        }
    }
}
