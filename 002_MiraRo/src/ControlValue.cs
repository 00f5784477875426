/*
 * Holds a single float control reading that can be read three ways: as the raw float, as a rounded
 * int, or as a bool that is true at 0.5 and above. It also records which of those three kinds it
 * was built as. The implicit conversions from float, int and bool set that preferred kind.
 * Equality, hashing and ToString use only the float, so the preferred kind never affects
 * comparisons.
 */
using UnityEngine;

namespace MiraRo
{
    [System.Serializable]
    public struct ControlValue
    {
        float value;

        public float Analog
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public int Digital
        {
            get
            {
                // Mathf.RoundToInt rounds halves to the nearest even number, so 2.5 gives 2 and
                // 3.5 gives 4.
                return Mathf.RoundToInt(value);
            }
            set
            {
                this.value = value;
            }
        }

        public bool Bool
        {
            get
            {
                // The threshold is inclusive, so 0.5 reads as true and 0.49 as false.
                return value >= 0.5f;
            }
            set
            {
                this.value = value ? 1f : 0f;
            }
        }

        /// <summary>
        /// Only the constructor sets this field. The Analog, Digital and Bool setters change the
        /// reading but keep the original kind.
        /// </summary>
        ControlValueType preferredValueType;
        public ControlValueType PreferredValueType
        {
            get
            {
                return preferredValueType;
            }
        }

        public ControlValue(float value, ControlValueType preferredValueType)
        {
            this.value = value;
            this.preferredValueType = preferredValueType;
        }

        public static implicit operator ControlValue(float f)
        {
            return new ControlValue(f, ControlValueType.Analog);
        }

        public static implicit operator ControlValue(int i)
        {
            return new ControlValue(i, ControlValueType.Digital);
        }

        public static implicit operator ControlValue(bool b)
        {
            return new ControlValue(b ? 1 : 0, ControlValueType.Bool);
        }

        public static implicit operator float(ControlValue cv)
        {
            return cv.Analog;
        }

        public static implicit operator bool(ControlValue cv)
        {
            return cv.Bool;
        }

        /// <summary>
        /// Only the floats are compared, so the int 1 (Digital) equals true (Bool).
        /// </summary>
        public static bool operator == (ControlValue a, ControlValue b)
        {
            return a.value == b.value;
        }

        public static bool operator != (ControlValue a, ControlValue b)
        {
            return a.value != b.value;
        }

        public override bool Equals(object obj)
        {
            if(obj is ControlValue)
            {
                ControlValue cv = (ControlValue)obj;
                return (this == cv);
            }
            else
            {
                return false;
            }
        }

        public bool Equals(ControlValue other)
        {
            return value == other.value;
        }

        public override int GetHashCode()
        {
            // Hashing the float alone keeps the hash consistent with the value-only equality
            // above.
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
