/*
 * Aims a directional sun light from the world clock. It updates every updateRate seconds of
 * unscaled time in play mode and every frame in the editor. Each update builds a UTC date in the
 * year 2000 from month, day and the clock's fraction of the day, and gets azimuth and elevation
 * from SunPosition. It then rotates the light and sets light dimming and a night ambient volume
 * weight from how high the sun stands.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace MiraRo
{
    [ExecuteInEditMode]
    public class SunPositionController : MonoBehaviour
    {
        [SerializeField]
        private float longitude = 8.5f;
        [SerializeField]
        private float latitude = 47f;

        [SerializeField, UnityEssentials.Required]
        private Light sunLight;
        [SerializeField]
        private Volume nightAmbientVolume;

        [Range(1, 12)]
        public int month = 6;
        [Range(0, 31)]
        public int day = 15;

        [Range(0f, 1f)]
        public float updateRate = 0.05f;

        [Range(0, 1f)]
        public float sunIntensityMultiplier = 1f;

        [SerializeField]
        private float rotationOffset = 0f;

        public AnimationCurve intensityByElevation = new AnimationCurve(
            new Keyframe(-1f, 0f), new Keyframe(-0.1f, 0f), new Keyframe(0.1f, 1f), new Keyframe(1f, 1f));

        public AnimationCurve nightAmbientByElevation = new AnimationCurve(
           new Keyframe(-1f, 1f), new Keyframe(-0.1f, 1f), new Keyframe(0.1f, 0f), new Keyframe(1f, 0f));

        private float updateCooldown = 0f;

        public void SetLocation(float longitude, float latitude)
        {
            this.longitude = longitude;
            this.latitude = latitude;
        }

        private void Update()
        {
            if (!sunLight || !WorldTimeController.Instance)
                return;

            updateCooldown -= Time.unscaledDeltaTime;

            if (updateCooldown <= 0f || !Application.isPlaying)
            {
                SetPosition(WorldTimeController.Instance.DayTime);
                updateCooldown = updateRate;
            }
        }

        private void SetPosition(DayTime time)
        {
            int safeMonth = Mathf.Clamp(month, 1, 12);
            // 2000 is a leap year, so February allows day 29, and a day of 0 from the slider is
            // raised to 1.
            int safeDay = Mathf.Clamp(day, 1, DateTime.DaysInMonth(2000, safeMonth));
            // The kind is Utc, so the ToUniversalTime call inside CalculateSunPosition leaves the
            // time unshifted.
            SunPosition.CalculateSunPosition(new System.DateTime(2000, safeMonth, safeDay, 0, 0, 0, DateTimeKind.Utc).AddHours(time.NormalizedDayTime * 24f),
                latitude, longitude, out var azimuth, out var elevation);

            Vector3 rotation = new Vector3((float)elevation * Mathf.Rad2Deg, (float)azimuth * Mathf.Rad2Deg + 180f);
            rotation.y += rotationOffset;
            sunLight.transform.localRotation = Quaternion.Euler(rotation);

            // With the pitch equal to the elevation, this is the sine of the elevation: 1 at the
            // zenith, 0 at the horizon and negative below it.
            float sunDir = -sunLight.transform.forward.y;
            // The default curve has flat tangents, so dimming eases from 0 at sunDir -0.1 to 1 at
            // 0.1, giving 0.5 exactly at the horizon. The light must carry HDAdditionalLightData.
            sunLight.GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>().lightDimmer = intensityByElevation.Evaluate(sunDir) * sunIntensityMultiplier;

            if (nightAmbientVolume)
            {
                float nightAmbientWeight = Mathf.Clamp01(nightAmbientByElevation.Evaluate(sunDir));
                nightAmbientVolume.weight = nightAmbientWeight;
            }
        }
    }
}
