/*
 * Binds a set of in-world controls to an EnvironmentZone's weather settings. Start subscribes to
 * TickSystem.Tick and seeds each assigned control from the zone's profile, scaled into a 0 to 1
 * range. It then gives the zone a copy of the profile, or a blank one. On every tick, TickUpdate
 * reads each control, scales the value back, writes it into the zone's profile and refreshes the
 * readout text. OnDestroy removes the tick subscription.
 */
using TMPro;
using UnityEngine;

namespace MiraRo
{
    public class EnvironmentZoneControlPanel : MonoBehaviour
    {
        [SerializeField] private EnvironmentZone zone;

        [SerializeField] private ValueProvider activationSwitch;
        [SerializeField] private ValueProvider temperatureControl;
        [SerializeField] private ValueProvider snowControl;
        [SerializeField] private ValueProvider fogControl;
        [SerializeField] private ValueProvider damageControl;
        [SerializeField] private ValueProvider signalReductionControl;
        [SerializeField] private ValueProvider windStrengthControl;
        [SerializeField] private TextMeshPro outputText;

        private void Start()
        {
            TickSystem.Tick += TickUpdate;

            // Get the default weather profile from our zone
            if (zone.WeatherProfile)
            {
                if (temperatureControl)
                    temperatureControl.WriteValue(Mathf.InverseLerp(0f, -100f, zone.WeatherProfile.temperature));
                if (snowControl)
                    snowControl.WriteValue(zone.WeatherProfile.snowDensity / 10f);
                if (fogControl)
                    fogControl.WriteValue(zone.WeatherProfile.fogDensityFactor / 10f);
                if (damageControl)
                    damageControl.WriteValue(zone.WeatherProfile.environmentDamageFactor / 10f);
                if (signalReductionControl)
                    signalReductionControl.WriteValue(zone.WeatherProfile.signalReduction);
                if (windStrengthControl)
                    windStrengthControl.WriteValue(zone.WeatherProfile.windStrength);
            }

            // Create a new instance so we dont affect the base asset
            var instance = zone.WeatherProfile ? Instantiate(zone.WeatherProfile) : ScriptableObject.CreateInstance<WeatherProfile>();
            zone.SetWeatherProfile(instance);
        }

        private void OnDestroy()
        {
            TickSystem.Tick -= TickUpdate;
        }

        private void TickUpdate()
        {
            if (activationSwitch)
                zone.enabled = (bool)activationSwitch.ReadValue();

            if (temperatureControl)
                zone.WeatherProfile.temperature = Mathf.Lerp(0f, -100f, (float)temperatureControl.ReadValue());
            if (snowControl)
                zone.WeatherProfile.snowDensity = (float)snowControl.ReadValue() * 10f;
            if (fogControl)
                zone.WeatherProfile.fogDensityFactor = (float)fogControl.ReadValue() * 10f;
            if (damageControl)
                zone.WeatherProfile.environmentDamageFactor = (float)damageControl.ReadValue() * 10f;
            if (signalReductionControl)
                zone.WeatherProfile.signalReduction = (float)signalReductionControl.ReadValue();
            if (windStrengthControl)
                zone.WeatherProfile.windStrength = (float)windStrengthControl.ReadValue();

            if (outputText)
            {
                // P0 prints a fraction as a whole percentage, so a signalReduction of 0.5 shows as
                // 50 percent. F1 shows one decimal place.
                outputText.text =
                    $"State: {zone.enabled}" + "\n" +
                    $"Temperature: {zone.WeatherProfile.temperature:F1}°C" + "\n" +
                    $"Snow Density: {zone.WeatherProfile.snowDensity:F1}" + "\n" +
                    $"Fog Density Factor: {zone.WeatherProfile.fogDensityFactor:F1}" + "\n" +
                    $"Environment Damage Factor: {zone.WeatherProfile.environmentDamageFactor:F1}" + "\n" +
                    $"Signal Reduction: {zone.WeatherProfile.signalReduction:P0}" + "\n" +
                    $"Wind Strength: {zone.WeatherProfile.windStrength:P0}";
            }
        }
    }
}
