using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MiraRo.Graphics2D;
using MiraRo.Host;
using MiraRo.Host.Scenes;
using MiraRo.Players;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.VFX;
using Xunit;

namespace MiraRo.Tests
{
    /// <summary>
    /// The way to the weather station and back, as the player walks it, and what its screens show.
    /// </summary>
    internal static class WeatherStation
    {
        // From the spawn: turn round (-Z), sidestep to the panel's right end and walk up to it. The temperature lever is
        // then in the crosshair; the fog lever one step to the right, the zone switch two.
        public static readonly string[] WalkToPanel = { "wait 0.5", "look 771.43 0", "wait 0.3", "hold D 1.8", "hold W 2.5", "wait 0.3" };

        // From the spawn into the shelter beside the station (a checkpoint interior).
        public static readonly string[] WalkToShelter = { "wait 0.5", "look 771.43 0", "wait 0.3", "hold W 1.2", "hold D 4", "hold W 2.5", "wait 0.5" };

        public static void Run(GameHost host, params string[] commands)
        {
            foreach (var command in commands)
                Assert.Equal("", host.Run(command));
        }

        // Holds the interact key on the lever in the crosshair and moves the mouse up: the lever turns towards 1.
        public static void DragUp(GameHost host, int frames) =>
            Run(host, new[] { "down E", "wait 0.1" }.Concat(Enumerable.Repeat("look 0 100", frames)).Concat(new[] { "wait 0.3", "up E", "wait 0.1" }).ToArray());

        // The characters a text screen's grid holds, row by row.
        public static string ScreenText(TextScreenRenderer screen)
        {
            const string charset = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~°▲▼◄►↔Δ█";
            var grid = screen.TextLayer;
            var cells = (Vector4[])typeof(TextGridLayer).GetField("charBuffer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid);
            var rows = new List<string>();
            for (int y = 0; y < grid.characterCounts.y; y++)
            {
                var row = new char[grid.characterCounts.x];
                for (int x = 0; x < row.Length; x++)
                {
                    int index = (int)cells[y * row.Length + x].x;
                    row[x] = index >= 0 && index < charset.Length ? charset[index] : '?';
                }
                rows.Add(new string(row).TrimEnd());
            }
            return string.Join("\n", rows).TrimEnd();
        }
    }

    public class EnvironmentTests
    {
        private static GameObject Zone(float temperature, bool global, Vector3 position = default, float range = 0f)
        {
            var profile = ScriptableObject.CreateInstance<WeatherProfile>();
            profile.temperature = temperature;
            var zone = SceneKit.Add<EnvironmentZone>(SceneKit.Object($"Zone {temperature}", null, position),
                ("weatherProfile", profile), ("isGlobal", global), ("range", range));
            return zone.gameObject;
        }

        private static GameObject Area(float temperature, int priority, Vector3 position)
        {
            var go = SceneKit.Object($"Area {temperature}", null, position);
            go.AddComponent<AreaBox>();
            var area = go.AddComponent<TemperatureArea>();
            area.temperature = temperature;
            SceneKit.Set(area, "priority", priority);
            return area.gameObject;
        }

        // J49: the player feels the zone's temperature outside and the shelter's inside it; the weather panel's levers
        // and switch edit the zone, and the panel's readout, the temperature screen, the frost, the fog and the snow follow.
        [Fact]
        public void TheWeatherPanelEditsTheZoneAndTheWeatherFollows()
        {
            var host = TestHost.Boot("World");
            var stats = Player.LocalInstance.GetModule<PlayerStatsModule>();
            var zone = EnvironmentZone.GetGlobalZone();
            var snow = Object.FindAnyObjectByType<SnowEffect>().GetComponent<VisualEffect>();
            var window = Object.FindAnyObjectByType<FrostMaterialParameterController>().GetComponent<Renderer>();
            var fog = Object.FindAnyObjectByType<EnvironmentController>().GetComponent<Volume>();
            var screen = Object.FindAnyObjectByType<TemperatureScreen>().GetComponent<TextScreenRenderer>();
            float Frost() { var block = new MaterialPropertyBlock(); window.GetPropertyBlock(block); return block.GetFloat("_FrostAmount"); }
            float FogDistance() { fog.sharedProfile.TryGet<Fog>(out var f); return f.meanFreePath.value; }
            float Density() => snow.GetFloat(Shader.PropertyToID("density"));

            WeatherStation.Run(host, WeatherStation.WalkToPanel);
            Assert.Equal(WorldEnvironment.StartTemperature, stats.EnvironmentTemperature, 1);
            Assert.Contains("Temperature: -15.0°C", host.Run("screen"));
            // The frost starts at its value for -15 °C (0..-50 maps to 0..1), the snow at the zone's density.
            Assert.Equal(0.3f, Frost(), 2);
            Assert.Equal(1f, Density());
            Assert.StartsWith("OUT  -15°C", WeatherStation.ScreenText(screen));

            // The temperature lever: colder. The panel edits its own copy of the profile, which the zone now reads.
            WeatherStation.DragUp(host, 4);
            float cold = zone.Temperature;
            Assert.InRange(cold, -90f, -25f);
            host.Run("wait 0.6");
            Assert.Equal(cold, stats.EnvironmentTemperature, 1);
            Assert.Contains($"Temperature: {cold:F1}°C", host.Run("screen"));
            Assert.StartsWith($"OUT  {Mathf.RoundToInt(cold)}°C", WeatherStation.ScreenText(screen));
            Assert.True(Frost() > 0.3f);

            // The fog lever, one step to the right: denser fog, so the fog's distance shrinks.
            WeatherStation.Run(host, "look 140 0", "wait 0.3");
            float clearFog = FogDistance();
            WeatherStation.DragUp(host, 3);
            Assert.True(zone.FogDensityFactor > 1.5f);
            host.Run("wait 3");
            Assert.True(FogDistance() < clearFog - 10f);

            // The zone switch, one more step: the zone goes off, and with no zone there is no weather at all.
            WeatherStation.Run(host, "look 110 0", "wait 0.3", "press E", "wait 0.6");
            Assert.False(zone.enabled);
            Assert.Contains("State: False", host.Run("screen"));
            Assert.Equal(0f, stats.EnvironmentTemperature);
            Assert.Equal(0f, Density());
            Assert.Contains("WIND ---", WeatherStation.ScreenText(screen));
        }

