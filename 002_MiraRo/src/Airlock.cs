using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// The vehicle's airlock: an outer door to the outside and an inner door to the interior, of
    /// which only one is meant to be open at a time.
    /// </summary>
    public class Airlock : VehicleModule
    {
        [SerializeField] private Door outerDoor;
        [SerializeField] private Door innerDoor;

        /// <summary>
        /// Swaps the doors: if the outer door is open it closes and the inner one opens, otherwise
        /// the inner one closes and the outer one opens. The open door is closed first, and locks
        /// are overridden.
        /// </summary>
        public void Toggle()
        {
            bool outerWasOpen = outerDoor.open;

            if (outerWasOpen)
            {
                outerDoor.SetState(false, ignoreLockedState: true);
                innerDoor.SetState(true, ignoreLockedState: true);
            }
            else
            {
                innerDoor.SetState(false, ignoreLockedState: true);
                outerDoor.SetState(true, ignoreLockedState: true);
            }
        }
    }
}
