using MiraRo.Host.Scenes;
using UnityEngine;
using Xunit;

namespace MiraRo.Tests
{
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
