/*
 * Wraps an easing curve as a delegate that maps normalized progress to an eased fraction. The
 * tween base class evaluates it on every update with its clamped progress and passes the result to
 * the interpolation. The presets are shared static instances, Get maps the enum onto them, and
 * Custom wraps a user function or curve.
 */
using System;
using UnityEngine;

namespace SimpleTween
{
    public readonly struct Ease
    {
        /// <summary>
        /// Null in a default(Ease), so calling Evaluate on an unconstructed value throws
        /// NullReferenceException.
        /// </summary>
        private readonly Func<float, float> evaluationFunc;

        static readonly public Ease Linear      = new Ease(x => x);
        static readonly public Ease EaseIn      = new Ease(x => x * x);
        /// <summary>
        /// Mirror of EaseIn: at x = 0.5 it gives 1 - 0.25 = 0.75.
        /// </summary>
        static readonly public Ease EaseOut     = new Ease(x => 1 - (1 - x) * (1 - x));
        static readonly public Ease EaseInOut   = new Ease(x => Mathf.SmoothStep(0, 1, x));
        /// <summary>
        /// Shifted sine, so x = 0 gives sin(-π/2) + 1 = 0 and x = 1 gives 1.
        /// </summary>
        static readonly public Ease SineIn      = new Ease(x => Mathf.Sin((x - 1) * Mathf.PI / 2) + 1);
        static readonly public Ease SineOut     = new Ease(x => Mathf.Sin(x * Mathf.PI / 2));
        static readonly public Ease SineInOut   = new Ease(x => Mathf.Sin((x - 0.5f) * Mathf.PI) * 0.5f + 0.5f);
        static readonly public Ease CircleIn    = new Ease(x => -Mathf.Sqrt(1 - x * x) + 1);
        static readonly public Ease CircleOut   = new Ease(x =>  Mathf.Sqrt(1 - (1 - x) * (1 - x)));
        /// <summary>
        /// Two quarter circles of radius 0.5: x = 0 gives -0.5 + 0.5 = 0, and x = 0.5 takes the
        /// second branch and gives 0.5. The circle presets return NaN for x outside [0, 1].
        /// </summary>
        static readonly public Ease CircleInOut = new Ease(x => x < 0.5f ? -Mathf.Sqrt(0.25f - x * x) + 0.5f : Mathf.Sqrt(0.25f - (1 - x)*(1 - x)) + 0.5f);

        private Ease(Func<float, float> evaluationFunc)
        {
            this.evaluationFunc = evaluationFunc;
        }

        /// <summary> Create a new Ease using a predefined evaluation function.
        /// <para> input range: [0, 1] </para>
        /// <para> output range: [0, 1] </para>
        /// </summary>
        static public Ease Custom(Func<float, float> evaluationFunc)
        {
            return new Ease(evaluationFunc);
        }

        /// <summary> Create a new Ease using a <see cref="AnimationCurve"/>. Curve length must be 1.
        /// <para> input range: [0, 1] </para>
        /// <para> output range: [0, 1] </para>
        /// </summary>
        static public Ease Custom(AnimationCurve easingCurve)
        {
            // The delegate holds the curve object itself, so later key edits change this Ease.
            return new Ease(easingCurve.Evaluate);
        }

        /// <summary> Get predefined Ease object. </summary>
        static public Ease Get(EaseType t)
        {
            return t switch
            {
                EaseType.Linear => Linear,
                EaseType.EaseIn => EaseIn,
                EaseType.EaseOut => EaseOut,
                EaseType.EaseInOut => EaseInOut,
                EaseType.SineIn => SineIn,
                EaseType.SineOut => SineOut,
                EaseType.SineInOut => SineInOut,
                EaseType.CircleIn => CircleIn,
                EaseType.CircleOut => CircleOut,
                EaseType.CircleInOut => CircleInOut,
                _ => throw new ArgumentOutOfRangeException(nameof(t), t, null)
            };
        }

        public float Evaluate(float t)
        {
            return evaluationFunc.Invoke(t);
        }
    }
}
