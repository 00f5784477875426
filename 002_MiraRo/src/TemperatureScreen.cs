/*
 * Fills a text screen on each LowTick from a user-editable format string with six placeholders.
 * The placeholders hold exterior and interior temperature, interior trend, radiator output, wind
 * and visibility taken from the vehicle and the closest environment zone. While the interior is
 * below the critical temperature, the whole text alternates between the warning colour and white
 * on successive updates. In the editor, the format is pushed into the screen as its initial text
 * for preview.
 */
using UnityEngine;
using UnityEssentials;
using MiraRo.Graphics2D;

namespace MiraRo
{
    [SelectionBase]
    public class TemperatureScreen : MonoBehaviour
    {
        [SerializeField]
        private TextScreenRenderer temperatureScreen;

        [HelpBox("{0}: Exterior Temp\n" +
                 "{1}: Interior Temp\n" +
                 "{2}: Interior Trend\n" +
                 "{3}: Radiator\n" +
                 "{4}: Wind\n" +
                 "{5}: Visibility", HelpBoxType.Info)]
        [SerializeField, TextArea(8, 12)]
        private string screenFormat;

        [SerializeField]
        private float criticalInteriorTemp;

        [SerializeField]
        private Color warningColor = Color.red; 
        /// <summary>
        /// Flipped after each update; combined with the critical check it makes the warning blink.
        /// </summary>
        private bool oddTick;

        private void Start() => TickSystem.LowTick += LowTick;
        private void OnDestroy() => TickSystem.LowTick -= LowTick;
        private void LowTick()
        {
            UpdateScreen();
        }

        private void UpdateScreen()
        {
            if (!temperatureScreen) return; 
            var vehicle = Vehicle.Instance;

            temperatureScreen.TextLayer.Clear();
            
            Color color = vehicle.Interior.InteriorTemperature < criticalInteriorTemp && oddTick ? warningColor : Color.white;

            var exteriorTemp = FormatTemperature(vehicle.Interior.ExteriorTemperature);
            var interiorTemp = FormatTemperature(vehicle.Interior.InteriorTemperature);
            // The trend is multiplied by ten before formatting.
            var interiorTrend = FormatTemperature(vehicle.Interior.InteriorTemperatureTrend * 10);
            
            var radiator = vehicle.GetModule<Radiator>();
            // An inactive radiator shows OFF instead of a temperature.
            var radiatorTemp = radiator.IsActive ? FormatTemperature(radiator.OutputTemperature) : "OFF";
            
            var currentZone = EnvironmentZone.GetClosestZoneInRange(vehicle.transform.position);
            var wind = "---";
            var visibility = "---";
            
            // Without a zone in range, wind and visibility stay as ---.
            if (currentZone)
            {
                // Maps wind strength linearly: 0 gives 60 and 0.5 gives 180.
                wind = $"{Mathf.RoundToInt(60 + currentZone.WindStrength * 240)}";
                // Example: fog factor 0.1 gives 4/0.1 = 40 and shows 400 m; the value is capped at
                // 900, and D3 pads 50 to 050.
                var visibilityValue = (int)Mathf.Clamp(4 / currentZone.FogDensityFactor, 0, 90) * 10;
                visibility = $"{visibilityValue:D3} m";
            }

            
            // The argument order must match the {0}..{5} indices documented in the help box.
            var screenString = string.Format(screenFormat, 
                exteriorTemp, 
                interiorTemp, 
                interiorTrend,             
                radiatorTemp,
                wind,
                visibility);
            
            temperatureScreen.TextLayer.Write(screenString, color);

            oddTick = !oddTick;
            
            temperatureScreen.Render();
        }

        /// <summary>
        /// Rounds, clamps to ±99 and zero-pads non-negative values with a plus sign: 5.4 becomes
        /// +05°C and -3.2 becomes -3°C.
        /// </summary>
        private string FormatTemperature(float temp)
        {
            var value = Mathf.Clamp(Mathf.RoundToInt(temp), -99, 99);
            if (value >= 0) return $"+{value:D2}°C";
            return $"{value}°C";
        }

        private void OnValidate()
        {
            if(!temperatureScreen) return;
            
            // Copies the template into the renderer and revalidates it, so the raw format shows in
            // the editor.
            temperatureScreen.initialText = screenFormat;
            temperatureScreen.OnValidate();
        }
        
    }
}
