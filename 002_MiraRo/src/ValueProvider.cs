/*
 * Base for components that hold one control value; subclasses read and write it and call
 * NotifyValueChange to raise ValueChanged.
 */
using System;
using UnityEngine;

namespace MiraRo
{
    public abstract class ValueProvider : MonoBehaviour, IVariableProvider
    {
        public abstract ControlValue ReadValue();
        public abstract bool WriteValue(ControlValue v);

        public event Action<ControlValue> ValueChanged;

        protected void NotifyValueChange(ControlValue newValue)
        {
            ValueChanged?.Invoke(newValue);
        }

        /// <summary>
        /// Exposes exactly one variable, index 0 named Value; any other index leaves value and id
        /// untouched.
        /// </summary>
        public void GetExposedVariable(int index, ref ControlValue value, ref string id)
        {
            if(index == 0)
            {
                id = "Value";
                value = ReadValue();
            }
        }
    }
}
