/*
 * Fades a CanvasGroup toward shown or hidden each frame using unscaled time, so the fade still
 * runs when Time.timeScale is 0. SetVisible sets the target and raycast blocking at once, and the
 * alpha catches up in Update unless skipFade is set. Shown and Hidden fire only when the visible
 * state actually changes.
 */
using System;
using UnityEngine;
using UnityEssentials;

namespace MiraRo.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MenuGroup : MonoBehaviour
    {
        [SerializeField, Suffix("s")] private float fadeDuration = 0.1f;

        private CanvasGroup canvasGroup;
        private bool visible;

        public bool Visible
        {
            get => visible;
            // The setter always fades; call SetVisible directly to skip the fade.
            set => SetVisible(value);
        }
        public bool Interactable
        {
            get => canvasGroup.interactable;
            set => canvasGroup.interactable = value;
        }

        public float Alpha => canvasGroup.alpha;

        public event Action Shown, Hidden;

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        private void Update()
        {
            // With fadeDuration 0.1, alpha moves 10 per second, so a full fade from 0 to 1 takes
            // 0.1 seconds.
            if (fadeDuration > 0)
                canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, Visible ? 1 : 0, Time.unscaledDeltaTime / fadeDuration);
            else
                canvasGroup.alpha = Visible ? 1 : 0;
        }

        public void SetVisible(bool state, bool skipFade = false)
        {
            // This is read before the assignment, so setting the same state twice raises no event.
            var visibilityChanged = visible != state;

            visible = state;
            // Raycasts stop at once, so a group that is fading out no longer catches clicks.
            canvasGroup.blocksRaycasts = state;

            if (skipFade)
                canvasGroup.alpha = state ? 1 : 0;

            if (visibilityChanged)
            {
                if (visible)
                    Shown?.Invoke();
                else
                    Hidden?.Invoke();
            }
        }
    }
}
