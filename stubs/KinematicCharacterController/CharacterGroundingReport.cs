// Stand-in for the Kinematic Character Controller library's CharacterGroundingReport (the result of the motor's ground probe).
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// What the motor's ground probe found under the character at the end of its last update.
    /// </summary>
    public struct CharacterGroundingReport
    {
        /// <summary>
        /// Any collider was found under the character within the probing distance, stable or not.
        /// </summary>
        public bool FoundAnyGround;
        /// <summary>
        /// The ground found can be stood on; the character is snapped to it.
        /// </summary>
        public bool IsStableOnGround;
        /// <summary>
        /// The normal the character stands on: the hit's normal, or the surface's own normal when
        /// the character stands on its edge.
        /// </summary>
        public Vector3 GroundNormal;
        public Vector3 InnerGroundNormal;
        public Vector3 OuterGroundNormal;

        public Collider GroundCollider;
        public Vector3 GroundPoint;

        public void CopyFrom(CharacterTransientGroundingReport transientGroundingReport)
        {
            FoundAnyGround = transientGroundingReport.FoundAnyGround;
            IsStableOnGround = transientGroundingReport.IsStableOnGround;
            GroundNormal = transientGroundingReport.GroundNormal;
            InnerGroundNormal = transientGroundingReport.InnerGroundNormal;
            OuterGroundNormal = transientGroundingReport.OuterGroundNormal;

            GroundCollider = null;
            GroundPoint = Vector3.zero;
        }
    }
}
