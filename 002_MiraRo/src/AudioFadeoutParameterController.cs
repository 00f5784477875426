/*
 * Each LateUpdate, sets the global AudioFadeout parameter to the larger of two values. One is the
 * screen fader's progress, counted only when the current fade also fades audio. The other is the
 * sleep-effect volume's weight. Each source that does not apply contributes 0.
 */
using System;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEssentials;
using UnityEssentials.PlayerLoop;

namespace MiraRo 
{
    public static class AudioFadeoutParameterController
    {
        
        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            UpdateLoop.LateUpdate += LateUpdate;
        }


        private static void LateUpdate()
        {
            float screenFader = ScreenFader.currentFadeFadesAudio ? ScreenFader.currentFadeProgress : 0;
            
            float maxVignetteFade = VolumeSingleton.TryGet(VolumeSingleton.Type.SleepEffect, out Volume volume) ? volume.weight : 0;
            
            // For example, a fader at 0.3 and a volume weight of 0.8 give 0.8.
            float fadeAudio = Mathf.Max(screenFader, maxVignetteFade);
            RuntimeManager.StudioSystem.setParameterByName("AudioFadeout", fadeAudio);
        }
    
    }
}
