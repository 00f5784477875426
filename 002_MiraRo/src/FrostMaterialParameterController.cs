/*
 * Drives a _FrostAmount shader value on a set of renderers from the surrounding temperature.
 * Whenever the RepeatTimer fires, it takes a temperature from the override or the closest
 * environment zone. It maps that temperature through a range and a response curve to get a target.
 * Every frame, the displayed value eases toward that target, and the same property block is pushed
 * to every renderer.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{    
    public class FrostMaterialParameterController : MonoBehaviour
    {
        [SerializeField] private MeshRenderer[] renderers;
        [SerializeField] private FloatRange temperatureRange;
        [SerializeField] private float interpolationSpeed = 0.1f;
        [SerializeField, CurveUsage(0, 0, 1, 1)]
        private AnimationCurve temperatureResponse = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] private NullableFloat temperatureOverride = new(false, default);

        RepeatTimer timer = RepeatTimer.Create(0.5f);
        private MaterialPropertyBlock propertyBlock;
        private float currentFrostAmount;
        private float targetFrostAmount;

        private void Start()
        {
            this.propertyBlock = new MaterialPropertyBlock();
            this.CalcTargetValue();
            // Interpolation is skipped at start so the first frame already shows the target amount
            // instead of fading in from zero.
            this.UpdateVisuals(true);
        }

        private void Update()
        {
            if (this.timer.Update(Time.deltaTime))
            {
                this.CalcTargetValue();
            }

            this.UpdateVisuals(false);
        }

        private void UpdateVisuals(bool skipInterpolation)
        {
            if (skipInterpolation)
            {
                this.currentFrostAmount = this.targetFrostAmount;
            }
            else
            {
                // The step is a fraction of the remaining gap, speed × deltaTime, which Lerp
                // clamps at 1. At 0.1 and 60 fps that is about 0.17% of the gap per frame, so the
                // approach slows as it nears the target.
                this.currentFrostAmount = Mathf.Lerp(this.currentFrostAmount, this.targetFrostAmount, this.interpolationSpeed * Time.deltaTime);
            }

            this.propertyBlock.SetFloat("_FrostAmount", this.currentFrostAmount);
            foreach (var r in this.renderers)
            {
                r.SetPropertyBlock(this.propertyBlock);
            }
        }

        private void CalcTargetValue()
        {
            float temp;
            if (this.temperatureOverride)
            {
                temp = this.temperatureOverride.Value;
            }
            else
            {
                var zone = EnvironmentZone.GetClosestZoneInRange(this.transform.position);
                // With no zone in range, the temperature falls back to 0.
                temp = zone ? zone.Temperature : 0f;
            }

            // The temperature becomes a position within temperatureRange, and the curve then
            // shapes that position into the frost amount.
            var f = this.temperatureRange.InverseLerp(temp);
            this.targetFrostAmount = this.temperatureResponse.Evaluate(f);
        }
    }
}
