/*
 * Turns a value between a minimum and a maximum into a needle angle. The value is normalized,
 * eased by a spring in normalized units while playing, optionally clamped to 0-1, and then mapped
 * across rotationRange. State lives in currentNormalizedValue and currentVelocity; edit-time
 * validation sets the value directly with zero velocity.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEssentials;

namespace EldaRen
{
    [SelectionBase]
    public class RotaryGauge : MiraRo.Gauge
    {
        [SerializeField]
        private AxisDirection needleRotationAxis = AxisDirection.ZPos;
        [SerializeField, Tooltip("The rotation range of the needle")]
        public FloatRange rotationRange = new(40, 320);

        [SerializeField]
        private Transform needle;
        [SerializeField]
        private bool hardLimits;

        [Space(20)]

        [SerializeField]
        private TMP_Text descriptionText;
        [SerializeField]
        private string description;

        [Header("Spring Settings")]
        [SerializeField]
        private float stiffness = 1.0f;
        [SerializeField]
        private float damping = 0.1f;

        /// <summary>
        /// Settle thresholds are in normalized units, so 0.01 is 1% of the full sweep whatever
        /// rotationRange is.
        /// </summary>
        private float valueThreshold = 0.01f;
        private float velocityThreshold = 0.01f;

        private float currentNormalizedValue = 0f;
        private float currentVelocity = 0f;

        private void Update()
        {
            RotateGauge(true);
        }

        private void RotateGauge(bool damped)
        {
            try
            {
                // Normalize value into the min/max range
                var value = this.value.GetAsFloatOrDefault();
                var min = minValue.GetAsFloatOrDefault();
                var max = maxValue.GetAsFloatOrDefault(1);
                if (max == min)
                    max += 0.0001f;
                FloatRange range = new(min, max);
                float normalizedValue = range.InverseLerp(value);

                // Apply spring animation if enabled, else just change rotation directly
                if (damped)
                {
                    var deltaTime = Mathf.Min(Time.deltaTime, 0.05f);
                    var dampingFactor = Mathf.Max(0, 1f - damping * deltaTime);
                    // The force is the normalized gap times stiffness, scaled by the capped
                    // deltaTime; dampingFactor bleeds off velocity, so damping 0.1 at 0.05 s keeps
                    // 0.995 of it per frame.
                    var acceleration = (normalizedValue - currentNormalizedValue) * stiffness * deltaTime;

                    currentVelocity = currentVelocity * dampingFactor + acceleration;
                    currentNormalizedValue += currentVelocity * deltaTime;

                    // Both the gap and the speed must be tiny before snapping, so a needle passing
                    // the target quickly keeps swinging.
                    if (Mathf.Abs(currentNormalizedValue - normalizedValue) < valueThreshold && Mathf.Abs(currentVelocity) < velocityThreshold)
                    {
                        currentNormalizedValue = normalizedValue;
                        currentVelocity = 0f;
                    }
                }
                else
                {
                    currentNormalizedValue = normalizedValue;
                    currentVelocity = 0f;
                }

                // Clamp value to 0-1 if hard limits are enabled
                if (hardLimits)
                {
                    // At a limit the needle is pinned and only velocity pointing back into range
                    // is kept, so the spring does not keep pushing past the stop and rebound from
                    // stored speed.
                    if (currentNormalizedValue > 1f)
                    {
                        currentNormalizedValue = 1f;
                        currentVelocity = Mathf.Min(currentVelocity, 0f);
                    }
                    else if (currentNormalizedValue < 0f)
                    {
                        currentNormalizedValue = 0f;
                        currentVelocity = Mathf.Max(currentVelocity, 0f);
                    }

                    currentNormalizedValue = Mathf.Clamp01(currentNormalizedValue);
                }

                // Get final rotation
                float rotationValue = Mathf.LerpUnclamped(-rotationRange.min, -rotationRange.max, currentNormalizedValue);

                // Apply final rotation
                if (needle)
                    needle.localEulerAngles = needleRotationAxis.GetDirectionVector() * rotationValue;
            }
            catch (Exception ex)
            {
                // Any failure while reading or applying the value is logged as a warning instead
                // of stopping Update.
                Debug.LogWarning("Failed to update Gauge '" + name + "': " + ex, this);
            }
        }

        private void OnValidate()
        {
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
