using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MiraRo.Host;
using MiraRo.Host.Scenes;
using MiraRo.Players;
using MiraRo.Serialization;
using UnityEngine;
using Xunit;

namespace MiraRo.Tests
{
    public class MetaTests
    {
        private static GameHost Boot() => TestHost.Boot("World");

        private static void OpenDevMenu(GameHost host)
        {
            host.Run("down RightShift");
            host.Run("press Tab");
            host.Run("up RightShift");
        }

        // Opens the dev menu and clicks through its path ("Save >", "Slot 1"), as a player does.
        private static void RunDevCommand(GameHost host, params string[] path)
        {
            OpenDevMenu(host);
            foreach (var button in path)
                Assert.Equal("", host.Run("click " + button));
        }

        // J6, J7: Save/Slot 1 writes every persistent object's state; after the player walks on, turns the flashlight off
        // and the engine stops, Load/Slot 1 reloads the scene and gives each its saved state back.
        [Fact]
        public void SaveToSlotThenLoadFromSlotRestoresTheState()
        {
            var host = Boot();
            host.Run("hold W 1");
            host.Run("press F");
            RunDevCommand(host, "Vehicle >", "Start Engine");
            var player = Player.LocalInstance;
            Vector3 saved = player.transform.position;
            RunDevCommand(host, "Save >", "Slot 1");

            // Saves live in persistent storage, not in the temporary cache the system may clear.
            var file = File.ReadAllText(Path.Combine(Application.persistentDataPath, "Saves", "SAVE_1.save"));
            foreach (var key in new[] { "\"name\": \"Slot 1\"", "\"activeScene\": \"World\"", "\"World/Player:KCCPlayer\"", "\"World/Player:PlayerStatsModule\"",
                                        "Flashlight:PlayerFlashlight\"", ":Engine\"", ":FuelStorage\"", "\"transform_position\"" })
                Assert.Contains(key, file);

            host.Run("hold W 1");
            host.Run("press F");
            RunDevCommand(host, "Vehicle >", "Stop Engine");
            Assert.True(player.transform.position.z > saved.z + 2);

            RunDevCommand(host, "Load >", "Slot 1");
            host.Run("wait 0.1");
            var loaded = Player.LocalInstance;
            Assert.NotSame(player, loaded);
            Assert.InRange(Vector3.Distance(saved, loaded.transform.position), 0f, 0.1f);
            Assert.True(loaded.GetComponentInChildren<PlayerFlashlight>().GetComponent<Light>().enabled);
            Assert.True(Vehicle.Instance.GetModule<Engine>().engineIsIgnited);
            Assert.DoesNotContain(host.Log, line => line.StartsWith("[Warning] No serializable object found") || line.StartsWith("[Exception]"));
        }

        // J8: walking into the autosave area saves once to slot 0 (its session); Load Last Save brings the player back there.
        [Fact]
        public void AutosaveAreaSavesOnceAndLoadLastSaveReturnsThere()
        {
            var host = Boot();
            Player.LocalInstance.TeleportTo(WorldPlayerExtras.AutoSaveCenter + new Vector3(0, -1, -5), Vector3.zero);
            host.Run("wait 1");
            Assert.False(File.Exists(SaveManager.GetSaveFilePath(0)));
            host.Run("hold W 1");
            host.Run("wait 0.5");
            Vector3 saved = Player.LocalInstance.transform.position;
            Assert.True(File.Exists(SaveManager.GetSaveFilePath(0)));

            // Out of the area and back in: it saved once only.
            host.Run("hold S 2");
            host.Run("hold W 2");
            host.Run("wait 0.5");
            Assert.Single(host.Log, "[Log] Performing Autosave: Autosave");

            RunDevCommand(host, "Load Last Save");
            host.Run("wait 0.1");
            Assert.InRange(Vector3.Distance(saved, Player.LocalInstance.transform.position), 0f, 0.5f);
        }

        // J13: the cold takes the health to 0: the player dies (logged), the death screen shows 3 s later; its button
        // reloads the scene when there is no save.
        [Fact]
        public void DeathShowsTheDeathScreenAndItsButtonReloadsTheScene()
        {
            var host = Boot();
            var player = Player.LocalInstance;
            var stats = player.GetModule<PlayerStatsModule>();
            SceneKit.Set(stats, "insulation", -500f);
            host.Run("wait 2");
            Assert.False(stats.IsAlive);
            Assert.Equal(0f, stats.Health);
            Assert.Single(host.Log, "[Log] Froze to death");
            Assert.DoesNotContain("You froze to death", host.Run("screen"));
            host.Run("wait 3.5");
            Assert.Contains("[ui text] You froze to death", host.Run("screen"));

            Assert.Equal("", host.Run("click Load Last Save"));
            host.Run("wait 0.1");
            var reborn = Player.LocalInstance;
            Assert.NotSame(player, reborn);
            Assert.True(reborn.GetModule<PlayerStatsModule>().IsAlive);
            Assert.DoesNotContain("You froze to death", host.Run("screen"));
        }

