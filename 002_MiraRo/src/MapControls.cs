/*
 * Connects the map's hardware controls to the world map renderer. A selector picks a range
 * setting, two buttons toggle terrain rendering and map orientation, and their lamps mirror those
 * settings. On every low tick it reads the navigation breaker to set the lamps, and it watches the
 * map's power to play a startup or shutdown sound on each change. OnValidate also applies the
 * selector's range in the editor.
 */
using MiraRo.Graphics2D;
using FMODUnity;
using System;
using UnityEssentials;
using UnityEngine;
using UnityEngine.Serialization;

namespace MiraRo
{
    public class MapControls : MonoBehaviour
    {
        [Serializable]
        public class RangeLineConfiguration
        {
            [Suffix("m")]
            public float range = 100f;
            [Suffix("m")]
            public float rangeLineSpacing = 50f;
        }

        [SerializeField] private WorldMapRenderer map;

        [Header("Controls")]
        [SerializeField] private ValueProvider selector;
        [SerializeField] private Button toggleEnvironment;
        [SerializeField] private Lamp toggleEnvironmentLamp;
        [SerializeField] private Button toggleMapOrientation;
        [SerializeField] private Lamp toggleMapOrientationLamp;

        [SerializeField] private RangeLineConfiguration[] configurations;

        [SerializeField] private AudioEmitter soundEmitter;
        [SerializeField] private EventReference startupSound;
        [SerializeField] private EventReference shutdownSound;
        
        private bool lastOnState;

        void Start()
        {
            if (selector)
            {
                this.selector.ValueChanged += OnSelectorValueChange;
                // The current selector value is applied at start so the map matches the selector
                // before the selector first changes.
                SetMapRange(this.selector.ReadValue().Digital);
            }

            if (toggleEnvironment)
            {
                this.toggleEnvironment.Pressed += ToggleEnvironment;
            }

            if (toggleMapOrientation)
            {
                this.toggleMapOrientation.Pressed += ToggleMapOrientation;
            }

            TickSystem.LowTick += LowTickUpdate;
            // Seeding lastOnState with the current power keeps the first low tick from treating
            // power that is already present as a change.
            lastOnState = map.NavHasPower;
        }

        private void OnDestroy() => TickSystem.LowTick -= LowTickUpdate;

        private void LowTickUpdate()
        {
            var navPower = Vehicle.Instance.GetModule<PowerManager>().GetBreakerState(PowerGridType.Navigation);

            if (toggleMapOrientationLamp)
            {
                if (!navPower)
                {
                    toggleMapOrientationLamp.SetState(Lamp.State.Off);
                }
                else
                {
                    // With navigation power, a lamp is On when its setting is active and Blinking
                    // when it is not. Without power, both lamps are Off.
                    toggleMapOrientationLamp.SetState(map.AlignRotation ? Lamp.State.On : Lamp.State.Blinking);
                }
            }

            if (toggleEnvironmentLamp)
            {
                if (!navPower)
                {
                    toggleEnvironmentLamp.SetState(Lamp.State.Off);
                }
                else
                {
                    toggleEnvironmentLamp.SetState(map.RenderTerrain ? Lamp.State.On : Lamp.State.Blinking);
                }
            }

            if (map.NavHasPower != lastOnState)
            {
                if (map.NavHasPower && !startupSound.IsNull)
                {
                    PlaySound(startupSound);
                }
                else if (!map.NavHasPower && !shutdownSound.IsNull)
                {
                    // The shutdown sound skips the power requirement because by then the map has
                    // already lost power.
                    PlaySound(shutdownSound, false);
                }

                lastOnState = map.NavHasPower;
            }

        }

        private void OnSelectorValueChange(ControlValue v)
        {
            SetMapRange(v.Digital);
        }

        private void SetMapRange(int index, bool silent = false)
        {
            // Out-of-range selector values are clamped to the configurations, so with three
            // entries a value of 5 selects the last one and -1 the first.
            index = Mathf.Clamp(index, 0, configurations.Length - 1);
            var configuration = configurations[index];
            map.SetRange(configuration.range, configuration.rangeLineSpacing);
        }

        private void ToggleMapOrientation()
        {
            map.ToggleAlignRotation();
        }

        private void ToggleEnvironment()
        {
            map.ToggleTerrainRendering();
        }

        private void OnValidate()
        {
            if (selector && map)
                SetMapRange(this.selector.ReadValue().Digital);
        }

        private void PlaySound(EventReference e, bool requirePower = true)
        {
            // Dont play the sound when first loading in...
            if (!soundEmitter || Application.isPlaying == false || e.IsNull) return;
            // Sounds that need power are dropped when the map has none. The startup sound passes
            // this check because it only plays after power has come on.
            if (requirePower && !map.NavHasPower) return;
            if(Time.timeSinceLevelLoad <= 1f) return;
            soundEmitter.Play(e);
        }
    }
}
