using UnityEngine;
using UnityEssentials;
using UnityEssentials.PlayerLoop;

namespace MiraRo
{
    /// <summary>
    /// A black fade drawn over the whole screen. It is static, so it carries over scene loads.
    /// Progress runs from 0 (clear) to 1 (black) on unscaled time; a fade flagged to fade audio
    /// also turns the game's audio down with it (see AudioFadeoutParameterController).
    /// </summary>
    public static class ScreenFader
    {
        /// <summary>
        /// 0 when the screen is clear, 1 when it is fully black.
        /// </summary>
        public static float currentFadeProgress { get; private set; }
        public static bool currentFadeFadesAudio { get; private set; }

        private static float targetProgress;
        private static float fadeSpeed;

        /// <summary>
        /// Fades the screen to black over duration seconds.
        /// </summary>
        public static void FadeIn(float duration, bool fadesAudio)
        {
            currentFadeFadesAudio = fadesAudio;
            StartFade(1f, duration);
        }

        /// <summary>
        /// Fades the screen back from black over duration seconds. The audio follows it if it
        /// went down with the fade in.
        /// </summary>
        public static void FadeOut(float duration)
        {
            StartFade(0f, duration);
        }

        /// <summary>
        /// Clears the screen at once and ends any fade, so a fade left over from an earlier scene
        /// neither covers the picture nor holds the audio down.
        /// </summary>
        public static void ForceFadeOut()
        {
            targetProgress = 0f;
            currentFadeProgress = 0f;
            currentFadeFadesAudio = false;
        }

        private static void StartFade(float target, float duration)
        {
            targetProgress = target;
            // A duration of 0 or less jumps straight to the target.
            if (duration > 0)
                fadeSpeed = 1f / duration;
            else
                currentFadeProgress = target;
        }

        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            UpdateLoop.Update += Update;
            UpdateLoop.OnGUI += OnGUI;
        }

        private static void Update()
        {
            currentFadeProgress = Mathf.MoveTowards(currentFadeProgress, targetProgress, fadeSpeed * Time.unscaledDeltaTime);
        }

        private static void OnGUI()
        {
            if (currentFadeProgress <= 0)
                return;

            GUI.color = Color.black.WithAlpha(currentFadeProgress);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = Color.white;
        }
    }
}
