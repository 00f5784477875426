using System.Collections.Generic;
using UnityEngine;
using UnityEssentials.PlayerLoop;

namespace MiraRo
{
    /// <summary>
    /// Keeps the cursor locked and hidden for mouse look, and free and visible while any unlock
    /// request is held. A request is an identity token: the same object removes it. A request
    /// made by a Unity object also ends when that object is destroyed, so a component that goes
    /// away with its scene never leaves the cursor free.
    /// </summary>
    public static class CursorLockController
    {
        private static readonly HashSet<object> unlockRequests = new();

        public static void AddUnlockRequest(object requester)
        {
            unlockRequests.Add(requester);
            Apply();
        }

        public static void RemoveUnlockRequest(object requester)
        {
            unlockRequests.Remove(requester);
            Apply();
        }

        /// <summary>
        /// Applied every frame, so the lock holds from the first frame and comes back if anything
        /// else changes it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            UpdateLoop.Update += Apply;
        }

        private static void Apply()
        {
            unlockRequests.RemoveWhere(requester => requester is Object unityObject && !unityObject);

            bool unlocked = unlockRequests.Count > 0;
            Cursor.lockState = unlocked ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = unlocked;
        }
    }
}
