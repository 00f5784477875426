/*
 * Sets a camera's field of view every frame to the default angle times a scale. The scale starts
 * at baseScale and passes through the ordered modifierChain, each modifier combining it with its
 * own value by its mode and blending by its weight. Other code finds modifiers by name and sets
 * their value or weight. Modifiers marked to reset revert their value after each use, so callers
 * must write it every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEssentials;

namespace MiraRo.Cameras
{
    [RequireComponent(typeof(Camera))]
    public class CameraFOVController : MonoBehaviour
    {
        [Range(1, 120)]
        public float defaultFOV = 75;
        [Range(0, 2)]
        public float baseScale = 1;

        public bool matchPlayerSettings = false;

        /// <summary>
        /// With matchPlayerSettings on, the inspector's defaultFOV is ignored and 75 is used.
        /// </summary>
        public float DefaultFOV => matchPlayerSettings ? 75 : defaultFOV;

        public List<FOVModifier> modifierChain = new List<FOVModifier>();

        private Camera cam;

        public float LastAppliedScale { get; private set; }

        private void Start()
        {
            cam = GetComponent<Camera>();
        }

        /// <summary>
        /// Inverse of the LateUpdate formula: with a default of 75, a target of 60 gives a scale of
        /// 0.8.
        /// </summary>
        public float GetFOVScaleForAngle(float targetFOVAngle)
        {
            return targetFOVAngle / DefaultFOV;
        }

        [System.Serializable]
        public class FOVModifier
        {
            [CharRestriction(CharRestrictionType.AsciiIdentifier)]
            public string name;
            public float value = 0;

            public Mode mode = Mode.Multiply;
            [Range(0, 1)]
            public float weight = 1;

            public bool resetEveryFrame = false;

            public enum Mode
            {
                Multiply,
                Add,
                Override,
                Min,
                Max,
            }

            public float Apply(float scale)
            {
                // A zero or negative weight returns the scale before the mode switch runs.
                if (weight <= 0f)
                {
                    return scale;
                }
                
                float finalScale;
                switch (mode)
                {
                    case Mode.Multiply: finalScale = scale * value; break;
                    case Mode.Add: finalScale = scale + value; break;
                    case Mode.Override: finalScale = value; break;
                    case Mode.Min: finalScale = Mathf.Min(scale, value); break;
                    case Mode.Max: finalScale = Mathf.Max(scale, value); break;
                    default: throw new System.NotImplementedException();
                }

                // Blends from the incoming scale toward the mode's result. For example, scale 1
                // with Multiply by 2 at weight 0.5 gives 1.5.
                return Mathf.Lerp(scale, finalScale, weight);
            }

            public float ApplyForFrame(float scale)
            {
                scale = Apply(scale);

                if (resetEveryFrame)
                {
                    // Add and Max revert to 0, Min to 999, and Multiply and Override to 1.
                    if (mode == Mode.Add || mode == Mode.Max)
                    {
                        value = 0;
                    }
                    else if (mode == Mode.Min)
                    {
                        value = 999;
                    }
                    else
                    {
                        value = 1;
                    }
                }

                return scale;
            }
        }

        public FOVModifier GetModifier(string modifierName, bool throwError = true)
        {
            // Linear search returns the first match, so a later modifier with the same name is
            // never found.
            for (int i = 0, n = modifierChain.Count; i < n; i++)
            {
                if (modifierChain[i].name == modifierName)
                {
                    return modifierChain[i];
                }
            }

            // Callers that pass false get null for a missing name and must check for it.
            if (!throwError)
            {
                return null;
            }

            throw new System.NullReferenceException(
                $"CameraFOVController '{name}' does not have a modifier with name '{modifierName}'.");
        }

        /// <summary>
        /// Uses the throwing lookup, so an unknown name raises an exception.
        /// </summary>
        public void SetModiferWeight(string modifierName, float weight)
        {
            GetModifier(modifierName).weight = weight;
        }

        public void SetFOVScaleModifier(string modifierName, float value)
        {
            GetModifier(modifierName).value = value;
        }

        private void LateUpdate()
        {
            float scale = baseScale;
            // Order matters: from 1, Add 0.2 then Multiply by 2 gives 2.4, while the reverse order
            // gives 2.2.
            foreach (var mod in modifierChain)
            {
                scale = mod.ApplyForFrame(scale);
            }

            cam.fieldOfView = DefaultFOV * scale;
            // Stores the scale alone, before it is multiplied by the default angle.
            LastAppliedScale = scale;
        }
    }
}
