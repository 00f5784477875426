// Stand-in for UnityEssentials' serializable optional values (NullableValue<T> and its Nullable* types).
using System;
using UnityEngine;

namespace UnityEssentials
{
    [Serializable]
    public abstract class NullableValue
    {
        /// The value boxed, or null when there is none.
        public abstract object ValueObject { get; }

        protected abstract void SetValueObject(object value);

        /// Wraps a value (or null) in a NullableValue<underlying>.
        public static NullableValue CreateInstance(Type underlying, object value)
        {
            var instance = (NullableValue)Activator.CreateInstance(typeof(NullableValue<>).MakeGenericType(underlying));
            instance.SetValueObject(value);
            return instance;
        }
    }

    [Serializable]
    public class NullableValue<T> : NullableValue where T : struct
    {
        [SerializeField] private bool hasValue;
        public T backingValue;

        public NullableValue() { }
        public NullableValue(T value) : this(true, value) { }
        public NullableValue(bool hasValue, T value)
        {
            this.hasValue = hasValue;
            backingValue = value;
        }

        public bool HasValue
        {
            get => hasValue;
            set => hasValue = value;
        }

        /// Setting the value also marks it as present.
        public T Value
        {
            get => backingValue;
            set
            {
                backingValue = value;
                hasValue = true;
            }
        }

        public T? Nullable
        {
            get => hasValue ? backingValue : (T?)null;
            set
            {
                hasValue = value.HasValue;
                if (value.HasValue) backingValue = value.Value;
            }
        }

        public T GetOrFallback(T fallback) => hasValue ? backingValue : fallback;

        public override object ValueObject => hasValue ? backingValue : null;

        protected override void SetValueObject(object value)
        {
            hasValue = value != null;
            backingValue = value != null ? (T)value : default;
        }


        public static implicit operator bool(NullableValue<T> v) => v != null && v.hasValue;
        public static implicit operator T?(NullableValue<T> v) => v != null && v.hasValue ? v.backingValue : (T?)null;
    }

    [Serializable]
    public class NullableFloat : NullableValue<float>
    {
        public NullableFloat() { }
        public NullableFloat(float value) : base(value) { }
        public NullableFloat(bool hasValue, float value) : base(hasValue, value) { }
    }

    [Serializable]
    public class NullableInt : NullableValue<int>
    {
        public NullableInt() { }
        public NullableInt(int value) : base(value) { }
        public NullableInt(bool hasValue, int value) : base(hasValue, value) { }
    }

    [Serializable]
    public class NullableBool : NullableValue<bool>
    {
        public NullableBool() { }
        public NullableBool(bool value) : base(value) { }
        public NullableBool(bool hasValue, bool value) : base(hasValue, value) { }
        public static implicit operator NullableBool(bool value) => new NullableBool(value);
    }

    [Serializable]
    public class NullableVector3 : NullableValue<Vector3>
    {
        public NullableVector3() { }
        public NullableVector3(Vector3 value) : base(value) { }
        public NullableVector3(bool hasValue, Vector3 value) : base(hasValue, value) { }
    }

    [Serializable]
    public class NullableColor : NullableValue<Color>
    {
        public NullableColor() { }
        public NullableColor(Color value) : base(value) { }
        public NullableColor(bool hasValue, Color value) : base(hasValue, value) { }
    }

    [Serializable]
    public class NullableEnum<T> : NullableValue<T> where T : struct, Enum
    {
        public NullableEnum() { }
        public NullableEnum(T value) : base(value) { }
        public NullableEnum(bool hasValue, T value) : base(hasValue, value) { }
    }
}
