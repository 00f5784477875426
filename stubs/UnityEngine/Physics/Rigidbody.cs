// Stand-in for UnityEngine's Rigidbody (plain integration of gravity, forces and impulses; its pose is its Transform's world pose).
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_LinearDamping;
        [SerializeField] private float m_AngularDamping = 0.05f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private RigidbodyInterpolation m_Interpolate;
        /// <summary>
        /// interpolation and collisionDetectionMode are stored but never read in this stub; Unity
        /// uses them to smooth the Transform and to sweep fast bodies.
        /// </summary>
        [SerializeField] private CollisionDetectionMode m_CollisionDetection;
        [SerializeField] private RigidbodyConstraints m_Constraints;
        /// <summary>
        /// centerOfMass stays zero until set; Unity derives it from the attached colliders unless a
        /// script sets it.
        /// </summary>
        [SerializeField] private Vector3 m_CenterOfMass;

        private Vector3 velocity, angular;
        private Vector3 acceleration, velocityChange, angularAcceleration, angularVelocityChange;
        private Vector3? movePosition;
        private Quaternion? moveRotation;

        public float mass { get => m_Mass; set => m_Mass = MathF.Max(value, 1e-7f); }
        public float linearDamping { get => m_LinearDamping; set => m_LinearDamping = value; }
        public float angularDamping { get => m_AngularDamping; set => m_AngularDamping = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public RigidbodyInterpolation interpolation { get => m_Interpolate; set => m_Interpolate = value; }
        public CollisionDetectionMode collisionDetectionMode { get => m_CollisionDetection; set => m_CollisionDetection = value; }
        public RigidbodyConstraints constraints { get => m_Constraints; set => m_Constraints = value; }
        public float maxAngularVelocity { get; set; } = 50f;

        public Vector3 linearVelocity { get => velocity; set => velocity = value; }
        public Vector3 angularVelocity { get => angular; set => angular = value; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public Vector3 centerOfMass { get => m_CenterOfMass; set => m_CenterOfMass = value; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(m_CenterOfMass);

        public void MovePosition(Vector3 position) => movePosition = position;
        public void MoveRotation(Quaternion rotation) => moveRotation = rotation;

        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angular, worldPoint - worldCenterOfMass);

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: acceleration += force / m_Mass; break;
                case ForceMode.Acceleration: acceleration += force; break;
                case ForceMode.Impulse: velocityChange += force / m_Mass; break;
                case ForceMode.VelocityChange: velocityChange += force; break;
            }
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: angularAcceleration += InverseInertia(torque); break;
                case ForceMode.Acceleration: angularAcceleration += torque; break;
                case ForceMode.Impulse: angularVelocityChange += InverseInertia(torque); break;
                case ForceMode.VelocityChange: angularVelocityChange += torque; break;
            }
        }

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

        // A force at a point pushes the centre of mass and turns the body about it; the mass-free modes act as that force times the mass.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            Vector3 torque = Vector3.Cross(position - worldCenterOfMass, force);
            if (mode == ForceMode.Acceleration || mode == ForceMode.VelocityChange) torque *= m_Mass;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) angularAcceleration += InverseInertia(torque);
            else angularVelocityChange += InverseInertia(torque);
        }

        // Inertia of the box that holds the body's colliders (in the body's frame), applied to a world-space torque.
        private Vector3 InverseInertia(Vector3 torque)
        {
            Quaternion rot = transform.rotation, inv = Quaternion.Inverse(rot);
            Vector3 pos = transform.position;
            bool any = false;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c.attachedRigidbody != this || !c.HasShape) continue;
                Quaternion localRot = inv * c.transform.rotation;
                c.BuildShape(inv * (c.transform.position - pos), localRot, c.transform.lossyScale).GetAabb(out Vector3 lo, out Vector3 hi);
                min = any ? Vector3.Min(min, lo) : lo;
                max = any ? Vector3.Max(max, hi) : hi;
                any = true;
            }
            Vector3 s = any ? max - min : Vector3.one;
            Vector3 inertia = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (m_Mass / 12f);
            Vector3 local = inv * torque;
            local = new Vector3(local.x / MathF.Max(inertia.x, 1e-6f), local.y / MathF.Max(inertia.y, 1e-6f), local.z / MathF.Max(inertia.z, 1e-6f));
            return rot * local;
        }

        // One fixed step: kinematic bodies go where MovePosition/MoveRotation sent them; the others integrate.
        internal void Integrate(float dt)
        {
            Vector3 pos = transform.position;
            Quaternion rot = transform.rotation;
            if (m_IsKinematic)
            {
                velocity = Vector3.zero;
                angular = Vector3.zero;
                if (movePosition.HasValue)
                {
                    velocity = (movePosition.Value - pos) / dt;
                    pos = movePosition.Value;
                }
                if (moveRotation.HasValue)
                {
                    (moveRotation.Value * Quaternion.Inverse(rot)).ToAngleAxis(out float angle, out Vector3 axis);
                    angular = axis * (angle * Mathf.Deg2Rad / dt);
                    rot = moveRotation.Value;
                }
            }
            else
            {
                if (movePosition.HasValue) pos = movePosition.Value;
                if (moveRotation.HasValue) rot = moveRotation.Value;
                // Gravity, forces and damping are integrated on every step with no sleeping, so
                // resting bodies keep integrating, where Unity puts them to sleep.
                velocity += ((m_UseGravity ? Physics.gravity : Vector3.zero) + acceleration) * dt + velocityChange;
                angular += angularAcceleration * dt + angularVelocityChange;
                velocity *= 1f / (1f + dt * m_LinearDamping);
                angular *= 1f / (1f + dt * m_AngularDamping);
                ApplyConstraints();
                if (angular.magnitude > maxAngularVelocity) angular = angular.normalized * maxAngularVelocity;

                Vector3 com = pos + rot * m_CenterOfMass;
                float speed = angular.magnitude;
                if (speed > 1e-7f)
                {
                    Quaternion turn = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angular / speed);
                    rot = (turn * rot).normalized;
                    pos = com + turn * (pos - com);
                }
                pos += velocity * dt;
            }
            acceleration = velocityChange = angularAcceleration = angularVelocityChange = Vector3.zero;
            movePosition = null;
            moveRotation = null;
            transform.SetPositionAndRotation(pos, rot);
        }

        internal void ApplyConstraints()
        {
            RigidbodyConstraints c = m_Constraints;
            // Freezing only zeroes the velocity along each axis; PhysicsWorld.Resolve still moves
            // the position along a frozen axis, where Unity holds it.
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) angular.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) angular.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) angular.z = 0f;
        }
    }
}
