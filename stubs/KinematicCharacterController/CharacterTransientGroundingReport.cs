// Stand-in for the Kinematic Character Controller library's CharacterTransientGroundingReport (the plain-value part of a grounding report).
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// The values of a CharacterGroundingReport without its collider reference, so that a saved
    /// motor state holds no scene object.
    /// </summary>
    [System.Serializable]
    public struct CharacterTransientGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
        public Vector3 GroundNormal;
        public Vector3 InnerGroundNormal;
        public Vector3 OuterGroundNormal;

        public void CopyFrom(CharacterGroundingReport groundingReport)
        {
            FoundAnyGround = groundingReport.FoundAnyGround;
            IsStableOnGround = groundingReport.IsStableOnGround;
            GroundNormal = groundingReport.GroundNormal;
            InnerGroundNormal = groundingReport.InnerGroundNormal;
            OuterGroundNormal = groundingReport.OuterGroundNormal;
        }
    }
}
