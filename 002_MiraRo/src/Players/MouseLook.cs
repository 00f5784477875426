/*
 * Turns accumulated look input into yaw for a kinematic character and pitch for its head, with
 * optional smoothing and an optional point to look at. AccumulateInput adds deltas.
 * ApplyCharacterRotation consumes the horizontal part into the motor's rotation, and
 * ApplyCameraRotation consumes the vertical part, and optionally the horizontal part, into the
 * head's local angles. A PlayerModifier can supply a look-at point, a larger smoothing and a
 * sensitivity multiplier. Init must run after lookTransform is set for field-of-view scaling to
 * apply.
 */
using KinematicCharacterController;
using UnityEngine;
using UnityEssentials;

namespace MiraRo.Players
{
    [System.Serializable]
    public class MouseLook
    {
        public float sensitivityScale = 0.2f;
        [CurveUsage(0, 0, 120, 2)]
        public AnimationCurve fovSensitivityScaling = AnimationCurve.Linear(0, 0, 120, 2);
        [MinMaxRange(-90f, 90f)]
        public FloatRange verticalLimits = new(-90f, 90f);
        public FloatRange horizontalLimits = new FloatRange(-90f, 90f);

        public PlayerModifier Modifier { get; set; }

        public float CurrentSensitivityScale
        {
            get
            {
                // A null Modifier gives a multiplier of 1. With the default curve, a 60 degree
                // field of view evaluates to 1 and 90 degrees to 1.5, so the default scale becomes
                // 0.2 or 0.3.
                float scale = sensitivityScale * (Modifier?.lookSensitivityMult.GetOrFallback(1) ?? 1);
                if (camera) scale *= fovSensitivityScaling.Evaluate(camera.fieldOfView);
                return scale;
            }
        }

        [Range(0f, 1f)]
        public float smoothing;

        [Header("Look At")]
        public NullableVector3 lookAtTarget;
        [Range(0f, 1f)]
        public float lookAtSmoothing = .5f;

        public Transform lookTransform;

        private Camera camera;
        private Vector2 accumulatedLookDelta;

        public Vector3? CurrentLookAtTarget
        {
            get
            {
                if (Modifier?.lookAtTarget.HasValue ?? false)
                    return Modifier.lookAtTarget.Value;
                else return lookAtTarget.Nullable;
            }
        }

        public void Init()
        {
            camera = lookTransform.GetComponentInChildren<Camera>();
        }

        public void AccumulateInput(Vector2 lookDelta)
        {
            // The user preference is applied here, when input arrives, while
            // CurrentSensitivityScale is applied later, when the delta is consumed.
            accumulatedLookDelta += lookDelta * UserPrefs.LookSensitivity.value;
        }

        public void SetLookAtTarget(Vector3? target)
        {
            lookAtTarget.Nullable = target;
        }

        public void ApplyCharacterRotation(KinematicCharacterMotor motor, float deltaTime)
        {
            float lookDelta;
            if (CurrentLookAtTarget != null)
            {
                float lastYRotation = motor.TransientRotation.eulerAngles.y;
                float targetYRotation = Quaternion.LookRotation(CurrentLookAtTarget.Value - motor.TransientPosition).eulerAngles.y;
                // deltaTime / lookAtSmoothing is the fraction of the remaining angle turned this
                // frame, and LerpAngle clamps it to 1. Smoothing 0.5 at 0.02 s turns 4 percent.
                // Look-at turns are not scaled by sensitivity.
                if (lookAtSmoothing > 0) lookDelta = Mathf.LerpAngle(lastYRotation, targetYRotation, (1f / lookAtSmoothing) * deltaTime) - lastYRotation;
                else lookDelta = Mathf.DeltaAngle(lastYRotation, targetYRotation);

                // Input gathered while a target is set is dropped, so it is not applied all at
                // once when the target is cleared.
                accumulatedLookDelta.x = 0f;
            }
            else
            {
                // A modifier's smoothing is used only when it is set and larger than this object's
                // own. With no modifier, the lifted comparison is false.
                if (Modifier?.lookSmoothing.GetOrFallback(0) > smoothing && Modifier.lookSmoothing.HasValue)
                {
                    // Each frame takes deltaTime / smoothing of the pending delta and keeps the
                    // rest for later frames. Smoothing 0.1 at 0.02 s with 10 pending consumes 2
                    // and leaves 8.
                    lookDelta = Mathf.Lerp(0, accumulatedLookDelta.x, 1f / Modifier.lookSmoothing.Value * deltaTime);
                    accumulatedLookDelta.x -= lookDelta;
                }
                else if (smoothing > 0)
                {
                    lookDelta = Mathf.Lerp(0, accumulatedLookDelta.x, (1f / smoothing) * deltaTime);
                    accumulatedLookDelta.x -= lookDelta;
                }
                else
                {
                    lookDelta = accumulatedLookDelta.x;
                    accumulatedLookDelta.x = 0f;
                }

                lookDelta *= CurrentSensitivityScale;
            }

            // Multiplying on the right turns the character about its own up axis.
            var rot = motor.TransientRotation * Quaternion.Euler(0, lookDelta, 0);
            motor.SetRotation(rot);
        }

        public void ApplyCameraRotation(bool applyHorizontalRotation, Transform head, float deltaTime)
        {
            var newRotation = head.localEulerAngles;

            if (CurrentLookAtTarget != null)
            {
                float targetXRotation = Quaternion.LookRotation(CurrentLookAtTarget.Value - head.position).eulerAngles.x;
                if (lookAtSmoothing > 0)
                {
                    newRotation.x = Mathf.LerpAngle(newRotation.x, targetXRotation, (1f / lookAtSmoothing) * deltaTime);
                }
                else newRotation.x = targetXRotation;

                accumulatedLookDelta.y = 0;
            }
            else
            {
                // This also consumes the horizontal input, so whichever of this method and
                // ApplyCharacterRotation runs first in a frame receives it.
                if (applyHorizontalRotation)
                {
                    newRotation.y += accumulatedLookDelta.x * CurrentSensitivityScale;
                    // localEulerAngles reads back in 0 to 360, so the angle passes through
                    // ClampAngle before the limits are compared.
                    newRotation.y = horizontalLimits.ClampValue(newRotation.y.ClampAngle());
                    accumulatedLookDelta.x = 0f;
                }

                if (Modifier?.lookSmoothing.GetOrFallback(0) > smoothing && Modifier.lookSmoothing.HasValue)
                {
                    float cameraContribution = Mathf.Lerp(0, accumulatedLookDelta.y, (1f / Modifier.lookSmoothing.Value) * deltaTime);
                    // Subtracting means positive vertical input lowers the X angle, which pitches
                    // the head upward.
                    newRotation.x -= cameraContribution * CurrentSensitivityScale;
                    accumulatedLookDelta.y -= cameraContribution;
                }
                else if (smoothing > 0)
                {
                    float cameraContribution = Mathf.Lerp(0, accumulatedLookDelta.y, (1f / smoothing) * deltaTime);
                    newRotation.x -= cameraContribution * CurrentSensitivityScale;
                    accumulatedLookDelta.y -= cameraContribution;
                }
                else
                {
                    newRotation.x -= accumulatedLookDelta.y * CurrentSensitivityScale;
                    accumulatedLookDelta.y = 0f;
                }
            }

            // The vertical limits also bound pitch set by a look-at target.
            newRotation.x = verticalLimits.ClampValue(newRotation.x.ClampAngle());
            head.localEulerAngles = newRotation;
        }
    }
}
