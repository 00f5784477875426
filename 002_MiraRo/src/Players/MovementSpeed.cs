/*
 * Holds separate speeds for moving forward, sideways and backwards, and turns a two-axis move
 * input into a velocity. Conversions to and from Vector3, ToString and the indexer map forward,
 * sideways and backwards to X, Y and Z in that order. That is not the spatial layout
 * GetVelocityFromInput produces, where sideways is X and forward is Z.
 */
using System;
using UnityEngine;

namespace MiraRo.Players
{
    [Serializable]
    public struct MovementSpeed
    {
        public float forward;
        public float sideways;
        public float backwards;

        public static readonly MovementSpeed zero = new(0, 0, 0);

        public MovementSpeed(float f, float s, float b)
        {
            forward = f;
            sideways = s;
            backwards = b;
        }
        public MovementSpeed(Vector3 src)
        {
            forward = src.x;
            sideways = src.y;
            backwards = src.z;
        }

        public float this[int index]
        {
            get
            {
                // Properties assumed to be in order [X, Y, Z]
                if (index == 0)
                    return forward;
                if (index == 1)
                    return sideways;
                if (index == 2)
                    return backwards;

                throw new IndexOutOfRangeException();
            }
            set
            {
                if (index == 0)
                    forward = value;
                else if (index == 1)
                    sideways = value;
                else if (index == 2)
                    backwards = value;
                else
                    throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// input.x scales sideways, and input.y picks forward or backwards by its sign, so
        /// backwards is stored as a positive speed. Speeds (5, 3, 2) with input (0.5, -1) give
        /// (1.5, 0, -2) in local space. The result is rotated into world space when a transform is
        /// given; TransformDirection ignores the transform's scale.
        /// </summary>
        public Vector3 GetVelocityFromInput(Vector2 input, Transform transform)
        {
            float s = input.x * sideways;
            float f = input.y * (input.y >= 0 ? forward : backwards);
            var v = new Vector3(s, 0f, f);

            if (transform)
                v = transform.TransformDirection(v);

            return v;
        }

        public static implicit operator Vector3(MovementSpeed speed) => new(speed.forward, speed.sideways, speed.backwards);
        public static implicit operator MovementSpeed(Vector3 vec) => new(vec.x, vec.y, vec.z);
        /// <summary>
        /// Min and Max compare each component separately, so the result can mix values from both
        /// arguments.
        /// </summary>
        public static MovementSpeed operator *(MovementSpeed a, float b) => new(a.forward * b, a.sideways * b, a.backwards * b);
        public static MovementSpeed Min(MovementSpeed a, MovementSpeed b) => new(Mathf.Min(a.forward, b.forward), Mathf.Min(a.sideways, b.sideways), Mathf.Min(a.backwards, b.backwards));
        public static MovementSpeed Max(MovementSpeed a, MovementSpeed b) => new(Mathf.Max(a.forward, b.forward), Mathf.Max(a.sideways, b.sideways), Mathf.Max(a.backwards, b.backwards));

        public override string ToString() => new Vector3(forward, sideways, backwards).ToString();
    }
}
