/*
 * A two-position toggle control. Each interaction start flips the stored bool, notifies listeners,
 * rotates the lever transform to one end of its rotation range, and plays a small or medium on/off
 * sound. Writes from outside change the state and lever in the same way but play no sound.
 */
using System.Resources;
using FMODUnity;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class Switch : Control
    {
        public enum SoundType { None, Small, Medium }
        
        [SerializeField] private bool state;
        [SerializeField] private SoundType soundType = SoundType.Medium;

        [SerializeField] private Transform lever;
        [SerializeField] private Axis leverRotationAxis;
        [SerializeField] private FloatRange leverRotationRange;

        public bool State => state;

        public override string InteractionDescription => "Toggle";

        public override ControlValue ReadValue()
        {
            return state;
        }
        
        public override bool WriteValue(ControlValue v)
        {
            if (state != v)
            {
                state = v;
                NotifyValueChange(state);
                UpdateLeverPosition();
            }

            return true;
        }

        /// <summary>
        /// Aligns the lever with the serialized state when the component starts.
        /// </summary>
        private void Start()
        {
            UpdateLeverPosition();
        }

        protected override void OnInteractStart()
        {
            state = !state;
            NotifyValueChange(state);
            UpdateLeverPosition();

            // SoundType.None leaves the event null, so nothing plays.
            string soundEvent = null;
            if (soundType == SoundType.Small)
                soundEvent = state ? "event:/Shots/VHControlsSwitchSOn" : "event:/Shots/VHControlsSwitchSOff";
            else if(soundType == SoundType.Medium)
                soundEvent = state ? "event:/Shots/VHControlsSwitchMOn" : "event:/Shots/VHControlsSwitchMOff";
            
            if(soundEvent != null)
                 RuntimeManager.PlayOneShot(soundEvent, transform.position);
        }

        private void UpdateLeverPosition()
        {
            if (!lever)
                return;
            
            // Sets Euler angles along the chosen axis to the start of the range when off and to
            // its end when on.
            lever.localEulerAngles = leverRotationAxis.GetDirectionVector() *
                                     leverRotationRange.Lerp(state ? 1 : 0);
        }
        
        /// <summary>
        /// Keeps the lever pose in step with edits made in the Inspector.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            UpdateLeverPosition();
        }
    }
}
