/*
 * Plays an ambient FMOD event on the same object from Start until OnDestroy. Each frame it sets
 * the event's parameters from where the local player's camera sits among the interior areas and
 * from the vehicle's forward speed.
 */
using FMODUnity;
using MiraRo.Players;
using UnityEssentials;
using UnityEngine;

namespace MiraRo
{
    [RequireComponent(typeof(StudioEventEmitter))]
    public class AmbientAudioController : MonoBehaviour
    {
        
        [SerializeField] private float maxSpeed = 50;
        
        private StudioEventEmitter emitter;
        
        private void Start()
        {
            emitter = this.GetRequiredComponent<StudioEventEmitter>();
            emitter.Play();
        }
        
        private void OnDestroy() => emitter.Stop();
        
        private void Update()
        {
            bool insideVehicle = false;
            bool inside = false;

            Vector3 playerPos = Player.LocalInstance.Camera.transform.position;
            
            foreach (var area in InteriorArea.Instances)
            {
                if (area.IsPointInside(playerPos))
                {
                    inside = true;
                    if (area.Type == InteriorArea.InteriorType.Vehicle)
                        insideVehicle = true;
                }
            }

            var vehicle = Vehicle.Instance;
            // The speed is normalized against maxSpeed. At the default 50, a speed of -25 km/h
            // gives |-25/50| = 0.5, 80 km/h is clamped to 1, and no vehicle gives 0.
            float speed = vehicle ? Mathf.Clamp01(Mathf.Abs(vehicle.ForwardVelocityKmH / maxSpeed)) : 0;

            emitter.SetParameter("Speed", speed);
            // Outside drops to 0 only inside a vehicle-type area, so a non-vehicle interior still
            // counts as outside while InBuilding reads 1.
            emitter.SetParameter("Outside", insideVehicle ? 0 : 1);
            emitter.SetParameter("InBuilding", inside ? 1 : 0);
        }
    }
}
