/*
 * Builds the world scene's root object and fills it: the clock and sun first, then the player, the
 * vehicle, and the navigation, items and environment that are given the vehicle.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    /// <summary>
    /// Scene 1: the world, as the game's scene file would hold it.
    /// </summary>
    public static class WorldScene
    {
        public const string Name = "World";

        public static void Build()
        {
            var world = Object(Name);
            BuildClock(world.transform);
            WorldPlayer.Build(world.transform);
            // The vehicle must exist before the next three builders, since each is handed its root
            // object.
            var vehicle = WorldVehicle.Build(world.transform);
            WorldNavigation.Build(world.transform, vehicle);
            WorldItems.Build(world.transform, vehicle);
            WorldEnvironment.Build(world.transform, vehicle);
        }

        /// <summary>
        /// The world clock, the sun that follows it and a wall clock.
        /// </summary>
        private static void BuildClock(Transform world)
        {
            var time = Object("World Time", world);
            Add<WorldTimeController>(time);

            var sun = Object("Sun", world);
            var light = Add<Light>(sun, ("type", LightType.Directional));
            Add<HDAdditionalLightData>(sun);
            // The sun controller sits on the time object, not on the sun, and reaches the light
            // through its reference.
            Add<SunPositionController>(time, ("sunLight", light));

            var clock = Object("Clock", world, new Vector3(0, 2, 5));
            Add<Clock>(clock, ("hourHand", Object("Hour Hand", clock.transform).transform), ("minuteHand", Object("Minute Hand", clock.transform).transform));
        }
    }
}
