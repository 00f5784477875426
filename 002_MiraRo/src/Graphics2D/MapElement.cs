using System.Collections.Generic;
using UnityEngine;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Old-style map element: a scene object that draws itself onto the map. Enabled elements
    /// are listed in Instances, and the map draws those whose layer it shows.
    /// </summary>
    public abstract class MapElement : MonoBehaviour
    {
        private static readonly List<MapElement> instances = new();

        /// <summary>
        /// Enabled elements in the order they were enabled.
        /// </summary>
        public static IEnumerable<MapElement> Instances => instances;

        public MapElementLayerMask layer = MapElementLayerMask.Default;

        protected virtual void OnEnable()
        {
            instances.Add(this);
        }

        protected virtual void OnDisable()
        {
            instances.Remove(this);
        }

        public abstract void Draw(MapGraphicsCompositor compositor);
    }
}
