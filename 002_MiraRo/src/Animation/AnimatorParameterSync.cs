/*
 * Copies one Animator parameter from a source Animator to a target Animator, reading it under one
 * name and writing it under another. The enum picks whether it is handled as a bool, float or
 * integer, so a serialized array of these entries can mirror chosen parameters between two
 * controllers.
 */
using System;
using UnityEngine;

namespace MiraRo.Animation
{
    [Serializable]
    public class AnimatorParameterSync
    {
        public string sourceParameterName;
        public string targetParameterName;
        public ParameterType parameterType;

        public enum ParameterType
        {
            Bool,
            Float,
            Int
        }

        public void Apply(Animator source, Animator target)
        {
            // Unity's object truthiness is used, so a destroyed Animator also logs an error and
            // nothing is copied.
            if (!source) { Debug.LogError("Source Animator is null."); return; }
            if (!target) { Debug.LogError("Target Animator is null."); return; }

            // There is no default case, so an enum value outside the three members copies nothing.
            switch (parameterType)
            {
                case ParameterType.Bool:
                    target.SetBool(targetParameterName, source.GetBool(sourceParameterName));
                    break;
                case ParameterType.Float:
                    target.SetFloat(targetParameterName, source.GetFloat(sourceParameterName));
                    break;
                case ParameterType.Int:
                    target.SetInteger(targetParameterName, source.GetInteger(sourceParameterName));
                    break;
            }
        }
    }
}
