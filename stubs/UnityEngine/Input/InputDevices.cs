// Stand-in for the Input System's devices (Keyboard, Mouse, Gamepad): one of each always exists; the host sets their states through UnityEngine.StandIn.InputState.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice : InputControl
    {
        private readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        private readonly List<InputControl> stateful = new List<InputControl>();

        protected InputDevice(string deviceName)
        {
            name = deviceName;
            device = this;
        }

        public IReadOnlyCollection<InputControl> allControls => controls.Values;

        public override object ReadValueAsObject() => null;
        internal override float Magnitude(bool previousFrame) => 0f;
        internal override object ReadBoxed(bool previousFrame) => null;

        // Registers a control under its path name; stateful controls take the host's values at each frame start.
        internal T Register<T>(string controlName, T control, bool hasState = true) where T : InputControl
        {
            control.name = controlName;
            control.SetDevice(this);
            controls[controlName] = control;
            if (hasState) stateful.Add(control);
            return control;
        }

        internal void Alias(string aliasName, InputControl control) => controls[aliasName] = control;

        // Resolves the part of a binding path after the device, e.g. "w", "leftButton" or "scroll/up".
        internal InputControl Resolve(string controlPath)
        {
            var parts = controlPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || !controls.TryGetValue(parts[0], out var control)) return null;
            for (int i = 1; i < parts.Length && control != null; i++)
                control = control.FindChild(parts[i]);
            return control;
        }

        internal void CommitFrame()
        {
            foreach (var c in stateful) c.Commit();
        }
    }

    public class Keyboard : InputDevice
    {
        private readonly KeyControl[] keys;

        /// <summary>
        /// This never gives null in this stub, while the Input System's Keyboard.current,
        /// Mouse.current and Gamepad.current are null while no such device is present.
        /// </summary>
        public static Keyboard current => StandIn.InputState.Keyboard;

        public Keyboard() : base("Keyboard")
        {
            var values = (Key[])Enum.GetValues(typeof(Key));
            keys = new KeyControl[values.Length];
            foreach (var key in values)
            {
                if (key == Key.None || key == Key.IMESelected) continue;
                var keyName = char.ToLowerInvariant(key.ToString()[0]) + key.ToString().Substring(1);
                keys[(int)key] = Register(keyName, new KeyControl { keyCode = key });
                if (key >= Key.Digit1 && key <= Key.Digit0) Alias(key.ToString().Substring(5), keys[(int)key]);
            }
            shiftKey = Register("shift", Either(Key.LeftShift, Key.RightShift), false);
            altKey = Register("alt", Either(Key.LeftAlt, Key.RightAlt), false);
            ctrlKey = Register("ctrl", Either(Key.LeftCtrl, Key.RightCtrl), false);
        }

        private ButtonControl Either(Key a, Key b) =>
            new ButtonControl { derived = p => Math.Max(keys[(int)a].Read(p), keys[(int)b].Read(p)) };

        public KeyControl this[Key key]
        {
            get
            {
                var control = (int)key >= 0 && (int)key < keys.Length ? keys[(int)key] : null;
                if (control == null) throw new ArgumentOutOfRangeException(nameof(key));
                return control;
            }
        }

        public ButtonControl shiftKey { get; }
        public ButtonControl altKey { get; }
        public ButtonControl ctrlKey { get; }
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
    }

    public class Mouse : InputDevice
    {
        public static Mouse current => StandIn.InputState.Mouse;

        /// <summary>
        /// Only three buttons, delta, scroll and position exist here, while the Input System's
        /// mouse also has backButton, forwardButton and clickCount.
        /// </summary>
        public Mouse() : base("Mouse")
        {
            leftButton = Register("leftButton", new ButtonControl());
            rightButton = Register("rightButton", new ButtonControl());
            middleButton = Register("middleButton", new ButtonControl());
            delta = Register("delta", new Vector2Control { accumulate = true });
            scroll = Register("scroll", new Vector2Control { accumulate = true });
            position = Register("position", new Vector2Control());
            Alias("press", leftButton);
        }

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public Vector2Control position { get; }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current => StandIn.InputState.Gamepad;

        /// <summary>
        /// Only sticks, face buttons and triggers exist here, while the Input System's gamepad also
        /// has dpad, shoulder, start and select controls.
        /// </summary>
        public Gamepad() : base("Gamepad")
        {
            leftStick = Register("leftStick", new Vector2Control());
            rightStick = Register("rightStick", new Vector2Control());
            buttonSouth = Register("buttonSouth", new ButtonControl());
            buttonEast = Register("buttonEast", new ButtonControl());
            buttonWest = Register("buttonWest", new ButtonControl());
            buttonNorth = Register("buttonNorth", new ButtonControl());
            leftTrigger = Register("leftTrigger", new ButtonControl());
            rightTrigger = Register("rightTrigger", new ButtonControl());
        }

        public Vector2Control leftStick { get; }
        public Vector2Control rightStick { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }

        // Rumble: kept so a test or the host can read what the game asked for.
        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }

        /// <summary>
        /// This stub only records the speeds, while the Input System sends them to the device's
        /// motors.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }
    }
}
