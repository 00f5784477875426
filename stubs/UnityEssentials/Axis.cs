// Stand-in for UnityEssentials' Axis and AxisDirection enums and their vector helpers.
using UnityEngine;

namespace UnityEssentials
{
    public enum Axis { X, Y, Z }

    public enum AxisDirection
    {
        Positive_X,
        Negative_X,
        Positive_Y,
        Negative_Y,
        Positive_Z,
        Negative_Z,
        Y = Positive_Y,
        Z = Positive_Z,
        ZPos = Positive_Z,
        ZNeg = Negative_Z,
    }

    public static class AxisExtensions
    {
        public static Vector3 GetDirectionVector(this Axis axis)
        {
            switch (axis)
            {
                case Axis.X: return Vector3.right;
                case Axis.Y: return Vector3.up;
                default: return Vector3.forward;
            }
        }

        public static Vector3 GetDirectionVector(this AxisDirection direction)
        {
            switch (direction)
            {
                case AxisDirection.Positive_X: return Vector3.right;
                case AxisDirection.Negative_X: return Vector3.left;
                case AxisDirection.Positive_Y: return Vector3.up;
                case AxisDirection.Negative_Y: return Vector3.down;
                case AxisDirection.Positive_Z: return Vector3.forward;
                default: return Vector3.back;
            }
        }

        /// A copy of the vector with the given component replaced.
        public static Vector3 SetAxis(this Vector3 v, Axis axis, float value)
        {
            v[(int)axis] = value;
            return v;
        }
    }
}
