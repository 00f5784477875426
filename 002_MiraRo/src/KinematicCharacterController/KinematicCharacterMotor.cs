using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// The motor owns the actual move. The character only answers these callbacks:
    /// BeforeCharacterUpdate, UpdateRotation and UpdateVelocity come first, then
    /// PostGroundingUpdate and AfterCharacterUpdate, each with the same deltaTime.
    /// </summary>
    public interface ICharacterController
    {
        /// <summary>
        /// (Called by KinematicCharacterMotor during its Update cycle)
        /// This is called before the character begins its movement update
        /// </summary>
        void BeforeCharacterUpdate(float deltaTime);

        /// <summary>
        /// (Called by KinematicCharacterMotor during its Update cycle)
        /// This is where you tell your character what its rotation should be right now. 
        /// This is the ONLY place where you should set the character's rotation
        /// </summary>
        void UpdateRotation(ref Quaternion currentRotation, float deltaTime);

        /// <summary>
        /// (Called by KinematicCharacterMotor during its Update cycle)
        /// This is where you tell your character what its velocity should be right now. 
        /// This is the ONLY place where you can set the character's velocity
        /// </summary>
        void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime);

        /// <summary>
        /// (Called by KinematicCharacterMotor during its Update cycle)
        /// This is called after the character has finished its movement update
        /// </summary>
        void PostGroundingUpdate(float deltaTime);

        /// <summary>
        /// (Called by KinematicCharacterMotor during its Update cycle)
        /// This is called after the character has finished its movement update, and after PostGroundingUpdate
        /// </summary>
        void AfterCharacterUpdate(float deltaTime);

        /// <summary>
        /// Tells the Motor if a given Collider should be ignored by the character's CapsuleCast
        /// </summary>
        bool IsColliderValidForCollisions(Collider coll);

        /// <summary>
        /// (Called by KinematicCharacterMotor during its GroundCheck phase)
        /// This is called when the character's CapsuleCast has found a valid collision while being grounded
        /// </summary>
        void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);

        /// <summary>
        /// (Called by KinematicCharacterMotor during its MovementHit phase)
        /// This is called when the character's CapsuleCast has found a valid collision while moving
        /// </summary>
        void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);

        /// <summary>
        /// (Called by KinematicCharacterMotor during various phases of its Update cycle)
        /// This is called after every move hit, to give you an opportunity to evaluate the hit for
        /// stability, to modify the Character Normal (for example, with step handling), or to 
        /// ignore the hit altogether
        /// </summary>
        void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport);

        /// <summary>
        /// This is called by the motor when it has detected a movement blockage while AttemptingToMove and IsStable
        /// </summary>
        void OnDiscreteCollisionDetected(Collider hitCollider);
    }

    /// <summary>
    /// Both goals are out parameters, so every path through UpdateMovement must assign them, even
    /// when the mover stays still.
    /// </summary>
    public interface IMoverController
    {
        /// <summary>
        /// During its Update step, the Kinematic Character Motor will look for the attached PhysicsMover's 
        /// MoverControllerInstance, and call this method on its instance so that the PhysicsMover can request
        /// the position and rotation goals to be used by the motor for the PhysicsMover during that Update.
        /// Note: in order for a PhysicsMover to have any effect on a Character, that PhysicsMover must be within that Character's
        /// DetectiveMoversRadius
        /// </summary>
        void UpdateMovement(out Vector3 goalPosition, out Quaternion goalRotation, float deltaTime);
    }

    /// <summary>
    /// A value-type snapshot of the motor. Copying it copies the vectors and flags, but
    /// AttachedRigidbody is still a reference to the same Rigidbody.
    /// </summary>
    [System.Serializable]
    public struct KinematicCharacterMotorState
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 BaseVelocity;
        /// <summary>
        /// MustUnground and MustUngroundTime belong together. Save and restore them as a pair.
        /// </summary>
        public bool MustUnground;
        public float MustUngroundTime;
        public bool LastMovementIterationFoundAnyGround;
        /// <summary>
        /// GroundingStatus is kept in the snapshot, so a restored state starts with its last ground
        /// contact.
        /// </summary>
        public CharacterTransientGroundingReport GroundingStatus;
        public Rigidbody AttachedRigidbody;
        public Vector3 AttachedRigidbodyVelocity;
    }

    /// <summary>
    /// The states are listed in the order a sweep can reach them, from the first cast to a blocking
    /// corner.
    /// </summary>
    public enum MovementSweepState
    {
        Initial,
        AfterFirstHit,
        FoundBlockingCrease,
        FoundBlockingCorner,
    }


    /// <summary>
    /// The mover's counterpart of KinematicCharacterMotorState, holding pose and both velocities.
    /// </summary>
    [System.Serializable]
    public struct PhysicsMoverState
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Velocity;
        public Vector3 AngularVelocity;
    }


    public enum RigidbodyInteractionType
    {
        /// <summary>
        /// None is 0, so an unassigned field of this type means no rigidbody interaction.
        /// </summary>
        None,
        Kinematic,
        SimulatedDynamic
    }

    public enum StepHandlingMethod
    {
        /// <summary>
        /// None is 0, so step handling stays off unless a value is set.
        /// </summary>
        None,
        Standard,
        Extra
    }

    public struct RigidbodyProjectionHit
    {
        public Rigidbody Rigidbody;
        public Vector3 HitPoint;
        public Vector3 EffectiveHitNormal;
        public Vector3 HitVelocity;
        public bool StableOnHit;
    }
}
