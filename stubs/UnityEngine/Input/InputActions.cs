// Stand-in for the Input System's actions (InputAction, InputActionMap, InputActionAsset, InputBinding): actions read the controls their binding paths name.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    [Serializable]
    public struct InputBinding
    {
        [SerializeField] private string m_Name;
        [SerializeField] private string m_Path;
        [SerializeField] private string m_Action;
        [SerializeField] private string m_Groups;
        [SerializeField] private bool m_IsComposite;
        [SerializeField] private bool m_IsPartOfComposite;

        public InputBinding(string path, string action = null, string groups = null, string name = null)
        {
            m_Path = path;
            m_Action = action;
            m_Groups = groups;
            m_Name = name;
            m_IsComposite = false;
            m_IsPartOfComposite = false;
        }

        public string name { get => m_Name; set => m_Name = value; }
        public string path { get => m_Path; set => m_Path = value; }
        public string action { get => m_Action; set => m_Action = value; }
        public string groups { get => m_Groups; set => m_Groups = value; }
        public bool isComposite { get => m_IsComposite; set => m_IsComposite = value; }
        public bool isPartOfComposite { get => m_IsPartOfComposite; set => m_IsPartOfComposite = value; }

        public override string ToString() => isComposite ? name + ":" + path : (isPartOfComposite ? name + ":" : "") + path;
    }

    [Serializable]
    public sealed class InputAction
    {
        [SerializeField] private string m_Name;
        [SerializeField] private InputActionType m_Type;
        [SerializeField] private string m_Id;
        [SerializeField] private List<InputBinding> m_Bindings = new List<InputBinding>();
        [NonSerialized] private bool m_Enabled;
        [NonSerialized] private InputActionMap m_Map;

        public InputAction() { }

        /// <summary>
        /// The interactions, processors and expectedControlType arguments are ignored in this stub,
        /// while the Input System applies the given interactions and processors to the action.
        /// </summary>
        public InputAction(string name = null, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            m_Name = name;
            m_Type = type;
            if (!string.IsNullOrEmpty(binding)) AddBinding(binding);
        }

        public string name => m_Name;
        public InputActionType type => m_Type;
        public Guid id
        {
            get
            {
                if (string.IsNullOrEmpty(m_Id)) m_Id = Guid.NewGuid().ToString();
                return Guid.Parse(m_Id);
            }
        }
        public IReadOnlyList<InputBinding> bindings => m_Bindings;
        public InputActionMap actionMap => m_Map;
        public bool enabled => m_Enabled;
        public bool triggered => WasPerformedThisFrame();

        internal void SetMap(InputActionMap map) => m_Map = map;
        internal void SetId(string id) => m_Id = id;
        internal void AddBinding(InputBinding binding) => m_Bindings.Add(binding);

        public void Enable() => m_Enabled = true;
        public void Disable() => m_Enabled = false;

        /// <summary>
        /// This returns nothing in this stub, while the Input System's AddBinding is an extension
        /// method that returns a BindingSyntax for further setup.
        /// </summary>
        public void AddBinding(string path) => m_Bindings.Add(new InputBinding(path, m_Name));

        // Adds a composite (e.g. "2DVector"); its parts come with With("Up", "<Keyboard>/w").
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            m_Bindings.Add(new InputBinding(composite, m_Name) { isComposite = true, name = composite });
            return new CompositeSyntax(this);
        }

        public struct CompositeSyntax
        {
            private readonly InputAction action;
            internal CompositeSyntax(InputAction action) { this.action = action; }

            public CompositeSyntax With(string name, string binding)
            {
                action.m_Bindings.Add(new InputBinding(binding, action.m_Name) { name = name, isPartOfComposite = true });
                return this;
            }
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!m_Enabled || !Evaluate(false, out var value, out var magnitude) || magnitude <= 0f)
                return default;
            if (value is TValue typed) return typed;
            if (typeof(TValue) == typeof(bool)) return (TValue)(object)(magnitude >= InputControl.PressPoint);
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{m_Name}', whose control gives '{value?.GetType().Name}'");
        }

        public object ReadValueAsObject() => m_Enabled && Evaluate(false, out var value, out var magnitude) && magnitude > 0f ? value : null;

        public bool IsPressed() => m_Enabled && Magnitude(false) >= InputControl.PressPoint;

        public bool WasPressedThisFrame() => m_Enabled && Magnitude(false) >= InputControl.PressPoint && Magnitude(true) < InputControl.PressPoint;

        public bool WasReleasedThisFrame() => m_Enabled && Magnitude(false) < InputControl.PressPoint && Magnitude(true) >= InputControl.PressPoint;

        public bool WasPerformedThisFrame()
        {
            if (!m_Enabled) return false;
            if (m_Type == InputActionType.Button) return WasPressedThisFrame();
            Evaluate(false, out var now, out var magnitudeNow);
            Evaluate(true, out var before, out var magnitudeBefore);
            if (m_Type == InputActionType.Value && magnitudeNow <= 0f) return false;
            return magnitudeBefore <= 0f && magnitudeNow > 0f || !Equals(now, before);
        }

        private float Magnitude(bool previousFrame)
        {
            Evaluate(previousFrame, out _, out var magnitude);
            return magnitude;
        }

        // Reads every binding (a single control or a composite) and keeps the one actuated the most, as the Input System resolves conflicts.
        private bool Evaluate(bool previousFrame, out object value, out float magnitude)
        {
            value = null;
            magnitude = 0f;
            bool found = false;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                var binding = m_Bindings[i];
                object v;
                float m;
                if (binding.isComposite)
                {
                    int end = i + 1;
                    while (end < m_Bindings.Count && m_Bindings[end].isPartOfComposite) end++;
                    bool ok = EvaluateComposite(binding.path, i + 1, end, previousFrame, out v, out m);
                    i = end - 1;
                    if (!ok) continue;
                }
                else if (binding.isPartOfComposite)
                    continue;
                else
                {
                    var control = ResolveControl(binding.path);
                    if (control == null) continue;
                    v = control.ReadBoxed(previousFrame);
                    m = control.Magnitude(previousFrame);
                }
                if (!found || m > magnitude)
                {
                    value = v;
                    magnitude = m;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Only the 2DVector/Dpad and 1DAxis/Axis composites are known here, and only their mode
        /// parameter is read. Any other kind, such as ButtonWithOneModifier, yields no value,
        /// unlike the Input System, which supports more composites and parameters.
        /// </summary>
        private bool EvaluateComposite(string composite, int start, int end, bool previousFrame, out object value, out float magnitude)
        {
            value = null;
            magnitude = 0f;
            var kind = composite ?? "";
            int mode = 0;
            int paren = kind.IndexOf('(');
            if (paren >= 0)
            {
                foreach (var parameter in kind.Substring(paren + 1).TrimEnd(')').Split(','))
                {
                    var pair = parameter.Split('=');
                    if (pair.Length == 2 && pair[0].Trim().Equals("mode", StringComparison.OrdinalIgnoreCase))
                        int.TryParse(pair[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out mode);
                }
                kind = kind.Substring(0, paren);
            }
            kind = kind.Trim();

            float Part(string partName, bool digital)
            {
                float best = 0f;
                for (int i = start; i < end; i++)
                {
                    if (!string.Equals(m_Bindings[i].name, partName, StringComparison.OrdinalIgnoreCase)) continue;
                    var control = ResolveControl(m_Bindings[i].path);
                    if (control == null) continue;
                    float m = control.Magnitude(previousFrame);
                    if (digital) m = m >= InputControl.PressPoint ? 1f : 0f;
                    best = Math.Max(best, m);
                }
                return best;
            }

            if (kind.Equals("2DVector", StringComparison.OrdinalIgnoreCase) || kind.Equals("Dpad", StringComparison.OrdinalIgnoreCase))
            {
                bool digital = mode != 2;
                var v = new Vector2(Part("right", digital) - Part("left", digital), Part("up", digital) - Part("down", digital));
                if (mode == 0 && v.sqrMagnitude > 0f) v = v.normalized;
                value = v;
                magnitude = v.magnitude;
                return true;
            }
            if (kind.Equals("1DAxis", StringComparison.OrdinalIgnoreCase) || kind.Equals("Axis", StringComparison.OrdinalIgnoreCase))
            {
                float f = Part("positive", false) - Part("negative", false);
                value = f;
                magnitude = Math.Abs(f);
                return true;
            }
            return false;
        }

        // "<Keyboard>/w", "<Mouse>/scroll/up", "<Pointer>/delta", "<Gamepad>/leftStick"...
        internal static InputControl ResolveControl(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var p = path.TrimStart('/');
            int slash = p.IndexOf('/');
            if (slash < 0) return null;
            var layout = p.Substring(0, slash).Trim('<', '>');
            InputDevice device =
                layout.Equals("Keyboard", StringComparison.OrdinalIgnoreCase) ? StandIn.InputState.Keyboard :
                layout.Equals("Mouse", StringComparison.OrdinalIgnoreCase) || layout.Equals("Pointer", StringComparison.OrdinalIgnoreCase) ? StandIn.InputState.Mouse :
                layout.Equals("Gamepad", StringComparison.OrdinalIgnoreCase) ? StandIn.InputState.Gamepad : null;
            return device?.Resolve(p.Substring(slash + 1));
        }

        public override string ToString() => m_Map != null ? m_Map.name + "/" + m_Name : m_Name;
    }

    [Serializable]
    public sealed class InputActionMap
    {
        [SerializeField] private string m_Name;
        [SerializeField] private string m_Id;
        [SerializeField] private List<InputAction> m_Actions = new List<InputAction>();
        [NonSerialized] private InputActionAsset m_Asset;

        public InputActionMap() { }
        public InputActionMap(string name) { m_Name = name; }

        public string name => m_Name;
        public InputActionAsset asset => m_Asset;
        public IReadOnlyList<InputAction> actions => m_Actions;
        public bool enabled => m_Actions.Count > 0 && m_Actions.TrueForAll(a => a.enabled);

        internal void SetAsset(InputActionAsset asset) => m_Asset = asset;
        internal void SetId(string id) => m_Id = id;
        internal bool Matches(string nameOrId) =>
            string.Equals(m_Name, nameOrId, StringComparison.OrdinalIgnoreCase) || !string.IsNullOrEmpty(m_Id) && string.Equals(m_Id.Trim('{', '}'), nameOrId.Trim('{', '}'), StringComparison.OrdinalIgnoreCase);

        public InputAction AddAction(string name, InputActionType type = default, string binding = null)
        {
            var action = new InputAction(name, type, binding);
            action.SetMap(this);
            m_Actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            foreach (var action in m_Actions)
                if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)
                    || Guid.TryParse(actionNameOrId, out var g) && action.id == g)
                    return action;
            if (throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{m_Name}'", nameof(actionNameOrId));
            return null;
        }

        public InputAction this[string actionNameOrId] =>
            FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in map '{m_Name}'");

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }

        public override string ToString() => m_Name;
    }
}
