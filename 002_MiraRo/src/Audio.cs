/*
 * Registers a per-frame callback before the first scene loads that sets the global MasterVolume
 * parameter to 1. It also forwards one-shot playback to FMOD at a world position, which defaults
 * to the origin.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEssentials;
using UnityEssentials.PlayerLoop;

namespace MiraRo
{
    public static class Audio
    {

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            UpdateLoop.Update += Update;
        }

        private static void Update()
        {
            RuntimeManager.StudioSystem.setParameterByName("MasterVolume", 1);
        }

        public static void PlayOneShot(string eventName, Vector3 position = default)
        {
            RuntimeManager.PlayOneShot(eventName, position);
        }
    }
}
