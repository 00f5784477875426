/*
 * Sets a lamp's state on every TickSystem tick while enabled, from one or two value references.
 * The active reference turns the lamp on or off, and an optional blinking reference can switch it
 * to blinking if the lamp supports that. Each reference is read through a StateController that
 * compares it to a threshold and can invert the result.
 */
using System;
using MiraRo;
using MiraRo.Animation.Characters;
using UnityEngine;
using UnityEssentials;

/// <summary>
/// Controls the state of a lamp based on referenced control values.
/// </summary>
public class LampStateController : MonoBehaviour
{
    [SerializeField, Required]
    private Lamp lamp;

    [SerializeField]
    private StateController activeStateController;
    [SerializeField, EnabledIf(nameof(LampHasBlinkingState))]
    private StateController blinkingStateController;

    [SerializeField, EnabledIf(nameof(LampHasBlinkingState))]
    private bool prioritizeBlinkingState;

    public ValueRef ActiveStateRef => activeStateController.reference;
    public ValueRef BlinkingStateRef => blinkingStateController.reference;

    [Serializable]
    public class StateController
    {
        public ValueRef reference;
        public bool invertInput = false;

        public bool Read()
        {
            // At or above the threshold reads as true; with the default 0.5, 0.5 is true and 0.49
            // false.
            var input = reference.GetAsFloatOrDefault() >= activationThreshold;

            if (invertInput)
                input = !input;

            return input;
        }

        public float activationThreshold = 0.5f;
    }

    public bool LampHasBlinkingState => lamp && lamp.HasBlinkingState;

    void OnEnable()
    {
        TickSystem.Tick += TickUpdate;
    }

    void OnDisable()
    {
        TickSystem.Tick -= TickUpdate;
    }

    void TickUpdate()
    {
        if (!lamp)
            return;

        var activeState = activeStateController.Read();
        // Blinking counts only if the lamp supports it and the blinking reference exists;
        // otherwise it is false.
        var blinking = LampHasBlinkingState && blinkingStateController.reference.Exists() && blinkingStateController.Read();

        var state = activeState ? Lamp.State.On : Lamp.State.Off;

        // Blinking overrides On only when prioritized; otherwise it shows just while the active
        // input is off.
        if (blinking && (prioritizeBlinkingState || !activeState))
            state = Lamp.State.Blinking;

        lamp.SetState(state);
    }

    void Reset()
    {
        // Fills the lamp from the same GameObject when it's unset.
        if (lamp == null)
            lamp = GetComponent<Lamp>();
    }
}
