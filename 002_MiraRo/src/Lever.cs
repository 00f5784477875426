/*
 * Turns a player's look movement into a continuous lever position from 0 to 1 and reports it as
 * the control value. While the lever is held, Update projects look input onto the drag axis, can
 * limit and smooth it, and writes it through State, whose setter clamps the value, moves the
 * handle and notifies listeners. With detents enabled, every read passes the stored raw position
 * through ApplyDetents. This gives flat zones that hold the value on each detent and trigger a
 * snap sound. An optional spring pulls a released lever toward its rest position.
 */
using System;
using FMODUnity;
using SimpleTween;
using UnityEngine;
using UnityEssentials;
using Object = UnityEngine.Object;

namespace MiraRo
{
    public class Lever : Control
    {
        [Header("Interaction")]
        [SerializeField, Range(0, 5)] private float dragSensitivity = 1;
        /// <summary>
        /// Local axis along which look movement is measured; looking along it raises the state and
        /// looking against it lowers it.
        /// </summary>
        [SerializeField] private AxisDirection dragDirection = AxisDirection.Negative_Z;
        [SerializeField] Detents detents = new();
        /// <summary>
        /// When set, limits how fast the drag target may change, in state units per second; 2 means
        /// full travel takes at least half a second.
        /// </summary>
        [SerializeField] NullableFloat maxMoveSpeed = new(2);
        [SerializeField] NullableFloat moveSmoothing = new(25);
        [SerializeField] LeverSpring spring = new();
        
        /// <summary>
        /// Raw position before detents are applied; the State getter returns the detented value
        /// instead.
        /// </summary>
        [SerializeField, Range(0, 1)] private float state;
        [SerializeField] private AllowedCameraAxes allowedCameraAxes;
        
        [Header("Visuals")]
        [SerializeField] private Transform handle;
        [SerializeField, ShowIf(nameof(moveRotation))] private Axis handleAxis;
        [SerializeField] private bool moveRotation = true;
        [SerializeField] private FloatRange rotationRange = new(-45, 45);
        [SerializeField] private bool movePosition = false;
        [SerializeField, ShowIf(nameof(movePosition))] Vector3 minHandlePosition = Vector3.zero;
        [SerializeField, ShowIf(nameof(movePosition))] private Vector3 maxHandlePosition = Vector3.zero;
        [SerializeField, ShowIf(nameof(movePosition))] private float detentRestPositionOffset;

        [Header("Gizmos")]
        [SerializeField] float gizmoSize = 1;
        [SerializeField] private float gizmoOffset;
        
        public float State
        {
            get
            {
                if (detents.Enabled)
                    return ApplyDetents(state, detents.detentCount, detents.detentStrength);

                return state;
            }
            // Clamps to 0..1 and compares raw values, so writing the same clamped position does
            // nothing; listeners receive the detented State, not the raw one.
            set
            {
                float lastValue = state;
                state = Mathf.Clamp01(value);
                if(state != lastValue)
                {
                    UpdateLeverPosition();
                    NotifyValueChange(State);
                }
            }
        }
        /// <summary>
        /// Change of State since Update stored lastState after the spring step, so it covers the
        /// drag and any writes later in the frame.
        /// </summary>
        public float MoveDelta => State - lastState;
        public bool IsBeingDragged => interactingPlayer != null;

        /// <summary>
        /// Starts from all interaction flags and removes the look axes that allowedCameraAxes does
        /// not permit while the lever is held; None removes all look.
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
        
        public enum DragDirection
        {
            Horizontal, Vertical
        }
        
        [Serializable]
        public class Detents : ToggleableFeature
        {
            /// <summary>
            /// Float count of detents, spaced evenly from 0 to 1 with both ends included; 3 places
            /// them at 0, 0.5 and 1.
            /// </summary>
            [Min(2)] public float detentCount = 2;
            [Range(0, 1)] public float detentStrength = 0.25f;

            public DetentSoundType detentSoundType = DetentSoundType.Default;

            /// <summary>
            /// Returns the detent index when v lies within 0.001 of a detent, else -1. With 3
            /// detents the spacing is 0.5: v = 0.5 gives 1, while v = 0.3 rounds to 0.5, is 0.2
            /// away, and gives -1.
            /// </summary>
            public int GetDetentFor(float v)
            {
                float region = 1.0f / (detentCount - 1.0f);
                float value = Mathf.Round(v / region) * region;
                if (Mathf.Abs(v - value) < 0.001f)
                    return Mathf.RoundToInt(v / region);

                return -1;
            }
        }

        /// <summary>
        /// Pulls a released lever back toward a rest position and fires MaxPositionReached when a
        /// drag reaches the top.
        /// </summary>
        [Serializable]
        public class LeverSpring : ToggleableFeature
        {
            [SerializeField, Range(0, 1), Tooltip("The position to move towards when the lever is released.")]
            private float restPosition;
            
