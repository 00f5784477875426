/*
 * Collects developer actions as parameterless static methods, each tagged with a DevCommand label.
 * Labels that contain a slash share a prefix such as Vehicle/ or Game Speed/. The methods reach
 * game state through singletons such as Player.LocalInstance, Vehicle.Instance and
 * WorldTimeController.Instance, or through Unity's global Time, Application, QualitySettings and
 * Screen settings. Most of them assume the singleton already exists when they are invoked. Toggle
 * commands read the current value and write back its negation, so repeated use alternates.
 * Set-style commands write a fixed value, so choosing the same entry twice changes nothing
 * further.
 */
using System;
using UnityEngine;
using MiraRo.Players;
using MiraRo.Graphics2D;

namespace MiraRo
{
    public static class DevCommands
    {
        [DevCommand("Clear Command Keybinds")]
        static void ClearCommandKeybinds()
        {
            DevCommandMenu.ClearAllKeybinds();
            Debug.Log("Cleared all command keybinds.");
        }

        #region Player Commands
        [DevCommand("Player NoClip")]
        static void TogglePlayerNoClip()
        {
            // Flips NoClip on the local player. The log line reads the property back afterwards,
            // so it reports whatever value the setter kept.
            var player = Player.LocalInstance;
            player.NoClip = !player.NoClip;
            Debug.Log($"NoClip set to {player.NoClip}");
        }

        [DevCommand("Player Invincibility")]
        static void TogglePlayerInvincibility()
        {
            // Invincibility lives on PlayerStatsModule rather than on Player, so the module is
            // fetched through GetModule each time the command runs.
            var stats = Player.LocalInstance.GetModule<PlayerStatsModule>();
            stats.Invincible = !stats.Invincible;
            Debug.Log($"Player invincibility set to {stats.Invincible}");
        }

        [DevCommand("Player Heal")]
        static void HealPlayer()
        {
            var stats = Player.LocalInstance.GetModule<PlayerStatsModule>();
            // Requests the largest representable float as the heal amount.
            stats.Heal(float.MaxValue);
        }

        #endregion

        #region Vehicle Commands
        [DevCommand("Vehicle/Max Fuel")]
        static void SetMaxFuel()
        {
            var fuel = Vehicle.Instance.GetModule<FuelStorage>();
            // Fills the tank using the module's own MaxFuelAmount rather than a fixed number.
            fuel.SetFuel(fuel.MaxFuelAmount);
        }

        [DevCommand("Vehicle/Start Engine")]
        static void StartEngine()
        {
            var engine = Vehicle.Instance.GetModule<Engine>();
            // Sets the engineIsIgnited field directly; StopEngine below writes false to the same
            // field.
            engine.engineIsIgnited = true;
        }

        [DevCommand("Vehicle/Stop Engine")]
        static void StopEngine()
        {
            var engine = Vehicle.Instance.GetModule<Engine>();
            engine.engineIsIgnited = false;
        }

        [DevCommand("Vehicle/Emergency Stop")]
        static void EmergencyStop()
        {
            var vehicle = Vehicle.Instance;
            vehicle.Inputs.EmergencyStop();
        }

        [DevCommand("Vehicle/Unlock Doors")]
        static void UnlockDoors()
        {
            // GetComponentsInChildren without includeInactive skips doors on inactive objects, so
            // those doors keep their locked state.
            var doors = Vehicle.Instance.Interior.GetComponentsInChildren<Door>();
            foreach (var door in doors)
                door.Locked = false;
        }

        [DevCommand("Vehicle/Airlock Toggle")]
        static void ForceAirlockToggle()
        {
            var airlock = Vehicle.Instance.GetModule<Airlock>();
            // Calls Toggle once, so the direction the airlock moves depends on its current state.
            airlock.Toggle();
        }
        #endregion


        #region World/Scene

        [DevCommand("Reload Scene")]
        static void ReloadScene()
        {
            var activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            // Reloads by build index, so the active scene must be in the build list. Static state,
            // such as DevConsole's log, survives the reload.
            UnityEngine.SceneManagement.SceneManager.LoadScene(activeScene.buildIndex);
        }

        [DevCommand("Game Speed/10%")]
        static void GameSpeed10()
        {
            // CustomTimeScale is a speed multiplier: 0.1 runs ten times slower and 8 runs eight
            // times faster.
            TimeScaleController.CustomTimeScale = 0.1f;
        }

        [DevCommand("Game Speed/25%")]
        static void GameSpeed25()
        {
            TimeScaleController.CustomTimeScale = 0.25f;
        }

