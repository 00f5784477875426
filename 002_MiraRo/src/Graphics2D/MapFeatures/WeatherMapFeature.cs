/*
 * Each draw copies the world map's weather map and this opacity onto the compositor's weather
 * layer; when there is no WorldMap instance, the layer's map is set to null.
 */
namespace MiraRo.Graphics2D.MapFeatures 
{
    using System;
    using UnityEngine;

    [Serializable]
    public class WeatherMapFeature : MapFeature
    {
        public override string CustomName => "Weather Map";
        [Range(0, 1)] public float weatherMapOpacity = 0.5f;

        public override void OnDraw(WorldMapRenderer renderer, MapGraphicsCompositor comp, float deltaTime)
        {
            comp.WeatherLayer.weatherMap = WorldMap.Instance?.WeatherMap;
            comp.WeatherLayer.weatherMapOpacity = weatherMapOpacity;
        }
    }
}
