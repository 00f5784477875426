using MiraRo.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    using Button = UnityEngine.UI.Button;
    using Slider = UnityEngine.UI.Slider;

    /// <summary>
    /// Scene 0: the main menu, as the game's scene file would hold it.
    /// </summary>
    public static class MainMenuScene
    {
        public const string Name = "MainMenu";

        // Button labels, as the command line and tests click them.
        public const string StartLabel = "Start";
        public const string SavesLabel = "Saves";
        public const string SettingsLabel = "Settings";
        public const string CreditsLabel = "Credits";
        public const string QuitLabel = "Quit";
        public const string BackLabel = "Back";
        public const string ResetPrefsLabel = "Reset Prefs";

        public const string LookSliderName = "Look Sensitivity Slider";
        public const string LeverSliderName = "Lever Sensitivity Slider";

        public static void Build()
        {
            var root = Object(Name);
            var canvas = Object("Canvas", root.transform);
            canvas.AddComponent<RectTransform>();

            var menuObject = Object("Main Menu", canvas.transform);
            // The menu component exists before any group or button, so its methods can be wired to
            // the buttons as they are made and the groups handed to it at the end.
            var menu = menuObject.AddComponent<MainMenu>();

            // Main group: the only one visible when the menu opens.
            var main = Group("Main Group", canvas.transform, true);
            Text("Title", main.transform, "MiraRo");
            MenuButton(main.transform, StartLabel, menu.StartGame);
            MenuButton(main.transform, SavesLabel, menu.GoToSaves);
            MenuButton(main.transform, SettingsLabel, menu.GoToSettings);
            MenuButton(main.transform, CreditsLabel, menu.GoToCredits);
            MenuButton(main.transform, QuitLabel, menu.Quit);

            var saves = Group("Saves Group", canvas.transform);
            Text("Saves Title", saves.transform, "Saved Games");
            // A button labelled Back sits in the saves, settings and credits groups alike, so
            // "Back Button" names three objects, told apart only by their parent group.
            MenuButton(saves.transform, BackLabel, menu.GoBack);

            var settings = Group("Settings Group", canvas.transform);
            Text("Settings Title", settings.transform, "Settings");
            // Each slider has its own pref key; {0} in the format is where the value goes.
            PrefSlider(settings.transform, LookSliderName, "LookSensitivity", "Look Sensitivity: {0}");
            PrefSlider(settings.transform, LeverSliderName, "LeverSensitivity", "Lever Sensitivity: {0}");
            MenuButton(settings.transform, ResetPrefsLabel, menu.ResetPrefs);
            MenuButton(settings.transform, BackLabel, menu.GoBack);

            var credits = Group("Credits Group", canvas.transform);
            Text("Credits Text", credits.transform, "Credits\nMiraRo team");
            MenuButton(credits.transform, BackLabel, menu.GoBack);

            // Intro: the group, with the intro text and the prompt fading in within it.
            var intro = Group("Intro Group", canvas.transform);
            // Intro Text and Press To Continue are groups in their own right, hidden at first, so
            // each can fade in on its own after its 2-second delay.
            var introText = Group("Intro Text", intro.transform);
            Text("Intro Line", introText.transform, "The storm has passed. The crawler waits.");
            var pressToContinue = Group("Press To Continue", intro.transform);
            Text("Prompt", pressToContinue.transform, "Press Space to continue");

            // These names must match MainMenu's fields exactly.
            Set(menu, "mainGroup", main);
            Set(menu, "savesGroup", saves);
            Set(menu, "settingsGroup", settings);
            Set(menu, "creditsGroup", credits);
            Set(menu, "introGroup", intro);
            Set(menu, "introText", introText);
            Set(menu, "introTextDelay", 2f);
            Set(menu, "pressToContinueText", pressToContinue);
            Set(menu, "pressToContinueDelay", 2f);
        }

        // A menu group with its CanvasGroup; groups other than the main one are saved hidden (alpha 0, no raycasts).
        private static MenuGroup Group(string name, Transform parent, bool visible = false)
        {
            var go = Object(name, parent);
            go.AddComponent<RectTransform>();
            var canvasGroup = go.AddComponent<CanvasGroup>();
            canvasGroup.alpha = visible ? 1f : 0f;
            canvasGroup.blocksRaycasts = visible;
            // Every menu group fades over 0.1 seconds.
            return Add<MenuGroup>(go, ("fadeDuration", 0.1f));
        }

        private static TextMeshProUGUI Text(string name, Transform parent, string text)
        {
            var go = Object(name, parent);
            go.AddComponent<RectTransform>();
            var tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            return tmp;
        }

        // A UI Button with its label as a child text, wired to the menu action, with its sounds.
        private static Button MenuButton(Transform parent, string label, UnityAction action)
        {
            // The object name is the label plus " Button", for instance "Start Button".
            var go = Object(label + " Button", parent);
            go.AddComponent<RectTransform>();
            var button = go.AddComponent<Button>();
            button.onClick.AddListener(action);
            go.AddComponent<UIButtonSounds>();
            Text("Label", go.transform, label);
            return button;
        }

        private static UserPrefSlider PrefSlider(Transform parent, string name, string prefKey, string format)
        {
            var go = Object(name, parent);
            go.AddComponent<RectTransform>();
            // Range 0.1 to 3, starting at 1; the minimum above zero keeps a sensitivity from
            // reaching 0.
            Add<Slider>(go, ("m_MinValue", 0.1f), ("m_MaxValue", 3f), ("m_Value", 1f));
            var label = Text("Label", go.transform, "");
            return Add<UserPrefSlider>(go,
                ("prefKey", prefKey),
                ("textFormat", format),
                ("label", (TMP_Text)label),
                ("labelFormat", UserPrefSlider.LabelFormat.Decimal));
        }
    }
}