        [DevCommand("Game Speed/50%")]
        static void GameSpeed50()
        {
            TimeScaleController.CustomTimeScale = 0.5f;
        }

        [DevCommand("Game Speed/Normal")]
        static void GameSpeed100()
        {
            TimeScaleController.CustomTimeScale = 1f;
        }

        [DevCommand("Game Speed/200%")]
        static void GameSpeed200()
        {
            TimeScaleController.CustomTimeScale = 2f;
        }

        [DevCommand("Game Speed/400%")]
        static void GameSpeed400()
        {
            TimeScaleController.CustomTimeScale = 4f;
        }

        [DevCommand("Game Speed/800%")]
        static void GameSpeed800()
        {
            TimeScaleController.CustomTimeScale = 8f;
        }

        [DevCommand("FPS Limit/Unlimited")]
        static void FPSLimitUnlimited()
        {
            // Unity ignores targetFrameRate while QualitySettings.vSyncCount is non-zero, so these
            // limits take effect only after choosing VSync Off.
            Application.targetFrameRate = 0;
        }

        [DevCommand("FPS Limit/10")]
        static void FPSLimit10()
        {
            Application.targetFrameRate = 10;
        }

        [DevCommand("FPS Limit/20")]
        static void FPSLimit20()
        {
            Application.targetFrameRate = 20;
        }

        [DevCommand("FPS Limit/30")]
        static void FPSLimit30()
        {
            Application.targetFrameRate = 30;
        }

        [DevCommand("FPS Limit/60")]
        static void FPSLimit60()
        {
            Application.targetFrameRate = 60;
        }

        [DevCommand("FPS Limit/144")]
        static void FPSLimit144()
        {
            Application.targetFrameRate = 144;
        }

        [DevCommand("Graphics/VSync On")]
        static void VSyncOn()
        {
            // vSyncCount 1 waits for every vertical blank and 2 waits for every second one, so a
            // 60 Hz display caps at 30 fps. A value of 0 disables waiting.
            QualitySettings.vSyncCount = 1;
        }

        [DevCommand("Graphics/VSync Every 2nd")]
        static void VSync2()
        {
            QualitySettings.vSyncCount = 2;
        }

        [DevCommand("Graphics/VSync Off")]
        static void VSyncOff()
        {
            QualitySettings.vSyncCount = 0;
        }

        [DevCommand("Graphics/Quality Low")]
        static void QualityLow()
        {
            // The integer is an index into the project's quality level list, so here Low is 2 and
            // High is 0. Passing true also applies settings Unity treats as expensive to change.
            QualitySettings.SetQualityLevel(2, true);
        }

        [DevCommand("Graphics/Quality Medium")]
        static void QualityMedium()
        {
            QualitySettings.SetQualityLevel(1, true);
        }

        [DevCommand("Graphics/Quality High")]
        static void QualityHigh()
        {
            QualitySettings.SetQualityLevel(0, true);
        }

        [DevCommand("Vehicle Renderers/Hide Interior")]
        static void HideVehicleInterior()
        {
            var interior = Vehicle.Instance.Interior.transform;
            // Hide and Unhide share ToggleRenderers, which only flips MeshRenderer.enabled. The
            // objects stay active, so colliders and scripts keep running.
            ToggleRenderers(interior, false);
        }

        [DevCommand("Vehicle Renderers/Unhide Interior")]
        static void UnhideVehicleInterior()
        {
            var interior = Vehicle.Instance.Interior.transform;
            ToggleRenderers(interior, true);
        }

        [DevCommand("Toggle Screen Rendering")]
        static void ToggleMapRendering()
        {
            // GlobalEnabled is static, so one value is shared by every ScreenGraphicsRenderer.
            ScreenGraphicsRenderer.GlobalEnabled = !ScreenGraphicsRenderer.GlobalEnabled;
        }

        private static void ToggleRenderers(Transform root, bool enabled)
        {
            // Only MeshRenderer components on active objects are touched. Skinned meshes, sprites
            // and inactive children keep their current state.
            foreach (var renderer in root.GetComponentsInChildren<MeshRenderer>())
                renderer.enabled = enabled;
        }

        [DevCommand("Graphics/Resolution 3840x2160")]
        static void SetRes3840x2160()
        {
            // Keeps the current fullScreenMode so that changing resolution does not also switch
            // between windowed and fullscreen.
            Screen.SetResolution(3840, 2160, Screen.fullScreenMode);
        }

