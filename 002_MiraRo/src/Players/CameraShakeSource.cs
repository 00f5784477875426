/*
 * Adds shake around this object's position while it is enabled and registered with
 * CameraShakeController. Its intensity is scaled by a distance falloff over pointFadeDistances,
 * which is drawn as two spheres when the object is selected.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo.Players
{
    public class CameraShakeSource : MonoBehaviour
    {
        public FloatRange pointFadeDistances = new FloatRange(1f, 10f);
        [Range(0f, 8f)]
        public float intensity = 1f;

        protected Color GizmoColor => new Color(1f, .5f, 0f, .5f);

        void OnEnable()
        {
            CameraShakeController.RegisterShakeSource(this);
        }
        void OnDisable()
        {
            CameraShakeController.RemoveShakeSource(this);
        }

        public float GetShakeAmplitude(Vector3 position)
        {
            return GetSourceIntensity(position) * intensity;
        }

        public float GetSourceIntensity(Vector3 position)
        {
            // A range that ends at or below zero, such as an impulse created with radius 0, gives
            // no shake.
            if (pointFadeDistances.max <= 0f)
                return 0f;

            float distance = Vector3.Distance(position, transform.position);
            return 1f - pointFadeDistances.InverseLerp(distance);
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = GizmoColor;
            Gizmos.DrawWireSphere(transform.position, pointFadeDistances.min);
            Gizmos.DrawWireSphere(transform.position, pointFadeDistances.max);
        }
    }
}
