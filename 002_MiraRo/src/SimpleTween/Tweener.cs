using System.Collections.Generic;
using UnityEngine;

using UnityEssentials.PlayerLoop;

namespace SimpleTween
{
    public static class Tweener
    {
        /// <summary>
        /// Shared by all tweens; a tween is in this list only while it is running.
        /// </summary>
        static List<ITween> tweens = new();

        /// <summary> Default easing type that will be applied is tween.SetEase isn't called.</summary>
        public static EaseType DefaultEasingType { get; set; } = EaseType.EaseInOut;
        
        /// <summary> Easing for the <see cref="DefaultEasingType"/>.</summary>
        public static Ease DefaultEasing => Ease.Get(DefaultEasingType);

        /// <summary> Register tween. Called from <see cref="Tween{T}.Start"/>.</summary>
        public static void RegisterTween(ITween t)
        {
            // A second registration would advance the same tween twice per frame.
            if (tweens.Contains(t))
            {
                Debug.LogError("Tween has already been started");
                return;
            }
            
            tweens.Add(t);
        }

        /// <summary> Unregister tween. Called from <see cref="Tween{T}.Stop"/>.</summary>
        public static void UnregisterTween(ITween t)
        {
            tweens.Remove(t);
        }

        /// <summary>
        /// Hooks the update once when the runtime loads, with no scene object needed.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void Init()
        {
            UpdateLoop.Update += Update;
        }

        static void Update()
        {
            // Completed tweens are removed in place and the index stepped back so the next entry
            // is not skipped.
            for (int i = 0; i < tweens.Count; i++)
            {
                // Update may start a chained tween, which is appended and so still advanced in
                // this same pass.
                if (tweens[i].Update(Time.deltaTime))
                {
                    tweens.RemoveAt(i);
                    --i;
                }
            }
        }
    }
}
