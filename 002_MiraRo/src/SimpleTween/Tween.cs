using System;
using UnityEngine;

namespace SimpleTween
{
    /// <summary>
    /// Reads the current value of type T from the owner object.
    /// </summary>
    public delegate T GetterDelegate<T>(UnityEngine.Object owner);

    /// <summary>
    /// Applies a value between startValue and endValue, at the interpolation time t, to the owner object.
    /// </summary>
    public delegate void SetterDelegate<T>(UnityEngine.Object owner, T startValue, T endValue, float t);

    /// <summary>
    /// The types of easing functions that are provided by default.
    /// </summary>
    public enum EaseType
    {
        /// <summary>
        /// Linear is 0, so a default EaseType interpolates linearly. Adding new members at the end
        /// keeps the stored values the same.
        /// </summary>
        Linear, EaseIn, EaseOut, EaseInOut,
        SineIn, SineOut, SineInOut,
        CircleIn, CircleOut, CircleInOut
    }

    /// <summary>
    /// Chaining methods return a tween so calls can be written in sequence.
    /// </summary>
    public interface ITween
    {
        /// <summary> True once the tween has finished or was cancelled. </summary>
        public bool Completed { get; }

        /// <summary> Starts the tween. </summary>
        public void Start();
        
        /// <summary> Stops the tween. </summary>
        public void Stop();
        
        /// <summary> Cancel the tween. </summary>
        public void Cancel();
        
        /// <summary> Skip the tween and set progress to 1. </summary>
        public void Skip();
        
        /// <summary> Clear the starting value so it'll be determined when <see cref="Start"/> is called. </summary>
        public void ClearStartValue();
        
        /// <summary> Advance the tween. Returns <see langword="true"/> when it is finished. </summary>
        public bool Update(float deltaTime);
        
        /// <summary> Change easing function. </summary>
        public ITween SetEase(Ease ease);
        
        /// <summary> Change easing function to one of the default ones. </summary>
        public ITween SetEase(EaseType ease);

        /// <summary> Add an action to be called when the tween is completed. </summary>
        public ITween Callback(Action action);
        
        /// <summary> Chain another tween. <see cref="Stop">Stop</see> and <see cref="ClearStartValue">ClearStartValue</see> will be called before chaining. </summary>
        public ITween Then(ITween tween);
    }
    
    /// <summary>
    /// The factories return tweens already running unless autoStart is false.
    /// </summary>
    public static class TweenExtensions
    {
        /// <summary> Create a transform position tween.
        /// <para> If <paramref name="startPosition"/> is not set, it'll be determined by <see cref="Transform.position"/> when the tween is started.</para>
        /// </summary>
        /// <remarks> Call <see cref="ITween.Start"/> to activate it. Or if <paramref name="autoStart"/> is <see langword="true"/> the tween will be activated automatically </remarks>
        public static ITween TweenPosition(this Transform transform, Vector3 targetPosition, float duration, Vector3? startPosition = null, bool autoStart = true)
        {
            return new TransformPositionTween(transform, startPosition, targetPosition, duration).AutoStart(autoStart);
        }
        
        public static ITween TweenLocalPosition(this Transform transform, Vector3 targetPosition, float duration, Vector3? startPosition = null, bool autoStart = true)
        {
            return new TransformPositionTween(transform, startPosition, targetPosition, duration, true).AutoStart(autoStart);
        }
        
        public static ITween TweenRotation(this Transform transform, Quaternion targetRotation, float duration, Quaternion? startRotation = null, bool autoStart = true)
        {
            return new TransformRotationTween(transform, startRotation, targetRotation, duration).AutoStart(autoStart);
        }
        
        public static ITween TweenRotation(this Transform transform, Vector3 targetRotation, float duration, Vector3? startRotation = null, bool autoStart = true)
        {
            // Euler angles are converted once, so the tween interpolates between quaternions
            // rather than angles.
            return new TransformRotationTween(transform, startRotation.HasValue ? Quaternion.Euler(startRotation.Value) : null, Quaternion.Euler(targetRotation), duration).AutoStart(autoStart);
        }
        
        public static ITween TweenLocalRotation(this Transform transform, Quaternion targetRotation, float duration, Quaternion? startRotation = null, bool autoStart = true)
        {
            return new TransformRotationTween(transform, startRotation, targetRotation, duration, true).AutoStart(autoStart);
        }
        
        public static ITween TweenLocalRotation(this Transform transform, Vector3 targetRotation, float duration, Vector3? startRotation = null, bool autoStart = true)
        {
            return new TransformRotationTween(transform, startRotation.HasValue ? Quaternion.Euler(startRotation.Value) : null, Quaternion.Euler(targetRotation), duration, true).AutoStart(autoStart);
        }
        
