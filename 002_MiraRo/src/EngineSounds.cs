/*
 * Starts a main engine emitter and an optional starter-charger emitter in Start, and stops both in
 * OnDestroy. Each frame it feeds them values from the referenced engine.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEssentials;
using Random = UnityEngine.Random;

namespace MiraRo
{
    public class EngineSounds : MonoBehaviour
    {
        [SerializeField] private ObjectReference<IEngine> engine;
        [SerializeField, Required] private AudioEmitter emitter;
        [SerializeField] private AudioEmitter chargerEmitter;
        
        [SerializeField, Suffix("km/h")]
        private float maxSpeed = 50;
        
        private void Start()
        {
            emitter.Play();
            if (chargerEmitter)
                chargerEmitter.Play();
        }
        
        private void Update()
        {
            // With no engine assigned, no parameters are sent, so both events keep their last
            // values.
            if (engine)
            {
                var currentEngine = engine.Value;

                emitter.SetParameter("IgnitionState", currentEngine.IgnitionState ? 1 : 0);
                // RPM is normalized against the engine's maximum. For example, 3000 out of 6000
                // sends 0.5.
                emitter.SetParameter("RPM", currentEngine.RPM / currentEngine.MaxRPM);
                // The gear index is shifted up by one, so gear 0 is sent as 1.
                emitter.SetParameter("Gear", currentEngine.Gear + 1);
                emitter.SetParameter("EngineLoad", currentEngine.EngineLoad);
                // The absolute value means reversing sounds like driving forward. At a maxSpeed of
                // 50, 75 km/h gives 1.5, which is clamped to 1.
                emitter.SetParameter("Speed", Mathf.Clamp01(Mathf.Abs(currentEngine.SpeedKmH) / maxSpeed));
                emitter.SetParameter("BoostAmount", currentEngine.BoostAmount);
                            
                if (chargerEmitter)
                {
                    chargerEmitter.SetParameter("StarterCharge", currentEngine.NormalizedStarterCharge);
                    // State is true while the starter holds some charge and the ignition is off.
                    chargerEmitter.SetParameter("State", currentEngine.NormalizedStarterCharge > 0 && !currentEngine.IgnitionState);
                }
            }
        }
        
        private void OnDestroy()
        {
            emitter.Stop();
            if (chargerEmitter)
                chargerEmitter.Stop();
        }
    }
}
