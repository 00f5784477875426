/*
 * Shows a value between a minimum and a maximum as a 0-1 fill amount, sent to a renderer's
 * material through a property block. The fill eases toward its target with separate rise and fall
 * speeds. The first Update and every edit-time validation set the fill directly, and later frames
 * ease it through DualLerp.
 */
using TMPro;
using UnityEngine;
using UnityEssentials;

namespace EldaRen
{
    [SelectionBase]
    public class MeterGauge : MiraRo.Gauge
    {
        [SerializeField, Required]
        private Renderer meterRenderer;

        [SerializeField]
        private Color fillColor = Color.white;
        [SerializeField, Min(0)]
        private float interpolationSpeedUp = 5f;
        [SerializeField, Min(0)]
        private float interpolationSpeedDown = 5f;

        [Space(20)]
        [SerializeField]
        private TMP_Text descriptionText;
        [SerializeField]
        private string description;

        private float currentFillAmount;

        private MaterialPropertyBlock propertyBlock;
        private bool isInitialized;

        private void Update()
        {
            UpdateVisuals(isInitialized);
            isInitialized = true;
        }

        private void UpdateVisuals(bool animate)
        {
            var curr = value.GetAsFloatOrDefault();
            var min = minValue.GetAsFloatOrDefault();
            var max = maxValue.GetAsFloatOrDefault(1);
            // Equal bounds would give a zero-width range, so max is nudged up by 0.0001 before
            // mapping.
            if (max == min)
                max += 0.0001f;
            FloatRange range = new(min, max);

            var fill = Mathf.Clamp01(range.InverseLerp(curr));

            if (animate)
                currentFillAmount = DualLerp(currentFillAmount, fill, interpolationSpeedUp * Time.deltaTime, interpolationSpeedDown * Time.deltaTime);
            else
                currentFillAmount = fill;

            if (meterRenderer)
            {
                if (propertyBlock == null)
                    propertyBlock = new();

                // Reads the renderer's current block first so other per-renderer overrides
                // survive, then writes the fill and color; the block is allocated once and reused.
                meterRenderer.GetPropertyBlock(propertyBlock);
                propertyBlock.SetFloat("_FillAmount", currentFillAmount);
                propertyBlock.SetColor("_FillColor", fillColor);
                meterRenderer.SetPropertyBlock(propertyBlock);
            }
        }

        /// <summary>
        /// The t values are speed times deltaTime: with speed 5 and a 0.02 s frame, t is 0.1, so
        /// the fill covers 10% of the remaining gap. Mathf.Lerp clamps t, so a t of 1 or more also
        /// lands on b.
        /// </summary>
        float DualLerp(float a, float b, float tUp, float tDown)
        {
            if (a < b) // Use interpolation for increasing values
            {
                if (tUp <= 0) // Use direct jump for negative / 0 interpolation values
                    return b;
                else
                    return Mathf.Lerp(a, b, tUp);
            }
            else
            {
                if (tDown <= 0) // Use direct jump for negative / 0 interpolation values
                    return b;
                else
                    return Mathf.Lerp(a, b, tDown);
            }
        }

        private void OnValidate()
        {
            if (!gameObject.scene.isLoaded)
                return;

            try
            {
                if (!Application.isPlaying)
                    UpdateVisuals(false);
            }
            catch { }

            if (descriptionText)
                descriptionText.text = description;
        }
    }
}
