// Stand-in for the Kinematic Character Controller library's PhysicsMover (a kinematic rigidbody moved to the pose its IMoverController asks for).
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// A moving platform. Each fixed step it asks its MoverController for the pose to reach,
    /// moves its kinematic rigidbody there and reports the velocities of that move, which motors
    /// standing on it use to ride along.
    /// </summary>
    public class PhysicsMover : MonoBehaviour
    {
        public Rigidbody Rigidbody;

        /// <summary>
        /// Gives the goal pose every step; with none, the mover stays where it is.
        /// </summary>
        [System.NonSerialized]
        public IMoverController MoverController;

        /// <summary>
        /// The pose at the start of the current step, before the move.
        /// </summary>
        public Vector3 InitialSimulationPosition { get; private set; }
        public Quaternion InitialSimulationRotation { get; private set; }

        /// <summary>
        /// The pose the mover goes to in the current step.
        /// </summary>
        public Vector3 TransientPosition { get; private set; }
        public Quaternion TransientRotation { get; private set; }

        /// <summary>
        /// The linear velocity (units per second) and angular velocity (radians per second, about
        /// the mover's position) of the current step's move.
        /// </summary>
        public Vector3 Velocity { get; private set; }
        public Vector3 AngularVelocity { get; private set; }

        private void Awake()
        {
            if (!Rigidbody)
                Rigidbody = GetComponent<Rigidbody>();
            if (!Rigidbody)
                Rigidbody = gameObject.AddComponent<Rigidbody>();
            // The mover goes exactly where it is told; gravity and contacts do not move it.
            Rigidbody.isKinematic = true;
            Rigidbody.useGravity = false;

            InitialSimulationPosition = TransientPosition = transform.position;
            InitialSimulationRotation = TransientRotation = transform.rotation;
        }

        private void OnEnable() => KinematicCharacterSystem.RegisterPhysicsMover(this);

        private void OnDisable() => KinematicCharacterSystem.UnregisterPhysicsMover(this);

        /// <summary>
        /// Starts a step: takes the current pose (so moves made from outside are kept) and the goal
        /// pose, and the velocities that reach the goal in deltaTime.
        /// </summary>
        public void VelocityUpdate(float deltaTime)
        {
            InitialSimulationPosition = transform.position;
            InitialSimulationRotation = transform.rotation;

            Vector3 goalPosition = InitialSimulationPosition;
            Quaternion goalRotation = InitialSimulationRotation;
            if (MoverController != null)
                MoverController.UpdateMovement(out goalPosition, out goalRotation, deltaTime);

            TransientPosition = goalPosition;
            TransientRotation = goalRotation;

            Velocity = (goalPosition - InitialSimulationPosition) / deltaTime;

            (goalRotation * Quaternion.Inverse(InitialSimulationRotation)).ToAngleAxis(out float angle, out Vector3 axis);
            AngularVelocity = angle > 1e-5f ? axis * (angle * Mathf.Deg2Rad / deltaTime) : Vector3.zero;
        }

        /// <summary>
        /// Ends a step: puts the mover at its goal pose and gives its rigidbody the step's velocities.
        /// </summary>
        public void MoveToTransientPose()
        {
            transform.SetPositionAndRotation(TransientPosition, TransientRotation);
            Rigidbody.linearVelocity = Velocity;
            Rigidbody.angularVelocity = AngularVelocity;
        }

        /// <summary>
        /// The velocity of a point carried by the mover during the current step.
        /// </summary>
        public Vector3 GetVelocityAtPoint(Vector3 point) =>
            Velocity + Vector3.Cross(AngularVelocity, point - InitialSimulationPosition);
    }
}
