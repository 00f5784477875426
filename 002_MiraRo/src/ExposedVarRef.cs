/*
 * Reads one variable that an IVariableProvider exposes, chosen by index. The provider sits in a
 * serialized object reference so it can be set in the Inspector.
 */
using System;
using UnityEngine;
using UnityEssentials;
using Object = UnityEngine.Object;

namespace MiraRo
{
    [Serializable]
    public class ExposedVarRef
    {
        [SerializeField] internal ObjectReference<IVariableProvider> target;
        [SerializeField] internal int variableIndex = 0;
        
        public IVariableProvider Provider => target.Value;

        public ControlValue Get()
        {
            if (Provider == null)
                return 0;

            ControlValue value = default;
            string id = "";
            Provider.GetExposedVariable(variableIndex, ref value, ref id);
            return value;
        }
        
        /// <summary>
        /// Leaves id null when there is no provider or the provider does not name this index, so
        /// callers can tell a missing variable from a zero value.
        /// </summary>
        public void Get(out ControlValue value, out string id)
        {
            value = default;
            id = null;
            if (Provider == null)
                return;

            Provider.GetExposedVariable(variableIndex, ref value, ref id);
        }
    }
}
