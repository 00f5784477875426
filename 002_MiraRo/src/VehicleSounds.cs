/*
 * Drives a vehicle's rolling, rumbling, brake and impact FMOD emitters. The first three start in
 * Start and stop in OnDestroy. Each frame, each of them gets a Speed value from the vehicle's
 * absolute forward speed mapped through its own km/h range, and the brake emitter also gets the
 * normalized brake amount. Collisions reported by the vehicle replay the impact emitter with a
 * power derived from the collision force.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class VehicleSounds : MonoBehaviour
    {
        [SerializeField]
        private FMODUnity.StudioEventEmitter rollingSoundEmitter;
        
        [Space(20)]
        [SerializeField]
        private FMODUnity.StudioEventEmitter rumblingSoundEmitter;

        [SerializeField, Suffix("km/h")]
        private FloatRange rollingVelocityRange = new FloatRange(0, 60);
        
        [SerializeField, Suffix("km/h")]
        private FloatRange rumbleVelocityRange = new FloatRange(0, 60);
        
        [SerializeField, Suffix("km/h")]
        private FloatRange brakeVelocityRange = new FloatRange(0, 60);

        [Space(20)]
        [SerializeField]
        private FMODUnity.StudioEventEmitter brakeSoundEmitter;

        [Space(20)]
        [SerializeField]
        private FMODUnity.StudioEventEmitter impactSoundEmitter;
        
        [SerializeField]
        private FloatRange impactPowerByForceRange = new FloatRange(0, 100);

        /// <summary>
        /// This is the vehicle found above this object in the hierarchy. Update reads it every
        /// frame.
        /// </summary>
        private Vehicle vehicle;
        
        private void Start()
        {
            vehicle = Vehicle.FindInHierarchy(transform);
            
            rollingSoundEmitter.Play();
            
            rumblingSoundEmitter.Play();
            
            brakeSoundEmitter.Play();

            // This subscription is removed in OnDestroy if the vehicle still exists.
            vehicle.Collided += OnVehicleCollision;
        }
        
        private void OnDestroy()
        {
            rollingSoundEmitter.Stop();
            
            rumblingSoundEmitter.Stop();
            
            brakeSoundEmitter.Stop();

            if (vehicle)
                vehicle.Collided -= OnVehicleCollision;
        }

        private void Update()
        {
            // The absolute value makes reversing sound like forward motion. With the default 0 to
            // 60 range, 30 km/h sits halfway.
            float rollingVelocity = rollingVelocityRange.InverseLerp(Mathf.Abs(vehicle.ForwardVelocityKmH));
            rollingSoundEmitter.SetParameter("Speed", rollingVelocity);
            
            float rumblingVelocity = rumbleVelocityRange.InverseLerp(Mathf.Abs(vehicle.ForwardVelocityKmH));
            rumblingSoundEmitter.SetParameter("Speed", rumblingVelocity);
            
            float brakeVelocity = brakeVelocityRange.InverseLerp(Mathf.Abs(vehicle.ForwardVelocityKmH));
            brakeSoundEmitter.SetParameter("Speed", brakeVelocity);
            brakeSoundEmitter.SetParameter("Braking", vehicle.NormalizedBrake);
        }

        private void OnVehicleCollision(Collision arg1, float force)
        {
            
            // The force is placed within a range that runs from 0 to 100 by default.
            float impactPower = impactPowerByForceRange.InverseLerp(force);
            // A force that maps to 0 or below plays nothing.
            if (impactPower > 0)
            {
                // Play comes before SetParameter, so the power applies to the newly started impact
                // event.
                impactSoundEmitter.Play();
                impactSoundEmitter.SetParameter("ImpactPower", impactPower);
            }
        }

    }
}
