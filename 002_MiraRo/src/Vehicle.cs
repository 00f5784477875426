/*
 * Drives a rigidbody vehicle each physics step: the wheels get steering, brake and gear-based
 * engine torque from the input and engine modules, and Perlin-noise wind from the nearest
 * environment zone pushes the body and biases the wheels' steering drift. A smoothed local
 * acceleration reading is also kept, and the brake is forced on once the local player has stayed
 * outside the interior for over three seconds. Modules are collected once in Awake and found by
 * type through GetModule, so Inputs and every module read depend on that list. Hard collisions may
 * spawn a hull fracture and raise Collided.
 */
using System.Collections.Generic;
using System.Linq;
using MiraRo.Players;
using MiraRo.Serialization;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    /// <summary>
    /// Runs ahead of scripts at the default order 0, so Instance, AllWheels and the module list are
    /// set before their Awake and updates run.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class Vehicle : MonoBehaviour, IVariableProvider, ISerializable
    {
        [SerializeField] private float boostTopSpeedMultiplier = 1.5f;
        [SerializeField] private float maxEngineTorque = 30000;
        [SerializeField] private float maxBrakeTorque = 25000;
        [SerializeField, Suffix("°"), Tooltip("Maximum steering angle for the wheels")]
        private float maxSteeringAngle = 30;
        [SerializeField, Suffix("°/s")] private float steeringAngleMaxDelta = 10;

        [Header("Wind Forces")]
        [SerializeField] private Vector3 windForceAppPoint = new(0, 1, 0);
        [SerializeField] private float windForceMultiplier = 10;
        [SerializeField] private float windForceTurbulenceFrequency = 0.5f;
        [SerializeField] private float windSteeringDriftFactor = 1f;

        [Header("Collisions")]
        [SerializeField] private AnimationCurve impactDamageProbability = AnimationCurve.Linear(100, 0, 800, 1);

        /// <summary>
        /// Filled in Awake, or by OnValidate in the editor. GetModule scans it in order and returns
        /// the first match.
        /// </summary>
        private List<VehicleModule> allVehicleModules;

        [SerializeField, Required] private VehicleInterior vehicleInterior;
        [SerializeField] private Vector3 centerOfMass;
        [Header("Wheels")]
        [SerializeField] private Wheel[] frontWheels;
        [SerializeField] private Wheel[] rearWheels;

        [SerializeField, Expand] private Gear forwardGear;
        [SerializeField, Expand] private Gear reverseGear;

        public static Vehicle Instance { get; private set; }
        public Wheel[] AllWheels { get; private set; }

        /// <summary>
        /// Each access runs a linear GetModule search.
        /// </summary>
        public VehicleInputs Inputs => GetModule<VehicleInputs>();

        private new Rigidbody rigidbody;
        public Rigidbody Rigidbody => rigidbody;

        /// <summary>
        /// A brake input above 0.99 counts as the parking brake, so a full brake and the parking
        /// brake are the same state. CheckPlayerPresence writes 1 to engage it.
        /// </summary>
        public bool ParkingBrakeSet => Inputs.Brake.ReadValue() > 0.99f;
        /// <summary>
        /// Shifts the digital gear value down by one: 0 gives -1 (reverse), 1 gives 0 and 2 gives 1
        /// (forward). UpdateWheels only produces torque for 1 and -1.
        /// </summary>
        public int CurrentGear => Inputs.GearShifter.ReadValue().Digital - 1;
        public bool Parked => WorldVelocity.magnitude < 0.1f && ParkingBrakeSet;

        /// <summary>
        /// Returns zero until Awake has assigned the rigidbody.
        /// </summary>
        public Vector3 WorldVelocity => rigidbody ? rigidbody.linearVelocity : Vector3.zero;

        public Vector3 Velocity => transform.InverseTransformDirection(WorldVelocity);
        public float ForwardVelocity => Velocity.z;
        /// <summary>
        /// 3.6 converts m/s to km/h, so 10 m/s reads 36.
        /// </summary>
        public float ForwardVelocityKmH => Velocity.z * 3.6f;

        /// <summary>
        /// Holds smoothed local acceleration in m/s² (see UpdateReadings). The km/h variant is
        /// therefore km/h per second.
        /// </summary>
        public Vector3 VelocityTrend { get; private set; }
        public float ForwardVelocityTrendKmH => VelocityTrend.z * 3.6f;


        public float NormalizedBrake => Mathf.Clamp01((float)Inputs.Brake.ReadValue());
        public Vector3 WorldAngularVelocity => rigidbody.angularVelocity;

        public float Heading => Mathf.Repeat(transform.eulerAngles.y, 360);
        /// <summary>
        /// Flipped in sign relative to the transform's x rotation. The PitchHigh variable tests
        /// this value against ±20.
        /// </summary>
        public float Pitch => -transform.eulerAngles.x.ClampAngle();
        public float Roll => -transform.eulerAngles.z.ClampAngle();

        private Vector3 lastLocalVelocity;
        private Vector3 lastWindForce;

        private float steeringAngle;
        public float CurrentSteeringAngle => steeringAngle;
        public float MaxSteeringAngle => maxSteeringAngle;

        public event System.Action<Collision, float> Collided;

        public VehicleInterior Interior => vehicleInterior;

        /// <summary>
        /// Checks the parents for a Vehicle first, then for a VehicleInterior whose vehicle is
        /// returned. Objects under either hierarchy resolve to the same vehicle, and the result is
        /// null if neither is found.
        /// </summary>
        public static Vehicle FindInHierarchy(Transform t)
        {
            if (t.TryGetComponentInParent(out Vehicle v)) return v;
            if (t.TryGetComponentInParent(out VehicleInterior vi)) return vi.Vehicle;
            return null;
        }

        private void Awake()
        {
            // A second instance logs and destroys its game object. The rest of Awake still runs on
            // it, because Destroy only takes effect at the end of the frame.
            if (Instance != null && Instance != this)
            {
                Debug.LogError("More than one instance of PhysicsVehicle found! Destroying ...");
                Destroy(gameObject);
            }
            else
                Instance = this;

            // Modules are gathered from all children of the parent transform, so siblings such as
            // the interior contribute. The vehicle needs a parent.
            allVehicleModules = transform.parent.GetComponentsInChildren<VehicleModule>().ToList();

            rigidbody = GetComponent<Rigidbody>();
            rigidbody.centerOfMass = centerOfMass;

            // Front wheels come first, then rear wheels, each group keeping its array order.
            AllWheels = new Wheel[frontWheels.Length + rearWheels.Length];
            frontWheels.CopyTo(AllWheels, 0);
            rearWheels.CopyTo(AllWheels, frontWheels.Length);
        }

        private void FixedUpdate()
        {
            // Wheels are driven from the current inputs before wind, readings and the absence
            // check run.
            UpdateWheels();
            ApplyWindForce();
            UpdateReadings();
            CheckPlayerPresence();
        }

        private void OnCollisionEnter(Collision collision)        
        {
            // Collisions with objects tagged Player are ignored completely.
            if (collision.collider.gameObject.CompareTag("Player")) return;

            // Impulse over mass is the velocity change, and dividing by the step scales it per
            // second. For example, 1000 N·s on 1000 kg with a 0.02 s step gives 50, which is then
            // projected onto the first contact's normal.
            Vector3 impulseVelocity = (collision.impulse / rigidbody.mass) / Time.fixedDeltaTime;
            var contact = collision.GetContact(0);
            float normalImpactVelocity = Vector3.Dot(impulseVelocity, contact.normal);

            float probability = impactDamageProbability.Evaluate(normalImpactVelocity);
            // The random roll is skipped when the chance is negligible; with the default curve,
            // any value under 100 never fractures.
            if (probability > 0.01f && RandomUtility.Probability(probability))
                GetModule<Hull>().SpawnFracture();

            // Only values above 10 raise Collided. VehicleInterior turns this into camera shake.
            if (normalImpactVelocity > 10)
                Collided?.Invoke(collision, normalImpactVelocity);
        }

        private void OnValidate()
        {
            // In the editor, fills the module list from the interior's children so GetModule works
            // outside play. A list that is already set is kept, and prefab assets without a valid
            // scene are skipped.
            if (allVehicleModules != null) return;
            if (!gameObject.scene.IsValid()) return;

            var vi = vehicleInterior;
            if (vi == null)
            {
                Debug.LogError("Vehicle Interior is missing");
                return;
            }
            allVehicleModules = vi.GetComponentsInChildren<VehicleModule>().ToList();
        }

        private void UpdateWheels()
        {
            var engine = GetModule<Engine>();

            // Steering input 0..1 becomes -max..+max: 0.75 gives (1.5 - 1) × 30 = 15°.
            var targetSteeringAngle = ((float)Inputs.Steering.ReadValue() * 2f - 1f) * maxSteeringAngle;
            // The angle is rate-limited: 10°/s over a 0.02 s step allows 0.2° per step.
            steeringAngle = Mathf.MoveTowards(steeringAngle, targetSteeringAngle, steeringAngleMaxDelta * Time.fixedDeltaTime);
            float brakeTorque = (float)Inputs.Brake.ReadValue() * maxBrakeTorque;

            float engineTorqueRate = 0;
            if (engine.engineIsIgnited)
            {
                float topSpeedMultiplier = engine.BoostActive ? boostTopSpeedMultiplier : 1f;
                // Gears other than 1 and -1 leave the rate at 0, so the wheels get no drive.
                // Reverse negates the curve output.
                if (CurrentGear == 1)
                    engineTorqueRate = forwardGear.GetTorqueRate(ForwardVelocityKmH, topSpeedMultiplier);
                else if (CurrentGear == -1)
                    engineTorqueRate = -reverseGear.GetTorqueRate(ForwardVelocityKmH, topSpeedMultiplier);

                // Example: forward gear at 25 km/h with topSpeed 50 gives t = 0.5. The default
                // flat curve returns 1, which is then scaled by the engine's output torque and
                // 30000.
                engineTorqueRate *= GetModule<Engine>().OutputTorque * maxEngineTorque;
            }

            foreach (var wheel in AllWheels)
            {
                wheel.ApplyEngineTorque(engineTorqueRate);
                wheel.ApplyBrakeTorque(brakeTorque);

                float steeringAngle = this.steeringAngle;
                // Rear wheels steer opposite to the front. Contains is a linear search of the
                // front array.
                if (!frontWheels.Contains(wheel))
                    steeringAngle = -steeringAngle;
                wheel.ApplySteering(steeringAngle, 20f * Time.fixedDeltaTime);
            }
        }

        private void UpdateReadings()
        {
            // Velocity change per step gives an instantaneous acceleration. The Lerp factor of 5 ×
            // step (0.1 at 0.02 s) smooths it exponentially. On the first step the last velocity
            // is zero, which can produce a spike.
            var velocityDelta = Velocity - lastLocalVelocity;
            var instantAccel = velocityDelta / Time.fixedDeltaTime;
            VelocityTrend = Vector3.Lerp(VelocityTrend, instantAccel, Time.fixedDeltaTime * 5f);
            lastLocalVelocity = Velocity;
        }

        private void ApplyWindForce()
        {
            var zone = EnvironmentZone.GetClosestZoneInRange(transform.position);
            // Only the closest zone in range counts toward the wind.
            float baseForceStrength = zone ? zone.WindStrength : 0; // If no zone, no wind

            float noiseTime = Time.time * windForceTurbulenceFrequency;
            // Perlin output 0..1 is remapped to -1..1 for each horizontal axis. The different
            // second coordinates (0 and 3) decorrelate x and z.
            float noiseX = Mathf.PerlinNoise(noiseTime, 0f) * 2f - 1f;
            float noiseZ = Mathf.PerlinNoise(noiseTime, 3f) * 2f - 1f;
            // Strength stays 0..1 and varies three times faster than the direction.
            float noiseStr = Mathf.PerlinNoise(noiseTime * 3f, 7f);
            var horizontalForce = new Vector3(noiseX, 0, noiseZ);

            horizontalForce *= windForceMultiplier * baseForceStrength * noiseStr;
            // Acceleration mode ignores mass. Applying at the local offset point also adds torque
            // when it is away from the centre of mass.
            rigidbody.AddForceAtPosition(horizontalForce, transform.TransformPoint(windForceAppPoint), ForceMode.Acceleration);
            lastWindForce = horizontalForce;

            // The sideways component of the wind is handed to the wheels as opposite drift on
            // front and rear.
            var driftForce = Vector3.Dot(horizontalForce, transform.right);
            foreach (var wheel in frontWheels)
                wheel.SteeringDrift = driftForce * windSteeringDriftFactor;
            foreach (var wheel in rearWheels)
                wheel.SteeringDrift = -driftForce * windSteeringDriftFactor;
        }

        private void CheckPlayerPresence()
        {
            // Counts only while the brake is not full and the local player's centre point is
            // outside the interior. Any other state resets the timer.
            if (!ParkingBrakeSet && !vehicleInterior.IsInside(Player.LocalInstance.CenterPoint))
            {
                // No-clip pauses the timer without resetting it.
                if (!Player.LocalInstance.NoClip) playerAbsenceTimer += Time.fixedDeltaTime;
                if (playerAbsenceTimer > 3)
                {
                    // Full brake makes ParkingBrakeSet true, so the next step takes the reset
                    // branch.
                    Inputs.Brake.WriteValue(1f);
                    Inputs.Throttle.WriteValue(0);
                    Debug.LogWarning("Forcing parking brake due to player absence");
                }
            }
            else
                playerAbsenceTimer = 0; //reset timer
        }

        private float playerAbsenceTimer;

        /// <summary>
        /// Returns the first module assignable to T, or logs and returns null. Callers in this
        /// class use the result without a null check.
        /// </summary>
        public T GetModule<T>() where T : VehicleModule
        {
            foreach (var module in allVehicleModules)
                if (module is T m) return m;

            Debug.LogError("No Module found for " + typeof(T).Name);
            return null;
        }

        private void OnDrawGizmosSelected()
        {
            if (!rigidbody) rigidbody = GetComponent<Rigidbody>();

            Gizmos.matrix = transform.localToWorldMatrix;

            ExtraGizmos.DrawPoint(rigidbody.centerOfMass, 0.5f);

            Gizmos.color = Color.gray.WithAlpha(0.7f);
            ExtraGizmos.DrawPoint(windForceAppPoint);

            Gizmos.matrix = Matrix4x4.identity;
            if (lastWindForce.sqrMagnitude > 0.01f)
            {
                ExtraGizmos.DrawArrow(transform.TransformPoint(windForceAppPoint), lastWindForce.normalized, 5);
                ExtraGizmos.DrawText(transform.TransformPoint(windForceAppPoint), lastWindForce.magnitude.ToString("F2"));
            }
        }

        /// <summary>
        /// Per-gear torque curve, sampled by speed as a fraction of a boost-scaled top speed.
        /// </summary>
        [System.Serializable]
        public class Gear
        {
            public float GetTorqueRate(float speed, float topSpeedMultiplier)
            {
                // With topSpeed 50 and a boost multiplier of 1.5 the limit becomes 75, so 60 km/h
                // samples t = 0.8. Negative speed gives negative t.
                var t = speed / (topSpeed * topSpeedMultiplier);
                return torqueCurve.Evaluate(t) * torqueMultiplier;
            }

            [Suffix("km/h")] public float topSpeed = 50;
            [CurveUsage(0, -1, 1, 1)] public AnimationCurve torqueCurve = AnimationCurve.Linear(0, 1, 1, 1);
            [Range(0, 1)] public float torqueMultiplier = 1;
        }

        /// <summary>
        /// Only the rigidbody's state is saved and loaded.
        /// </summary>
        public void Save(DataContainer data) 
        {
            SerializationUtility.SaveRigidbody(data, rigidbody);
        }

        public void Load(DataContainer data)  
        {
            SerializationUtility.LoadRigidbody(data, rigidbody);
        }

        /// <summary>
        /// Indices 0 to 6 set the id and value. Any other index leaves both unchanged.
        /// </summary>
        public void GetExposedVariable(int index, ref ControlValue value, ref string id)
        {
            switch (index)
            {
                case 0:
                    id = nameof(ForwardVelocityKmH);
                    value = ForwardVelocityKmH;
                    break;

                case 1:
                    id = nameof(ForwardVelocityTrendKmH);
                    value = ForwardVelocityTrendKmH;
                    break;

                case 2:
                    id = nameof(Heading);
                    value = Heading;
                    break;

                case 3:
                    id = nameof(Pitch);
                    value = Pitch;
                    break;

                case 4:
                    id = nameof(Roll);
                    value = Roll;
                    break;

                case 5:
                    id = nameof(ParkingBrakeSet);
                    value = ParkingBrakeSet;
                    break;

                case 6:
                    // True when pitch is beyond ±20°.
                    id = "PitchHigh";
                    value = Pitch < -20 || Pitch > 20;
                    break;
            }
        }
    }
}
