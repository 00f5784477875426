/*
 * Plays an FMOD event on this object and each frame sets its Coldness parameter from the local
 * player's temperature within a configurable range. It skips any frame with no local player.
 */
using FMODUnity;
using MiraRo.Players;
using MiraRo.Serialization;
using UnityEssentials;
using UnityEngine;

namespace MiraRo
{
    [RequireComponent(typeof(StudioEventEmitter))]
    public class FreezingAudioController : MonoBehaviour
    {

        [SerializeField]
        private FloatRange coldnessParamTemperatureRange = new FloatRange(0, -50);
        
        private StudioEventEmitter emitter;
        
        private void Start()
        {
            emitter = GetComponent<StudioEventEmitter>();
            emitter.Play();
        }
        
        private void OnDestroy() => emitter.Stop();
        
        private void Update()
        {
            if (!Player.LocalInstance)
                return;
            var playerStatsModule = Player.LocalInstance.GetModule<PlayerStatsModule>();
            // The default range starts at 0 and ends at -50, and the player's temperature is
            // placed within it by the range's InverseLerp.
            float coldnessParam = coldnessParamTemperatureRange.InverseLerp(playerStatsModule.PlayerTemperature);
            
            emitter.SetParameter("Coldness", coldnessParam);
        }
    }
}
