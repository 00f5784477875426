/*
 * Keeps the game clock. DayTime stores elapsed time as a double count of hours and derives the
 * day, hour, minute and fraction of the day from it. WorldTimeController owns one DayTime and
 * exposes itself as Instance once enabled. In play mode it advances the clock each physics step,
 * so one full day takes dayLength real seconds.
 */
using UnityEssentials;
using UnityEngine;

namespace MiraRo
{
    [System.Serializable]
    public class DayTime
    {
        /// <summary>
        /// Without a controller, every call returns a new DayTime at 00:00, so advancing it changes
        /// nothing shared.
        /// </summary>
        public static DayTime Current => WorldTimeController.Instance ? WorldTimeController.Instance.DayTime : new DayTime(0, 0);

        /// <summary>
        /// Double, so the small advance of each step still adds up after thousands of hours.
        /// </summary>
        [SerializeField] private double totalHours = 0f;
        [SerializeField] private PropertyView values;

        public int Day => Mathf.FloorToInt((float)(totalHours / 24f));
        public float TotalDays => (float)(totalHours / 24f);
        /// <summary>
        /// For example, 33.5 hours gives Day 1, Hour 9, Minute 30, a normalized time of about 0.396
        /// and the string "09:30 (Day 1)".
        /// </summary>
        public float NormalizedDayTime => Mathf.Repeat((float)(totalHours / 24f), 1f);
        public int Hour => Mathf.FloorToInt((float)totalHours) % 24;
        public float TotalHours => (float)totalHours;
        public int Minute => Mathf.FloorToInt((float)(totalHours * 60f)) % 60;
        public float TotalMinutes => (float)(totalHours * 60);
        [ShowInInspector("Time")] public string TimeString => ToString();

        public DayTime(float hours, float minutes = 0)
        {
            totalHours = hours + (minutes / 60f);
        }

        public void Advance(float hours, float minutes = 0)
        {
            totalHours += hours + (minutes / 60f);
        }

        public void Set(float hours, float minutes = 0)
        {
            totalHours = hours + (minutes / 60f);
        }

        public override string ToString()
        {
            if (Day > 0)
                return $"{Hour:00}:{Minute:00} (Day {Day})";
            return $"{Hour:00}:{Minute:00}";
        }
    }

    [ExecuteAlways]
    public class WorldTimeController : MonoBehaviour
    {
        [SerializeField]
        private DayTime dayTime = new DayTime(9, 0);
        [SerializeField, ReadOnly]
        private float dayLengthMinutes;
        [SerializeField, Suffix("s")]
        private float dayLength = 2400f;

        public static WorldTimeController Instance { get; private set; }
        public DayTime DayTime => dayTime;

        private void OnEnable()
        {
            Instance = this;
        }

        private void FixedUpdate()
        {
            if (!Application.isPlaying)
                return;

            // Hours per step: with 0.02 s steps and a 2400 s day, each step adds 0.0002 hours, and
            // 2400 real seconds add the full 24.
            float dayTimeAdvance = Time.fixedDeltaTime / dayLength * 24f;
            dayTime.Advance(dayTimeAdvance);
        }
    }
}
