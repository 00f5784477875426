// Stand-in for the Kinematic Character Controller library's HitStabilityReport (what the motor found out about one hit).
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// Filled by the motor for every ground and movement hit, handed to ProcessHitStabilityReport
    /// (which may change it) and then to OnGroundHit or OnMovementHit.
    /// </summary>
    public struct HitStabilityReport
    {
        /// <summary>
        /// The character can stand on this hit: its normal is within MaxStableSlopeAngle, or it is
        /// the edge of a surface that is (see LedgeDetected).
        /// </summary>
        public bool IsStable;

        /// <summary>
        /// The surface just beside the hit point on the character's side.
        /// </summary>
        public bool FoundInnerNormal;
        public Vector3 InnerNormal;

        /// <summary>
        /// The surface just beside the hit point on the far side from the character.
        /// </summary>
        public bool FoundOuterNormal;
        public Vector3 OuterNormal;

        /// <summary>
        /// The hit is the edge of a stable surface (a ledge or a step) rather than a surface itself.
        /// </summary>
        public bool LedgeDetected;

        /// <summary>
        /// The motor stepped up onto the collider that blocked the movement.
        /// </summary>
        public bool ValidStepDetected;
        public Collider SteppedCollider;
    }
}
