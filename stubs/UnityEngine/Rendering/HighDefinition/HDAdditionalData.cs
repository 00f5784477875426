// Stand-in for HDRP's Fog volume component and the HD additional light / reflection probe data components.
using System;

namespace UnityEngine.Rendering.HighDefinition
{
    [Serializable]
    public sealed class Fog : VolumeComponent
    {
        public BoolParameter enabled = new BoolParameter(false);
        public MinFloatParameter meanFreePath = new MinFloatParameter(400f, 1f);
        public FloatParameter baseHeight = new FloatParameter(0f);
        public FloatParameter maximumHeight = new FloatParameter(50f);
        public MinFloatParameter maxFogDistance = new MinFloatParameter(5000f, 0f);
        public ColorParameter color = new ColorParameter(new Color(0.5f, 0.5f, 0.5f, 1f), true, false, true);
        public ColorParameter tint = new ColorParameter(Color.white, true, false, true);
        public ColorParameter albedo = new ColorParameter(Color.white);
        public ClampedFloatParameter globalLightProbeDimmer = new ClampedFloatParameter(1f, 0f, 1f);
        public BoolParameter enableVolumetricFog = new BoolParameter(false);
        public ClampedFloatParameter anisotropy = new ClampedFloatParameter(0f, -1f, 1f);
        public MinFloatParameter depthExtent = new MinFloatParameter(64f, 0.1f);
    }

    public class HDAdditionalLightData : MonoBehaviour
    {
        [SerializeField] private float m_LightDimmer = 1f;
        [SerializeField] private float m_VolumetricDimmer = 1f;
        [SerializeField] private float m_ShadowDimmer = 1f;

        public float lightDimmer { get => m_LightDimmer; set => m_LightDimmer = Mathf.Clamp(value, 0f, 16f); }
        public float volumetricDimmer { get => m_VolumetricDimmer; set => m_VolumetricDimmer = Mathf.Clamp(value, 0f, 16f); }
        public float shadowDimmer { get => m_ShadowDimmer; set => m_ShadowDimmer = Mathf.Clamp01(value); }
    }

    public abstract class HDProbe : MonoBehaviour
    {
        // Rendering draws nothing, so a requested render is complete as soon as it is asked for.
        public bool wasRenderedAfterOnEnable { get; private set; }
        // How many renders were asked for (the stand-in's record of them, as the FMOD device keeps what it played).
        public int renderCount { get; private set; }
        public void RequestRenderNextUpdate()
        {
            wasRenderedAfterOnEnable = true;
            renderCount++;
        }
    }

    public sealed class HDAdditionalReflectionData : HDProbe { }
}