        // J9: Right Shift+Tab opens the menu and pauses the game; a category opens its submenu, a click runs a command and
        // closes the menu; a key pressed while hovering a command binds it, the key runs it while closed; Clear Command
        // Keybinds clears it; the debug overlay shows the chosen reading.
        [Fact]
        public void DevMenuPausesRunsBindsAndShowsReadings()
        {
            var host = Boot();
            var stats = Player.LocalInstance.GetModule<PlayerStatsModule>();
            OpenDevMenu(host);
            Assert.Equal(0f, Time.timeScale);
            Assert.DoesNotContain("[button] 200%", host.Run("screen"));
            host.Run("click Game Speed >");
            Assert.Contains("[button] 200%", host.Run("screen"));
            host.Run("click 200%");
            Assert.Equal(2f, Time.timeScale);
            Assert.DoesNotContain("[button]", host.Run("screen"));
            RunDevCommand(host, "Game Speed >", "Normal");

            // Clicking runs Invincibility; the pointer stays on it, so F5 with the menu open again binds it.
            RunDevCommand(host, "Player Invincibility");
            Assert.True(stats.Invincible);
            OpenDevMenu(host);
            host.Run("press F5");
            Assert.Contains("[button] Player Invincibility [F5]", host.Run("screen"));
            host.Run("press Tab");
            host.Run("press F5");
            Assert.False(stats.Invincible);
            RunDevCommand(host, "Clear Command Keybinds");
            host.Run("press F5");
            Assert.False(stats.Invincible);

            RunDevCommand(host, "PlayerHealth");
            Assert.Contains("Player HP: 100.00", host.Run("screen"));
            Assert.Equal("", host.Run("click PlayerHealth"));
            host.Run("press Escape");
            Assert.DoesNotContain("[button]", host.Run("screen"));
        }

        // J10: commands that take different paths: the player (noclip flies through the wall), the world clock, the user
        // interface, the time step, the screen, the vehicle, and the scene reload.
        [Fact]
        public void DevCommandsDoWhatTheySay()
        {
            var host = Boot();
            var player = Player.LocalInstance;
            player.TeleportTo(new Vector3(6, 0, 10), new Vector3(0, 90, 0));
            RunDevCommand(host, "Player NoClip");
            Assert.Contains("[Log] NoClip set to True", host.Log);
            host.Run("hold W 1");
            Assert.True(player.transform.position.x > 9);

            RunDevCommand(host, "Daytime >", "18h");
            Assert.Equal(18, WorldTimeController.Instance.DayTime.Hour);
            RunDevCommand(host, "Toggle UI");
            Assert.False(UserInterface.Instance.Visible);
            RunDevCommand(host, "FixedTime >", "50 FPS");
            Assert.Equal(0.02f, Time.fixedDeltaTime, 4);
            RunDevCommand(host, "Graphics >", "Resolution 1280x720");
            Assert.Equal((1280, 720), (Screen.width, Screen.height));
            RunDevCommand(host, "Graphics >", "Resolution 1920x1080");
            var fuel = Vehicle.Instance.GetModule<FuelStorage>();
            fuel.SetFuel(10);
            RunDevCommand(host, "Vehicle >", "Max Fuel");
            Assert.Equal(fuel.MaxFuelAmount, fuel.FuelAmount);

            RunDevCommand(host, "Reload Scene");
            Assert.NotSame(player, Player.LocalInstance);
            Assert.InRange(Vector3.Distance(WorldPlayer.SpawnPoint, Player.LocalInstance.transform.position), 0f, 0.05f);
        }

        // J11: the console keeps what is logged, merges repeats, caps at 300, filters by type, shows one entry's details
        // until they are closed, and clears.
        [Fact]
        public void DevConsoleKeepsMergesFiltersShowsAndClears()
        {
            var host = Boot();
            for (int i = 0; i < 3; i++) Debug.Log("same line");
            Debug.LogWarning("a warning");
            Assert.Equal(3, DevConsole.log.Single(m => m.message == "same line").collapsedCount);
            OpenDevMenu(host);
            var screen = host.Run("screen");
            Assert.Contains("x3", screen);
            Assert.Contains("] a warning", screen);
            host.Run("click W");
            Assert.DoesNotContain("] a warning", host.Run("screen"));
            host.Run("click W");

            var entry = host.Run("screen").Split('\n').First(l => l.EndsWith("] a warning")).Substring("[button] ".Length);
            Assert.Equal("", host.Run("click " + entry));
            Assert.Contains("Warning - [", host.Run("screen"));
            Assert.Equal("", host.Run("click X"));
            Assert.DoesNotContain("Warning - [", host.Run("screen"));
            Assert.Contains("] a warning", host.Run("screen"));

            host.Run("click CLEAR");
            Assert.Empty(DevConsole.log);
            for (int i = 0; i < 310; i++) Debug.Log("line " + i);
            Assert.Equal(300, DevConsole.log.Count);
            Assert.Equal("line 309", DevConsole.log.Last().message);
        }

        // J12: F2 writes a screen-sized picture under Screenshots, Alt+F2 one at 4x.
        [Fact]
        public void F2WritesAScreenshotAndAltF2OneAtFourTimes()
        {
            var host = Boot();
            var folder = Path.Combine(Application.persistentDataPath, "Screenshots");
            host.Run("press F2");
            var first = Assert.Single(Directory.GetFiles(folder, "Screenshot_*.png"));
            Assert.Equal(Screen.width, PngWidth(first));
            host.Run("down LeftAlt");
            host.Run("press F2");
            host.Run("up LeftAlt");
            // Names go by the second, so within the same second the 4x picture replaces the first one.
            var second = Directory.GetFiles(folder, "Screenshot_*.png").OrderBy(File.GetLastWriteTimeUtc).Last();
            Assert.Equal(Screen.width * 4, PngWidth(second));
        }

        private static int PngWidth(string file)
        {
            var bytes = File.ReadAllBytes(file);
            return bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
        }
    }
}
