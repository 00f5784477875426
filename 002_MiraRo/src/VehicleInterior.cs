/*
 * Keeps the walkable interior moving with the vehicle and simulates its climate. A PhysicsMover
 * follows syncTarget, and the interior registers as a movement reference frame that gives points
 * inside its area the vehicle's velocity. On each tick the interior temperature eases toward a
 * target built from the exterior temperature, hull insulation scaled by durability, and radiator
 * output, and is written to an optional temperature area. Engine start and stop and hard vehicle
 * impacts start camera-shake curves, which Update combines with a speed-based shake. Tick and
 * collision events are subscribed in OnEnable, and engine events in Start.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEssentials;
using KinematicCharacterController;
using MiraRo.Serialization;
using MiraRo.Players;

namespace MiraRo
{
    /// <summary>
    /// Start fetches this component and makes the interior its controller.
    /// </summary>
    [RequireComponent(typeof(PhysicsMover))]
    public class VehicleInterior : MonoBehaviour, IMoverController, IMovementReferenceFrame, IVariableProvider, ISerializable
    {
        [SerializeField] private bool unlockCockpitDoorOnEngineStart = true;

        [SerializeField] private FloatRange cameraShakeVelocityRange = new(2, 10);
        [SerializeField, Min(0)] private float cameraShakeAmount = 1;
        /// <summary>
        /// Maps the impact value passed with Collided (always above 10) to shake amplitude. The
        /// default runs from 0 at 10 to 1 at 1000, so 505 gives 0.5.
        /// </summary>
        [SerializeField] private AnimationCurve collisionAmplitudeScale = AnimationCurve.Linear(10, 0, 1000, 1);

        [FormerlySerializedAs("physicsVehicle"), Header("References")]
        [SerializeField, Required] private Vehicle vehicle;

        [Header("Doors")]
        [SerializeField] private Door engineRoomDoor;
        [SerializeField] private Door cockpitDoor;

        [Header("Movement")]
        [SerializeField, Required] private Transform syncTarget;
        private PhysicsMover mover;

        [Header("Camera Shake")]
        [SerializeField] private CameraShakeSource cameraShakeSource;
        [SerializeField] private AnimationCurve engineStartShakeAnim;
        [SerializeField] private AnimationCurve engineStopShakeAnim;
        [SerializeField] private AnimationCurve collisionShakeAnim;

        private InteriorArea interiorArea;

        /// <summary>
        /// Degrees added to the exterior temperature, ranging from 0 to maxHullInsulation with
        /// durability.
        /// </summary>
        [ShowInInspector] public float HullInsulation { get; private set; } = 1;

        private ShakeAnim currentShakeAnim;
        private VisualEffectSDFProvider interiorSDFProvider;

        public Vehicle Vehicle => vehicle;
        private Vector3 worldPositionDelta;
        public Vector3 WorldPositionDelta => worldPositionDelta;
        private Vector3 lastWorldPosition;

        public VisualEffectSDFProvider InteriorSDFProvider => interiorSDFProvider;

        #region Interior Temperature

        [Header("Temperature")]
        [SerializeField, Suffix("°C"), Tooltip("If set, the radiator output and insulation leakage are ignored and the interior will assume this temperature permanently.")]
        private NullableFloat fixedTemperature;
        [SerializeField, Suffix("°C"), Tooltip("The temperature to gain when at 100% hull durability")]
        private float maxHullInsulation = 50;
        [SerializeField] private float temperatureIncreaseSpeed = 1;
        [SerializeField] private float temperatureDecreaseSpeed = 1;
        [Tooltip("The primary area where the interior temperature is applied")]
        [SerializeField] private TemperatureArea temperatureArea;


        [Header("Debug")]
        [SerializeField, NullableRange(-100, 0)] private NullableFloat overrideExteriorTemperature = new(false, -50);
        [SerializeField, NullableRange(0, 100)] private NullableFloat overrideRadiatorHeatOutput = new(false, 10);
        [SerializeField, NullableRange(0, 1)] private NullableFloat overrideHullDurability = new(false, 1);

        [SerializeField]
        private PropertyView outputValues;

        /// <summary>
        /// Reads the hull module's durability, falling back to 1.
        /// </summary>
        [ShowInInspector] public float HullDurability => vehicle?.GetModule<Hull>().Durability ?? 1;
        [ShowInInspector] public float TargetInteriorTemperature { get; private set; }
        [ShowInInspector, Persistent] public float InteriorTemperature { get; private set; }
        [ShowInInspector] public float InteriorTemperatureTrend { get; private set; }
        [ShowInInspector] public float ExteriorTemperature { get; private set; }
        [ShowInInspector] public float HeatingTemperature { get; private set; }

        private void UpdateTemperature(float deltaTime, bool interpolate)
        {
            float prevTemp = InteriorTemperature;
            if (fixedTemperature)
            {
                TargetInteriorTemperature = fixedTemperature.Value;
            }
            else
            {
                ExteriorTemperature = overrideExteriorTemperature.Nullable ?? World.GetTemperatureAt(vehicle.transform.position);
                HeatingTemperature = overrideRadiatorHeatOutput.Nullable ?? this.Vehicle.GetModule<Radiator>().OutputTemperature;
                HullInsulation = Mathf.Lerp(0, maxHullInsulation, overrideHullDurability.Nullable ?? HullDurability);
                // Example: exterior -30 with durability 0.5 adds 25 insulation. min(-5, 0) + 10
                // heating gives 5. A warm exterior is capped at 0, so only heating remains.
                TargetInteriorTemperature = Mathf.Min(ExteriorTemperature + HullInsulation, 0) + HeatingTemperature;
            }
            // Caps the target at -100..60 °C in both branches.
            TargetInteriorTemperature = Mathf.Clamp(TargetInteriorTemperature, -100, 60);

            if (interpolate)
            {
                // The interior is never colder than the exterior reading before smoothing. With a
                // fixed temperature, ExteriorTemperature is not refreshed, so it does not apply.
                if (!fixedTemperature)
                    InteriorTemperature = Mathf.Max(InteriorTemperature, ExteriorTemperature);
                // Warming and cooling use separate rates.
                float smoothingSpeed = TargetInteriorTemperature > InteriorTemperature ? temperatureIncreaseSpeed : temperatureDecreaseSpeed;
                // Each tick closes a fraction of the gap. With a 0.1 s tick and speed 1, that is
                // 10%.
                InteriorTemperature = Mathf.Lerp(InteriorTemperature, TargetInteriorTemperature, deltaTime * smoothingSpeed);
                // Trend is degrees per second, measured from the value before the exterior floor
                // was applied.
                InteriorTemperatureTrend = (InteriorTemperature - prevTemp) / deltaTime;
            }
            else
            {
                // Snaps without smoothing. Start uses this path so play begins at the target.
                InteriorTemperature = TargetInteriorTemperature;
            }

            // The temperature area is optional.
            if (temperatureArea)
                temperatureArea.temperature = InteriorTemperature;
        }

        #endregion

        private void OnEnable()
        {
            // Every tick drives UpdateTemperature. OnDisable removes these handlers and the
            // registration again.
            TickSystem.PreTick += PreTickUpdate;
            TickSystem.Tick += TickUpdate;

            // Joins the shared list of reference frames that IsAffectedByReferenceFrame is queried
            // through.
            IMovementReferenceFrame.Instances.Add(this);
            // IsInside and GetInteriorAreaBox depend on this child area.
            interiorArea = GetComponentInChildren<InteriorArea>();
            interiorSDFProvider = GetComponentInChildren<VisualEffectSDFProvider>();

            vehicle.Collided += OnVehicleImpact;
        }

        private void OnDisable()
        {
            TickSystem.PreTick -= PreTickUpdate;
            TickSystem.Tick -= TickUpdate;

            IMovementReferenceFrame.Instances.Remove(this);
            vehicle.Collided -= OnVehicleImpact;
        }

        private void Start()
        {
            if(!Application.isPlaying)
                return;

            mover = GetComponent<PhysicsMover>();
            // Makes UpdateMovement the source of the mover's goal pose.
            mover.MoverController = this;

            var engine = vehicle.GetModule<Engine>();
            engine.Started += OnEngineOnStarted;
            engine.Stopped += OnEngineOnStopped;

            UpdateTemperature(0, false);
            // Seeds the last position so the first LateUpdate delta is zero and not the full
            // position.
            lastWorldPosition = transform.position;
        }

        private void OnEngineOnStarted()
        {
            currentShakeAnim = new ShakeAnim(engineStartShakeAnim);

            // Clears the cockpit lock and calls SetState(true) on the door when the option is set.
            if (unlockCockpitDoorOnEngineStart)
            {
                cockpitDoor.Locked = false;
                cockpitDoor.SetState(true);
            }
        }

        private void OnEngineOnStopped() =>
            currentShakeAnim = new ShakeAnim(engineStopShakeAnim);

        public void OnVehicleImpact(Collision c, float force)
        {
            float strength = collisionAmplitudeScale.Evaluate(force);
            // Weak impacts leave the current shake running. Stronger ones replace it.
            if (strength > 0.01f)
                currentShakeAnim = new ShakeAnim(collisionShakeAnim, strength);
        }

        private void PreTickUpdate() { }
        private void TickUpdate() => UpdateTemperature(TickSystem.TickDelta, true);
        private void Update()
        {
            if (!Application.isPlaying)
                return;

            {
                float animStrength = 0;
                // The active curve is advanced each frame and dropped once it passes its last key.
                if (currentShakeAnim != null)
                {
                    animStrength = currentShakeAnim.Update(Time.deltaTime);
                    if (!currentShakeAnim.IsPlaying)
                        currentShakeAnim = null;
                }

                if (cameraShakeSource)
                {
                    float value = UnityEssentials.Extensions.Abs(vehicle.ForwardVelocity);
                    // Takes the larger of the curve shake and the speed-based shake, then scales
                    // by cameraShakeAmount.
                    float strength = Mathf.Max(animStrength, cameraShakeVelocityRange.InverseLerp(value)) * cameraShakeAmount;
                    cameraShakeSource.intensity = strength;
                }
            }
        }
        private void LateUpdate()
        {
            // Movement since the previous LateUpdate, exposed as WorldPositionDelta.
            worldPositionDelta = transform.position - lastWorldPosition;
            lastWorldPosition = transform.position;
        }

        public void SetCockpitDoorLocked(bool locked)
        {
            if (cockpitDoor)
                cockpitDoor.Locked = locked;
        }

        public void SetEngineRoomDoorLocked(bool locked)
        {
            if (engineRoomDoor)
                engineRoomDoor.Locked = locked;
        }

        #region Contoller & Reference Frame

        /// <summary>
        /// The goal is the sync target's current pose; deltaTime is not used.
        /// </summary>
        public void UpdateMovement(out Vector3 goalPosition, out Quaternion goalRotation, float deltaTime)
        {
            goalPosition = syncTarget.position;
            goalRotation = syncTarget.rotation;
        }
        public bool IsInside(Vector3 worldPosition) => interiorArea.IsPointInside(worldPosition);
        public void GetInteriorAreaBox(out Vector3 center, out Vector3 angles, out Vector3 size)
        {
            // Only the first area's box is reported.
            var area = interiorArea.GetAreas().First();
            area.GetBoxParameters(out center, out angles, out size);
        }

        #endregion

        #region Save/Load

        public void Save(DataContainer data)
        {

        }

        public void Load(DataContainer data)
        {
        }

        #endregion

        #region Movement Reference Frame

        public bool IsAffectedByReferenceFrame(Vector3 point) =>
            IsInside(point);

        /// <summary>
        /// The same vehicle velocities are returned for every point.
        /// </summary>
        public void GetReferenceFrameVelocity(Vector3 point, out Vector3 linearVelocity, out Vector3 angularVelocity)
        {
            linearVelocity = Vehicle.WorldVelocity;
            angularVelocity = Vehicle.WorldAngularVelocity;
        }

        #endregion

        #region Exposed Variables

        /// <summary>
        /// Indices 0 to 3 set the id and value. Any other index leaves both unchanged.
        /// </summary>
        public void GetExposedVariable(int index, ref ControlValue value, ref string id)
        {
            switch (index)
            {
                case 0:
                    id = nameof(InteriorTemperature);
                    value = InteriorTemperature;
                    break;

                case 1:
                    id = nameof(InteriorTemperatureTrend);
                    value = InteriorTemperatureTrend;
                    break;

                case 2:
                    id = nameof(HullDurability);
                    value = HullDurability;
                    break;

                case 3:
                    // True below 0 °C.
                    id = "InteriorTemperatureLow";
                    value = InteriorTemperature < 0;
                    break;
            }
        }

        #endregion

        // This class is required for better transitions
        // between multiple camera shake anims.
        class ShakeAnim
        {
            public AnimationCurve curve;
            public float time;
            /// <summary>
            /// Playing until time reaches the last key's time, so the curve needs at least one key.
            /// </summary>
            public bool IsPlaying => time < curve.keys[^1].time;
            public float amplitude = 1;

            public ShakeAnim(AnimationCurve curve, float amplitude = 1)
            {
                this.curve = curve;
                this.amplitude = amplitude;
            }

            public float Update(float delta)
            {
                time += delta;
                // Amplitude is the impact strength for collisions and 1 for engine events.
                return curve.Evaluate(time) * amplitude;
            }
        }
    }
}
