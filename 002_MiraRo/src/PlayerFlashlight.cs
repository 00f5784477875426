/*
 * Toggles the player's flashlight Light when the flashlight input fires, playing an on or off
 * one-shot sound at its position. It saves and loads whether the light is on.
 */
using MiraRo.Players;
using MiraRo.Serialization;
using FMODUnity;
using UnityEngine;

namespace MiraRo
{
    [RequireComponent(typeof(Light))]
    public class PlayerFlashlight : MonoBehaviour, ISerializable
    {
        private Light light;
        private Player player;

        void Start()
        {
            light = GetComponent<Light>();
            player = GetComponentInParent<Player>();
        }

        void Update()
        {
            if (player.InputComponent.FlashlightInput.performedThisFrame)
                SetState(!light.enabled);
        }

        public void SetState(bool value)
        {
            light.enabled = value;

            // No sound outside play mode or in the first half second after level load.
            if (Application.isPlaying && Time.timeSinceLevelLoad > 0.5f)
            {
                var eventName = value ? "event:/Shots/PLFlashlightOn" : "event:/Shots/PLFlashlightOff";
                var position = transform.position;
                
                RuntimeManager.PlayOneShot(eventName, position);
            }
        }

        public void Save(DataContainer data)
        {
            data.Add("active", light.enabled);
        }

        public void Load(DataContainer data)
        {
            // Sets the light directly, not through SetState, so loading makes no sound.
            light.enabled = data.Get<bool>("active");
        }
    }
}
