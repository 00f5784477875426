/*
 * A lever with two to five discrete positions, numbered from 0. While the lever is held, look
 * input projected onto the drag axis adds up in dragProgress, and each full unit in either
 * direction moves it one step through SetState. SetState clamps the index, notifies listeners, and
 * tweens the handle to the new pose with a step sound. Writes from outside take the Digital part
 * of the value and follow the same path.
 */
using System;
using FMODUnity;
using SimpleTween;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class SteppedLever : Control
    {
        [SerializeField, IntPopupRange(2, 5)] private int stateCount = 3;
        
        /// <summary>
        /// Current position index; the Inspector allows up to 4, and SetState clamps it to
        /// stateCount - 1.
        /// </summary>
        [SerializeField, Range(0, 4)] private int state;
        
        [Header("Interaction")]
        [SerializeField, Range(0, 5)] private float dragSensitivity = 1;
        [SerializeField] private AxisDirection dragDirection = AxisDirection.Negative_Z;
        [SerializeField] private AllowedCameraAxes allowedCameraAxes;
        
        [Header("Visual")]
        [SerializeField] private Transform handle;
        [SerializeField, ShowIf(nameof(moveRotation))] private Axis handleAxis;
        [SerializeField] private bool moveRotation = true;
        [SerializeField] private FloatRange rotationRange = new(-45, 45);
        [SerializeField] private bool movePosition = false;
        [SerializeField, ShowIf(nameof(movePosition))] Vector3 minHandlePosition = Vector3.zero;
        [SerializeField, ShowIf(nameof(movePosition))] private Vector3 maxHandlePosition = Vector3.zero;
        /// <summary>
        /// Extra distance along the handle's up axis that is added once the handle reaches a
        /// position.
        /// </summary>
        [SerializeField, ShowIf(nameof(movePosition))] private float snappedPositionOffset;
        
        [SerializeField] private float tweenDuration = 0.25f;
        [SerializeField] private EaseType tweenEase = EaseType.EaseInOut;
        
        [SerializeField] private DetentSoundType stepSoundType = DetentSoundType.Default;

        public bool IsBeingDragged { get; private set; }

        public int MaxState => stateCount - 1;

        public override ControlValue ReadValue()
        {
            return state;
        }
        
        public override bool WriteValue(ControlValue v)
        {
            if (state != v.Digital)
                SetState(v.Digital);
            
            return true;
        }

        /// <summary>
        /// Removes from all interaction flags the look axes that allowedCameraAxes does not permit
        /// while held.
        /// </summary>
        public override Players.PlayerInteractionFlags HoldInteractionFlags
        {
            get
            {
                switch (allowedCameraAxes)
                {
                    case AllowedCameraAxes.None:
                        return Players.PlayerInteractionFlags.All & ~Players.PlayerInteractionFlags.Look;
                    case AllowedCameraAxes.Horizontal:
                        return Players.PlayerInteractionFlags.All & ~Players.PlayerInteractionFlags.LookVertical;
                    case AllowedCameraAxes.Vertical:
                        return Players.PlayerInteractionFlags.All & ~Players.PlayerInteractionFlags.LookHorizontal;
                    default:
                        return Players.PlayerInteractionFlags.All;
                }
            }
        }
        /// <summary>
        /// Starting a hold clears leftover progress, so each grab begins from zero.
        /// </summary>
        protected override void OnInteractStart()
        {
            IsBeingDragged = true;
            dragProgress = 0;
        }
        
        protected override void OnInteractEnd()
        {
            IsBeingDragged = false;
        }

        private float dragProgress;
        
        private void Update()
        {
            if (IsBeingDragged)
            {
                Vector2 lookDelta = interactingPlayer.InputComponent.CombinedLookDeltaInput;
                Vector3 worldLookDelta = interactingPlayer.AimDirectionTransform.TransformDirection(lookDelta);
                Vector3 localDragDirection = transform.TransformDirection(
                    dragDirection.GetDirectionVector());
                // The 0.001 scale means the projected look movement must add up to 1000 divided by
                // dragSensitivity per step; with sensitivity 1 and 50 units per frame, a step
                // comes after 20 frames.
                float delta = Vector3.Dot(worldLookDelta, localDragDirection) * dragSensitivity * 0.001f;
                dragProgress += delta;
                
                // Progress resets after each step attempt, including one at an end stop that
                // SetState leaves unchanged, so extra motion never carries over.
                if (dragProgress >= 1)
                {
                    SetState(state + 1);
                    dragProgress = 0;
                }
                else if (dragProgress <= -1)
                {
                    SetState(state - 1);
                    dragProgress = 0;
                }
            }
        }

        private void SetState(int newState)
        {
            // Clamping keeps both drag steps and written values within the available positions; an
            // unchanged result skips notification, movement and sound.
            newState = Mathf.Clamp(newState, 0, stateCount - 1);
            if (newState != state)
            {
                int prevState = state;
                state = newState;
                NotifyValueChange(state);
                UpdateLeverPositon(true, prevState);
            }
        }
        
        private void UpdateLeverPositon(bool tween, int lastState)
        {
            if (!handle)
                return;

            // Maps the index to 0..1; with three positions, state 1 gives 0.5.
            float normalizedState = state / (stateCount - 1f);
            
            if (moveRotation)
            {
                // Negates the interpolated angle and applies it as Euler angles along the chosen
                // axis.
                Vector3 eulerAngles = handleAxis.GetDirectionVector() * -rotationRange.Lerp(normalizedState);
                if(tween)
                    handle.TweenLocalRotation(eulerAngles, tweenDuration).SetEase(tweenEase);
                else
                    handle.localEulerAngles = eulerAngles;
            }

            if (movePosition)
            {
                var position = Vector3.Lerp(minHandlePosition, maxHandlePosition, normalizedState);
                if (tween)
                {
                    // The tween starts from the un-offset position of the previous state, so the
                    // offset added in the callback does not pile up across steps.
                    handle.localPosition = Vector3.Lerp(minHandlePosition, maxHandlePosition, lastState / (stateCount - 1f));
                    handle.TweenLocalPosition(position, tweenDuration)
                        .SetEase(tweenEase)
                        .Callback(() =>
                        {
                            handle.position += handle.up * snappedPositionOffset;
                        });
                }
                else
                {
                    handle.localPosition = position;
                    handle.position += handle.up * snappedPositionOffset;
                }
            }
            
            // The step sound is skipped outside play mode and during the first 0.1 seconds of
            // play.
            string event2d = stepSoundType.GetSoundEvent();
            if (event2d != null && Application.isPlaying && Time.time > 0.1f)
                RuntimeManager.PlayOneShotAttached(event2d, gameObject);
        }
        
        protected override void OnValidate()
        {
            base.OnValidate();
            // Inspector edits place the handle at once; with tween false, the previous state
            // argument is not read.
            UpdateLeverPositon(false, -1);
        }
    }
}
