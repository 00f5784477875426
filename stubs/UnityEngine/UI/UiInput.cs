// Stand-in for the engine's UI event system as the host drives it: visibility through CanvasGroups, and clicks on UI Buttons (pointer enter, then onClick).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public static class UiInput
    {
        private static readonly List<Button> pendingClicks = new List<Button>();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Register() => pendingClicks.Clear();

        // Every enabled CanvasGroup from the object up (until one that ignores its parents).
        private static IEnumerable<CanvasGroup> GroupsAbove(Component component)
        {
            for (var t = component.transform; t; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (!group || !group.enabled) continue;
                yield return group;
                if (group.ignoreParentGroups) yield break;
            }
        }

        // Shown on screen: the object is active, the component enabled, and no CanvasGroup above fades it out.
        public static bool IsShown(Component component)
        {
            if (!component || !component.gameObject.activeInHierarchy) return false;
            if (component is Behaviour b && !b.enabled) return false;
            foreach (var g in GroupsAbove(component))
                if (g.alpha <= 0f) return false;
            return true;
        }

        internal static bool GroupsAllowInteraction(Component component)
        {
            foreach (var g in GroupsAbove(component))
                if (!g.interactable) return false;
            return true;
        }

        // A pointer can reach the button or slider: shown, and every CanvasGroup above lets raycasts through.
        public static bool CanReach(Selectable button)
        {
            if (!IsShown(button)) return false;
            foreach (var g in GroupsAbove(button))
                if (!g.blocksRaycasts) return false;
            return true;
        }

        public static bool CanClick(Selectable button) => CanReach(button) && button.IsInteractable();

        // Queues a click for the next frame's start; false if no pointer can reach the button.
        public static bool Click(Button button)
        {
            if (!CanReach(button)) return false;
            pendingClicks.Add(button);
            return true;
        }

        // Called by InputState at frame start: the pointer enters the button, then clicks it.
        internal static void ProcessPendingClicks()
        {
            if (pendingClicks.Count == 0) return;
            var clicks = pendingClicks.ToArray();
            pendingClicks.Clear();
            foreach (var button in clicks)
            {
                if (!button) continue;
                var data = new PointerEventData(EventSystem.current) { pointerEnter = button.gameObject };
                foreach (var handler in button.GetComponents<IPointerEnterHandler>())
                    Guard(() => handler.OnPointerEnter(data));
                if (CanClick(button))
                    Guard(() => button.onClick.Invoke());
            }
        }

        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
