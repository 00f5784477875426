/*
 * Starts a main emitter and an optional charger emitter in Start, and stops both in OnDestroy.
 * Each frame it sends them the assigned generator engine's values.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEssentials;
using Random = UnityEngine.Random;

namespace MiraRo
{
    public class GeneratorEngineSound : MonoBehaviour
    {
        
        [SerializeField] private GeneratorEngine generatorEngine;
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
            // With no generator assigned, no parameters are sent, so the events keep their last
            // values.
            if (generatorEngine)
            {
                // The ignition flag is passed as a bool rather than converted to 0 or 1.
                emitter.SetParameter("IgnitionState", generatorEngine.IsIgnited);               
                // This and the following values go out as the generator reports them, without the
                // normalizing and clamping applied in EngineSounds.
                emitter.SetParameter("RPM", generatorEngine.rpm);               
                emitter.SetParameter("Gear", generatorEngine.gear);               
                emitter.SetParameter("EngineLoad", generatorEngine.engineLoad);               
                emitter.SetParameter("Speed", generatorEngine.speed);         
                emitter.SetParameter("BoostAmount", generatorEngine.boostAmount);               
                
                if (chargerEmitter)
                {
                    chargerEmitter.SetParameter("StarterCharge", generatorEngine.NormalizedStarterCharge);
                    // State is true while the starter holds some charge and the generator is not
                    // ignited.
                    chargerEmitter.SetParameter("State", generatorEngine.NormalizedStarterCharge > 0 && !generatorEngine.IsIgnited);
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