            [SerializeField, NullableRange(0, 1), Tooltip("If set, the spring will not move the lever when the lever is placed in this position.")]
            private NullableFloat lockedPosition = new(false, 1);

            [SerializeField, Tooltip("The speed at which the lever moves towards the rest position when released.")] 
            private float leverTravelSpeed = 5;
            
            /// <summary>
            /// Arms MaxPositionReached: cleared when the event fires and set again only once the
            /// lever reads 0, so the event fires once per trip from bottom to top.
            /// </summary>
            private bool leverWasReset = true;

            public LeverSpring() { enabled = false; }

            public void Update(Lever lever)
            {
                if (!lever.IsBeingDragged)
                {
                    float value = lever.State;

                    // A lever left within 0.01 of the locked position stays put and skips the rest
                    // of this update, including the reset and top checks.
                    if (lockedPosition.HasValue)
                        if (Mathf.Abs(value - lockedPosition.Value) < 0.01f)
                            return;

                    // Moves at most leverTravelSpeed per second; at speed 5 and a 0.02 s frame,
                    // the state moves 0.1 toward rest.
                    lever.State = Mathf.MoveTowards(value, restPosition, leverTravelSpeed * Time.deltaTime);
                }

                if (lever.ReadValue() == 0f && !leverWasReset)
                    leverWasReset = true;
                
                // Only a drag fires the event, and only when ReadValue is exactly 1; with detents
                // on, the top flat zone reads exactly 1.
                if (lever.IsBeingDragged && lever.ReadValue() == 1 && leverWasReset)
                {
                    lever.MaxPositionReached?.Invoke();
                    leverWasReset = false;
                }
            }
        }
        
        public event Action MaxPositionReached;
        
        public override ControlValue ReadValue()
        {
            return State;
        }
        
        /// <summary>
        /// Bypasses the State setter: stores and reports the given value as the raw state, moves
        /// the handle, and always returns true.
        /// </summary>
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
        /// Drag values start from the current raw state, which the drag stores back, so that
        /// grabbing the lever does not make it jump.
        /// </summary>
        protected override void OnInteractStart()
        {
            base.OnInteractStart();
            targetDragValue = state;
            dragValue = targetDragValue;
        }
        
        protected override void OnInteractEnd()
        {
            base.OnInteractEnd();
            targetDragValue = state;
            dragValue = targetDragValue;
        }
        
        private float lastState;
        private float targetDragValue;
        private float dragValue;

        /// <summary>
        /// The spring runs first and lastState is captured after it, so MoveDelta measures only
        /// what the drag and later writes change.
        /// </summary>
        private void Update()
        {
            if (spring.Enabled)
                spring.Update(this);

            lastState = State;
            
            if (IsBeingDragged)
            {
                Vector2 lookDelta = interactingPlayer.InputComponent.CombinedLookDeltaInput;
                Vector3 worldLookDelta = interactingPlayer.AimDirectionTransform.TransformDirection(lookDelta);
                Vector3 localDragDirection = transform.TransformDirection(
                    dragDirection.GetDirectionVector());
                // Turns the look delta into world space with the aim transform, projects it onto
                // the lever's world drag axis, and scales it by lever sensitivity, user
                // sensitivity and 0.001.
                float delta = Vector3.Dot(worldLookDelta, localDragDirection) * dragSensitivity * UserPrefs.LeverSensitivity.value * 0.001f;

                // MoveTowards caps the change per frame at maxMoveSpeed times the frame time;
                // without a limit, the full delta is added.
                if (maxMoveSpeed)
                    targetDragValue = Mathf.MoveTowards(targetDragValue, targetDragValue + delta, 
                        maxMoveSpeed.Value * Time.deltaTime);
                else
                    targetDragValue += delta;
                
                targetDragValue = Mathf.Clamp01(targetDragValue);
                
                // Lerp clamps its factor to 1; with smoothing 25 and a 0.02 s frame the factor is
                // 0.5, halving the remaining gap each frame.
                if(moveSmoothing)
                    dragValue = Mathf.Lerp(dragValue, targetDragValue, moveSmoothing.Value * Time.deltaTime);
                else
                    dragValue = targetDragValue;
                
                State = dragValue;
            }
        }
        
