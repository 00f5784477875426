/*
 * Keeps outline configuration in a single asset, loaded lazily from Resources under the name
 * OutlineRenderSettings. Each field is exposed through a static property that goes through
 * Instance. The render pass reads the shaders and mask material when it is created and set up, and
 * reads the tint, weight and brightness every frame.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEssentials;

namespace MiraRo {
    public class OutlineRenderSettings : ScriptableObject {
        private static OutlineRenderSettings instance;

        [HelpBox("Changing some of these settings may require a script reload to take effect.", HelpBoxType.Info)]
        [SerializeField] private CustomPassInjectionPoint injectionPoint = CustomPassInjectionPoint.BeforePostProcess;
        [SerializeField] private Shader maskShader;
        [SerializeField] private Material maskMaterial;
        [SerializeField] private Shader fullscreenShader;

        [SerializeField] private float lineWeight = 1f;
        [SerializeField] private Color defaultLineColor = Color.white;
        [SerializeField] private Color hoverGhostLineColor = Color.cyan;
        [SerializeField] private Color proximityGhostLineColor = Color.blue;
        [SerializeField] private Color lineTint = Color.white;
        [SerializeField] private float brightness = 1f;

        public static OutlineRenderSettings Instance {
            get {
                // If the asset is missing, an error is logged and null is returned, so the static
                // properties then throw on the dereference. Because instance stays null, every
                // later access retries the load and logs the error again.
                if (!instance) {
                    instance = Resources.Load<OutlineRenderSettings>("OutlineRenderSettings");
                    if (!instance) Debug.LogError("OutlineRenderSettings asset not found in Resources folder.");
                }
                return instance;
            }
        }

        public static CustomPassInjectionPoint InjectionPoint => Instance.injectionPoint;
        public static Shader MaskShader => Instance.maskShader;
        public static Material MaskMaterial => Instance.maskMaterial;
        public static Shader FullscreenShader => Instance.fullscreenShader;

        public static float LineWeight => Instance.lineWeight;
        public static Color DefaultLineColor => Instance.defaultLineColor;
        public static Color HoverGhostLineColor => Instance.hoverGhostLineColor;
        public static Color ProximityGhostLineColor => Instance.proximityGhostLineColor;
        public static Color LineTint => Instance.lineTint;
        public static float Brightness => Instance.brightness;
    }
}
