// Stand-in for UnityEssentials' FloatRange and IntRange value types.
using System;
using UnityEngine;

namespace UnityEssentials
{
    [Serializable]
    public struct FloatRange
    {
        public float min;
        public float max;

        public FloatRange(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        public float Center => (min + max) * 0.5f;
        public float Range => max - min;

        public float Lerp(float t) => Mathf.Lerp(min, max, t);
        public float LerpUnclamped(float t) => min + (max - min) * t;
        /// 0 at min, 1 at max, clamped; works for min > max too.
        public float InverseLerp(float value) => Mathf.InverseLerp(min, max, value);
        public float ClampValue(float value) => Mathf.Clamp(value, Mathf.Min(min, max), Mathf.Max(min, max));
        public Vector2 ToVector2() => new Vector2(min, max);
    }

    [Serializable]
    public struct IntRange
    {
        public int min;
        public int max;

        public IntRange(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        /// A random value from min to max, both included.
        public int Random() => UnityEngine.Random.Range(min, max + 1);
    }
}
