using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// The driving controls in the cockpit. Steering reads 0..1 with 0.5 straight ahead, brake
    /// and throttle read 0..1, and the gear shifter's steps 0, 1 and 2 are reverse, neutral and
    /// drive.
    /// </summary>
    public class VehicleInputs : VehicleModule
    {
        [Header("Controls")]
        [SerializeField] private Lever brake;
        [SerializeField] private Lever throttle;
        [SerializeField] private Lever steering;
        [SerializeField] private SteppedLever gearShifter;

        public Lever Brake => brake;
        public Lever Throttle => throttle;
        public Lever Steering => steering;
        public SteppedLever GearShifter => gearShifter;

        /// <summary>
        /// Pulls the brake all the way and closes the throttle, leaving steering and gear as they
        /// are.
        /// </summary>
        public void EmergencyStop()
        {
            brake.WriteValue(1f);
            throttle.WriteValue(0);
        }
    }
}
