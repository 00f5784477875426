/*
 * Scales a transform's local scale from start to end with the eased fraction. When no start is
 * given, it reads the current local scale at Start, and it sets the exact end on completion.
 */
using UnityEngine;

namespace SimpleTween
{
    public class TransformScaleTween : Tween<Vector3>
    {
        public readonly Transform target;

        public TransformScaleTween(Transform target, Vector3? start, Vector3 end, float duration) : base(start ?? default, end, duration)
        {
            this.target = target;
            hasCustomStartValue = start.HasValue;
            startValueInitialized = start.HasValue;
        }

        protected override Vector3 GetCurrentValue()
        {
            return target.localScale;
        }

        protected override void Perform(float t, float deltaTime)
        {
            // A destroyed transform cancels instead of throwing, and the base Update then skips
            // OnComplete.
            if (!target)
            {
                Cancel();
                return;
            }
            target.localScale = Vector3.Lerp(start, end, t);
        }

        protected override void OnComplete()
        {
            if (!target)
            {
                return;
            }
            target.localScale = end;
        }
    }
}
