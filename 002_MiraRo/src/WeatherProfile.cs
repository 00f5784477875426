/*
 * Asset holding one set of weather values, each bounded by an inspector range. Temperature is in
 * degrees Celsius from -100 to 0 and defaults to -50.
 */
using UnityEngine;

namespace MiraRo
{
    [CreateAssetMenu(menuName = "WeatherProfile", order = 100)]
    public class WeatherProfile : ScriptableObject
    {
        [Range(0f, 10f)] public float environmentDamageFactor;

        [Range(0f, 1f)] public float signalReduction;
        [Range(0f, 1f)] public float windStrength;

        [Range(-100, 0f), UnityEssentials.Suffix("°C")]
        public float temperature = -50f;

        [Range(0f, 10f)]
        public float snowDensity = 1f;

        [Range(0.01f, 10)]
        public float fogDensityFactor = 1f;
    }
}
