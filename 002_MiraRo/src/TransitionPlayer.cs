using System;
using UnityEngine;
using UnityEssentials.PlayerLoop;

namespace MiraRo
{
    /// <summary>
    /// The screen transition played when the game changes scene or quits: the screen and the
    /// audio fade to black, the callback runs while the screen is fully black, and after a short
    /// hold the screen fades back in. Runs on unscaled time, so a paused game does not stall it.
    /// </summary>
    public static class TransitionPlayer
    {
        private const float FadeDuration = 1f;
        /// <summary>
        /// Time kept black after the callback, so a scene it activates is in place before the
        /// screen clears.
        /// </summary>
        private const float HoldDuration = 0.5f;

        private static Action onCovered;
        private static float elapsed;

        /// <summary>
        /// True from BeginTransition until the screen has cleared again.
        /// </summary>
        public static bool IsTransitioning { get; private set; }

        public static void BeginTransition(Action onDone)
        {
            if (IsTransitioning)
            {
                Debug.LogError("A transition is already playing");
                return;
            }

            IsTransitioning = true;
            elapsed = 0f;
            onCovered = onDone;
            ScreenFader.FadeIn(FadeDuration, true);
        }

        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            UpdateLoop.Update += Update;
        }

        private static void Update()
        {
            if (!IsTransitioning)
                return;

            float previous = elapsed;
            elapsed += Time.unscaledDeltaTime;

            // Cleared before the call, so a callback that throws still runs only once.
            if (onCovered != null && elapsed >= FadeDuration)
            {
                var done = onCovered;
                onCovered = null;
                done();
            }

            if (previous < FadeDuration + HoldDuration && elapsed >= FadeDuration + HoldDuration)
                ScreenFader.FadeOut(FadeDuration);

            if (elapsed >= FadeDuration + HoldDuration + FadeDuration)
                IsTransitioning = false;
        }
    }
}
