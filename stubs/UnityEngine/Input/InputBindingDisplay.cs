// Stand-in for the Input System's InputActionRebindingExtensions.GetBindingDisplayString: the control names the action's bindings point at.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        /// <summary>
        /// This stub capitalizes the last path segment, so "&lt;Mouse&gt;/leftButton" gives
        /// "LeftButton", while the Input System shows each control's display name.
        /// </summary>
        public static string GetBindingDisplayString(this InputAction action)
        {
            var names = new List<string>();
            foreach (var binding in action.bindings)
            {
                if (binding.isComposite || string.IsNullOrEmpty(binding.path)) continue;
                string control = binding.path.Substring(binding.path.LastIndexOf('/') + 1);
                names.Add(control.Length > 0 ? char.ToUpperInvariant(control[0]) + control.Substring(1) : control);
            }
            return string.Join("/", names);
        }
    }
}
