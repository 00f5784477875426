using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// The one place that sets Time.timeScale: 0 while paused, otherwise CustomTimeScale. Pausing
    /// keeps the custom scale, so unpausing returns to it.
    /// </summary>
    public static class TimeScaleController
    {
        private static bool paused;
        private static float customTimeScale = 1f;

        public static bool Paused
        {
            get => paused;
            set
            {
                paused = value;
                Apply();
            }
        }

        public static float CustomTimeScale
        {
            get => customTimeScale;
            set
            {
                customTimeScale = value;
                Apply();
            }
        }

        private static void Apply()
        {
            Time.timeScale = paused ? 0f : customTimeScale;
        }
    }
}
