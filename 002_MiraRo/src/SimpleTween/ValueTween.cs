/*
 * Tweens any value through getter and setter delegates supplied by the caller on an owning Unity
 * object. These delegates decide both how the value is read and how start and end are blended.
 */
using UnityEngine;

namespace SimpleTween
{
    public class ValueTween<T> : Tween<T>
    {
        public readonly Object owner;
        public readonly GetterDelegate<T> getter;
        public readonly SetterDelegate<T> setter;

        /// <summary>
        /// The getter runs here, so the start value is sampled at construction and a null getter
        /// throws immediately.
        /// </summary>
        public ValueTween(Object owner, T endValue, float duration, GetterDelegate<T> getter, SetterDelegate<T> setter) : base(getter(owner), endValue, duration)
        {
            this.owner = owner;
            this.getter = getter;
            this.setter = setter;
        }

        protected override T GetCurrentValue()
        {
            return getter(owner);
        }

        protected override void Perform(float t, float deltaTime)
        {
            if (!owner)
            {
                Cancel();
                return;
            }

            setter(owner, start, end, t);
        }

        protected override void OnComplete()
        {
            if (!owner)
            {
                return;
            }
            
            setter(owner, start, end, 1);
        }
    }
}
