/*
 * Reports presence when the single vehicle instance exists, lies inside the area by CheckInside,
 * and, if requireParked is set, is parked.
 */
using UnityEngine;

namespace MiraRo
{
    public class VehicleDetector : Detector
    {
        [SerializeField, Tooltip("If true, a vehicle will only be detected when it is parked inside the area")] 
        private bool requireParked;
        
        protected override bool CheckPresence()
        {
            if(!Vehicle.Instance)
                return false;
            
            if(requireParked && !Vehicle.Instance.Parked)
                return false;

            return CheckInside(Vehicle.Instance.transform.position);
        }
    }
}
