/*
 * A text screen that redraws a power storage summary on each LowTick. It shows the stored
 * percentage, the absolute stored amount against capacity, and the intake, output and net rates
 * rounded to whole numbers. Each refresh clears the layer, writes every line in order and then
 * renders.
 */
using MiraRo.Graphics2D;
using UnityEngine;

namespace MiraRo
{
    public class PowerStorageScreen : TextScreenRenderer
    {
        [Header("Power Storage Settings")]
        [SerializeField]
        private PowerStorage storage;
        
        private void Start() => TickSystem.LowTick += UpdateScreen;
        protected override void OnDestroy() {
            base.OnDestroy();
            TickSystem.LowTick -= UpdateScreen;
        }

        private void UpdateScreen()
        {
            TextLayer.Clear();

            TextLayer.WriteLine("POWER STORAGE");
            // Draws a separator exactly as wide as the screen's character count.
            for (int i = 0; i < TextLayer.characterCounts.x; i++) TextLayer.Write("-");
            TextLayer.NewLine();

            TextLayer.Write("Stored: ");
            // Floors rather than rounds, so 99.6% shows as 99% and 100% appears only when the
            // storage is full.
            TextLayer.WriteRightAligned($"{Mathf.FloorToInt(storage.NormalizedStoredPower * 100)}%");
            TextLayer.NewLine();
            TextLayer.Write(" > ");
            TextLayer.WriteRightAligned($"{(int)storage.StoredPower}/{(int)storage.MaxCapacity} ~");
            TextLayer.NewLine();
            TextLayer.NewLine();

            TextLayer.Write("IN: ");
            var inRate = Mathf.RoundToInt(storage.IntakeRatePerSecond);
            TextLayer.WriteRightAligned(SignedString(inRate) + " ~/s");
            TextLayer.NewLine();

            TextLayer.Write("OUT: ");
            var outRate = Mathf.RoundToInt(storage.ConsumptionRatePerSecond);
            // The consumption rate is negated, so output reads as a negative number such as -12
            // ~/s.
            TextLayer.WriteRightAligned(SignedString(-outRate) + " ~/s");
            TextLayer.NewLine();

            TextLayer.Write("DIFF: ");
            var diffRate = Mathf.RoundToInt(storage.PowerDeltaRatePerSecond);
            TextLayer.WriteRightAligned(SignedString(diffRate) + " ~/s");

            Render();
        }

        /// <summary>
        /// Clamps to ±999 and prefixes a plus only for positive values: 5 becomes +5, 0 stays 0,
        /// 1500 becomes +999.
        /// </summary>
        private string SignedString(int value)
        {
            value = Mathf.Clamp(value, -999, 999);
            if (value <= 0) return value.ToString();
            return $"+{value}";
        }
        
    }
}
