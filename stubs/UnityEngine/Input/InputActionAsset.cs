// Stand-in for the Input System's InputActionAsset (read from the standard .inputactions JSON), InputActionReference and PlayerInput.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        [SerializeField] private List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => m_ActionMaps;
        /// <summary>
        /// This is true only if there is a map and every map is enabled, whereas Unity's enabled is
        /// true when any map of the asset is enabled.
        /// </summary>
        public bool enabled => m_ActionMaps.Count > 0 && m_ActionMaps.TrueForAll(m => m.enabled);

        // The .inputactions shape: { name, maps: [ { name, id, actions: [ { name, type, id } ], bindings: [ { name, path, action, isComposite, isPartOfComposite, groups } ] } ] }.
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            asset.LoadFromJson(json);
            return asset;
        }

        /// <summary>
        /// Only maps, actions and bindings are read; control schemes in the JSON are skipped, so
        /// none exist afterwards, unlike Unity's loader.
        /// </summary>
        public void LoadFromJson(string json)
        {
            m_ActionMaps.Clear();
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var root = doc.RootElement;
            var assetName = Str(root, "name");
            if (!string.IsNullOrEmpty(assetName)) name = assetName;
            if (!root.TryGetProperty("maps", out var maps)) return;
            foreach (var m in maps.EnumerateArray())
            {
                var map = AddActionMap(Str(m, "name"));
                map.SetId(Str(m, "id"));
                if (m.TryGetProperty("actions", out var actions))
                    foreach (var a in actions.EnumerateArray())
                    {
                        Enum.TryParse(Str(a, "type") ?? "Value", true, out InputActionType type);
                        var action = map.AddAction(Str(a, "name"), type);
                        var id = Str(a, "id");
                        if (!string.IsNullOrEmpty(id)) action.SetId(id.Trim('{', '}'));
                    }
                if (m.TryGetProperty("bindings", out var bindings))
                    foreach (var b in bindings.EnumerateArray())
                    {
                        var binding = new InputBinding(Str(b, "path"), Str(b, "action"), Str(b, "groups"), Str(b, "name"))
                        {
                            isComposite = Bool(b, "isComposite"),
                            isPartOfComposite = Bool(b, "isPartOfComposite"),
                        };
                        // A binding whose action is not in the map is dropped here, whereas Unity
                        // keeps it among the map's bindings.
                        map.FindAction(binding.action ?? "")?.AddBinding(binding);
                    }
            }
        }

        private static string Str(JsonElement e, string property) =>
            e.TryGetProperty(property, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        private static bool Bool(JsonElement e, string property) =>
            e.TryGetProperty(property, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.String && v.GetString() == "true");

        public InputActionMap AddActionMap(string mapName)
        {
            var map = new InputActionMap(mapName);
            map.SetAsset(this);
            m_ActionMaps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            foreach (var map in m_ActionMaps)
                if (map.Matches(nameOrId)) return map;
            if (throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            return null;
        }

        // "Map/Action" or just "Action" (first map that has it).
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
                found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else
                foreach (var map in m_ActionMaps)
                    if ((found = map.FindAction(actionNameOrId)) != null) break;
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            return found;
        }

        public InputAction this[string actionNameOrId] =>
            FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");

        public void Enable() { foreach (var m in m_ActionMaps) m.Enable(); }
        public void Disable() { foreach (var m in m_ActionMaps) m.Disable(); }
    }

    public class InputActionReference : ScriptableObject
    {
        [NonSerialized] private InputAction m_Action;

        public InputAction action => m_Action;

        public void Set(InputAction action)
        {
            m_Action = action;
            name = action == null ? "" : action.ToString();
        }

        public void Set(InputActionAsset asset, string mapName, string actionName) =>
            Set(asset.FindActionMap(mapName, true).FindAction(actionName, true));

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }

        public static implicit operator InputAction(InputActionReference reference) => reference?.action;

        public override string ToString() => m_Action != null ? m_Action.ToString() : base.ToString();
    }

    // The player's input component; the game only reads its control scheme. The host drives a keyboard and a mouse.
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private string m_DefaultControlScheme = "Keyboard&Mouse";

        public string defaultControlScheme { get => m_DefaultControlScheme; set => m_DefaultControlScheme = value; }
        /// <summary>
        /// This is always the default scheme, whereas Unity reports the scheme of the devices the
        /// player is paired with.
        /// </summary>
        public string currentControlScheme => m_DefaultControlScheme;
    }
}
