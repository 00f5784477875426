using UnityEngine;

namespace MiraRo.Animation.Characters
{
    [System.Serializable]
    public struct BodyPartIK
    {
        // -- Follower settings
        [SerializeField] public Transform target;
        [SerializeField, Range(0, 1)] public float weight;

        // -- Hints
        [SerializeField] public Transform hint; // Pole target / hint
        [SerializeField, Range(0, 1)] public float hintWeight;

        // -- Frozen target transforms
        private Vector3? targetPos;
        private Quaternion? targetRot;
        private Vector3? hintPos;

        /// <summary>
        /// A Transform reference counts only while the Unity object is alive, so a destroyed target
        /// falls back to the frozen value.
        /// </summary>
        public bool HasTarget => target || targetPos != null;
        public bool HasHint => hint || hintPos != null;

        public Vector3 TargetPos
        {
            get
            {
                // A live transform always wins over the frozen value.
                if (target) return target.position;
                // Zero and identity are only reached when neither a target nor a frozen value
                // exists. ActualWeight is zero then, so the default pose has no effect.
                return targetPos ?? Vector3.zero;
            }
        }

        public Quaternion TargetRot
        {
            get
            {
                if (target) return target.rotation;
                return targetRot ?? Quaternion.identity;
            }
        }

        public Vector3 HintPos
        {
            get
            {
                if (hint) return hint.position;
                return hintPos ?? Vector3.zero;
            }
        }

        public float ActualWeight
        {
            get
            {
                // Callers should blend with this rather than weight, so an unset target
                // contributes nothing even if its weight is non-zero.
                if (!HasTarget) return 0.0f;
                return weight;
            }
        }

        public float ActualHintWeight
        {
            get
            {
                if (!HasHint) return 0.0f;
                return hintWeight;
            }
        }

        /// <summary>
        /// Globally multiplies the body part weights. Useful for temporarily setting all weights to 
        /// zero at certain points.
        /// </summary>
        public void MultiplyWeights(float mul)
        {
            // This is not clamped. A factor above 1 can push weights past the inspector's 0 to 1
            // range.
            weight *= mul;
            hintWeight *= mul;
        }

        public static BodyPartIK Lerp(BodyPartIK a, BodyPartIK b, float t)
        {
            // The result never holds Transform references, only frozen values, so it keeps its
            // pose after the source transforms move or are destroyed.
            BodyPartIK result = new BodyPartIK();

            if (a.HasTarget && b.HasTarget)
            {
                result.targetPos = Vector3.Lerp(a.TargetPos, b.TargetPos, t);
                result.targetRot = Quaternion.Slerp(a.TargetRot, b.TargetRot, t);
                result.weight = Mathf.Lerp(a.ActualWeight, b.ActualWeight, t);
            }
            else if (a.HasTarget)
            {
                result.targetPos = a.TargetPos;
                result.targetRot = a.TargetRot;
                // When only one side has a target, its frozen targets are kept and only the weight
                // fades toward the missing side, so the pose never jumps to the zero vector.
                result.weight = (1.0f - t) * a.weight;
            }
            else if (b.HasTarget)
            {
                result.targetPos = b.TargetPos;
                result.targetRot = b.TargetRot;
                result.weight = t * b.weight;
            }

            if (a.HasHint && b.HasHint)
            {
                result.hintPos = Vector3.Lerp(a.HintPos, b.HintPos, t);
                result.hintWeight = Mathf.Lerp(a.ActualHintWeight, b.ActualHintWeight, t);
            }
            else if (a.HasHint)
            {
                result.hintPos = a.HintPos;
                result.hintWeight = (1.0f - t) * a.hintWeight;
            }
            else if (b.HasHint)
            {
                result.hintPos = b.HintPos;
                result.hintWeight = t * b.hintWeight;
            }

            return result;
        }

        /// <summary>
        /// Will lerp the target state around a central point defined by the state of a & b
        /// when t = 0.5.f.
        /// </summary>
        /// <param name="a">When t = 0, only this value will be used. When t = 1, it's target values will be used, but its weight will be softly clamped to be a maximum of 0.5. </param>
        /// <param name="b">When t = 1, only this value will be used. When t = 0, it's target values will be used, but its weight will be softly clamped to be a maximum of 0.5. </param>
        /// <param name="t">Target lerp value, must be between 0 and 1.</param>
        public static BodyPartIK LerpAdditive(BodyPartIK a, BodyPartIK b, float t)
        {
            BodyPartIK result = new BodyPartIK();

            // u is the blend point that replaces t. Each side's weight pushes u toward the other
            // side. With a weight 1, b weight 1, t 0.5 this gives u = (0.5 - 0.5)/2 + 0.5 = 0.5.
            // With a weight 1, b weight 0, t 1 it gives u = 1. u stays in [0, 1] only while t and
            // both weights do.
            var u = ((a.ActualWeight * t) - (b.ActualWeight * (1.0f - t))) / 2.0f + 0.5f;

            if (a.HasTarget && b.HasTarget)
            {
                result.targetPos = Vector3.Lerp(a.TargetPos, b.TargetPos, u);
                result.targetRot = Quaternion.Slerp(a.TargetRot, b.TargetRot, u);
                result.weight = Mathf.Lerp(a.ActualWeight, b.ActualWeight, u);
            }
            else if (a.HasTarget)
            {
                result.targetPos = a.TargetPos;
                result.targetRot = a.TargetRot;
                result.weight = (1.0f - t) * a.weight;
            }
            else if (b.HasTarget)
            {
                result.targetPos = b.TargetPos;
                result.targetRot = b.TargetRot;
                result.weight = t * b.weight;
            }

            if (a.HasHint && b.HasHint)
            {
                result.hintPos = Vector3.Lerp(a.HintPos, b.HintPos, u);
                result.hintWeight = Mathf.Lerp(a.ActualHintWeight, b.ActualHintWeight, u);
            }
            else if (a.HasHint)
            {
                result.hintPos = a.HintPos;
                result.hintWeight = (1.0f - t) * a.hintWeight;
            }
            else if (b.HasHint)
            {
                result.hintPos = b.HintPos;
                result.hintWeight = t * b.hintWeight;
            }

            return result;
        }

        /// <summary>
        /// Lerps with a full LERP, but keeps the RIG transform reference points from the nearest waypoint.
        /// </summary>
        public static BodyPartIK LerpKeepTransforms(BodyPartIK a, BodyPartIK b, float t)
        {
            // At exactly t = 0.5 the transforms come from a.
            bool closeToB = t > 0.5f;

            // The result holds live Transform references and no frozen values, so it follows the
            // chosen side's targets as they move.
            return new BodyPartIK()
            {
                target = closeToB ? b.target : a.target,
                weight = Mathf.Lerp(a.ActualWeight, b.ActualWeight, t),
                hint = closeToB ? b.hint : a.hint,
                hintWeight = Mathf.Lerp(a.ActualHintWeight, b.ActualHintWeight, t)
            };
        }
    }
}
