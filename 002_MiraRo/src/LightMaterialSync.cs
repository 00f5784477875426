/*
 * Mirrors a Light's color and intensity into color properties on this object's renderer through a
 * MaterialPropertyBlock. ApplyMaterialProperties takes the light's color and its effective
 * intensity. Each ColorProperty then scales, desaturates and tints that color before writing its
 * own property. LateUpdate re-applies only in edit mode or when updateEveryFrame is set, and only
 * if intensity or color changed. OnValidate applies after inspector edits, and OnDisable removes
 * the block.
 */
using System;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    [ExecuteInEditMode]
    public class LightMaterialSync : MonoBehaviour
    {
        [Serializable]
        public class ColorProperty
        {
            public bool ignoreLightIntensity;
            [MaterialPropertyHint(MaterialPropertyType.Vector)]
            public MaterialPropertyName propertyName = "_MainTex";
            [Min(0)]
            public float brightness = 1f;
            [Range(0, 2)]
            public float saturation = 1f;
            public Color tint = Color.white;

            public ColorProperty(string propertyName)
            {
                this.propertyName = propertyName;
            }

            /// <summary>
            /// Example: light color (1,0.5,0) with brightness 2 and intensity 3 gives (6,3,0). At
            /// saturation 0 this becomes its grayscale, (3.555,3.555,3.555). Saturation above 1
            /// pushes away from grey, because the lerp is unclamped.
            /// </summary>
            public void ApplyProperty(MaterialPropertyBlock block, Color lightColor, float lightIntensity)
            {
                var color = lightColor * this.brightness;
                if (!this.ignoreLightIntensity)
                {
                    color *= lightIntensity;
                }

                if (this.saturation != 1f)
                {
                    var v = color.grayscale;
                    var grey = new Color(v, v, v);
                    color = Color.LerpUnclamped(grey, color, this.saturation);
                    color.a = 1f;
                }

                color *= this.tint;
                block.SetColor(this.propertyName, color);
            }
        }

        public bool updateEveryFrame;
        public ColorProperty[] materialProperties = new[]
        {
            new ColorProperty("_EmissionColor"),
        };

        public Light light;

        private Renderer renderer;
        private MaterialPropertyBlock block;
        /// <summary>
        /// The value -1 marks that nothing has been applied yet, so the first LateUpdate check sees
        /// a difference.
        /// </summary>
        private float lastLightIntensity = -1;
        private Color lastLightColor = Color.black;

        public void ApplyMaterialProperties()
        {
            if (!light)
                return;

            // The renderer and block are created together on the first call, which may come from
            // OnValidate before any frame has run. The renderer is fetched only that once.
            if (this.block == null)
            {
                this.renderer = this.GetComponent<Renderer>();
                this.block = new MaterialPropertyBlock();
            }

            if (!light || !this.renderer)
                return;

            var color = this.LightColor;

            // A disabled light, or one on an inactive object, counts as intensity 0. Properties
            // that use intensity then go black.
            var intensity = (light && light.enabled && light.gameObject.activeInHierarchy)
                ? light.intensity : 0f;

            // All properties write into one block, so two entries naming the same property end
            // with the later one's value.
            for (var i = 0; i < this.materialProperties.Length; i++)
            {
                var property = this.materialProperties[i];
                property.ApplyProperty(this.block, color, intensity);
            }

            this.renderer.SetPropertyBlock(this.block);

            this.lastLightIntensity = intensity;
            // The temperature-adjusted color is stored, matching the value LateUpdate compares
            // against, so temperature edits are seen as changes too.
            this.lastLightColor = color;
        }

        /// <summary>
        /// The light's colour, adjusted by its colour temperature when it uses one.
        /// </summary>
        private Color LightColor => this.light.useColorTemperature
            ? Mathf.CorrelatedColorTemperatureToRGB(this.light.colorTemperature) * this.light.color
            : this.light.color;

        private void LateUpdate()
        {
            if (!light)
                return;

            // In play mode without updateEveryFrame, values change only through OnValidate or an
            // explicit call to ApplyMaterialProperties.
            if (!Application.isPlaying || this.updateEveryFrame)
            {
                var lightIntensity = light.enabled ? light.intensity : 0;
                var lightColor = this.LightColor;

                if (lightIntensity != this.lastLightIntensity || lightColor != this.lastLightColor)
                {
                    this.ApplyMaterialProperties();
                }
            }
        }

        private void OnDisable()
        {
            if (this.renderer)
            {
                // Clearing the block returns the renderer to its shared material values, and
                // forgetting the applied intensity lets the next check apply it again.
                this.renderer.SetPropertyBlock(null);
                this.lastLightIntensity = -1;
            }
        }

        private void OnValidate()
        {
            this.ApplyMaterialProperties();
        }
    }
}
