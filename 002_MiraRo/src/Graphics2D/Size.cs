using System;
using UnityEngine;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// A length for 2D graphics, in one of three units: normalized screen size, pixels of the
    /// compositor's reference resolution, or world units (metres) on a map.
    /// </summary>
    [Serializable]
    public struct Size : IEquatable<Size>
    {
        public enum Unit
        {
            Normalized,
            Pixels,
            Units
        }

        [SerializeField] private float value;
        [SerializeField] private Unit unit;

        public Size(float value, Unit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        /// <summary>
        /// A fraction of the screen, where 1 spans the whole texture.
        /// </summary>
        public static Size Normalized(float value) => new(value, Unit.Normalized);

        /// <summary>
        /// Pixels of the reference resolution, for example 8 px at 512 is 0.015625 normalized.
        /// </summary>
        public static Size Pixels(float value) => new(value, Unit.Pixels);

        /// <summary>
        /// World units on a map. At range 200 the screen spans 400 m, so 100 m is 0.25
        /// normalized.
        /// </summary>
        public static Size Units(float value) => new(value, Unit.Units);

        /// <summary>
        /// Converts to normalized screen size. Units need a map compositor for its range;
        /// elsewhere they are taken as normalized.
        /// </summary>
        public float GetNormalized(Compositor compositor)
        {
            switch (unit)
            {
                case Unit.Pixels:
                    return value / compositor.referenceResolution;
                case Unit.Units:
                    if (compositor is MapGraphicsCompositor mapCompositor)
                        return value / (2f * mapCompositor.range);
                    return value;
                default:
                    return value;
            }
        }

        public bool Equals(Size other) => value == other.value && unit == other.unit;

        public override bool Equals(object obj) => obj is Size other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(value, unit);

        public static bool operator ==(Size a, Size b) => a.Equals(b);

        public static bool operator !=(Size a, Size b) => !a.Equals(b);
    }
}
