/*
 * Rotates a transform in world or local space by slerping between two quaternions with the eased
 * fraction. On completion it snaps to the end rotation.
 */
using UnityEngine;

namespace SimpleTween
{
    public class TransformRotationTween : Tween<Quaternion>
    {
        public readonly Transform target;
        public readonly bool local;

        /// <summary>
        /// With no start rotation, Start samples the transform. A given start is marked as custom,
        /// so ClearStartValue leaves it alone and it is kept when the tween is chained.
        /// </summary>
        public TransformRotationTween(Transform target, Quaternion? start, Quaternion end, float duration, bool local = false) : base(start ?? default, end, duration)
        {
            this.target = target;
            this.local = local;
            hasCustomStartValue = start.HasValue;
            startValueInitialized = start.HasValue;
        }

        protected override Quaternion GetCurrentValue()
        {
            return local ? target.localRotation : target.rotation;
        }

        protected override void Perform(float t, float deltaTime)
        {
            // A destroyed target cancels the tween, and Update then returns true without running
            // OnComplete or the callback.
            if (!target)
            {
                Cancel();
                return;
            }
            if (local)
                target.localRotation = Quaternion.Slerp(start, end, t);
            else
                target.rotation = Quaternion.Slerp(start, end, t);
        }

        protected override void OnComplete()
        {
            if (!target)
            {
                return;
            }
            if (local)
                target.localRotation = end;
            else
                target.rotation = end;
        }
    }
}
