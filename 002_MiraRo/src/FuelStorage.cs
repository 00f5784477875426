/*
 * Holds a vehicle's fuel level and lets other modules draw from it all-or-nothing. Each tick it
 * refills the tank from a prop in the optional input slot by moving that prop's "fuel" property
 * into the tank. Every successful draw also adds its per-second rate to fuelConsumption, which the
 * tick system's PreTick event resets while the module is enabled.
 */
#nullable enable
using MiraRo.Serialization;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class FuelStorage : VehicleModule, IVariableProvider
    {
        [Header("Fuel")]
        [SerializeField] private float maxFuel = 100;
        [SerializeField, Persistent] private float fuelAmount = 100;
        [SerializeField, Suffix("l/s")] private float fuelTransferRate = 5.0f;

        [SerializeField] private ItemSlot? inputSlot;
        
        #region Interface & Properties

        public float FuelAmount => fuelAmount;
        public float MaxFuelAmount => maxFuel;
        public float NormalizedFuelAmount => fuelAmount / maxFuel;
        /// <summary>
        /// Low is below 20% of capacity; empty is at or under 0.01 units.
        /// </summary>
        public bool FuelRunningLow => NormalizedFuelAmount < 0.2f;
        public bool FuelEmpty => fuelAmount <= 0.01f;

        /// <summary>
        /// Refuses a draw larger than the remaining fuel and subtracts nothing, so callers get
        /// false and can react, as Engine does by stopping.
        /// </summary>
        public bool SubtractFuel(float amount)
        {
            if (FuelAmount < amount)
                return false;

            fuelAmount -= amount;

            // Converts the draw to a per-second rate over frame time, guarding against a zero
            // frame time.
            fuelConsumption += Time.deltaTime != 0 ? (amount / Time.deltaTime) : 0;

            return true;
        }

        #endregion

        #region Debug

        private float fuelConsumption;

        private void PreUpdate()
        {
            fuelConsumption = 0;
        }

        #endregion

        #region Unity Methods

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribed on enable and removed on disable, so the reset runs only while the module
            // is enabled.
            TickSystem.PreTick += PreUpdate;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            TickSystem.PreTick -= PreUpdate;
        }

        protected override void Start()
        {
            base.Start();
        }


        protected override void TickUpdate()
        {
            // Refills only while below capacity and a prop sits in the slot.
            if (fuelAmount < maxFuel)
            {
                if (inputSlot)
                {
                    if (inputSlot.HasProp)
                    {
                        float inputFuel = inputSlot.Prop!.Item.properties.GetFloat("fuel");

                        if (inputFuel > 0)
                        {
                            // Moves the smallest of this tick's rate, the prop's remaining fuel
                            // and the free tank space. Rate 5 over a 0.1 s tick offers 0.5; a prop
                            // holding 0.3 limits that to 0.3, and a tank at 99.8 of 100 limits it
                            // to 0.2.
                            float transfered = Mathf.Min(fuelTransferRate * TickSystem.TickDelta, inputFuel, maxFuel - fuelAmount);
                            inputSlot.Prop.Item.properties.SetFloat("fuel", inputFuel - transfered);
                            
                            fuelAmount += transfered;
                        }
                    }
                }
            }
        }

        #endregion

        #region Mutate

        public void SetFuel(float amount)
        {
            // Both setters clamp to 0..maxFuel, so negative amounts drain the tank and any
            // overflow is discarded.
            fuelAmount = Mathf.Clamp(amount, 0, maxFuel);
        }

        public void AddFuel(float amount)
        {
            fuelAmount = Mathf.Clamp(fuelAmount + amount, 0, maxFuel);
        }

        #endregion
        
        /// <summary>
        /// Indices 0 to 4 expose the properties above; other indices leave value and id unchanged.
        /// </summary>
        public void GetExposedVariable(int index, ref ControlValue value, ref string id)
        {
            switch (index)
            {
                default: break;
                case 0:
                    value = FuelAmount;
                    id = "FuelAmount";
                    break;
                case 1:
                    value = MaxFuelAmount;
                    id = "MaxFuelAmount";
                    break;
                case 2:
                    value = NormalizedFuelAmount;
                    id = "NormalizedFuelAmount";
                    break;
                case 3:
                    value = FuelRunningLow;
                    id = "FuelRunningLow";
                    break;
                case 4:
                    value = FuelEmpty;
                    id = "FuelEmpty";
                    break;
            }
        }
    }
}