        public static ITween TweenScale(this Transform transform, Vector3 targetScale, float duration, Vector3? startScale = null, bool autoStart = true)
        {
            return new TransformScaleTween(transform, startScale, targetScale, duration).AutoStart(autoStart);
        }

        public static ITween TweenColor(this Material material, int propertyId, Color targetColor, float duration, Color? startColor = null, bool autoStart = true)
        {
            // With no start colour the current colour is read now, at creation, not at Start.
            return new MaterialColorTween(material, propertyId, startColor ?? material.GetColor(propertyId), targetColor, duration).AutoStart(autoStart);
        }
        
        public static ITween TweenColor(this Material material, string propertyName, Color targetColor, float duration, Color? startColor = null, bool autoStart = true)
        {
            return TweenColor(material, Shader.PropertyToID(propertyName), targetColor, duration, startColor, autoStart);
        }

        /// <summary>
        /// The start value is read through the getter when the tween is created.
        /// </summary>
        public static ITween Tween<T>(this UnityEngine.Object obj, T targetValue, float duration, GetterDelegate<T> getter, SetterDelegate<T> setter)
        {
            return new ValueTween<T>(obj, targetValue, duration, getter, setter).AutoStart(true);
        }
    }
    
    /// <summary>
    /// Progress runs from 0 to 1; subclasses only supply reading, writing and the final snap.
    /// </summary>
    public abstract class Tween<T> : ITween
    {
        public T start;
        public T end;
        public float duration;
        public Ease ease;
        
        public float Progress { get; protected set; }
        public bool Cancelled { get; protected set; }
        /// <summary>
        /// A cancelled tween counts as completed even though progress stayed below 1.
        /// </summary>
        public bool Completed => Progress >= 1 || Cancelled;

        protected System.Action callback;

        protected bool hasCustomStartValue;

        protected bool startValueInitialized;

        protected Tween(T start, T end, float duration)
        {
            this.start = start;
            this.end = end;
            this.duration = duration;
            // Read at creation, so a later change to the default does not affect this tween.
            this.ease = Tweener.DefaultEasing;
            
            // The constructor always has a start value; only ClearStartValue makes Start re-read
            // it.
            startValueInitialized = true;
        }

        public void Start()
        {
            // Start is re-read only after ClearStartValue, which lets a chained tween begin from
            // where the previous one ended.
            if (!startValueInitialized)
            {
                start = GetCurrentValue();
                startValueInitialized = true;
            }
            Tweener.RegisterTween(this);
        }

        public void Stop()
        {
            Tweener.UnregisterTween(this);
        }

        public void ClearStartValue()
        {
            // A start value supplied by the caller is never discarded.
            if (hasCustomStartValue)
            {
                return;
            }
            startValueInitialized = false;
        }

        public ITween AutoStart(bool start)
        {
            if (start)
                Start();
            return this;
        }

        public bool Update(float deltaTime)
        {
            // Progress is clamped so the last step lands exactly on 1; for example, duration 2
            // with deltaTime 0.5 adds 0.25 per frame.
            Progress = Mathf.Clamp01(Progress + deltaTime / duration);
            
            // Easing maps linear progress to the interpolation factor passed to Perform.
            float easing = ease.Evaluate(Progress);
            Perform(easing,  deltaTime);

            // Perform may cancel when the target is gone, so this is checked after it and skips
            // the completion steps.
            if (Cancelled)
            {
                return true;
            }
            
            // OnComplete runs before the callback so a chained tween starts from the exact end
            // value.
            if (Progress >= 1)
            {
                OnComplete();
                callback?.Invoke();
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Skip unregisters the tween and completes it at once.
        /// </summary>
        public void Skip()
        {
            float unusedDt = (1 - Progress) * duration;
            Progress = 1;
            Stop();
            
            // Perform gets factor 1 directly, bypassing the easing curve.
            Perform(1, unusedDt);
            if (Cancelled)
                return;
            OnComplete();
            callback?.Invoke();
        }

        public void Cancel()
        {
            Cancelled = true;
        }

        public ITween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }
        public ITween SetEase(EaseType ease)
        {
            this.ease = Ease.Get(ease);
            return this;
        }
        public ITween Callback(Action a)
        {
            callback = a;
            return this;
        }
        /// <summary>
        /// Replaces any earlier callback; the returned tween lets the chain continue from the next
        /// link.
        /// </summary>
        public ITween Then(ITween next)
        {
            // Stopping and clearing lets the next tween start later from the value this one leaves
            // behind.
            next.Stop();
            next.ClearStartValue();
            callback = next.Start;
            return next;
        }
        
        protected abstract T GetCurrentValue();
        protected abstract void Perform(float t, float deltaTime);
        protected abstract void OnComplete();
    }
}
