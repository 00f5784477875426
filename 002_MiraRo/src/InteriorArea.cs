/*
 * Area volume tagged with an interior type and a snow-particle flag, kept in a static list of
 * enabled instances so callers can find which areas contain a world point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiraRo
{
    public class InteriorArea : AreaComponent
    {
        public static List<InteriorArea> Instances { get; private set; } = new();

        [SerializeField]
        private InteriorType type;
        [SerializeField]
        private bool stopSnowParticles = true;
        public InteriorType Type => type;
        public bool StopSnowParticles => stopSnowParticles;

        public static InteriorArea GetAreaAtPoint(Vector3 point)
        {
            // Returns the first match in enable order; any overlapping areas after it are ignored.
            foreach (var area in Instances)
                if (area.IsPointInside(point))
                    return area;
            return null;
        }

        /// <summary>
        /// Runs lazily as the caller enumerates, so areas enabled or disabled during that loop
        /// change the list being walked.
        /// </summary>
        public static IEnumerable<InteriorArea> GetAreasAtPoint(Vector3 point)
        {
            foreach (var area in Instances)
                if (area.IsPointInside(point))
                    yield return area;
        }

        private void OnEnable()
        {
            Instances.Add(this);
        }

        private void OnDisable()
        {
            Instances.Remove(this);
        }

        public enum InteriorType
        {
            None, Vehicle, Checkpoint
        }
    }
}
