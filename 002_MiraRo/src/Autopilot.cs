using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// Steers the vehicle toward the navigation system's next path target while engaged. Throttle,
    /// brake and gear stay with the driver. It can only be engaged while the navigation system is
    /// operational and has a target, and it disengages as soon as either is lost.
    /// </summary>
    public class Autopilot : VehicleModule
    {
        [SerializeField] private ValueProvider engageControl;
        [SerializeField] private Lamp stateLamp;

        private bool engaged;

        public bool Engaged => engaged;

        private NavigationSystem NavigationSystem => Vehicle.GetModule<NavigationSystem>();

        private bool CanSteer => NavigationSystem.IsOperational && NavigationSystem.NextPathTarget != null;

        /// <summary>
        /// Only the pressed edge toggles; releasing the control does nothing.
        /// </summary>
        private void OnEngageInputChange(ControlValue state)
        {
            if (!state) return;

            engaged = !engaged && CanSteer;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (engageControl)
                engageControl.ValueChanged += OnEngageInputChange;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (engageControl)
                engageControl.ValueChanged -= OnEngageInputChange;
        }

        protected override void TickUpdate()
        {
            base.TickUpdate();

            if (engaged && !CanSteer)
                engaged = false;

            if (engaged)
                SteerTowards(NavigationSystem.NextPathTarget.transform.position);

            if (stateLamp)
                stateLamp.SetState(engaged);
        }

        /// <summary>
        /// Writes the steering input that turns the wheels toward the target, at full lock once the
        /// target lies beyond the maximum steering angle. A target 15° to the right with a 30° max
        /// gives 0.75.
        /// </summary>
        private void SteerTowards(Vector3 target)
        {
            Vector3 localTarget = Vehicle.transform.InverseTransformPoint(target);
            float angle = Mathf.Atan2(localTarget.x, localTarget.z) * Mathf.Rad2Deg;
            float steering = 0.5f + 0.5f * Mathf.Clamp(angle / Vehicle.MaxSteeringAngle, -1f, 1f);
            Vehicle.Inputs.Steering.WriteValue(steering);
        }
    }
}
