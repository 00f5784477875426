using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MiraRo.UI
{
    /// <summary>
    /// Lists the hints of every shown InputHintSet, one line each, as "[key] text". The label is
    /// rebuilt every frame, so a hint whose text changes while its set is shown updates at once.
    /// </summary>
    public class InputHintsUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text label;

        /// <summary>
        /// In the order they were first shown; a set shown again keeps its place.
        /// </summary>
        private readonly List<InputHintSet> shownSets = new();
        private readonly List<string> lines = new();

        public void Show(InputHintSet set)
        {
            int index = shownSets.FindIndex(s => s.id == set.id);
            if (index >= 0)
                shownSets[index] = set;
            else
                shownSets.Add(set);
        }

        public void Hide(InputHintSet set)
        {
            shownSets.RemoveAll(s => s.id == set.id);
        }

        private void LateUpdate()
        {
            lines.Clear();
            foreach (var set in shownSets)
            {
                foreach (var hint in set.hints)
                {
                    // A hint without an action shows its text alone.
                    InputAction action = hint.action ? hint.action.action : null;
                    lines.Add(action != null ? $"[{action.GetBindingDisplayString()}] {hint.text}" : hint.text);
                }
            }
            label.text = string.Join("\n", lines);
        }
    }
}
