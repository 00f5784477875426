/*
 * Turns engine activity into power for the vehicle's PowerStorage and drives the generator's lamp,
 * emission glow, animator and sound. The ignition button toggles generatorIsActive. Each
 * PreTickUpdate asks the Engine for a fuel fraction through DrawPowerFromEngine, maps it through
 * energyGenerationCurve, scales it by maxEnergyGenerationRate and adds the result to storage. The
 * visuals follow GeneratesEnergy, which needs both the generator switch and an ignited engine.
 */
using System;
using MiraRo.Serialization;
using FMODUnity;
using UnityEngine;
using UnityEssentials;

namespace MiraRo {
    public class PowerGenerator : VehicleModule, IVariableProvider {

        [Header("Value Provider")]
        [SerializeField] private Button generatorIgnition;
        [SerializeField] private Lamp generatorStateLamp;

        [Header("References")]
        [SerializeField] private Animator animator;
        [SerializeField] private MeshRenderer meshRenderer;
        /// <summary>
        /// Created lazily in both OnValidate and OnEnable, since either may run first. It is shared
        /// by the editor preview and the per-tick fade.
        /// </summary>
        private MaterialPropertyBlock generatorMaterialOverride;

        [Header("Generator Properties")]
        [SerializeField] public bool generatorIsActive;

        [Header("Visuals")] 
        [SerializeField, Range(0, 20)] private float emissionIntensity = 10f;
        [SerializeField, Range(0.1f, 100f)] private float emissionTransitionSpeed = 5f;

        [SerializeField] private StudioEventEmitter soundEmitter;

        [SerializeField, CurveUsage(0, 0, 1, 1, CurveColor.Blue)] 
        private AnimationCurve energyGenerationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField, Persistent]
        private int maxEnergyGenerationRate = 10;
        [SerializeField, ReadOnly] public int generatedEnergy = 1;

        public bool GeneratesEnergy => generatorIsActive && EngineActive;

        /// <summary>
        /// Checks that the Engine module exists before reading its ignition flag.
        /// </summary>
        private bool EngineActive => Vehicle.GetModule<Engine>() != null 
                                     && Vehicle.GetModule<Engine>().engineIsIgnited;

        public int GeneratedEnergy => generatedEnergy;

        private void ToggleGenerator() {
            generatorIsActive = !generatorIsActive;
        }

        /// <summary>
        /// Pushes emissionIntensity into the renderer so that inspector edits show at once.
        /// </summary>
        private void OnValidate() {
            if (generatorMaterialOverride == null) {
                generatorMaterialOverride = new();
            }
            
            generatorMaterialOverride.SetFloat("_EmissionIntensity", emissionIntensity);
            
            meshRenderer?.SetPropertyBlock(generatorMaterialOverride);
        }

        protected override void OnEnable() {
            base.OnEnable();

            if (generatorMaterialOverride == null) {
                generatorMaterialOverride = new();
            }
            
            generatorIgnition.Pressed += ToggleGenerator;
            
            if (soundEmitter) {
                soundEmitter.Play();
            }
        }

        protected override void OnDisable() {
            base.OnDisable();
            
            generatorIgnition.Pressed -= ToggleGenerator;
            
            if (soundEmitter) {
                soundEmitter.Stop();
            }
        }

        protected override void Start() {
            base.Start();
            
            // Forces the switch off at start unless the engine is already ignited.
            generatorIsActive = GeneratesEnergy;
        }

        protected override void PreTickUpdate() {
            base.PreTickUpdate();

            PowerStorage vehiclePowerStorage = Vehicle.GetModule<PowerStorage>();
            FuelStorage fuelStorage = Vehicle.GetModule<FuelStorage>();
            
            // Called every pre-tick with the switch state. The fraction it returns becomes the
            // input to the generation curve.
            float consumedFuelPercentage = Vehicle.GetModule<Engine>().DrawPowerFromEngine(this, generatorIsActive);

            // Example: with the default linear curve, a maximum of 10 and a fraction of 0.37, the
            // result is RoundToInt(3.7) = 4. It is 0 whenever the switch is off or the engine is
            // not ignited.
            generatedEnergy = generatorIsActive && EngineActive
                ? Mathf.RoundToInt(energyGenerationCurve.Evaluate(consumedFuelPercentage)
                                   * maxEnergyGenerationRate)
                : 0;
            
            // Only accumulates the amount; PowerStorage applies it in its own TickUpdate.
            vehiclePowerStorage.AddPower(generatedEnergy);
            
            if (generatorStateLamp) {
                if (GeneratesEnergy) {
                    generatorStateLamp.SetState(Lamp.State.On);
                }
                else {
                    generatorStateLamp.SetState(EngineActive
                        ? Lamp.State.Dim
                        : Lamp.State.Off);
                }
            }

            // Reads back the last written intensity so the fade continues from where it left off.
            meshRenderer?.GetPropertyBlock(generatorMaterialOverride);

            float targetIntensity = GeneratesEnergy ? emissionIntensity : 0;

            float currentIntensity =
                generatorMaterialOverride.GetFloat("_EmissionIntensity");

            // Steps by frame time, not tick time: at a speed of 5 and 0.02 s per frame the step is
            // 0.1, so a fade from 0 to 10 takes about 2 s.
            float intensity = Mathf.MoveTowards(
                currentIntensity, targetIntensity, Time.deltaTime * emissionTransitionSpeed);

            generatorMaterialOverride.SetFloat("_EmissionIntensity",
                intensity);

            meshRenderer?.SetPropertyBlock(generatorMaterialOverride);

            animator.SetBool("GeneratesEnergy", GeneratesEnergy);

            if (soundEmitter) {
                soundEmitter.SetParameter("PowerGeneratorState", GeneratesEnergy ? 1 : 0);
            }
        }

        /// <summary>
        /// Any index outside 0 to 2 leaves value and id unchanged.
        /// </summary>
        public void GetExposedVariable(int index, ref ControlValue value, ref string id) {
            switch (index) {
                case 0:
                    id = "generatedEnergy";
                    value = generatedEnergy;
                    break;
                case 1:
                    id = "Durability";
                    value = Durability;
                    break;
                case 2:
                    id = "GeneratesEnergy";
                    value = GeneratesEnergy;
                    break;
            }
        }

        public void SetActive(bool active) {
            generatorIsActive = active;
        }
    }
}
