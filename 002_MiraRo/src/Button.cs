/*
 * Drives a pressable button: interaction start and end set the pushed state, raise the
 * value-change notification and the Pressed or Released event, and play a press or release sound.
 * Every frame Update animates the button transform toward its idle or pressed position and
 * accumulates how long it has been held. The hold time also spaces the release sound after the
 * press sound. External writes are rejected, so the value changes only through interaction.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEssentials;

namespace MiraRo
{
    public class Button : Control
    {
        [Header("Button States")]
        [SerializeField]
        private Transform button;

        [SerializeField]
        private Axis buttonAxis = Axis.Z;
        /// <summary>
        /// Shared by the animation, the hold timer and ReadValue; the State setter changes it
        /// without notifications or sounds.
        /// </summary>
        private bool pushState;

        [Header("Button Movement")]
        [Tooltip("The position of the button when it is in its idle state")]
        [SerializeField]
        private float positionIdle;

        [Tooltip("The position of the button when it is in its pressed state")]
        [SerializeField]
        private float positionPressed;
        /// <summary>
        /// Normalised animation progress from 0 (idle) to 1 (pressed), which is fed through the
        /// active curve.
        /// </summary>
        private float visualPosition;

        [Tooltip("How long it takes to move the button")]
        [SerializeField]
        private float animationDuration = 0.25f;
        [FormerlySerializedAs("moveUpCurve")]
        [SerializeField]
        [CurveUsage(0, 0, 1, 1)]
        private AnimationCurve pressCurve;
        [FormerlySerializedAs("moveDownCurve")]
        [SerializeField]
        [CurveUsage(0, 0, 1, 1)]
        private AnimationCurve releaseCurve;

        [Header("Sound")]
        [SerializeField]
        private ButtonSoundType soundType = ButtonSoundType.Medium;
        
        public bool State
        {
            get => pushState;
            set => pushState = value;
        }
        /// <summary>
        /// Reset to zero on the first frame the button is not pushed, so during OnInteractEnd it
        /// still holds the duration of the press just ended.
        /// </summary>
        public float HoldTime { get; private set; }
        public override string InteractionDescription => "Press";
        public override bool SerializationEnabled => false;
        
        public event System.Action Pressed;
        public event System.Action Released;

        public override ControlValue ReadValue()
        {
            return pushState;
        }

        /// <summary>
        /// Always refuses external writes and returns false.
        /// </summary>
        public override bool WriteValue(ControlValue v)
        {
            return false;
        }
        
        private void Update()
        {
            MoveButton();
            
            if (pushState)
            {
                HoldTime += Time.deltaTime;
            } else HoldTime = 0f;
        }

        protected override void OnInteractStart()
        {
            pushState = true;
            NotifyValueChange(true);
            Pressed?.Invoke();
            PlaySound(true);
        }

        protected override void OnInteractEnd()
        { 
            pushState = false;
            NotifyValueChange(false);
            Released?.Invoke();
                        
            // Keeps the release sound at least 0.1 s after the press sound: a 0.03 s tap delays it
            // by 0.07 s, while longer holds play it at once.
            if (HoldTime < 0.1f)
            {
                this.InvokeDelayed(Delay.Seconds(0.1f - HoldTime), () => PlaySound(false)); 
            }
            else PlaySound(false);
        }


        private void MoveButton()
        {
            // Both endpoints come from the current local position via SetAxis on buttonAxis, with
            // the idle and pressed values for that axis.
            var idlePos = button.transform.localPosition.SetAxis(buttonAxis, positionIdle); 
            var pressedPos = button.transform.localPosition.SetAxis(buttonAxis, positionPressed);
            // The curve follows the current state, so releasing part-way evaluates the release
            // curve from wherever the progress currently is.
            var curveSource = pushState ? pressCurve : releaseCurve;
            
            // Progress moves at 1/animationDuration per second: with 0.25 it crosses 0 to 1 in
            // 0.25 s. The 0.01 floor avoids dividing by zero.
            visualPosition = Mathf.MoveTowards(visualPosition, pushState ? 1 : 0, Time.deltaTime / Mathf.Max(animationDuration, 0.01f));
            button.localPosition = Vector3.Lerp(idlePos, pressedPos, curveSource.Evaluate(visualPosition));
        }

        private void PlaySound(bool state)
        {
            var soundRef = soundType.GetSoundEvent(state);
            // The press or release sound plays only if the sound type yields an event for that
            // state.
            if(soundRef is not null) RuntimeManager.PlayOneShot(soundRef, transform.position);
        }
        
    }
}