        [DevCommand("Graphics/Resolution 2560x1440")]
        static void SetRes2560x1440()
        {
            Screen.SetResolution(2560, 1440, Screen.fullScreenMode);
        }

        [DevCommand("Graphics/Resolution 1920x1080")]
        static void SetRes1920x1080()
        {
            Screen.SetResolution(1920, 1080, Screen.fullScreenMode);
        }

        [DevCommand("Graphics/Resolution 1280x720")]
        static void SetRes1280x720()
        {
            Screen.SetResolution(1280, 720, Screen.fullScreenMode);
        }

        [DevCommand("Graphics/Toggle Fullscreen")]
        static void ToggleFullscreen()
        {
            Screen.fullScreen = !Screen.fullScreen;
        }

        [DevCommand("Toggle UI")]
        static void ToggleUI()
        {
            // UserInterface.Instance is tested first, so the command does nothing when there is no
            // UI instance.
            if (UserInterface.Instance)
                UserInterface.Instance.Visible = !UserInterface.Instance.Visible;
        }

        [DevCommand("Toggle Camera Mode")]
        static void ToggleCameraMode()
        {
            var photoMode = VolumeSingleton.Get(VolumeSingleton.Type.PhotoFilter);
            if (!photoMode)
            {
                Debug.LogWarning("PhotoFilter volume not found.");
                return;
            }

            // A weight of zero or less means the filter is currently off, so this press turns it
            // on. Any positive weight, even 0.3, counts as on and is reset to 0.
            var photoModeEnabled = photoMode.weight <= 0f;
            photoMode.weight = photoModeEnabled ? 1f : 0f;

            // The UI is hidden while the filter is on and shown again when the filter turns off.
            if (UserInterface.Instance)
                UserInterface.Instance.Visible = !photoModeEnabled;
        }

        [DevCommand("Daytime/06h")]
        static void SetDaytime06h()
        {
            // Hours are floats on a 24-hour scale; the 00h entry writes 0 rather than 24.
            WorldTimeController.Instance.DayTime.Set(6f);
        }

        [DevCommand("Daytime/09h")]
        static void SetDaytime09h()
        {
            WorldTimeController.Instance.DayTime.Set(9f);
        }

        [DevCommand("Daytime/12h")]
        static void SetDaytime12h()
        {
            WorldTimeController.Instance.DayTime.Set(12f);
        }

        [DevCommand("Daytime/15h")]
        static void SetDaytime15h()
        {
            WorldTimeController.Instance.DayTime.Set(15f);
        }

        [DevCommand("Daytime/18h")]
        static void SetDaytime18h()
        {
            WorldTimeController.Instance.DayTime.Set(18f);
        }

        [DevCommand("Daytime/00h")]
        static void SetDaytime24h()
        {
            WorldTimeController.Instance.DayTime.Set(0f);
        }

        [DevCommand("Daytime/Advance 1h")]
        static void AdvanceDaytime1h()
        {
            // Advance takes a signed hour delta, so Revert reuses it with -1.
            WorldTimeController.Instance.DayTime.Advance(1f);
        }

        [DevCommand("Daytime/Revert 1h")]
        static void RevertDaytime1h()
        {
            WorldTimeController.Instance.DayTime.Advance(-1f);
        }

        [DevCommand("FixedTime/200 FPS")]
        static void SetFixedTime200()
        {
            // fixedDeltaTime is seconds per physics step: 1/200 gives 0.005 s and 1/2 gives 0.5 s.
            // The lower entries run physics less often, which makes FixedUpdate-driven motion
            // coarser.
            Time.fixedDeltaTime = 1f / 200f;
        }

        [DevCommand("FixedTime/100 FPS")]
        static void SetFixedTime100()
        {
            Time.fixedDeltaTime = 1f / 100f;
        }

        [DevCommand("FixedTime/50 FPS")]
        static void SetFixedTime50()
        {
            Time.fixedDeltaTime = 1f / 50f;
        }

        [DevCommand("FixedTime/25 FPS")]
        static void SetFixedTime25()
        {
            Time.fixedDeltaTime = 1f / 25f;
        }

        [DevCommand("FixedTime/10 FPS")]
        static void SetFixedTime10()
        {
            Time.fixedDeltaTime = 1f / 10f;
        }

        [DevCommand("FixedTime/2 FPS")]
        static void SetFixedTime2()
        {
            Time.fixedDeltaTime = 1f / 2f;
        }

        [DevCommand("FixedTime/1 FPS")]
        static void SetFixedTime1()
        {
            Time.fixedDeltaTime = 1f;
        }
        #endregion
    }
}
