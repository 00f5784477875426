/*
 * Holds the vehicle's stored power. Producers and consumers call AddPower and ConsumePower to
 * build up per-tick totals. On TickUpdate both totals are scaled by RATE_MULTIPLIER, their
 * difference times TickDelta is added to storedPower, and the result is clamped to between zero
 * and capacity. The scaled totals are published as per-second rates and the accumulators are
 * cleared.
 */
using MiraRo.Serialization;
using UnityEngine;
using UnityEngine.Serialization;

namespace MiraRo {
    public class PowerStorage : VehicleModule, IVariableProvider {

        public const float RATE_MULTIPLIER = 0.4f;
        
        [Header("Energy Storage Properties")]
        [SerializeField] private float storedPower = 100;
        [FormerlySerializedAs("maxEnergyCapacity")]
        [SerializeField] private int maxPowerCapacity = 100;
        
        private float intakeThisTick;
        private float consumptionThisTick;

        public bool HasStoredPower => storedPower > 0;
        
        public float StoredPower => storedPower;
        /// <summary>
        /// Example: 25 stored out of a capacity of 100 gives 0.25.
        /// </summary>
        public float NormalizedStoredPower => storedPower / maxPowerCapacity;
        public float MaxCapacity => maxPowerCapacity;
        public float IntakeRatePerSecond { get; private set; }
        public float ConsumptionRatePerSecond { get; private set; }
        public float PowerDeltaRatePerSecond => IntakeRatePerSecond - ConsumptionRatePerSecond;

        public void ConsumePower(int amount) {
            consumptionThisTick += amount;
        }

        public void AddPower(int amount) {
            intakeThisTick += amount;
        }

        /// <summary>
        /// Not clamped here; the next PowerLoopUpdate clamps it to capacity.
        /// </summary>
        public void SetStoredPower(int amount) {
            storedPower = amount;
        }

        protected override void TickUpdate() {
            base.TickUpdate();
            
            PowerLoopUpdate();
        }

        /// <summary>
        /// Example: an intake of 10 and a consumption of 3 scale to 4 and 1.2, a change of 2.8.
        /// With a 0.1 s tick, storedPower rises by 0.28.
        /// </summary>
        private void PowerLoopUpdate() {
            intakeThisTick *= RATE_MULTIPLIER;
            consumptionThisTick *= RATE_MULTIPLIER;

            float changeRate = intakeThisTick - consumptionThisTick;
            storedPower += changeRate * TickSystem.TickDelta;
            
            storedPower = Mathf.Clamp(storedPower, 0, maxPowerCapacity);

            IntakeRatePerSecond = intakeThisTick;
            ConsumptionRatePerSecond = consumptionThisTick;
            
            // Clearing the totals makes each tick count only what was added since the last one.
            intakeThisTick = 0;
            consumptionThisTick = 0;
        }

        #region Variable Provider

        /// <summary>
        /// Example: at 0.05, PowerLow and PowerCritical are true and PowerDepleted is false. Other
        /// indices leave value and id unchanged.
        /// </summary>
        public void GetExposedVariable(int index, ref ControlValue value, ref string id) {
            switch (index) {
                case 0:
                    id = "NormalizedStoredPower";
                    value = NormalizedStoredPower;
                    break;
                
                case 1:
                    id = "PowerLow";
                    value = NormalizedStoredPower < 0.3f;
                    break;
                
                case 2:
                    id = "PowerCritical";
                    value = NormalizedStoredPower < 0.1f;
                    break;
                
                case 3:
                    id = "PowerDepleted";
                    value = NormalizedStoredPower <= 0.01f;
                    break;
                
            }
        }

        #endregion
    }
}
