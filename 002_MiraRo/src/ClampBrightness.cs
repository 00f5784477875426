/*
 * Volume override that runs before HDRP's own post-processing and hands the shared base effect one
 * value to upload: maxBrightness as the shader float _LimitMax.
 */
using UnityEngine.Rendering;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using System;
using UnityEssentials;

namespace MiraRo
{
    [Serializable, VolumeComponentMenu("Post-processing/Custom/Clamp Brightness")]
    [AlwaysIncludeShader(SHADER_NAME)]
    public class ClampBrightness : CustomPostProcessEffect
    {
        private const string SHADER_NAME = "Hidden/PostProcess/ClampBrightness";
        /// <summary>
        /// Not clamped, so any value, including zero or a negative one, reaches the shader
        /// unchanged; the default is 100.
        /// </summary>
        public FloatParameter maxBrightness = new FloatParameter(100f);

        public override CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.BeforePostProcess;

        protected override string ShaderName => SHADER_NAME;

        protected override void SetMaterialParameters(Material m)
        {
            m.SetFloat("_LimitMax", maxBrightness.value);
        }
    }
}
