/*
 * Holds a persistent on/off state driven by three groups of buttons (toggle, force on, force off)
 * and mirrors it on two groups of lamps. Start subscribes to every assigned button's Pressed
 * event. Each handler routes through TryWriteValue, which ignores presses while the control is not
 * operational. WriteValue stores the state, notifies listeners and refreshes the lamps.
 */
using FMODUnity;
using MiraRo.Serialization;
using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// Null entries in the button and lamp arrays are skipped everywhere.
    /// </summary>
    public class ButtonToggle : ValueProvider, ISerializable
    {
        [Header("Control Buttons")]
        [SerializeField]
        [Tooltip("Buttons to use that toggle the state between on and off when pressed.")]
        private Button[] toggleButtons = System.Array.Empty<Button>();
        [SerializeField]
        [Tooltip("Buttons to use that set the state to on when pressed.")]
        private Button[] onButtons = System.Array.Empty<Button>();
        [SerializeField]
        [Tooltip("Buttons to use that set the state to off when pressed.")]
        private Button[] offButtons = System.Array.Empty<Button>();

        [Header("Lamps")]
        [SerializeField]
        [Tooltip("Lamps to illuminate when the state is on.")]
        private Lamp[] onLamps = System.Array.Empty<Lamp>();
        [SerializeField]
        [Tooltip("Lamps to illuminate when the state is off.")]
        private Lamp[] offLamps = System.Array.Empty<Lamp>();
        
        /// <summary>
        /// Marked Persistent, and it keeps its value even while non-operational; only the lamps go
        /// dark.
        /// </summary>
        [SerializeField, Persistent]
        private bool state;
        [SerializeField, Persistent]
        private bool operational = true;

        public enum ToggleMode
        {
            SingleButton,
            TwoButtons
        }

        private void Start()
        {
            foreach (var button in toggleButtons)
            {
                if(button) button.Pressed += OnToggleButtonPressed;
            }
            
            foreach (var button in onButtons)
            {
                if(button) button.Pressed += OnOnButtonPressed;
            }
            
            foreach (var button in offButtons)
            {
                if(button) button.Pressed += OnOffButtonPressed;
            }
            
            // Sets the lamps from the serialized state before any press happens.
            UpdateLampStates();
        }

        private void OnToggleButtonPressed()
        {
            // Flips the current value, so repeated presses alternate on and off.
            TryWriteValue(!state);
        }
        private void OnOnButtonPressed()
        {
            TryWriteValue(true);
        }

        private void OnOffButtonPressed()
        {
            TryWriteValue(false);
        }

        public override ControlValue ReadValue()
        {
            return state;
        }

        /// <summary>
        /// When not operational a press changes nothing but still refreshes the lamps, which keeps
        /// them all dark.
        /// </summary>
        private void TryWriteValue(bool value)
        {
            if (!operational)
            {
                UpdateLampStates();
                return;
            }
            
            WriteValue(value);
        }
        
        /// <summary>
        /// Unlike button presses, direct writes skip the operational check and always succeed,
        /// returning true.
        /// </summary>
        public override bool WriteValue(ControlValue v)
        {
            state = v;
            NotifyValueChange(v);
            UpdateLampStates();
            return true;
        }

        /// <summary>
        /// On lamps light for state &amp;&amp; operational and off lamps for !state &amp;&amp;
        /// operational, so at most one group is lit and neither is while non-operational.
        /// </summary>
        private void UpdateLampStates()
        {
            foreach (var lamp in onLamps)
            {
                if(lamp) lamp.SetState(state && operational);
            }
            
            foreach (var lamp in offLamps)
            {
                if(lamp) lamp.SetState(!state && operational);
            }
        }

        public void Save(DataContainer data)
        {
        
        }

        public void Load(DataContainer data)
        {
        
        }
    }
}
