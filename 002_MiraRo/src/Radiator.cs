using MiraRo.Serialization;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    /// <summary>
    /// Heater of the vehicle interior. Switched on with its button, it adds the temperature of the
    /// selected stage to the interior and draws power from the Heating grid.
    /// </summary>
    public class Radiator : VehicleModule, IPowerConsumer
    {
        [Header("Controls")]
        [SerializeField] private Button powerSwitch;
        [SerializeField] private ValueProvider stageSelector;
        [SerializeField] private Lamp stateLamp;

        [Header("Heating")]
        [SerializeField, Suffix("°C"), Tooltip("Temperature added to the interior at each stage of the stage selector")]
        private float[] stageOutputTemperatures = { 10, 20, 30 };

        [Header("Power")]
        [SerializeField, Tooltip("Power units drawn per stage, so the highest stage draws the most")]
        private int powerConsumptionPerStage = 1;

        [SerializeField, Persistent] private bool isActive;
        private bool hasPower;

        /// <summary>
        /// Whether the radiator is switched on.
        /// </summary>
        public bool IsActive => isActive;

        /// <summary>
        /// The selected stage, clamped to the stages that have a temperature; 0 without a selector.
        /// </summary>
        public int Stage => stageSelector
            ? Mathf.Clamp(stageSelector.ReadValue().Digital, 0, stageOutputTemperatures.Length - 1)
            : 0;

        /// <summary>
        /// The temperature in °C the radiator adds to the interior: the stage's temperature while
        /// switched on and powered, otherwise 0.
        /// </summary>
        public float OutputTemperature => isActive && hasPower ? stageOutputTemperatures[Stage] : 0;

        private void TogglePower()
        {
            isActive = !isActive;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (powerSwitch)
                powerSwitch.Pressed += TogglePower;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (powerSwitch)
                powerSwitch.Pressed -= TogglePower;
        }

        protected override void TickUpdate()
        {
            base.TickUpdate();

            if (stateLamp)
            {
                // On while heating, dim when powered but switched off, off without power.
                if (isActive && hasPower)
                    stateLamp.SetState(Lamp.State.On);
                else
                    stateLamp.SetState(hasPower ? Lamp.State.Dim : Lamp.State.Off);
            }
        }

        #region Power Consumer

        /// <summary>
        /// Losing power switches the radiator off, so it has to be switched on again once power
        /// returns.
        /// </summary>
        public bool HasPower
        {
            get => hasPower;
            set
            {
                hasPower = value;
                if (!value)
                    isActive = false;
            }
        }

        public void GetConsumption(out int powerUnits, out PowerGridType gridType)
        {
            // A switched-off radiator draws nothing.
            powerUnits = isActive ? powerConsumptionPerStage * (Stage + 1) : 0;
            gridType = PowerGridType.Heating;
        }

        #endregion
    }
}
