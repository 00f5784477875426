/*
 * Drives a needle's local rotation from an input value plus an angle offset. While playing it
 * eases toward the target with a spring each frame, and when edited in the editor it snaps
 * straight to the target. Rotation is tracked in degrees in currentRotation, with currentVelocity
 * kept across frames.
 */
using System;
using UnityEngine;
using UnityEssentials;

namespace EldaRen
{
    [SelectionBase]
    public class CircularGauge : MonoBehaviour
    {
        [SerializeField]
        private MiraRo.ValueRef inputValue;

        [SerializeField]
        private Transform needle;
        [SerializeField, Suffix("deg")]
        private float rotationOffset;

        [SerializeField]
        private AxisDirection rotationAxis = AxisDirection.ZNeg;

        [Space(20)]

        [SerializeField]
        private TMPro.TMP_Text descriptionText;
        [SerializeField]
        private String description;

        [Header("Spring Settings")]
        [SerializeField]
        private float stiffness = 1.0f;
        [SerializeField]
        private float damping = 0.1f;

        private float currentVelocity = 0f;
        private float currentRotation = 0f;

        private void Update()
        {
            RotateGauge(true);
        }

        private void RotateGauge(bool damped)
        {
            try
            {
                // Clamp value in 0 - 360deg range to ensure smoothest interpolation
                float value = inputValue.GetAsFloatOrDefault() + rotationOffset;
                value = value.ClampAngle();

                // Apply spring animation if enabled, else just set rotation
                if (damped)
                {
                    // Caps the step at 0.05 s, so a long frame integrates like a short one and the
                    // spring cannot jump far.
                    float deltaTime = Mathf.Min(Time.deltaTime, 0.05f);
                    float dampingFactor = Mathf.Max(0, 1f - damping * deltaTime);
                    // DeltaAngle takes the shortest signed path, so going from 350 to 10 degrees
                    // yields +20, not -340.
                    float acceleration = Mathf.DeltaAngle(currentRotation, value) * stiffness * deltaTime;

                    currentVelocity = currentVelocity * dampingFactor + acceleration;
                    currentRotation += currentVelocity * deltaTime;

                    // Within 0.1 degree and 0.1 deg/s the spring counts as settled, so the state
                    // snaps to the target to stop residual drift.
                    if (Mathf.Abs(currentRotation - value) < 0.1f && Mathf.Abs(currentVelocity) < 0.1f)
                    {
                        currentRotation = value;
                        currentVelocity = 0f;
                    }

                    // An extra LerpAngle step then pulls toward the target by a
                    // stiffness*deltaTime fraction of the remaining gap, on top of the spring.
                    currentRotation = Mathf.LerpAngle(currentRotation, value, stiffness * deltaTime);
                }
                else
                {
                    currentRotation = value;
                    currentVelocity = 0f;
                }

                // Apply final rotation
                if (needle)
                    needle.localEulerAngles = rotationAxis.GetDirectionVector() * currentRotation;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Failed to update Compass '" + name + "': " + ex, this);
            }
        }

        private void OnValidate()
        {
            // Returns early when the object's scene is not loaded.
            if (!gameObject.scene.isLoaded)
                return;

            try
            {
                if (!Application.isPlaying)
                    RotateGauge(false);
            }
            catch { }

            if (descriptionText)
                descriptionText.text = description;
        }
    }
}
