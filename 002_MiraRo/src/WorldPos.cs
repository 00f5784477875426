using System;
using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// A position in the world as the map sees it: x and z lie on the ground plane, which the map
    /// shows, and y is the height.
    /// </summary>
    [Serializable]
    public struct WorldPos
    {
        public float x;
        public float y;
        public float z;

        public WorldPos(Vector3 position)
        {
            x = position.x;
            y = position.y;
            z = position.z;
        }

        public static implicit operator WorldPos(Vector3 position) => new(position);

        /// <summary>
        /// Distance on the ground plane, ignoring height, as measured on the map. For example
        /// (0,0,0) and (30,50,40) are 50 apart.
        /// </summary>
        public static float Distance(WorldPos a, WorldPos b) => Vector2.Distance(a.ToVector2(), b.ToVector2());

        /// <summary>
        /// The map position: world x and z.
        /// </summary>
        public Vector2 ToVector2() => new(x, z);
    }
}
