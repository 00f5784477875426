using System.IO;
using FMODUnity;
using MiraRo.Host;
using MiraRo.Host.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MiraRo.Tests
{
    public class MainMenuTests
    {
        // The game's statics outlive a boot in one test process (a real restart clears them): a transition left
        // running by an earlier test is waited out, and the preferences start from their defaults.
        private static GameHost BootMenu(string folder = null)
        {
            UserPrefs.ResetAll();
            var host = folder == null ? TestHost.Boot() : GameHost.Boot(folder);
            if (TransitionPlayer.IsTransitioning) host.Run("wait 3");
            return host;
        }

        // J1: only the main group is visible, music state 0 plays.
        [Fact]
        public void StartShowsTheMainMenu()
        {
            var host = BootMenu();
            host.Run("wait 0.5");
            var screen = host.Run("screen");
            Assert.Contains("[ui button] Start", screen);
            Assert.Contains("[ui button] Quit", screen);
            Assert.DoesNotContain("Back", screen);
            Assert.DoesNotContain("Sensitivity", screen);
            Assert.Contains("[Log] Play Music #0", host.Log);
            Assert.Equal(0f, FmodDevice.GetGlobalParameter("MusicState"));
        }

        // J2: one group at a time; hiding Settings saves the preferences; Reset Prefs restores the defaults.
        [Fact]
        public void SettingsThenBackShowsOneGroupAtATimeAndSavesPrefs()
        {
            var host = BootMenu();
            Assert.Equal("", host.Run("click Settings"));
            host.Run("wait 0.5");
            var screen = host.Run("screen");
            Assert.Contains("Look Sensitivity: 1.00", screen);
            Assert.DoesNotContain("Start", screen);

            Assert.Equal("", host.Run($"slide {MainMenuScene.LookSliderName} 2"));
            Assert.Equal("", host.Run("click Back"));
            host.Run("wait 0.5");
            screen = host.Run("screen");
            Assert.Contains("[ui button] Start", screen);
            Assert.DoesNotContain("Sensitivity", screen);
            Assert.Equal(2f, PlayerPrefs.GetFloat("LookSensitivity"));
            Assert.Contains(FmodDevice.OneShots, s => s.Path == "event:/Shots/menu/MenuSelect");
            Assert.Contains(FmodDevice.OneShots, s => s.Path == "event:/Shots/menu/MenuHover");

            host.Run("click Settings");
            host.Run("click Reset Prefs");
            host.Run("wait 0.2");
            Assert.Equal(1f, UserPrefs.LookSensitivity.value);
            Assert.Contains("Look Sensitivity: 1.00", host.Run("screen"));
        }

        // J3: moving the slider changes the preference and its label; the value is kept after a restart.
        [Fact]
        public void PreferenceSliderChangesAndKeepsTheValue()
        {
            string folder = Path.Combine(Path.GetTempPath(), "miraro-tests", Path.GetRandomFileName());
            var host = BootMenu(folder);
            host.Run("click Settings");
            Assert.Contains($"[ui slider] {MainMenuScene.LeverSliderName} 1.00", host.Run("screen"));
            Assert.Equal("", host.Run($"slide {MainMenuScene.LeverSliderName} 1.5"));
            Assert.Equal(1.5f, UserPrefs.LeverSensitivity.value);
            Assert.Contains("Lever Sensitivity: 1.50", host.Run("screen"));
            host.Run("click Back");

            host = GameHost.Boot(folder);
            Assert.Equal(1.5f, PlayerPrefs.GetFloat("LeverSensitivity"));
            host.Run("click Settings");
            host.Run("wait 0.2");
            Assert.Contains("Lever Sensitivity: 1.50", host.Run("screen"));
            UserPrefs.ResetAll();
        }

        // J4: the intro texts appear, Space is awaited, the transition plays and the world becomes active.
        [Fact]
        public void StartGameReachesTheWorld()
        {
            var host = BootMenu();
            Assert.Equal("", host.Run("click Start"));
            host.Run("wait 6");
            var screen = host.Run("screen");
            Assert.Contains("Press Space to continue", screen);
            Assert.DoesNotContain("[ui button] Start", screen);
            Assert.Equal(MainMenuScene.Name, SceneManager.GetActiveScene().name);

            host.Run("press Space");
            host.Run("wait 3");
            Assert.Equal(WorldScene.Name, SceneManager.GetActiveScene().name);
            Assert.False(TransitionPlayer.IsTransitioning);
        }

        // J5: the transition plays, then the application quits.
        [Fact]
        public void QuitEndsTheRun()
        {
            var host = BootMenu();
            Assert.Equal("", host.Run("click Quit"));
            host.Run("wait 0.5");
            Assert.True(TransitionPlayer.IsTransitioning);
            Assert.False(host.Quit);
            host.Run("wait 1");
            Assert.True(host.Quit);
        }
    }
}
