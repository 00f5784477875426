/*
 * Drives a lamp's light source and bulb material from a state such as On, Dim, Blinking or Error.
 * SetState records the state and restarts its timer. On every TickSystem tick, TickUpdate advances
 * that timer and UpdateVisuals works out whether the lamp is lit and in which color, then writes
 * that color into the bulb through a property block and to the light. The lamp also runs in edit
 * mode, where it always counts as powered, and OnValidate refreshes it after inspector edits.
 */
using System;
using UnityEssentials;
using UnityEngine;
using UnityEngine.Serialization;
using static UnityEssentials.ExposeProperties;

namespace MiraRo
{
    [ExecuteInEditMode, SelectionBase]
    public class Lamp : MonoBehaviour, IPowerConsumer
    {
        public enum State
        {
            Off = 0,
            On = 1,
            Blinking = 2,
            Pending = 3,
            Error = 4,
            Dim = 5,
            Unpowered = 6,
        }

        [Serializable]
        public class ColorProperty
        {
            [MaterialPropertyHint(MaterialPropertyType.Vector, "bulb")]
            public MaterialPropertyName propertyName = "_EmissionColor";
            [Min(0)] public float brightness = 1f;
            [Range(0, 2)] public float saturation = 1f;
            public Color tint = Color.white;

            public ColorProperty(string propertyName)
            {
                this.propertyName = propertyName;
            }

            public void ApplyProperty(MaterialPropertyBlock block, Color lightColor)
            {
                // Brightness scales the light color, saturation blends it with its grey, then the
                // tint applies.
                Color resultingColor = brightness * lightColor;
                if (saturation != 1f)
                {
                    var grey = resultingColor.grayscale;
                    // Saturation 0 gives the pure grey and 1 keeps the color. Because the lerp is
                    // unclamped, values up to 2 push the color further away from its grey.
                    resultingColor = Color.LerpUnclamped(new Color(grey, grey, grey, resultingColor.a), resultingColor, saturation);
                }
                resultingColor *= tint;
                block.SetColor(propertyName, resultingColor);
            }
        }

        [SerializeField] private State currentState;
        [Header("Settings")]
        [SerializeField] private bool hasBlinkingState = false;

        [Header("Visuals")]
        [SerializeField] private Light lightSource;
        [SerializeField] private Renderer bulb;
        [SerializeField, ShowIf(nameof(HasBulb))] private ColorProperty colorProperty;
        [SerializeField, NullableRange(1000f, 10000f), Suffix("K")] private NullableInt colorTemperatureFilter = new NullableInt(false, 6500);
        [SerializeField] private Color activeLightTint = Color.white;
        [SerializeField, ShowIf(nameof(hasBlinkingState))] private Color blinkLightTint = Color.white;
        [SerializeField, ShowIf(nameof(hasBlinkingState)), Suffix("sec")] private Vector2 blinkDuration = new Vector2(.25f, .25f);
        [SerializeField, Range(0, 1)] private float dimBrightness = 0.25f;
        [SerializeField] private Color pendingLightTint = Color.yellow;
        [SerializeField] private Color errorLightTint = Color.red;

        [Space]
        [SerializeField] private NullableInt powerConsumption = new NullableInt(false, 0);
        [SerializeField, ShowIf(nameof(RequiresPower), true)] private PowerGridType powerGridType = PowerGridType.Lights;

        private PowerManager powerSource;
        private float stateTime;
        private MaterialPropertyBlock propertyBlock;

        public State CurrentState => currentState;
        public bool RequiresPower => powerConsumption.HasValue;
        public bool HasPower { get; set; }
        public bool IsOn { get; set; }
        public bool HasLight => lightSource != null;
        public bool HasBulb => bulb != null;
        public bool HasBlinkingState => hasBlinkingState;

        public void SetState(State state)
        {
            // Setting the current state again returns early, so a blinking lamp keeps its phase
            // instead of restarting.
            if (state == CurrentState)
                return;

            this.currentState = state;
            stateTime = 0f;
        }

        public void SetState(bool state)
        {
            SetState(state ? State.On : State.Off);
        }

        public void GetConsumption(out int powerUnits, out PowerGridType gridType)
        {
            gridType = powerGridType;
            // The draw is zero when no consumption is configured or the lamp is Off. Every other
            // state reports the full configured amount, including the dark phases of blinking.
            if (!RequiresPower || CurrentState == State.Off)
            {
                powerUnits = 0;
                return;
            }

            powerUnits = powerConsumption.Nullable.GetValueOrDefault();
        }

        void OnEnable()
        {
            TickSystem.Tick += TickUpdate;
        }

        private void OnDisable()
        {
            TickSystem.Tick -= TickUpdate;
        }

        private void Start()
        {
            // An unassigned light or bulb is looked up among the children, and the power manager
            // is taken from the vehicle if one exists.
            lightSource = lightSource == null ? GetComponentInChildren<Light>() : lightSource;
            bulb = bulb == null ? GetComponentInChildren<Renderer>() : bulb;
            powerSource = Vehicle.Instance ? Vehicle.Instance.GetModule<PowerManager>() : null;
        }

        private void TickUpdate()
        {
            // stateTime counts the time since the last state change, in steps of
            // TickSystem.TickDelta.
            stateTime += TickSystem.TickDelta;
            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            Color lightColor = activeLightTint;

            // IsOn starts false on each update, so an unpowered lamp or one in the Off state ends
            // up dark.
            IsOn = false;

            if ((Application.isPlaying == false || this.HasPower || this.RequiresPower == false))
            {
                if(CurrentState == State.On)
                {
                    IsOn = true;
                }
                else if (CurrentState == State.Dim)
                {
                    // Lit steadily in the active tint, scaled down by dimBrightness.
                    IsOn = true;
                    lightColor *= dimBrightness;
                }
                else if (CurrentState == State.Error)
                {
                    IsOn = true;
                    lightColor = errorLightTint;
                }
                else if (CurrentState != State.Off)
                {
                    // Blinking, Pending and Unpowered share the blink cycle and differ in tint.
                    // With blinkDuration (0.25, 0.25), the lamp is lit for 0.25 s of every 0.5 s
                    // cycle, starting lit when the state changes.
                    IsOn = (Mathf.Repeat(stateTime, blinkDuration.Sum()) < blinkDuration.x);
                    lightColor = CurrentState == State.Blinking ? blinkLightTint
                        : CurrentState == State.Pending ? pendingLightTint
                        : errorLightTint;
                }
            }

            // When the filter has a value, the color is multiplied by the color of that
            // temperature in Kelvin, which the inspector keeps between 1000 and 10000.
            if(colorTemperatureFilter)
            {
                lightColor *= Colors.FromTemperature(colorTemperatureFilter.Value);
            }

            if (bulb)
            {
                // The property block is created once and reused on every update.
                propertyBlock ??= new MaterialPropertyBlock();
                // A dark bulb gets black, while the light keeps its color but is disabled.
                var resultingColor = IsOn ? lightColor : Color.black;
                colorProperty.ApplyProperty(propertyBlock, resultingColor);

                bulb.SetPropertyBlock(propertyBlock);
            }

            if (lightSource)
            {
                lightSource.enabled = IsOn;
                lightSource.color = lightColor;
            }
        }

        void OnValidate()
        {
            UpdateVisuals();
        }
    }
}
