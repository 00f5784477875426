/*
 * Volume effect that sends its color to the shader as _Color each frame, keeping the base
 * BeforePostProcess injection point and the base IsActive, so it always runs.
 */
using UnityEssentials;
using UnityEngine;
using UnityEngine.Rendering;

namespace MiraRo
{
    [AlwaysIncludeShader(SHADER_NAME)]
    public class ColorFilter : CustomPostProcessEffect
    {
        private const string SHADER_NAME = "Hidden/PostProcess/ColorFilter";

        public ColorParameter color = new ColorParameter(Color.white);

        protected override string ShaderName => SHADER_NAME;

        protected override void SetMaterialParameters(Material m)
        {
            m.SetColor("_Color", color.value);
        }
    }
}
