/*
 * Lets a component take one value from a source picked in the Inspector: a member reached by a
 * component member path, a fixed constant, a ValueProvider, or an exposed variable. Exists, Get,
 * GetAsFloat and GetAsBool switch on the chosen type, and the typed getters return null where no
 * source is set. SetValue writes only to the ValueProvider and Constant kinds.
 */
using System;
using MiraRo.Reflection;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    [Serializable]
    public class ValueRef
    {
        [SerializeField] public ValueRefType type = ValueRefType.Variable;
        [SerializeField, ShowIf(nameof(type), ValueRefType.Variable)] public ComponentMemberPath valueSource;
        /// <summary>
        /// FormerlySerializedAs lets data saved under the field name value load into constantValue.
        /// </summary>
        [SerializeField, ShowIf(nameof(type), ValueRefType.Constant)]
        [UnityEngine.Serialization.FormerlySerializedAs("value")] 
        public float constantValue = 1;
        [SerializeField, ShowIf(nameof(type), ValueRefType.ValueProvider)] public ValueProvider valueProvider;
        [SerializeField, ShowIf(nameof(type), ValueRefType.ExposedVariable)] public ExposedVarRef exposedVariable;
        
        public bool Exists()
        {
            switch (type)
            {
                case ValueRefType.None:
                    return false;
                case ValueRefType.Variable:
                    return valueSource.RootObject != null && valueSource.HasPathString;
                case ValueRefType.Constant:
                    return true;
                case ValueRefType.ValueProvider:
                    return valueProvider != null;
                case ValueRefType.ExposedVariable:
                    // An exposed variable is present when its provider names it, whatever its
                    // value.
                    exposedVariable.Get(out _, out string id);
                    return id != null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Returns the source value boxed as object: a ValueProvider or exposed variable yields a
        /// ControlValue, and a constant yields a float.
        /// </summary>
        public object Get()
        {
            switch (type)
            {
                case ValueRefType.None:
                    return null;
                case ValueRefType.Variable:
                    return valueSource.GetValue();
                case ValueRefType.Constant:
                    return constantValue;
                case ValueRefType.ValueProvider:
                    if (!valueProvider)
                        return null;
                    return valueProvider.ReadValue();
                case ValueRefType.ExposedVariable:
                    return exposedVariable.Get();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        public float? GetAsFloat()
        {
            switch (type)
            {
                case ValueRefType.None:
                    return null;
                case ValueRefType.Variable:
                    // Member values go through ReadAsFloat, so int and bool members are converted
                    // as well as float ones.
                    return ReadAsFloat(valueSource);
                case ValueRefType.Constant:
                    return constantValue;
                case ValueRefType.ValueProvider:
                    if (!valueProvider)
                        return null;
                    return valueProvider.ReadValue().Analog;
                // An exposed variable with no provider reads as 0 rather than null, because
                // ExposedVarRef.Get returns 0 in that case.
                case ValueRefType.ExposedVariable:
                    return exposedVariable.Get().Analog;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The OrDefault helpers turn a null result, such as from None or a missing provider, into
        /// the given default.
        /// </summary>
        public float GetAsFloatOrDefault(float defaultValue = 0)
        {
            return GetAsFloat() ?? defaultValue;
        }

        public bool? GetAsBool()
        {
            switch (type)
            {
                case ValueRefType.None:
                    return null;
                case ValueRefType.Variable:
                    // The member value is unboxed directly, so it must hold a bool; other types
                    // fail the cast.
                    return (bool)valueSource.GetValue();
                case ValueRefType.Constant:
                    // Constants at or above 0.5 count as true: 0.5 gives true and 0.49 gives
                    // false.
                    return constantValue >= 0.5f;
                case ValueRefType.ValueProvider:
                    if (!valueProvider)
                        return null;
                    return valueProvider.ReadValue().Bool;
                case ValueRefType.ExposedVariable:
                    return exposedVariable.Get().Bool;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        public bool GetAsBoolOrDefault(bool defaultValue)
        {
            return GetAsBool() ?? defaultValue;
        }
        
        /// <summary>
        /// A null member value reads as 0; float, int and bool are converted, bool as 1 or 0, and
        /// any other type throws InvalidCastException.
        /// </summary>
        private static float ReadAsFloat(ComponentMemberPath source)
        {
            object value = source.GetValue();
            if (value == null) return 0f;
            
            switch (value)
            {
                case float f:
                    return f;
                case int m:
                    return m;
                case bool b:
                    return b ? 1f : 0f;
                default:
                    throw new InvalidCastException();
            }
        }

        /// <summary>
        /// Draws an arrow from source to the referenced object only for the Variable and
        /// ValueProvider kinds; the other kinds have no object to point at.
        /// </summary>
        public void DrawConnectionGizmos(Transform source)
        {
            if (type == ValueRefType.Variable && valueSource.RootObject)
            {
                ExtraGizmos.DrawArrowBetween(source.position, valueSource.RootObject.transform.position, null, false);
            }
            else if(type == ValueRefType.ValueProvider && valueProvider)
            {
                ExtraGizmos.DrawArrowBetween(source.position, valueProvider.transform.position, null, false);
            }
        }
        
        /// <summary>
        /// Writes go to the provider's WriteValue or replace the constant; for the other kinds
        /// nothing is written and a warning is logged.
        /// </summary>
        public void SetValue(ControlValue value)
        {
            if (type == ValueRefType.ValueProvider)
            {
                valueProvider.WriteValue(value);
            }
            else if (type == ValueRefType.Constant)
            {
                constantValue = value;
            }
            else
            {
                Debug.LogWarning($"Could not write value to {nameof(ValueRef)}. " +
                                 $"Value reference type must be {nameof(ValueRefType.ValueProvider)} or {nameof(ValueRefType.Constant)}.");
            }
        }
    }
}
