/*
 * Refreshes two text screens on every LowTick from the vehicle's power storage, manager and
 * generator modules. The main screen shows the stored percentage and the generated and consumed
 * power. The delta screen shows generation minus consumption, in the warning colour when it is
 * negative.
 */
using MiraRo.Graphics2D;
using UnityEngine;

namespace MiraRo
{
    [SelectionBase]
    public class PowerGenPanel : MonoBehaviour
    {
        [SerializeField]
        private TextScreenRenderer mainScreen;
        [SerializeField]
        private TextScreenRenderer deltaScreen;

        [SerializeField]
        private Color warningColor = Color.red; 
        private void Start() => TickSystem.LowTick += LowTick;
        private void OnDestroy() => TickSystem.LowTick -= LowTick;

        private void LowTick()
        {
            var vehicle = Vehicle.Instance;
            var storage = vehicle.GetModule<PowerStorage>();
            var powerManager = vehicle.GetModule<PowerManager>();
            var generator = vehicle.GetModule<PowerGenerator>();

            // Rounds to the nearest percent, so 0.996 shows as 100%.
            var storedPercentage = Mathf.RoundToInt(storage.NormalizedStoredPower * 100);
            var generatedPower = generator.GeneratedEnergy;
            // Master grid consumption is truncated to an int before display and before computing
            // the delta.
            var consumedPower = (int)powerManager.GetPowerConsumptionRate(PowerGridType.Master);
            
            mainScreen.TextLayer.Clear();
            mainScreen.TextLayer.Write("Power:", Color.white);
            mainScreen.TextLayer.WriteRightAligned(storedPercentage + "% ", Color.white);
            // The 00 format pads to two digits, so 7 shows as 07.
            mainScreen.TextLayer.Write($"▲ {generatedPower:00}~ ▼ {consumedPower:00}~", Color.white);
            mainScreen.Render();

            var powerDelta = generatedPower - consumedPower;

            deltaScreen.TextLayer.Clear();

            var deltaColor = powerDelta >= 0 ? Color.white : warningColor;
            deltaScreen.TextLayer.Write("Δ " + FormatEnergy(powerDelta), deltaColor);
            deltaScreen.Render();
        }
        
        /// <summary>
        /// Clamps to ±99 and adds a plus sign for zero or more: 150 becomes +99~ and -5 stays -5~.
        /// </summary>
        private string FormatEnergy(int v)
        {
            var clampedValue = Mathf.Clamp(v, -99, 99);
            
            if (clampedValue >= 0) return $"+{clampedValue}~";
            return $"{clampedValue}~";
        }

        
    }
}
