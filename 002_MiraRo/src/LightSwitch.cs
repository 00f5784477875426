/*
 * Switches a group of lamps from a control, optionally gathering them from children. A Button
 * flips the lights on each press; other controls set them to their value on each change. Every
 * frame, when the vehicle's light grid has no power and turnOffWhenUnpowered is set, the lights
 * are switched off. Every frame also sets the indicator lamp to On, Off or Unpowered and starts or
 * stops the looping sound to match lampsActive.
 */
using System.Linq;
using FMODUnity;
using MiraRo;
using UnityEngine;

/// <summary>
///   Manages the state of a set of lamps, toggling them based on input from a control.
/// </summary>
public class LightSwitch : MonoBehaviour
{
    [SerializeField]
    private ValueProvider control;
    [SerializeField]
    private Lamp lightsStateLamp;

    [SerializeField]
    private bool getLampsFromChildren;
    [SerializeField]
    private Lamp[] lamps;
    [SerializeField]
    private bool turnOffWhenUnpowered = true;

    [SerializeField]
    private StudioEventEmitter soundLoopEmitter;

    private bool lampsActive = false;

    void Start()
    {
        if (getLampsFromChildren)
        {
            // Leaves out the indicator lamp and any lamp under the control object, so those aren't
            // driven as part of the group.
            lamps = GetComponentsInChildren<Lamp>().Where(l => l != lightsStateLamp && (control == null || !l.transform.IsChildOf(control.transform))).ToArray();

            if (lamps == null || lamps.Length == 0)
                Debug.LogWarning("No lamps found in children of " + name, this);
        }

        if (control != null)
        {
            // A Button flips the state, so its value isn't read; other controls report their value
            // through ValueChanged.
            if (control is Button button)
                button.Pressed += ToggleLights;
            else
                control.ValueChanged += OnControlValueChanged;
        }

        // Sets the initial lamp state and the active flag from the control, or off when there is
        // no control.
        UpdateLampStates(lampsActive = control ? control.ReadValue() : 0);
    }

    void Update()
    {
        // With no vehicle instance the lights count as unpowered.
        bool lampsPowered = Vehicle.Instance?.GetModule<PowerManager>().HasPower(PowerGridType.Lights) ?? false;

        // Toggling sets lampsActive to false, so this fires once per power loss and not every
        // frame; power coming back doesn't switch them on again.
        if (lampsActive && !lampsPowered && turnOffWhenUnpowered)
            ToggleLights();

        if (lightsStateLamp)
        {
            // The indicator shows On only when the lights are both active and powered.
            if (lampsActive && lampsPowered)
                lightsStateLamp.SetState(Lamp.State.On);
            else
                lightsStateLamp.SetState(lampsPowered ? Lamp.State.Off : Lamp.State.Unpowered);
        }

        if (soundLoopEmitter)
        {
            if (lampsActive && !soundLoopEmitter.IsPlaying())
                soundLoopEmitter.Play();
            else if (!lampsActive && soundLoopEmitter.IsPlaying())
                soundLoopEmitter.Stop();
        }
    }

    private void OnControlValueChanged(ControlValue v)
    {
        lampsActive = v;
        UpdateLampStates(v);
    }

    void ToggleLights()
    {
        lampsActive = !lampsActive;
        UpdateLampStates(lampsActive);
    }

    void UpdateLampStates(bool state)
    {
        // Skips when no lamp array is set.
        if (lamps == null)
            return;

        foreach (var lamp in lamps)
        {
            if (lamp)
                lamp.SetState(state);
        }
    }
}
