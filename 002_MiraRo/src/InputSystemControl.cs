/*
 * Reads a float from a configured input action each frame, in edit mode as well as play mode. The
 * raw value goes through a remapping curve and is clamped to 0..1. Listeners are notified only
 * when the remapped value changes. External writes are rejected.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEssentials;

namespace MiraRo
{
    [ExecuteAlways]
    public class InputSystemControl : ValueProvider
    {
        [SerializeField]
        private InputAction action;
        
        [SerializeField, CurveUsage(-1, 0, 1, 1)]
        private AnimationCurve remappingCurve = AnimationCurve.Linear(0, 0, 1, 1);

        
        [ShowInInspector]
        private float rawValue { get; set; }

        [ShowInInspector]
        private float remappedValue { get; set; }

        [SerializeField]
        private PropertyView _view;
        
        private void Update()
        {
            // Enables the action on demand, so no separate setup call is needed before reading.
            if (!action.enabled) action.Enable();

            rawValue = action?.ReadValue<float>() ?? 0;
            var previousRemapped = remappedValue;
            // Whatever the curve returns, the published value stays within 0..1.
            remappedValue = Mathf.Clamp01(remappingCurve.Evaluate(rawValue));

            if (remappedValue != previousRemapped)
            {
                NotifyValueChange(remappedValue);
            }
        }
        public override ControlValue ReadValue()
        {
            return remappedValue;
        }
        public override bool WriteValue(ControlValue v)
        {
            return false;
        }
    }
}
