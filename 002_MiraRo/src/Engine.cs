/*
 * Simulates a vehicle engine across two loops. TickUpdate drains the starter charge built by
 * cranking the starter lever. While the engine runs, it also burns fuel from the vehicle's
 * FuelStorage and stops the engine when a draw is refused, then advances boost charge and drives
 * the status lamps. FixedUpdate moves RPM toward a target set by the throttle or by the wheels,
 * and turns throttle into OutputTorque through the torque, RPM and boost factors. It then builds
 * or cools engine pressure, which stops the engine and locks it as overstressed at the break point
 * until it cools to zero.
 */
using System;
using System.Collections.Generic;
using MiraRo.Serialization;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class Engine : VehicleModule, IEngine, IRepairable, IVariableProvider
    {
        /// <summary>
        /// Start subscribes to these controls and to boostButton without null checks, so each must
        /// be assigned in the inspector.
        /// </summary>
        [SerializeField] private Lever starterLever;
        [SerializeField] private ValueProvider engineIgnition;
        [SerializeField] private ValueProvider engineCoolingControl;

        /// <summary>
        /// Both lamps are optional; TickUpdate checks each one before setting its state.
        /// </summary>
        [SerializeField] private Lamp ignitionStateLamp;
        [SerializeField] private Lamp overstressedStateLamp;


        [SerializeField] private Animator animator;
        [Header("Starter Properties")] [SerializeField]
        private float engineStarterValue;

        [SerializeField] private float starterIncreaseRate = 1;
        [SerializeField] private float starterDecreaseRate = 0.2f;

        [SerializeField, CurveUsage(0, 0, 1, 1, color: CurveColor.Red)]
        private AnimationCurve starterIncreaseRateCurve = AnimationCurve.Linear(0, 0, 1, 1);

        /// <summary>
        /// Charge above which ignition may start the engine; with the defaults, cranking must add
        /// more than 3 while decay removes 0.2 per second.
        /// </summary>
        [SerializeField] private float requiredStarterValue = 3f;
        [SerializeField] private float maxStarterValue = 5f;

        [SerializeField, CurveUsage(0, 0, 1, 1, color: CurveColor.Green)]
        private AnimationCurve throttlePowerCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [Header("Engine Properties"), SerializeField, Persistent]
        public bool engineIsIgnited;

        [Header("Engine Pressure")] [SerializeField]
        private float basePressure = 20;

        [SerializeField] private float basePressureFluctuation = 5;

        /// <summary>
        /// Kept above zero because NormalizedEnginePressure and exposed index 4 divide by it.
        /// </summary>
        [SerializeField, Min(0.01f)] private float pressureBreakPoint = 100;

        [SerializeField, CurveUsage(0, 0, 1, 1, CurveColor.Green)]
        private AnimationCurve pressureBuildUpCurve = AnimationCurve.Linear(0, 0, 1, 1);

        /// <summary>
        /// Units per second: build-up at full curve output, passive cooling applied every step, and
        /// extra cooling scaled by engineCoolingControl.
        /// </summary>
        [SerializeField] private float pressureBuildUpRate = 10;
        [SerializeField] private float pressureCoolDownRate = 5;
        [SerializeField] private float quickPressureCoolDownRate = 15;

        /// <summary>
        /// Largest RPM change per second that MoveTowards allows in FixedUpdate.
        /// </summary>
        [SerializeField] private float rpmSeekerSpeed = 3;

        /// <summary>
        /// Together with gearRatio and finalDriveMultiplier, converts wheel collider RPM to engine
        /// RPM; with these values one wheel RPM maps to 3.2 × 3 × 10 = 96 engine RPM.
        /// </summary>
        [SerializeField] private float rpmMultiplier = 10;

        /// <summary>
        /// Raises the free-revving target above maxRpm (7200 × 1.5 = 10800 at full throttle); the
        /// clamp in FixedUpdate still caps engineRpm at maxRpm, so the limit is reached sooner.
        /// </summary>
        [SerializeField] private float neutralGearMultiplier = 1.5f;

        [Header("Rpm"), SerializeField]
        private float engineRpm;

        [SerializeField, CurveUsage(0, 0, 1, 5.0f, color: CurveColor.Green)]
        private AnimationCurve rpmTorqueCurve = new AnimationCurve();

        [SerializeField] private float idleRpm = 1200;
        [SerializeField] private float maxRpm = 7200;

        /// <summary>
        /// Sampled at throttle, times fuelConsumptionMultiplier, gives fuel used per second while
        /// running.
        /// </summary>
        [SerializeField, CurveUsage(0, 0, 1, 5, color: CurveColor.Yellow)] private AnimationCurve fuelConsumptionCurve;

        /// <summary>
        /// Fixed ratios, not shown in the inspector, used only to convert wheel RPM in FixedUpdate.
        /// </summary>
        private float gearRatio = 3.2f;

        private float finalDriveMultiplier = 3;

        /// <summary>
        /// Modules registered through DrawPowerFromEngine; each one adds 0.05 to
        /// AdditionalFuelConsumption.
        /// </summary>
        [SerializeField] private List<VehicleModule> engineSubscribingModules = new();

        [Header("Fuel")] [SerializeField] private float fuelConsumptionMultiplier = 1;

        [Header("Boost")] [SerializeField] private ValueProvider boostButton;
        [SerializeField] private Lamp boostStateIndicator;
        /// <summary>
        /// BoostReady needs BoostCharge strictly above this fraction.
        /// </summary>
        [SerializeField, Range(0, 1)] private float boostActivationThreshold;
        [SerializeField] private float boostTorqueMultiplier = 1.5f;

        [SerializeField, CurveUsage(0, -1, 1, 1)]
        private AnimationCurve boostBuildUpCurve = AnimationCurve.Linear(0, -1, 1, 1);

        [SerializeField] private float boostBuildUpSpeed = 0.1f;
        /// <summary>
        /// A full charge of 1 drains in this many seconds while boost is active.
        /// </summary>
        [SerializeField, Suffix("sec")] private float maxBoostDuration = 5f;
        
        /// <summary>
        /// Gates ignition: starter charge must exceed requiredStarterValue and the engine must not
        /// be overstressed.
        /// </summary>
        public bool EngineReadyToStart => (engineStarterValue > requiredStarterValue) && !IsOverstressed;

        /// <summary>
        /// Per-second fuel rate at full throttle from subscribers; three modules add 0.15, scaled
        /// by throttle in TickUpdate.
        /// </summary>
        private float AdditionalFuelConsumption => engineSubscribingModules.Count * 0.05f;
        private FuelStorage FuelStorage => Vehicle.GetModule<FuelStorage>();
        /// <summary>
        /// Previous lever value, kept so that only forward lever motion adds starter charge.
        /// </summary>
        private float lastStarterCrankState;

        private IRepairable repairableImplementation;

        #region Events

        public event Action Started;
        public event Action Stopped;

        public event Action Overpressured;
        public event Action BoostStarted;
        public event Action BoostStopped;

        #endregion

        #region Input procesing

        /// <summary>
        /// Acts only when the ignition value turns true and toggles the engine; a start request is
        /// ignored unless EngineReadyToStart holds.
        /// </summary>
        private void OnIngnitionInputChange(ControlValue state)
        {
            if (!state) return;

            if (engineIsIgnited)
            {
                StopEngine();
            }
            else
            {
                if (EngineReadyToStart)
                    StartEngine();
            }
        }

        /// <summary>
        /// Clears the starter charge, so a later restart needs fresh cranking.
        /// </summary>
        private void StartEngine()
        {
            engineIsIgnited = true;
            animator.SetBool("engineIgnited", true);
            engineStarterValue = 0;
            Started?.Invoke();
        }

        /// <summary>
        /// Returns early when already off, so Stopped fires once per run even if fuel loss and
        /// overpressure both call this.
        /// </summary>
        private void StopEngine()
        {
            if (!engineIsIgnited) return;
            animator.SetBool("engineIgnited", false);
            engineIsIgnited = false;
            Stopped?.Invoke();
        }

        /// <summary>
        /// Returns RPM as 0..1 of maxRpm (3600 of 7200 gives 0.5). Subscribing adds the module once
        /// and ignores duplicates; passing subscribe false removes it, which changes the extra fuel
        /// draw from the next tick.
        /// </summary>
        public float DrawPowerFromEngine(VehicleModule module, bool subscribe = true)
        {
            var output = Mathf.InverseLerp(0, maxRpm, engineRpm);

            if (subscribe && !engineSubscribingModules.Contains(module))
            {
                engineSubscribingModules.Add(module);
                return output;
            }

            if (!subscribe && engineSubscribingModules.Contains(module))
            {
                engineSubscribingModules.Remove(module);
            }

            return output;
        }

        #endregion input processing

        #region Unity methods

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();

            engineIgnition.ValueChanged += OnIngnitionInputChange;
            starterLever.ValueChanged += OnStarterCrankChange;
            boostButton.ValueChanged += OnBoostButtonChange;

            engineIsIgnited = false;
        }

        /// <summary>
        /// Adds charge only for forward motion: moving from 0.2 to 0.6 with rate 1 and the linear
        /// curve adds 0.4 × 0.6 = 0.24. Backward motion adds nothing, so repeated strokes
        /// accumulate charge; the last value is stored even while overstressed.
        /// </summary>
        private void OnStarterCrankChange(ControlValue v)
        {
            if (v > lastStarterCrankState && !IsOverstressed)
            {
                var delta = starterIncreaseRate * (v - lastStarterCrankState);
                engineStarterValue += delta * starterIncreaseRateCurve.Evaluate(v);
            }

            lastStarterCrankState = v;
        }

        #endregion

        #region Tick Methods

        /// <summary>
        /// Runs starter decay, fuel burn, boost and lamps in that order, timed by
        /// TickSystem.TickDelta rather than frame time.
        /// </summary>
        protected override void TickUpdate()
        {
            if (engineIsIgnited)
            {
                // Reset starter value while engine is running
                engineStarterValue = 0;
            }

            if (engineStarterValue > 0)
            {
                // The upper bound trims any overshoot left by cranking since the last tick.
                engineStarterValue = Mathf.Clamp(engineStarterValue - starterDecreaseRate * TickSystem.TickDelta, 0,
                    maxStarterValue);
            }

            if (engineIsIgnited)
            {
                // Fuel per tick is curve(throttle) × multiplier plus throttle × subscriber rate,
                // both times the tick length.
                ControlValue throttle = Vehicle.Inputs.Throttle.ReadValue();

                // Subtract fuel
                var fuelSpent = fuelConsumptionCurve.Evaluate(throttle) * fuelConsumptionMultiplier *
                                TickSystem.TickDelta;

                // Modules drawing power from the engine consume additional fuel
                var additionalSpent = (throttle * AdditionalFuelConsumption) * TickSystem.TickDelta;

                var actualAmount = fuelSpent + additionalSpent;
                // SubtractFuel subtracts nothing when asked for more than remains, so the engine
                // stops with that last remainder still in the tank.
                if (!FuelStorage.SubtractFuel(actualAmount))
                    StopEngine();
            }

            // Called every tick even with the engine off, so boost is cancelled and its charge
            // reset after a stop.
            HandleBoost();

            // Lit while running, pending once the engine can be started, off otherwise.
            if (ignitionStateLamp)
            {
                if (engineIsIgnited)
                    ignitionStateLamp.SetState(Lamp.State.On);
                else
                    ignitionStateLamp.SetState(CanStart ? Lamp.State.Pending : Lamp.State.Off);
            }

            // Error once overstressed, pending from 75% of the break point, off otherwise.
            if (overstressedStateLamp)
                overstressedStateLamp.SetState(IsOverstressed
                    ? Lamp.State.Error
                    : IsAboutToOverstress
                        ? Lamp.State.Pending
                        : Lamp.State.Off);
        }

        /// <summary>
        /// Physics-rate loop: averages the RPM of all wheels, moves engineRpm toward its target,
        /// then sets OutputTorque. OutputTorque is the throttle curve × RPM curve × optional boost
        /// multiplier, and is zero when the engine is off or the parking brake is set. Pressure is
        /// updated last.
        /// </summary>
        private void FixedUpdate()
        {
            float avgWheelRpm = 0;

            foreach (Wheel w in Vehicle.AllWheels)
            {
                avgWheelRpm += w.wheelCollider.rpm * gearRatio * finalDriveMultiplier * rpmMultiplier;
            }

            // Free-revving target: idle at zero throttle, 10800 at full throttle with the
            // defaults.
            var rpmTarget = Mathf.Lerp(idleRpm, maxRpm * neutralGearMultiplier, Vehicle.Inputs.Throttle.ReadValue().Analog);

            // In neutral or with the parking brake set the engine revs freely; in gear its RPM
            // follows the average wheel RPM.
            var rpmTargetCurve = Vehicle.CurrentGear == 0 || Vehicle.ParkingBrakeSet
                ? rpmTarget
                : avgWheelRpm / Vehicle.AllWheels.Length;

            if (engineIsIgnited)
            {
                // Moves at most rpmSeekerSpeed × fixed step per update and stays within
                // idleRpm..maxRpm while running.
                engineRpm = Mathf.Clamp(
                    Mathf.MoveTowards(engineRpm, rpmTargetCurve, rpmSeekerSpeed * Time.fixedDeltaTime),
                    idleRpm, maxRpm);
            }
            else
            {
                // A stopped engine reads zero RPM, which also makes DrawPowerFromEngine return 0.
                engineRpm = 0;
            }

            // Transmit engine torque to Wheels
            var throttle = Vehicle.Inputs.Throttle.ReadValue();
            
            // Only transmit torque to wheels if engine is on, this is so we can have start and stall on hill
            var torque = engineIsIgnited && !Vehicle.ParkingBrakeSet
                ? throttlePowerCurve.Evaluate(throttle)
                : 0;


            // Apply RPM curve
            torque *= rpmTorqueCurve.Evaluate(Mathf.InverseLerp(idleRpm, maxRpm, engineRpm));

            // Apply boost
            if (BoostActive)
                torque *= boostTorqueMultiplier;

            // Fetch torque out for wheel usage
            OutputTorque = torque;

            // Calculate Engine pressure gathered
            HandleEnginePressure(throttle);
        }

        /// <summary>
        /// Pressure builds first, and the break check runs before cooling and clamping. At the
        /// break point the engine stops and becomes overstressed, and ignition refuses to start
        /// while overstressed. Pressure then falls at pressureCoolDownRate (100 / 5 = 20 seconds
        /// with the defaults) until it reaches zero and clears the flag.
        /// </summary>
        private void HandleEnginePressure(float throttle01)
        {
            if (engineIsIgnited)
            {
                EnginePressure += pressureBuildUpCurve.Evaluate(throttle01) * pressureBuildUpRate * Time.fixedDeltaTime;
            }

            if (EnginePressure >= pressureBreakPoint) // Engine is broken
            {
                StopEngine();
                IsOverstressed = true;
                Overpressured?.Invoke();
            }

            EnginePressure -= pressureCoolDownRate * Time.fixedDeltaTime;

            if (engineCoolingControl)
                EnginePressure -= quickPressureCoolDownRate * Time.fixedDeltaTime * engineCoolingControl.ReadValue();

            // Pressure floor: zero when off, otherwise basePressure plus noise. A running engine
            // therefore stays at or above about 15..25 with the defaults, and overstress can clear
            // only after a stop.
            float min = engineIsIgnited ? basePressure : 0;

            // Slow noise, mapped to about -1..1, makes the idle floor drift by up to
            // basePressureFluctuation.
            if (engineIsIgnited)
                min += (Mathf.PerlinNoise1D(Time.timeSinceLevelLoad * 0.1f) * 2f - 1.0f) *
                       basePressureFluctuation; // idle fluctuation

            EnginePressure = Mathf.Clamp(EnginePressure, min, pressureBreakPoint);

            // Release stress if cooled to all the way
            if (IsOverstressed && EnginePressure <= 0)
            {
                IsOverstressed = false;
            }
        }

        #endregion

        #region Boost

        /// <summary>
        /// Starts boost only on a true button value while BoostReady holds; pressing while boosting
        /// does nothing.
        /// </summary>
        private void OnBoostButtonChange(ControlValue v)
        {
            if (v && BoostReady)
            {
                ActivateBoost();
            }
        }

        private void ActivateBoost()
        {
            BoostActive = true;
            BoostStarted?.Invoke();
        }

        /// <summary>
        /// While active, charge drains by tick length / maxBoostDuration (0.2 per second with 5 s),
        /// and boost ends at zero or when the engine stops. While inactive, a stopped engine resets
        /// charge; a running one moves it by boostBuildUpCurve(throttle), kept within 0..1.
        /// </summary>
        private void HandleBoost()
        {
            if (BoostActive)
            {
                // Deactivate boost is engine stops
                if (!engineIsIgnited)
                {
                    BoostActive = false;
                    BoostStopped?.Invoke();
                }

                // Subtract charge over boost's max duration
                BoostCharge -= TickSystem.TickDelta / maxBoostDuration;

                // Deactivate boost on using all charge
                if (BoostCharge <= 0f)
                {
                    BoostCharge = 0f;
                    BoostActive = false;
                    BoostStopped?.Invoke();
                }
            }
            else
            {
                if (!engineIsIgnited)
                {
                    BoostCharge = 0f;
                }
                else
                {
                    float throttle = (float)Vehicle.Inputs.Throttle.ReadValue();
                    float delta = boostBuildUpCurve.Evaluate(throttle) * boostBuildUpSpeed * TickSystem.TickDelta;

                    BoostCharge = Mathf.Clamp01(BoostCharge + delta);
                }
            }


            // Pending while boosting, error when ready to boost, off otherwise.
            if (boostStateIndicator)
            {
                boostStateIndicator.SetState(BoostActive ? Lamp.State.Pending :
                    BoostReady ? Lamp.State.Error : Lamp.State.Off);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Changed only by HandleEnginePressure, which keeps it between its floor and
        /// pressureBreakPoint.
        /// </summary>
        [Persistent] public float EnginePressure { get; private set; }
        public float NormalizedEnginePressure => EnginePressure / pressureBreakPoint;
        [Persistent] public bool IsOverstressed { get; private set; }

        public float StarterCharge => engineStarterValue;

        /// <summary>
        /// Used by the ignition lamp; it also requires the engine to be off and accepts a charge
        /// equal to requiredStarterValue.
        /// </summary>
        public bool CanStart => !engineIsIgnited && !IsOverstressed && engineStarterValue >= requiredStarterValue;

        public float RPM => engineRpm;
        public float MaxRPM => maxRpm;


        public float NormalizedStarterCharge => Mathf.Clamp01(engineStarterValue / maxStarterValue);
        // Engine interface

        public bool IgnitionState => engineIsIgnited;
        public int Gear => Vehicle.CurrentGear;
        public float NormalizedRPM => engineRpm / maxRpm;

        /// <summary>
        /// Zero when off, in neutral or with the parking brake set; otherwise the raw throttle
        /// value.
        /// </summary>
        public float EngineLoad
        {
            get
            {
                if (!engineIsIgnited || Vehicle.ParkingBrakeSet || Vehicle.CurrentGear == 0)
                    return 0;

                return (float)Vehicle.Inputs.Throttle.ReadValue();
            }
        }

        public float SpeedKmH => Vehicle.ForwardVelocityKmH;

        [Persistent] public float BoostCharge { get; private set; }
        [Persistent] public bool BoostActive { get; private set; }

        /// <summary>
        /// Needs a running engine, no active boost and charge strictly above
        /// boostActivationThreshold.
        /// </summary>
        public bool BoostReady => engineIsIgnited && !BoostActive && BoostCharge > boostActivationThreshold;

        public float OutputTorque { get; private set; }


        // Boost meter or manager
        public float BoostAmount => BoostActive ? 1 : 0;

        #endregion

        #region Severity


        /// <summary>
        /// True from 75% of the break point, which is 75 with the default of 100.
        /// </summary>
        public bool IsAboutToOverstress => EnginePressure >= (pressureBreakPoint * 0.75f);

        #endregion

        #region Repair methods

        /// <summary>
        /// Raises durability by repairAmount up to 1 and returns true; at full durability it
        /// changes nothing and returns false.
        /// </summary>
        public bool OnRepair(float repairAmount)
        {
            if (durability < 1f)
            {
                durability = Mathf.Clamp01(durability + repairAmount);
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Fills id and value for indices 0 to 14; any other index leaves both untouched. Index 9
        /// is an unclamped ratio that can exceed 1 right after cranking, and index 14 is true for
        /// both the warning and the broken state.
        /// </summary>
        public void GetExposedVariable(int index, ref ControlValue value, ref string id)
        {
            switch (index)
            {
                default: break;
                case 0:
                    id = "IgnitionState";
                    value = engineIsIgnited;
                    break;
                case 1: 
                    id = "RPM";
                    value = engineRpm;
                    break;
                case 2: 
                    id = "NormalizedRPM";
                    value = NormalizedRPM;
                    break;
                case 3:
                    id = "EnginePressure";
                    value = EnginePressure;
                    break;
                case 4:
                    id = "NormalizedEnginePressure";
                    value = EnginePressure / pressureBreakPoint;
                    break;
                case 5:
                    id = "IsOverstressed";
                    value = IsOverstressed;
                    break;
                case 6:
                    id = "AboutToOverstress";
                    value = IsAboutToOverstress;
                    break;
                case 7:
                    id = "EngineReadyToStart";
                    value = EngineReadyToStart;
                    break;
                case 8:
                    id = "StarterCharge";
                    value = StarterCharge;
                    break;
                case 9:
                    id = "NormalizedStarterCharge";
                    value = StarterCharge / maxStarterValue;
                    break;
                case 10:
                    id = "BoostCharge";
                    value = BoostCharge;
                    break;
                case 11:
                    id = "BoostActive";
                    value = BoostActive;
                    break;
                case 12:
                    id = "BoostReady";
                    value = BoostReady;
                    break;
                case 13:
                    id = "Durability";
                    value = Durability;
                    break;
                case 14:
                    id = "PressureCritical";
                    value = IsAboutToOverstress || IsOverstressed;
                    break;
            }
        }
    }
}