        // J49: in the shelter (a temperature area) the player feels its temperature, not the zone's.
        [Fact]
        public void InTheShelterThePlayerFeelsItsTemperature()
        {
            var host = TestHost.Boot("World");
            var stats = Player.LocalInstance.GetModule<PlayerStatsModule>();
            WeatherStation.Run(host, WeatherStation.WalkToShelter);
            Assert.Equal(WorldEnvironment.ShelterTemperature, stats.EnvironmentTemperature);
        }

        // J52: the world's intro timeline, played on awake, holds the player still with its player-lock clip while it plays,
        // then gives control back.
        [Fact]
        public void TheIntroCutsceneLocksThePlayerWhileItPlays()
        {
            var host = TestHost.Boot("World");
            var player = Player.LocalInstance;
            var director = Object.FindAnyObjectByType<PlayableDirector>();
            Vector3 start = player.transform.position;
            host.Run("hold W 0.15");
            Assert.Equal(PlayState.Playing, director.state);
            Assert.False(player.canControl);
            Assert.Equal(start.z, player.transform.position.z, 3);

            host.Run("wait 0.3");
            Assert.Equal(PlayState.Paused, director.state);
            Assert.True(player.canControl);
            host.Run("hold W 1");
            Assert.True(player.transform.position.z > start.z + 1f);
        }

        [Fact]
        public void TheClosestLocalZoneInRangeWinsOverTheGlobalOne()
        {
            TestHost.Boot();
            var made = new[]
            {
                Zone(-20, true),
                Zone(-40, false, new Vector3(100, 0, 0), 50),
                Zone(-60, false, new Vector3(130, 0, 0), 50),
            };
            try
            {
                Assert.Equal(-20f, World.GetTemperatureAt(Vector3.zero));
                // Height is ignored; of two zones in range the nearer wins.
                Assert.Equal(-40f, World.GetTemperatureAt(new Vector3(110, 500, 0)));
                Assert.Equal(-60f, World.GetTemperatureAt(new Vector3(170, 0, 0)));
                Assert.Equal(-20f, World.GetTemperatureAt(new Vector3(181, 0, 0)));
                // A disabled zone no longer takes part.
                Assert.Equal(-40f, World.GetTemperatureAt(new Vector3(60, 0, 0)));
                made[1].GetComponent<EnvironmentZone>().enabled = false;
                Assert.Equal(-20f, World.GetTemperatureAt(new Vector3(60, 0, 0)));
            }
            finally
            {
                foreach (var go in made) Object.DestroyImmediate(go);
            }
        }

        [Fact]
        public void InsideATemperatureAreaTheHighestAllowedPriorityReplacesTheZone()
        {
            TestHost.Boot();
            var made = new[]
            {
                Zone(-30, true),
                Area(5, 0, new Vector3(0, 0, 0)),
                Area(15, 1, new Vector3(4, 0, 0)),
            };
            try
            {
                // Boxes are 10 m: (-3,0,0) is only in the first, (3,0,0) in both, (20,0,0) in none.
                Assert.Equal(5f, World.GetTemperatureAt(new Vector3(-3, 0, 0)));
                Assert.Equal(15f, World.GetTemperatureAt(new Vector3(3, 0, 0)));
                Assert.Equal(5f, World.GetTemperatureAt(new Vector3(3, 0, 0), maxAreaPriority: 0));
                Assert.Equal(-30f, World.GetTemperatureAt(new Vector3(3, 0, 0), includeAreas: false));
                Assert.Equal(-30f, World.GetTemperatureAt(new Vector3(20, 0, 0)));
            }
            finally
            {
                foreach (var go in made) Object.DestroyImmediate(go);
            }
        }
    }
}
