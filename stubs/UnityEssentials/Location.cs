// Stand-in for UnityEssentials' Location (a position and rotation pose).
using System;
using UnityEngine;

namespace UnityEssentials
{
    [Serializable]
    public struct Location
    {
        public Vector3 position;
        public Quaternion rotation;

        public Location(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Matrix4x4 ToMatrix() => Matrix4x4.TRS(position, rotation, Vector3.one);
    }
}
