/*
 * Drives a snow visual effect each LateUpdate. Density is sampled at the effect's own position: it
 * is zero inside any interior area that stops snow, otherwise the nearest environment zone's
 * density, or zero when no zone is in range. When a vehicle exists, its interior SDF texture,
 * world centre, Euler angles and box size are passed to the effect. Turbulence amplitude is fixed
 * at 90.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace MiraRo {
    [RequireComponent(typeof(VisualEffect))]
    public class SnowEffect : MonoBehaviour {
        private static int DENSITY_ID = Shader.PropertyToID("density");
        private static int CENTER_ID = Shader.PropertyToID("VehicleInteriorCutout_center");
        private static int ROTATION_ID = Shader.PropertyToID("VehicleInteriorCutout_angles");
        private static int SIZE_ID = Shader.PropertyToID("VehicleInteriorCutout_size");
        private static int TURBULENCEAMPLITUDE = Shader.PropertyToID("Turbulence Amplitude");
        private static int VEHICLE_SDF_ID = Shader.PropertyToID("VehicleInteriorCutoutSDF");
        private static int VEHICLE_TRANSFORM_POS_ID = Shader.PropertyToID("VehicleInteriorCutoutTransform_position");
        private static int VEHICLE_TRANSFORM_ROT_ID = Shader.PropertyToID("VehicleInteriorCutoutTransform_angles");
        private static int VEHICLE_TRANSFORM_SIZE_ID = Shader.PropertyToID("VehicleInteriorCutoutTransform_scale");

        private VisualEffect effect;

        private void Start() {
            effect = GetComponent<VisualEffect>();
        }

        private float GetSnowDensity() {
            var areasAtPoint = InteriorArea.GetAreasAtPoint(transform.position);
            bool areaStopsSnow = false;
            // One stopping area is enough, so the loop breaks at the first one found.
            foreach (var area in areasAtPoint) {
                if (area.StopSnowParticles) {
                    areaStopsSnow = true;
                    break;
                }
            }
            if (areaStopsSnow) {
                return 0f;
            }
            EnvironmentZone closest = EnvironmentZone.GetClosestZoneInRange(transform.position);
            if (closest == null) {
                return 0f;
            }
            return closest.SnowDensity;
        }

        private void LateUpdate() {
            float density = GetSnowDensity();
            effect.SetFloat(DENSITY_ID, density);
            effect.SetFloat(TURBULENCEAMPLITUDE, 90f);
            // With no vehicle, this code leaves the cutout values already on the effect untouched.
            if (Vehicle.Instance) {
                Vehicle.Instance.Interior.InteriorSDFProvider.GetVFXParameters(out var center, out var rotation, out var size, out var sdf);
                effect.SetTexture(VEHICLE_SDF_ID, sdf);
                effect.SetVector3(VEHICLE_TRANSFORM_POS_ID, center);
                effect.SetVector3(VEHICLE_TRANSFORM_ROT_ID, rotation);
                effect.SetVector3(VEHICLE_TRANSFORM_SIZE_ID, size);
            }
        }
    }
}
