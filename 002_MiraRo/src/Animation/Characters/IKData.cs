using UnityEngine;

namespace MiraRo.Animation.Characters
{
    /// <summary>
    /// Everything an IK source asks of a character's body for one frame: targets for the hands and
    /// feet, the hand poses and the torso twist. Parts without a target and poses left null leave
    /// the animation as it is.
    /// </summary>
    [System.Serializable]
    public struct IKData
    {
        public BodyPartIK leftHand;
        public BodyPartIK rightHand;
        public BodyPartIK leftFoot;
        public BodyPartIK rightFoot;

        /// <summary>
        /// Null leaves the hand's pose layer untouched.
        /// </summary>
        public HandPoseSettings? leftHandPose;
        public HandPoseSettings? rightHandPose;

        /// <summary>
        /// In sixty-degree units: 1 twists the torso 60 degrees.
        /// </summary>
        public float torsoTwistAngle;
        [Range(0, 1)]
        public float torsoTwistWeight;

        /// <summary>
        /// No targets, no poses and no twist.
        /// </summary>
        public static readonly IKData nullIK = new IKData();

        /// <summary>
        /// Blends b over a like BodyPartIK.LerpAdditive, part by part: t for the body parts and the
        /// torso twist, handPoseT for the hand poses.
        /// </summary>
        public static IKData LerpAdditive(IKData a, IKData b, float t, float handPoseT)
        {
            IKData result = new IKData()
            {
                leftHand = BodyPartIK.LerpAdditive(a.leftHand, b.leftHand, t),
                rightHand = BodyPartIK.LerpAdditive(a.rightHand, b.rightHand, t),
                leftFoot = BodyPartIK.LerpAdditive(a.leftFoot, b.leftFoot, t),
                rightFoot = BodyPartIK.LerpAdditive(a.rightFoot, b.rightFoot, t),
                leftHandPose = LerpAdditive(a.leftHandPose, b.leftHandPose, handPoseT),
                rightHandPose = LerpAdditive(a.rightHandPose, b.rightHandPose, handPoseT),
            };

            // The twist blends like a body part whose weight is the twist weight.
            if (a.torsoTwistWeight > 0 && b.torsoTwistWeight > 0)
            {
                var u = ((a.torsoTwistWeight * t) - (b.torsoTwistWeight * (1.0f - t))) / 2.0f + 0.5f;
                result.torsoTwistAngle = Mathf.Lerp(a.torsoTwistAngle, b.torsoTwistAngle, u);
                result.torsoTwistWeight = Mathf.Lerp(a.torsoTwistWeight, b.torsoTwistWeight, u);
            }
            else if (a.torsoTwistWeight > 0)
            {
                result.torsoTwistAngle = a.torsoTwistAngle;
                result.torsoTwistWeight = (1.0f - t) * a.torsoTwistWeight;
            }
            else if (b.torsoTwistWeight > 0)
            {
                result.torsoTwistAngle = b.torsoTwistAngle;
                result.torsoTwistWeight = t * b.torsoTwistWeight;
            }

            return result;
        }

        /// <summary>
        /// A pose only one side has is kept, faded out by t when it comes from a and in by t when
        /// it comes from b.
        /// </summary>
        private static HandPoseSettings? LerpAdditive(HandPoseSettings? a, HandPoseSettings? b, float t)
        {
            if (a.HasValue && b.HasValue)
                return HandPoseSettings.LerpAdditive(a.Value, b.Value, t);
            if (a.HasValue)
            {
                HandPoseSettings pose = a.Value;
                pose.poseWeight *= 1 - t;
                return pose;
            }
            if (b.HasValue)
            {
                HandPoseSettings pose = b.Value;
                pose.poseWeight *= t;
                return pose;
            }
            return null;
        }
    }
}
