// Stand-in for UnityEngine's WheelCollider (a suspension ray that holds its rigidbody over the ground and turns torque into tyre force).
using System;

namespace UnityEngine
{
    public class WheelCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_SuspensionDistance = 0.3f;
        [SerializeField] private float m_ForceAppPointDistance;
        [SerializeField] private float m_Mass = 20f;
        [SerializeField] private float m_WheelDampingRate = 0.25f;
        [SerializeField] private JointSpring m_SuspensionSpring = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
        [SerializeField] private WheelFrictionCurve m_ForwardFriction = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
        [SerializeField] private WheelFrictionCurve m_SidewaysFriction = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };

        private WheelHit groundHit;
        private float hitDistance, lastCompression, spinSpeed, spinAngle;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float suspensionDistance { get => m_SuspensionDistance; set => m_SuspensionDistance = value; }
        public float forceAppPointDistance { get => m_ForceAppPointDistance; set => m_ForceAppPointDistance = value; }
        public float mass { get => m_Mass; set => m_Mass = value; }
        public float wheelDampingRate { get => m_WheelDampingRate; set => m_WheelDampingRate = value; }
        public JointSpring suspensionSpring { get => m_SuspensionSpring; set => m_SuspensionSpring = value; }
        public WheelFrictionCurve forwardFriction { get => m_ForwardFriction; set => m_ForwardFriction = value; }
        public WheelFrictionCurve sidewaysFriction { get => m_SidewaysFriction; set => m_SidewaysFriction = value; }

        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public float rpm => spinSpeed * 60f / (2f * MathF.PI);
        public bool isGrounded { get; private set; }
        public float sprungMass { get; private set; }

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = groundHit;
            return isGrounded;
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            Transform t = transform;
            float drop = isGrounded ? Mathf.Clamp(hitDistance - m_Radius, 0f, m_SuspensionDistance) : m_SuspensionDistance;
            pos = t.TransformPoint(m_Center) - t.up * drop;
            quat = t.rotation * Quaternion.Euler(0f, steerAngle, 0f) * Quaternion.Euler(spinAngle, 0f, 0f);
        }

        // One fixed step. The ray starts at the wheel's top (its center fully compressed) and reaches down the suspension
        // travel plus the radius. The spring carries the body's share of the weight at the target position.
        internal void Simulate(float dt, Rigidbody body, int wheelsOnBody)
        {
            Transform t = transform;
            Vector3 up = t.up;
            Vector3 top = t.TransformPoint(m_Center);
            float reach = m_SuspensionDistance + m_Radius;
            isGrounded = false;
            groundHit = default;
            var hits = body == null ? null : Physics.Cast(PhysicsShape.Capsule(top, top, 0f), -up, reach,
                c => !c.isTrigger && c.attachedRigidbody != body && Physics.CanCollide(this, c), true, false);
            float inertia = MathF.Max(0.5f * m_Mass * m_Radius * m_Radius, 1e-4f);

            if (hits == null || hits.Count == 0)
            {
                lastCompression = 0f;
                // Each wheel carries an equal share of the body's mass here; Unity spreads sprung
                // mass by the wheels' positions around the centre of mass.
                sprungMass = body != null ? body.mass / wheelsOnBody : 0f;
                spinSpeed += motorTorque / inertia * dt;
                float slow = (brakeTorque + m_WheelDampingRate) / inertia * dt;
                spinSpeed = MathF.Abs(spinSpeed) <= slow ? 0f : spinSpeed - MathF.Sign(spinSpeed) * slow;
                spinAngle = Mathf.Repeat(spinAngle + spinSpeed * Mathf.Rad2Deg * dt, 360f);
                return;
            }

            RaycastHit ground = hits[0];
            isGrounded = true;
            hitDistance = ground.distance;
            sprungMass = body.mass / wheelsOnBody;
            float compression = reach - ground.distance;
            float compressionSpeed = (compression - lastCompression) / dt;
            lastCompression = compression;
            JointSpring spring = m_SuspensionSpring;
            float load = MathF.Max(0f, sprungMass * Physics.gravity.magnitude
                + spring.spring * (compression - spring.targetPosition * m_SuspensionDistance)
                + spring.damper * compressionSpeed);

            Vector3 normal = ground.normal;
            Vector3 forward = Vector3.ProjectOnPlane(Quaternion.AngleAxis(steerAngle, up) * t.forward, normal).normalized;
            Vector3 side = Vector3.Cross(normal, forward);
            Vector3 velocity = body.GetPointVelocity(ground.point);
            Rigidbody other = ground.rigidbody;
            if (other != null) velocity -= other.GetPointVelocity(ground.point);
            float vf = Vector3.Dot(velocity, forward), vs = Vector3.Dot(velocity, side);

            // Motor pushes along the rolling direction; the brake holds up to its torque against rolling and the motor.
            float drive = motorTorque / m_Radius;
            float brake = brakeTorque / m_Radius;
            float fx = drive + Mathf.Clamp(-vf * sprungMass / dt - drive, -brake, brake);
            // Only extremumValue and stiffness set the grip, as a flat cap on the force; the
            // curve's slip points and asymptote, which shape Unity's friction, are not used.
            float grip = load * m_ForwardFriction.extremumValue * m_ForwardFriction.stiffness;
            fx = Mathf.Clamp(fx, -grip, grip);
            // Sideways friction takes out the lateral slip, as far as the tyre grips.
            float sideGrip = load * m_SidewaysFriction.extremumValue * m_SidewaysFriction.stiffness;
            float fy = Mathf.Clamp(-vs * sprungMass / dt, -sideGrip, sideGrip);

            Vector3 at = ground.point + up * m_ForceAppPointDistance;
            body.AddForceAtPosition(up * load + forward * fx + side * fy, at, ForceMode.Force);

            // On the ground the wheel spins exactly at road speed, so torque never makes it spin
            // faster or lock as it can in Unity.
            spinSpeed = vf / m_Radius;
            spinAngle = Mathf.Repeat(spinAngle + spinSpeed * Mathf.Rad2Deg * dt, 360f);
            // forwardSlip and sidewaysSlip here are the force as a share of the grip, not the
            // velocity-based slip Unity reports.
            groundHit = new WheelHit
            {
                collider = ground.collider, point = ground.point, normal = normal, forwardDir = forward, sidewaysDir = side,
                force = load, forwardSlip = grip > 0f ? fx / grip : 0f, sidewaysSlip = sideGrip > 0f ? -fy / sideGrip : 0f
            };
        }
    }
}
