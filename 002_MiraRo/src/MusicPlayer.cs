/*
 * Creates and starts one music event instance at startup and steers it through FMOD parameters.
 * Play sets the global MusicState index, and loading a save resets it to -1. Each LateUpdate sends
 * health loss to the music instance, sends the death and cold flags globally, and plays a death
 * stinger once when the local player dies.
 */
using FMOD;
using FMOD.Studio;
using FMODUnity;
using MiraRo.Players;
using MiraRo.Serialization;
using UnityEngine;
using UnityEssentials.PlayerLoop;
using Debug = UnityEngine.Debug;

namespace MiraRo
{
    public static class MusicPlayer
    {
        /// <summary>
        /// This single music instance is created in Init and kept for the rest of the run.
        /// </summary>
        private static EventInstance emitter;

        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            emitter = RuntimeManager.CreateInstance("event:/Music/AllMusic");
            emitter.start();
            
            UpdateLoop.LateUpdate += LateUpdate;
            SaveManager.Loading += OnSaveLoad;
            
        }
        
        public static void Play(int index)
        {
            Debug.Log("Play Music #" + index);

            // A negative index also clears MusicFocus, and it is still written to MusicState.
            if (index < 0)
            {
                ClearMusicFocus();
            }
            
            RuntimeManager.StudioSystem.setParameterByName("MusicState", index);
        }

        public static void ClearMusicFocus() => RuntimeManager.StudioSystem.setParameterByName("MusicFocus", 0);

        /// <summary>
        /// Holds the previous frame's death state so the stinger fires only on the change from
        /// alive to dead.
        /// </summary>
        private static bool wasDead;

        private static void LateUpdate()
        {

            float healthloss = 0;
            float dead = 0;
            float cold = 0;
            
            if (Player.LocalInstance)
            {
                var playerStats = Player.LocalInstance.GetModule<PlayerStatsModule>();
                // For example, a normalized health of 0.25 gives 0.75, and the clamp keeps
                // out-of-range health within 0 to 1.
                healthloss = Mathf.Clamp01(1f - playerStats.NormalizedHealth);
                
                bool playerDead = !playerStats.IsAlive;
                dead = playerDead ? 1 : 0;
                
                cold = playerStats.Coldness > 0 ? 1 : 0;
                
                
                if (playerDead && !wasDead)
                    RuntimeManager.PlayOneShot("event:/Loops/DeathStinger");
                
                // With no local player, this is left unchanged, so the stinger still fires only on
                // a real transition once a player is present again.
                wasDead = playerDead;
            }
            
            // With no local player, all three values fall back to 0.
            emitter.setParameterByName("Healthloss", healthloss);

            RuntimeManager.StudioSystem.setParameterByName("Death", dead);
            RuntimeManager.StudioSystem.setParameterByName("IsCold", cold);
        }
        
        private static void OnSaveLoad(SaveData save)
        {
            RuntimeManager.StudioSystem.setParameterByName("MusicState", -1);
        }
    }
}
