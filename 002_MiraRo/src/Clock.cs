/*
 * Rotates optional hour and minute hands about their local Z axis from the world time each frame.
 */
using MiraRo.Players;
using UnityEngine;

namespace MiraRo
{
    public class Clock : MonoBehaviour
    { 
        [SerializeField] private Transform hourHand;
        [SerializeField] private Transform minuteHand;
        
        private void Update()
        {
            var dayTime = WorldTimeController.Instance.DayTime;
            if (hourHand)
            {
                float degrees = (dayTime.TotalHours / 12f) * -360f;
                hourHand.transform.localEulerAngles = Vector3.forward * degrees;
            }
            
            if (minuteHand)
            {
                // This scales the total minutes rather than the minute of the hour. For example,
                // 90 gives -540 degrees, which points the same way as -180.
                float degrees = (dayTime.TotalMinutes / 60f) * -360f;
                minuteHand.transform.localEulerAngles = Vector3.forward * degrees;
            }
        }
    }
}
