using UnityEngine;
using UnityEssentials;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Overlays the world weather map (temperature and snow density per map texel) on the map.
    /// The shader maps screen to world to map space with the global matrices the map compositor
    /// publishes.
    /// </summary>
    [AlwaysIncludeShader("Hidden/Graphics2D/WeatherMap")]
    public class WeatherMapLayer : GraphicsLayer
    {
        protected override string ShaderName => "Hidden/Graphics2D/WeatherMap";

        /// <summary>
        /// Handed over each frame by the weather map feature; Clear drops it, so the overlay only
        /// shows while something supplies it.
        /// </summary>
        public RenderTexture weatherMap;
        public float weatherMapOpacity;

        public override bool ShouldRender => weatherMap && weatherMapOpacity > 0;

        public WeatherMapLayer(Compositor compositor) : base(compositor) { }

        protected override void Initialize() { }

        public override void Clear()
        {
            weatherMap = null;
            weatherMapOpacity = 0;
        }

        protected override void ApplyMaterialProperties()
        {
            material.SetTexture("_WeatherMap", weatherMap);
            material.SetFloat("_WeatherMapOpacity", weatherMapOpacity);
        }
    }
}
