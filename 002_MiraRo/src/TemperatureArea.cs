/*
 * Keeps a static registry of enabled temperature areas. For a given point, it finds the containing
 * area with the highest priority that does not exceed a given cap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class TemperatureArea : AreaComponent
    {
        [SerializeField] private int priority;
        [Suffix("°C")] public float temperature;
        
        /// <summary>
        /// Areas join this list in OnEnable and leave it in OnDisable, so disabled areas are never
        /// searched.
        /// </summary>
        private static readonly List<TemperatureArea> allAreas = new();
        
        private void OnEnable() => allAreas.Add(this);
        private void OnDisable() => allAreas.Remove(this);
        
        /// <summary>
        /// For example, with areas of priority 1, 3 and 5 containing the point and a cap of 4, the
        /// result is the area with priority 3. No match gives null. Because the comparison is
        /// strict, a tie goes to the earlier area in the list.
        /// </summary>
        public static TemperatureArea GetAreaAtPoint(Vector3 point, int maxAreaPriority)
        {
            int highestPriority = int.MinValue;
            TemperatureArea area = null;
            
            foreach (TemperatureArea candidate in allAreas)
            {
                if (candidate.IsPointInside(point) && candidate.priority > highestPriority &&
                    candidate.priority <= maxAreaPriority)
                {
                    highestPriority = candidate.priority;
                    area = candidate;
                }
            }
            
            return area;
        }
    }
}
