// Stand-in for the Input System's controls (InputControl, AxisControl, ButtonControl, KeyControl, Vector2Control): values the host sets, with this frame's and last frame's state.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        /// <summary>
        /// This is fixed at 0.5 in this stub, while the Input System takes the default from
        /// InputSettings.defaultButtonPressPoint, which can be changed.
        /// </summary>
        internal const float PressPoint = 0.5f;
        private readonly Dictionary<string, InputControl> children = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        public InputControl parent { get; internal set; }
        public string path => parent != null ? parent.path + "/" + name : "/" + device?.name + "/" + name;

        public float EvaluateMagnitude() => Magnitude(false);
        public abstract object ReadValueAsObject();

        internal abstract float Magnitude(bool previousFrame);
        internal abstract object ReadBoxed(bool previousFrame);
        internal virtual void Commit() { }

        internal T AddChild<T>(string childName, T child) where T : InputControl
        {
            child.name = childName;
            child.parent = this;
            child.device = device;
            children[childName] = child;
            return child;
        }

        internal InputControl FindChild(string childName) => children.TryGetValue(childName, out var c) ? c : null;

        internal void SetDevice(InputDevice d)
        {
            device = d;
            foreach (var c in children.Values) c.SetDevice(d);
        }

        public override string ToString() => path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public TValue ReadValue() => Read(false);
        public TValue ReadValueFromPreviousFrame() => Read(true);
        public override object ReadValueAsObject() => Read(false);

        internal abstract TValue Read(bool previousFrame);
        internal override object ReadBoxed(bool previousFrame) => Read(previousFrame);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        // Either the control holds its own state (set by the host), or it derives its value from other controls.
        internal Func<bool, float> derived;
        internal float raw, current, previous;

        internal override float Read(bool previousFrame)
        {
            if (derived != null) return derived(previousFrame);
            return previousFrame ? previous : current;
        }

        internal override float Magnitude(bool previousFrame) => Math.Abs(Read(previousFrame));

        internal override void Commit()
        {
            previous = current;
            current = raw;
        }
    }

    public class ButtonControl : AxisControl
    {
        public float pressPoint = -1f;
        private float Threshold => pressPoint > 0 ? pressPoint : PressPoint;

        public bool isPressed => Read(false) >= Threshold;
        public bool wasPressedThisFrame => isPressed && Read(true) < Threshold;
        public bool wasReleasedThisFrame => !isPressed && Read(true) >= Threshold;
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        // accumulate: the host adds movement that holds for one frame (delta, scroll); otherwise the value persists (position, sticks).
        internal bool accumulate;
        internal Vector2 raw, current, previous;

        public AxisControl x { get; }
        public AxisControl y { get; }
        public AxisControl up { get; }
        public AxisControl down { get; }
        public AxisControl left { get; }
        public AxisControl right { get; }

        /// <summary>
        /// Every Vector2Control here gets up, down, left and right children. In the Input System
        /// only subclasses such as StickControl have these, and a plain Vector2Control has just x
        /// and y.
        /// </summary>
        public Vector2Control()
        {
            x = AddChild("x", new AxisControl { derived = p => Read(p).x });
            y = AddChild("y", new AxisControl { derived = p => Read(p).y });
            up = AddChild("up", new AxisControl { derived = p => Math.Max(0f, Read(p).y) });
            down = AddChild("down", new AxisControl { derived = p => Math.Max(0f, -Read(p).y) });
            left = AddChild("left", new AxisControl { derived = p => Math.Max(0f, -Read(p).x) });
            right = AddChild("right", new AxisControl { derived = p => Math.Max(0f, Read(p).x) });
        }

        internal override Vector2 Read(bool previousFrame) => previousFrame ? previous : current;
        internal override float Magnitude(bool previousFrame) => Read(previousFrame).magnitude;

        internal override void Commit()
        {
            previous = current;
            current = raw;
            if (accumulate) raw = Vector2.zero;
        }
    }
}
