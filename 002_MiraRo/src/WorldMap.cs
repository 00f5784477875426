/*
 * Owns the world map's extent and a weather texture. On each low tick it collects every local
 * EnvironmentZone's x/z position, range, temperature and snow density into vector arrays. It adds
 * the global zone's values and renders the WeatherMapData shader into a square RGFloat render
 * texture. Whichever instance last ran Awake or OnValidate becomes Instance. Gizmos show the map
 * square and the height range from heightMapGenSettings.
 */
using System.Collections.Generic;
using UnityEssentials;
using UnityEngine;

namespace MiraRo
{
    [ExecuteAlways]
    [AlwaysIncludeShader("Hidden/Graphics2D/WeatherMapData")]
    public class WorldMap : MonoBehaviour
    {
        private const float MIN_WEATHER_MAP_TEMPERATURE = -100f;
        private const float MAX_WEATHER_MAP_TEMPERATURE = 0f;

        [SerializeField] private float mapSize = 1000f;

        [SerializeField]
        private MapData mapData;

        [SerializeField]
        [IntPopup(8, 16, 32, 64, 128, 256, 512, 1024, 2048)]
        private int weatherMapResolution = 128;
        [SerializeField] private HeightMapGenSettings heightMapGenSettings;

        public static WorldMap Instance { get; private set; }
        public MapData MapData => mapData;
        public float Size => mapSize;
        public RenderTexture WeatherMap { get; private set; }
        /// <summary>
        /// Maps normalized map coordinates to world space centered on this transform; with mapSize
        /// 1000 at the origin, x/z 0 goes to -500 and 1 goes to 500.
        /// </summary>
        public Matrix4x4 MapToWorldMatrix => Matrix4x4.Translate(transform.position) * Matrix4x4.Scale(Vector3.one * mapSize) * Matrix4x4.Translate(new Vector3(-.5f, 0, -.5f));

        private Material weatherMapGenMaterial;
        private ShaderBufferBuilder<EnvironmentZone.ShaderData> weatherMapShaderData;

        private List<Vector4> zonePositionData = new();
        private List<Vector4> zoneParamData = new();

        private void Awake()
        {
            Instance = this;
            // Paired with the unsubscribe in OnDestroy, so a destroyed map stops receiving ticks.
            TickSystem.LowTick += LowTick;

            // The resolution is read only here, so later inspector changes do not resize the
            // texture.
            WeatherMap = new RenderTexture(weatherMapResolution, weatherMapResolution, 0, RenderTextureFormat.RGFloat);
            // Clamp keeps samples outside the map from wrapping around to the opposite edge.
            WeatherMap.wrapMode = TextureWrapMode.Clamp;

            weatherMapShaderData = new ShaderBufferBuilder<EnvironmentZone.ShaderData>(32, "_EnvironmentZones", "_EnvironmentZoneCount", true);

            weatherMapGenMaterial = new Material(Shader.Find("Hidden/Graphics2D/WeatherMapData"));
        }

        private void OnDestroy()
        {
            TickSystem.LowTick -= LowTick;

            weatherMapShaderData?.Dispose();
            if (WeatherMap)
                WeatherMap.Release();
            UnityEngine.Rendering.CoreUtils.Destroy(WeatherMap);
            UnityEngine.Rendering.CoreUtils.Destroy(weatherMapGenMaterial);
        }

        private void LowTick()
        {
            UpdateWeatherMap();
        }

        [System.Serializable]
        public class HeightMapGenSettings
        {
            public Transform targetColliderRoot;
            public FloatRange outputHeightRange = new FloatRange(0, 100);
            [IntPopup(32, 64, 128, 256, 512, 1024, 2048)]
            public int outputResolution = 512;
        }

        private void UpdateWeatherMap()
        {
            // Sent on every update as the fixed span from -100 to 0.
            weatherMapGenMaterial.SetVector("_TemperatureRange", new Vector2(MIN_WEATHER_MAP_TEMPERATURE, MAX_WEATHER_MAP_TEMPERATURE));

            // The lists are reused from tick to tick, so they are cleared before refilling.
            zonePositionData.Clear();
            zoneParamData.Clear();

            foreach (EnvironmentZone zone in EnvironmentZone.EnumerateLocalZones())
            {
                zonePositionData.Add(new Vector4(zone.transform.position.x, zone.transform.position.z, zone.Range));
                zoneParamData.Add(new Vector4(zone.Temperature, zone.SnowDensity, 0, 0));
            }

            // With no local zones, one all-zero entry is added, so the arrays are never empty and
            // the shader gets a count of 1 with a zero-range zone.
            if (zonePositionData.Count == 0)
            {
                zonePositionData.Add(Vector4.zero);
                zoneParamData.Add(Vector4.zero);
            }

            weatherMapGenMaterial.SetVectorArray("_ZonePositions", zonePositionData);
            weatherMapGenMaterial.SetVectorArray("_ZoneParams", zoneParamData);
            weatherMapGenMaterial.SetInt("_EnvironmentZoneCount", zonePositionData.Count);

            var globalZone = EnvironmentZone.GetGlobalZone();

            // Without a global zone, the map falls back to -50 degrees and zero snow density.
            float env = globalZone ? globalZone.Temperature : -50f;
            float storm = globalZone ? globalZone.SnowDensity : 0f;

            weatherMapGenMaterial.SetFloat("_GlobalTemperature", env);
            weatherMapGenMaterial.SetFloat("_GlobalStormIntensity", storm);

            // A blit with no source draws the material over the whole WeatherMap.
            Graphics.Blit(null, WeatherMap, weatherMapGenMaterial);
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.darkGreen.WithAlpha(.5f);
            ExtraGizmos.DrawWireRectangle(transform.position.WithY(0), Vector3.up, Vector2.one * mapSize);
            ExtraGizmos.DrawWireCube(transform.position.WithY(heightMapGenSettings.outputHeightRange.Center), new Vector3(mapSize, heightMapGenSettings.outputHeightRange.Range, mapSize));
        }

        private Vector3 MapToWorld(Vector2 mapPos, float y)
        {
            // WithY replaces whatever height the matrix produced with the given y.
            return MapToWorldMatrix.MultiplyPoint(mapPos.XVY()).WithY(y);
        }

        private void OnValidate()
        {
            // Sets Instance on inspector changes, as well as in Awake.
            Instance = this;
        }
    }
}
