/*
 * Moves a transform in world or local space between two positions using the eased fraction from
 * the base tween. On completion it writes the exact end position.
 */
using UnityEngine;

namespace SimpleTween
{
    public class TransformPositionTween : Tween<Vector3>
    {
        public readonly Transform target;
        public readonly bool local;

        /// <summary>
        /// A null start leaves startValueInitialized false, so Start reads the current position. A
        /// given start survives ClearStartValue through hasCustomStartValue.
        /// </summary>
        public TransformPositionTween(Transform target, Vector3? start, Vector3 end, float duration, bool local = false) : base(start ?? default, end, duration)
        {
            this.target = target;
            this.local = local;
            hasCustomStartValue = start.HasValue;
            startValueInitialized = start.HasValue;
        }

        protected override Vector3 GetCurrentValue()
        {
            return local ? target.localPosition : target.position;
        }

        protected override void Perform(float t, float deltaTime)
        {
            // A destroyed transform cancels the tween rather than throwing on the write.
            if (!target)
            {
                Cancel();
                return;
            }
            if (local)
                target.localPosition = Vector3.Lerp(start, end, t);
            else
                target.position = Vector3.Lerp(start, end, t);
        }

        protected override void OnComplete()
        {
            if (!target)
            {
                return;
            }
            if (local)
                target.localPosition = end;
            else
                target.position = end;
        }
    }
}
