using System.Collections.Generic;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    /// <summary>
    /// A region of weather. Its profile sets temperature, snow, fog, signal reduction and wind for
    /// every point within Range of it on the ground plane, height ignored. A global zone has no
    /// range and applies wherever no local zone reaches. Only enabled zones take part, so disabling
    /// the component switches the zone off.
    /// </summary>
    public class EnvironmentZone : MonoBehaviour, IGraphicsBufferDataProvider<EnvironmentZone.ShaderData>
    {
        [SerializeField] private WeatherProfile weatherProfile;
        [SerializeField, Tooltip("Applies everywhere no local zone reaches; the range is ignored.")]
        private bool isGlobal;
        [SerializeField, Min(0), Suffix("m")] private float range = 500f;

        private static readonly List<EnvironmentZone> allZones = new();

        public WeatherProfile WeatherProfile => weatherProfile;
        public float Range => range;

        // Without a profile every value reads 0.
        public float Temperature => weatherProfile ? weatherProfile.temperature : 0f;
        public float SnowDensity => weatherProfile ? weatherProfile.snowDensity : 0f;
        public float FogDensityFactor => weatherProfile ? weatherProfile.fogDensityFactor : 0f;
        public float SignalReduction => weatherProfile ? weatherProfile.signalReduction : 0f;
        public float WindStrength => weatherProfile ? weatherProfile.windStrength : 0f;

        private void OnEnable() => allZones.Add(this);
        private void OnDisable() => allZones.Remove(this);

        /// <summary>
        /// Replaces the profile the zone reads from, e.g. with a private copy that can be changed
        /// without touching the asset.
        /// </summary>
        public void SetWeatherProfile(WeatherProfile profile)
        {
            weatherProfile = profile;
        }

        /// <summary>
        /// Returns the local zone nearest to the position among those whose range reaches it, else
        /// the global zone, else null. On equal distance the zone enabled first wins.
        /// </summary>
        public static EnvironmentZone GetClosestZoneInRange(Vector3 position)
        {
            EnvironmentZone closestZone = null;
            float closestDistance = float.MaxValue;

            foreach (var zone in EnumerateLocalZones())
            {
                float distance = zone.GetDistance(position);
                if (distance <= zone.range && distance < closestDistance)
                {
                    closestDistance = distance;
                    closestZone = zone;
                }
            }

            return closestZone ? closestZone : GetGlobalZone();
        }

        public static IEnumerable<EnvironmentZone> EnumerateLocalZones()
        {
            foreach (var zone in allZones)
                if (!zone.isGlobal)
                    yield return zone;
        }

        /// <summary>
        /// With several global zones enabled, the one enabled first is used.
        /// </summary>
        public static EnvironmentZone GetGlobalZone()
        {
            foreach (var zone in allZones)
                if (zone.isGlobal)
                    return zone;
            return null;
        }

        private float GetDistance(Vector3 position)
        {
            return Vector2.Distance(transform.position.XZ(), position.XZ());
        }

        public ShaderData GetGraphicsBufferData()
        {
            return new ShaderData(transform.position.XZ(), range, Temperature, SnowDensity);
        }

        /// <summary>
        /// One zone as the weather shaders read it: ground position and range, then temperature and
        /// snow density. Field order and size must match the shader-side struct; the pad makes 32
        /// bytes, a multiple of 16.
        /// </summary>
        public struct ShaderData
        {
            public Vector2 position;
            public float range;
            public float temperature;
            public float snowDensity;
            public Vector3 _pad;

            public ShaderData(Vector2 position, float range, float temperature, float snowDensity)
            {
                this.position = position;
                this.range = range;
                this.temperature = temperature;
                this.snowDensity = snowDensity;
                this._pad = Vector3.zero;
            }
        }
    }
}
