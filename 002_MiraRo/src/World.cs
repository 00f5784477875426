/*
 * Static queries for environment values at a world position, based on the closest EnvironmentZone
 * in range and, for temperature, an optional TemperatureArea.
 */
using UnityEngine;

namespace MiraRo
{
    public static class World
    {
        public static float GetTemperatureAt(Vector3 position, bool includeAreas = true, int maxAreaPriority = int.MaxValue)
        {
            var zone = EnvironmentZone.GetClosestZoneInRange(position);

            float temperature = zone ? zone.Temperature : 0f;

            if (includeAreas)
            {
                var area = TemperatureArea.GetAreaAtPoint(position, maxAreaPriority);
                if (area)
                {
                    // A found area replaces the zone temperature outright rather than blending
                    // with it; with neither a zone nor an area the result is 0.
                    temperature = area.temperature;
                }
            }

            return temperature;
        }

        public static float GetReducedSignal(Vector3 position)
        {
            var zone = EnvironmentZone.GetClosestZoneInRange(position);
            if (!zone)
                return 0f;
            return zone.SignalReduction;
        }
    }
}
