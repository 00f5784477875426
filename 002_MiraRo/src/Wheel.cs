using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// One wheel of the vehicle. Vehicle passes it engine torque, brake torque and a steering angle
    /// every physics step, and the wheel applies them to its WheelCollider.
    /// </summary>
    public class Wheel : MonoBehaviour
    {
        public WheelCollider wheelCollider;

        /// <summary>
        /// Extra steering in degrees on top of the steering angle, set each step from the sideways
        /// wind. It goes through the same per-step limit as the steering.
        /// </summary>
        public float SteeringDrift { get; set; }

        private void Awake()
        {
            if (wheelCollider == null)
                wheelCollider = GetComponent<WheelCollider>();
        }

        public void ApplyEngineTorque(float torque)
        {
            wheelCollider.motorTorque = torque;
        }

        public void ApplyBrakeTorque(float torque)
        {
            wheelCollider.brakeTorque = torque;
        }

        /// <summary>
        /// Turns the wheel toward angleDeg plus the drift, by at most maxDeltaPerStep degrees per
        /// call.
        /// </summary>
        public void ApplySteering(float angleDeg, float maxDeltaPerStep)
        {
            float target = angleDeg + SteeringDrift;
            wheelCollider.steerAngle = Mathf.MoveTowards(wheelCollider.steerAngle, target, maxDeltaPerStep);
        }
    }
}