        /// <summary>
        /// Maps the raw 0..1 position to a detented one with flat zones at each detent. With 2
        /// detents and power 0.25, inputs below 0.125 read 0 and inputs from 0.875 up read 1.
        /// Between them the slope is 1 / 0.75, so 0.5 stays 0.5 and 0.8 becomes 0.9.
        /// </summary>
        private float ApplyDetents(float value, float detentCount, float detentPower)
        {
            detentCount -= 1;
            if (detentCount <= 0)
                return value;
            
            value *= detentCount;
            float shifted = value + detentPower * 0.5f;
            float floored = Mathf.Floor(shifted);
            // Taking the max with floored makes the flat zone after each detent, and dividing by 1
            // - power restretches the rest so the next detent is still reached continuously.
            value = Mathf.Max((shifted - detentPower * (floored + 1f)) / (1f - detentPower), floored);
            return value / detentCount;
        }
        
        private int lastSnappedDetent = -1;
        
        private void UpdateLeverPosition()
        {
            if (handle)
            {
                float stateValue = State;
                int detent = detents.Enabled ? detents.GetDetentFor(State) : -1;
                
                if (moveRotation)
                {
                    handle.localRotation = Quaternion.AngleAxis(rotationRange.Lerp(stateValue), 
                        handleAxis.GetDirectionVector());
                }

                if (movePosition)
                {
                    handle.localPosition = Vector3.Lerp(minHandlePosition, maxHandlePosition, stateValue);
                    if (detent != -1)
                        handle.position += handle.up * detentRestPositionOffset;
                }

                // Any change of detent, entering one or leaving one, calls OnDetentSnap; updates
                // outside play mode make no sound.
                if (detents.Enabled && detent != lastSnappedDetent)
                {
                    if (Application.isPlaying)
                        OnDetentSnap(detent);
                }
                
                lastSnappedDetent = detent;
            }
        }

        private void OnDetentSnap(int detent)
        {
            string event2d = detents.detentSoundType.GetSoundEvent();
            if (event2d == null)
                return;

            if (Time.time > 0.1f)
                RuntimeManager.PlayOneShotAttached(event2d, gameObject);
        }
        
        private float GetSliderGizmoPos(float value)
        {
            return Mathf.Lerp(-0.25f, 0.25f, value);
        }
        
        protected override void OnValidate()
        {
            base.OnValidate();
            UpdateLeverPosition();
        }
        
        private void OnDrawGizmosSelected()
        {
            base.OnDrawGizmosSelected();
            
            Gizmos.color = Color.white;
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            Gizmos.matrix *= Matrix4x4.Rotate(Quaternion.LookRotation(dragDirection.GetDirectionVector()));
            Gizmos.matrix *= Matrix4x4.TRS(Vector3.up * (gizmoOffset + 0.001f), Quaternion.identity, Vector3.one * gizmoSize);
            ExtraGizmos.DrawWireSphere(Vector3.zero, 0.01f, 4);
            
            if (detents.Enabled)
            {
                Gizmos.color = Colors.white.WithAlpha(0.15f);
                // Each marker's length equals its detent's flat zone on the slider, strength times
                // the gap between detents; end markers are halved and shifted inward, since their
                // zone lies on one side only.
                float detentStepSize = 0.25f / (detents.detentCount - 1) * detents.detentStrength * 2;
                
                for (int i = 0; i < Mathf.FloorToInt(detents.detentCount); i++)
                {
                    float posU = GetSliderGizmoPos(i / (detents.detentCount - 1));
                    float size = detentStepSize;
                    if (i == 0)
                    {
                        size *= 0.5f;
                        posU += detentStepSize * 0.25f;
                    }
                    if(i == detents.detentCount - 1)
                    {
                        size *= 0.5f;
                        posU -= detentStepSize * 0.25f;
                    }
                    
                    ExtraGizmos.DrawWireRectangle(Vector3.forward * posU, Vector3.up, 
                        new Vector2(0.1f, size), false);
                }
                
                // The small cone marks the raw state; the larger cone drawn next marks the
                // detented State.
                ExtraGizmos.DrawWireCone(Vector3.forward * GetSliderGizmoPos(state) + 
                                         Vector3.up * 0.03f, AxisDirection.Positive_Z,
                    .01f, .03f, 4, false);
            }

            Gizmos.color = Colors.white;
            float posZ = GetSliderGizmoPos(State);
            ExtraGizmos.DrawWireCone(Vector3.forward * posZ + Vector3.up * 0.05f, AxisDirection.Positive_Z,
                .02f, .05f, 4, false);
            
            Gizmos.color = Color.green;
            ExtraGizmos.DrawArrow(Vector3.zero, Vector3.forward, 0.25f);
            Gizmos.DrawLine(Vector3.forward * 0.25f + Vector3.left * 0.05f, Vector3.forward * 0.25f + Vector3.right * 0.05f);
            
            Gizmos.color = Color.red;
            ExtraGizmos.DrawArrow(Vector3.zero, Vector3.back, 0.25f);
            Gizmos.DrawLine(Vector3.back * 0.25f + Vector3.left * 0.05f, Vector3.back * 0.25f + Vector3.right * 0.05f);
        }
    }
}
