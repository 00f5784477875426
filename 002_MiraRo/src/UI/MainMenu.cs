/*
 * Shows one menu group at a time and runs the intro that leads into scene 1. Start hides all
 * groups, then shows mainGroup; GoTo hides the current group and shows the target. StartGame runs
 * a coroutine that preloads the next scene with activation held back, reveals the intro texts on
 * timers, waits for Space, and lets a transition activate the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

namespace MiraRo.UI
{
    public class MainMenu : MonoBehaviour
    {
        [SerializeField]
        private MenuGroup mainGroup;
        [SerializeField]
        private MenuGroup savesGroup;
        [SerializeField]
        private MenuGroup settingsGroup;
        [SerializeField]
        private MenuGroup creditsGroup;

        [Header("Introduction")]
        [SerializeField]
        private MenuGroup introGroup;
        [SerializeField]
        private MenuGroup introText;
        [SerializeField]
        private float introTextDelay;
        [SerializeField]
        private MenuGroup pressToContinueText;
        [SerializeField]
        private float pressToContinueDelay;

        /// <summary>
        /// Null after Quit; GoTo checks it before use.
        /// </summary>
        private MenuGroup current;
        /// <summary>
        /// Never reset, so StartGame can start the intro only once per menu instance.
        /// </summary>
        private bool inIntroScene;

        private void Start()
        {
            savesGroup.SetVisible(false, true);
            settingsGroup.SetVisible(false, true);
            creditsGroup.SetVisible(false, true);
            mainGroup.SetVisible(false, true);

            current = mainGroup;
            current.SetVisible(true, true);

            // Preferences are saved each time the settings group raises Hidden.
            settingsGroup.Hidden += UserPrefs.Save;

            ScreenFader.ForceFadeOut();
            CursorLockController.AddUnlockRequest(this);
            MusicPlayer.Play(0);
        }

        public void StartGame()
        {
            if (TransitionPlayer.IsTransitioning || inIntroScene)
                return;

            inIntroScene = true;
            StartCoroutine(IntroSceneCoroutine());
        }

        private IEnumerator IntroSceneCoroutine()
        {
            GoTo(introGroup);
            introText.SetVisible(false, true);
            pressToContinueText.SetVisible(false, true);

            // Loading starts one second before the intro text shows, so with introTextDelay 3 the
            // load begins at 2 seconds and the text at 3; realtime waits ignore Time.timeScale.
            yield return new WaitForSecondsRealtime(introTextDelay - 1f);

            var sceneLoad = SceneManager.LoadSceneAsync(1);
            // The loaded scene stays inactive until the transition's callback below sets this to
            // true.
            sceneLoad.allowSceneActivation = false;

            yield return new WaitForSecondsRealtime(1f);
            introText.SetVisible(true);

            yield return new WaitForSecondsRealtime(pressToContinueDelay);
            pressToContinueText.SetVisible(true);

            // After this pause the coroutine checks once per frame until Space is held.
            yield return new WaitForSecondsRealtime(1f);

            while (!Keyboard.current.spaceKey.isPressed) yield return null;

            Audio.PlayOneShot("event:/Shots/menu/MenuStart");

            pressToContinueText.SetVisible(false);

            TransitionPlayer.BeginTransition(() => sceneLoad.allowSceneActivation = true);
        }

        public void GoToSaves()
        {
            GoTo(savesGroup);
        }

        public void GoToSettings()
        {
            GoTo(settingsGroup);
        }

        public void GoToCredits()
        {
            GoTo(creditsGroup);
        }

        public void GoBack()
        {
            GoTo(mainGroup);
        }

        public void Quit()
        {
            // The current group is hidden even when a transition is already running and the method
            // returns.
            GoTo(null);

            if (TransitionPlayer.IsTransitioning)
                return;

            System.Action transitionComplete = () =>
            {
                Application.Quit();
            };

            TransitionPlayer.BeginTransition(transitionComplete);
        }

        public void ResetPrefs()
        {
            UserPrefs.ResetAll();
        }

        /// <summary>
        /// Accepts null to hide everything; Unity's bool conversion also treats a destroyed group
        /// as absent.
        /// </summary>
        private void GoTo(MenuGroup menu)
        {
            if (current) current.SetVisible(false);
            current = menu;
            if (current) current.SetVisible(true);
        }
    }
}
