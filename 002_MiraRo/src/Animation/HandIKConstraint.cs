/*
 * Pulls this object's transform toward one of several target transforms, blended by a 0–1 weight,
 * while keeping the pose it had relative to that target when attached. Attach records the current
 * position and rotation in the target's local space. EvaluateConstraint, run each Update when
 * autoUpdate is set, maps that offset through the target's current transform and lerps toward it.
 * With autoAttach on, a rise of the weight from zero re-attaches first.
 */
using UnityEngine;

namespace MiraRo.Animation
{
    public class HandIKConstraint : MonoBehaviour
    {
        public bool autoUpdate = false;
        public bool autoAttach = true;
        [Range(0f, 1f)] public float weight;
        private float lastWeight;
        /// <summary>
        /// This is an index into targets, and -1 or any out-of-range value skips the blend.
        /// </summary>
        public int currentTarget = -1;
        public Transform[] targets;
        private Vector3 positionOffset;
        private Quaternion rotationOffset;
        public int CurrentTarget => Mathf.RoundToInt(currentTarget);
        private void Update()
        {
            if (autoUpdate)
                EvaluateConstraint();
        }
        public void EvaluateConstraint()
        {
            if (!enabled) return;

            if (weight > 0 && CurrentTarget >= 0 && CurrentTarget < targets.Length)
            {
                // lastWeight holds the previous evaluation's weight. A weight of 0 followed by 0.5
                // attaches once, while 0.5 followed by 0.7 does not.
                if (autoAttach && lastWeight <= 0)
                    Attach(CurrentTarget);

                var target = targets[CurrentTarget];

                // A null target returns before lastWeight is updated, so it keeps its earlier
                // value.
                if (!target) return;
                Vector3 targetPos = target.TransformPoint(positionOffset);
                Quaternion targetRot = target.rotation * rotationOffset;

                // A weight of 1 snaps to the target pose, and 0.5 moves halfway there on each
                // evaluation.
                transform.position = Vector3.Lerp(transform.position, targetPos, weight);
                transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, weight);
            }

            lastWeight = weight;
        }
        public void Attach(int targetIndex)
        {
            if (targetIndex < 0 || targetIndex >= targets.Length)
            {
                Debug.LogError("Unable to attach to target: index was out of bounds.", this);
                return;
            }

            var target = targets[targetIndex];

            if (!target)
            {
                Debug.LogWarning("Target to attach to is null.", this);
                return;
            }

            // Both offsets are kept in target-local space, so the hand follows the target as it
            // moves or turns.
            positionOffset = target.InverseTransformPoint(transform.position);
            rotationOffset = Quaternion.Inverse(target.rotation) * transform.rotation;
        }
    }
}
