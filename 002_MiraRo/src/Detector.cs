/*
 * Base for area sensors whose state comes from an abstract presence check polled on each LowTick.
 * The Collider on the same object defines the area and is forced to be a trigger. Listeners are
 * notified only when the polled result differs from the previous one. External writes are
 * rejected.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public abstract class Detector : ValueProvider
    {
        private Collider areaTrigger;
        private bool state;
        
        protected abstract bool CheckPresence();

        public override ControlValue ReadValue()
        {
            return state;
        }

        public override bool WriteValue(ControlValue v)
        {
            return false;
        }

        /// <summary>
        /// Needs a Collider on the same GameObject; a non-trigger one is switched to trigger with a
        /// warning.
        /// </summary>
        private void Start()
        {
            areaTrigger = GetComponent<Collider>();

            if (!areaTrigger.isTrigger)
            {
                areaTrigger.isTrigger = true;
                Debug.LogWarning("Collider on " + GetType().Name + " was not set to trigger.");
            }

            TickSystem.LowTick += Tick;
        }

        private void OnDestroy()
        {
            TickSystem.LowTick -= Tick;
        }

        /// <summary>
        /// A change notification fires only on a transition, not on every tick.
        /// </summary>
        protected virtual void Tick()
        {
            var currentState = CheckPresence();
            if (currentState != state)
            {
                state = currentState;
                NotifyValueChange(state);
            }
        }

        /// <summary>
        /// Unity's ClosestPoint returns a point inside the collider unchanged, so a distance under
        /// 0.01 means the point is inside or on the surface.
        /// </summary>
        protected bool CheckInside(Vector3 point)
        {
            return Vector3.Distance(areaTrigger.ClosestPoint(point), point) < 0.01f;
        }
        
        protected virtual void OnDrawGizmos()
        {
            // Fetches the collider lazily because Start has not run in edit mode.
            if (!areaTrigger) areaTrigger = GetComponent<Collider>();
            
            if (areaTrigger)
            {
                Gizmos.color = Color.darkGreen;
                ExtraGizmos.DrawCollider(areaTrigger, 0.2f);
            }
        }
        
    }
}
