using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    /// <summary>
    /// Drives a stop and a go lamp from either a manual start value, a value provider's change
    /// events, or an exposed variable polled every tick.
    /// </summary>
    public class Semaphore : MonoBehaviour
    {
        public enum ControlMode { Manual, ValueProvider, ExposedVariable }
        [SerializeField]
        private ControlMode mode;

        [SerializeField, ShowIf(nameof(mode), ControlMode.ValueProvider)]
        private ValueProvider source;
        
        [SerializeField, ShowIf(nameof(mode), ControlMode.ExposedVariable)]
        private ExposedVarRef exposedVariableSource;
        
        [SerializeField, ShowIf(nameof(mode), ControlMode.ValueProvider, ControlMode.ExposedVariable)]
        private float threshold = 0.5f; 
        
        [SerializeField, ShowIf(nameof(mode), ControlMode.ValueProvider, ControlMode.ExposedVariable)]
        private bool invert;

        [SerializeField, ShowIf(nameof(mode), ControlMode.Manual)]
        private bool initialValue;

        public bool State { get; private set; }


        [Space(20)]
        [SerializeField]
        private Lamp stopLight;
        [SerializeField]
        private Lamp goLight; 

        /// <summary>
        /// The two lamps are always set to opposite states.
        /// </summary>
        public void SetState(bool state)
        {
            State = state;
            
            goLight.SetState(state);
            stopLight.SetState(!state);
        }

        private void Start()
        {
            // Only the value-provider mode subscribes to change events; reading once right away
            // sets the lamps before the first change arrives.
            if (mode == ControlMode.ValueProvider)
            {
                source.ValueChanged += OnValueChanged;
                OnValueChanged(source.ReadValue());
            }
            else
            {
                // The exposed-variable mode also starts from initialValue until the first tick
                // polls the real value.
                SetState(initialValue);
            }
            
            TickSystem.Tick += TickUpdate;
        }

        private void OnDestroy()
        {
            TickSystem.Tick -= TickUpdate;
            if (source)
                source.ValueChanged -= OnValueChanged;
        }

        private void TickUpdate()
        {
            if (mode == ControlMode.ExposedVariable)
            {
                var value = (float)exposedVariableSource.Get();
                // The threshold is inclusive: a value exactly equal to it counts as above.
                var gtThreshold = value >= threshold;

                if (invert) gtThreshold = !gtThreshold;
                
                // Lamps are only touched when the state actually flips, since this runs every
                // tick.
                if (State != gtThreshold) SetState(gtThreshold);
            }
        }

        private void OnValueChanged(ControlValue v)
        {
            var gtThreshold = (float)v >= threshold;
            if (invert) gtThreshold = !gtThreshold;
            
            SetState(gtThreshold);
        }
        
    }
}
