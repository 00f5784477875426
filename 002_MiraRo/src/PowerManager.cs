/*
 * Shares stored power across a master grid and four sub-grids, each with a breaker, a lamp and a
 * gauge. At Start it collects the IPowerConsumers under the vehicle's interior and under the
 * vehicle, drops duplicates and turns every grid on. Each PreTickUpdate resets the grid counters,
 * sums the demand of consumers whose grid is live, charges the sum to PowerStorage and sets each
 * consumer's HasPower flag. LateTickUpdate then pushes the counters to gauges and lamps. A
 * consumer has power only when storage is above zero, the master breaker is on and its own breaker
 * is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MiraRo {
    public class PowerManager : VehicleModule, IVariableProvider {

        [SerializeField] private PowerGrid master;
        
        [Space]
        [SerializeField] private PowerGrid lights;
        [SerializeField] private PowerGrid navigation;
        [SerializeField] private PowerGrid heating;
        [SerializeField] private PowerGrid decorations;

        /// <summary>
        /// Filled once in Start, so consumers that appear later are not fed.
        /// </summary>
        private List<IPowerConsumer> consumers = new();
        
        protected override void Start() {
            base.Start();
            
            // find all power consumers in the vehicle
            foreach (var c in Vehicle.Interior.GetComponentsInChildren<IPowerConsumer>()) {
                if (!consumers.Contains(c)) {
                    consumers.Add(c);
                }
            }
            
            foreach (var c in Vehicle.GetComponentsInChildren<IPowerConsumer>()) {
                if (!consumers.Contains(c)) {
                    consumers.Add(c);
                }
            }

            foreach (var grid in EnumerateGrids()) {
                // Also sets every grid active, overriding any serialized breaker state.
                grid.SubscribeToButtons();
            }
        }

        /// <summary>
        /// Example: navigation wants 1 unit and lights 2, with both grids live. The sum is 3, the
        /// sub-grid counters read 1 and 2, and the master counter gets 3 through ConsumePower.
        /// </summary>
        protected override void PreTickUpdate() {
            base.PreTickUpdate();

            // reset all consumption counters
            foreach (var grid in EnumerateGrids()) {
                grid.ResetConsumptionCounter();
            }
            
            // iterate over all consumers and see if they have power
            int sumPowerConsumptionRate = 0;
            foreach (var consumer in consumers) {

                consumer.GetConsumption(out int powerUnits, out PowerGridType gridType);
                if (HasPower(gridType)) {
                    sumPowerConsumptionRate += powerUnits;
                    // The master grid's counter gets the whole sum in ConsumePower.
                    if (gridType != PowerGridType.Master) {
                        GetPowerGrid(gridType).IncreaseConsumption(powerUnits);
                    }
                }
                else {
                    // A consumer on a dead grid loses power at once and adds nothing to the sum.
                    consumer.HasPower = false;
                }
            }

            if (ConsumePower(sumPowerConsumptionRate)) {
                // Runs only for consumers whose grid passed HasPower, and sets their flag from
                // that same check.
                foreach (var consumer in consumers.Where(HasActiveGrid)) {
                    consumer.GetConsumption(out int powerUnits, out PowerGridType gridType);
                        
                    consumer.HasPower = HasPower(gridType);
                }
            }
            else {
                // shut down
                foreach (var consumer in consumers) {
                    // If storage is empty after the draw, every consumer is cut, whatever its grid
                    // state.
                    consumer.HasPower = false;
                }
            }
        }

        protected override void LateTickUpdate() {
            foreach (PowerGrid grid in EnumerateGrids()) {
                grid.UpdateConsumptionDisplay();
                grid.UpdateLamp(HasPower(PowerGridType.Master));
            }
        }

        /// <summary>
        /// Checks run in order: stored power, then the master breaker, then the requested grid.
        /// With the default argument the master breaker is checked twice.
        /// </summary>
        public bool HasPower(PowerGridType gridType = PowerGridType.Master) {
            // check if there is storage left
            if (Vehicle.GetModule<PowerStorage>().StoredPower <= 0) {
                return false;
            }
            
            // check if the master grid's breaker is on
            if (!master.ReadBreakerState()) {
                return false;
            }

            // check the specified grid
            return GetPowerGrid(gridType).ReadBreakerState();
        }

        /// <summary>
        /// PowerStorage.ConsumePower only queues the amount for its next TickUpdate, so the
        /// StoredPower test here sees the level before this draw.
        /// </summary>
        private bool ConsumePower(int amount) {
            Vehicle.GetModule<PowerStorage>().ConsumePower(amount);

            if (Vehicle.GetModule<PowerStorage>().StoredPower > 0) {
                GetPowerGrid(PowerGridType.Master).IncreaseConsumption(amount);
                return true;
            }

            return false;
        }

        public float GetPowerConsumptionRate(PowerGridType gridType) {
            return GetPowerGrid(gridType).ConsumptionRate;
        }

        /// <summary>
        /// Any value outside the five listed grids throws ArgumentException.
        /// </summary>
        public PowerGrid GetPowerGrid(PowerGridType gridType) {
            return gridType switch {
                PowerGridType.Master => master,
                PowerGridType.Lights => lights,
                PowerGridType.Navigation => navigation,
                PowerGridType.Heating => heating,
                PowerGridType.Decorations => decorations,
                _ => throw new ArgumentException($"Invalid PowerGridType: {gridType}")
            };
        }

        public bool GetBreakerState(PowerGridType gridType) {
            return GetPowerGrid(gridType).ReadBreakerState();
        }

        public bool HasActiveGrid(IPowerConsumer c) {
            c.GetConsumption(out int _, out PowerGridType gridType);
            return HasPower(gridType);
        }

        private IEnumerable<PowerGrid> EnumerateGrids() {
            // The master grid comes first, then the four sub-grids in fixed order.
            yield return master;
            
            yield return lights;
            yield return navigation;
            yield return heating;
            yield return decorations;
        }

        #region Variable Provider

        public void GetExposedVariable(int index, ref ControlValue value, ref string id) {
            if (index == 0) {
                id = "TotalPowerConsumption";
                value = GetPowerConsumptionRate(PowerGridType.Master);
            }
        }

        #endregion

        /// <summary>
        /// Serializable so each grid's breaker, lamp and gauge can be assigned in the inspector.
        /// </summary>
        [Serializable]
        public class PowerGrid {
            public Button breaker;
            public bool powerGridActive;

            public Lamp breakerLamp;
            public Gauge consumptionDisplay;

            public float ConsumptionRate { get; private set; }
            
            public bool ReadBreakerState() {
                return powerGridActive;
            }
            
            public void ResetConsumptionCounter() {
                ConsumptionRate = 0;
            }
            
            public void IncreaseConsumption(float amount) {
                ConsumptionRate += amount;
            }

            public void UpdateConsumptionDisplay() {
                if (consumptionDisplay != null) {
                    // Switches the gauge to a constant source so that it shows the counter
                    // directly.
                    consumptionDisplay.ValueSource.type = ValueRefType.Constant;

                    consumptionDisplay.ValueSource.constantValue = ConsumptionRate;
                }
            }

            private void OnBreakerToggled() {
                powerGridActive = !powerGridActive;
            }
            
            /// <summary>
            /// The breaker button is optional; the grid is switched on either way.
            /// </summary>
            public void SubscribeToButtons() {
                if (breaker) {
                    breaker.Pressed += OnBreakerToggled;
                }

                powerGridActive = true;
            }

            /// <summary>
            /// The lamp is On when the grid is active and the master has power, Dim when the master
            /// has power but this breaker is off, and Off without master power.
            /// </summary>
            public void UpdateLamp(bool hasPower) {
                if (breakerLamp) {
                    if (powerGridActive & hasPower) {
                        breakerLamp.SetState(Lamp.State.On);
                    }
                    else {
                        breakerLamp.SetState(hasPower
                            ? Lamp.State.Dim 
                            : Lamp.State.Off);
                    }
                }
            }
        }
    }
}
