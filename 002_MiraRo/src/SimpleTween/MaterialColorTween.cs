/*
 * Animates one colour property of a material, addressed by shader property id. It blends from
 * start to end using the eased fraction passed in by the base tween, and a destroyed material
 * cancels the tween.
 */
using UnityEngine;

namespace SimpleTween
{
    public class MaterialColorTween : Tween<Color>
    {
        public readonly Material target;
        public readonly int propertyId;

        public MaterialColorTween(Material target, int propertyId, Color start, Color end, float duration) : base(start, end, duration)
        {
            this.target = target;
            this.propertyId = propertyId;
        }

        protected override Color GetCurrentValue()
        {
            return target.GetColor(propertyId);
        }

        protected override void Perform(float t, float deltaTime)
        {
            // Unity's overloaded bool is false for a destroyed material, so the tween cancels
            // instead of throwing.
            if (!target)
            {
                Cancel();
                return;
            }
            target.SetColor(propertyId, Color.Lerp(start, end, t));
        }

        protected override void OnComplete()
        {
            if (!target)
            {
                return;
            }
            target.SetColor(propertyId, end);
        }
    }
}
