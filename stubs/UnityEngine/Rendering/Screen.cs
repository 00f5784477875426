// Stand-in for UnityEngine's Screen, Resolution, RefreshRate and QualitySettings: a 1920x1080 display at 60 Hz whose settings the game can change.
using System;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct RefreshRate : IEquatable<RefreshRate>, IComparable<RefreshRate>
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
        public bool Equals(RefreshRate other) => value == other.value;
        public int CompareTo(RefreshRate other) => value.CompareTo(other.value);
        public override string ToString() => value.ToString("0.##");
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public int refreshRate => (int)Math.Round(refreshRateRatio.value);
        public override string ToString() => $"{width} x {height} @ {refreshRateRatio}Hz";
    }

    public static class Screen
    {
        internal const int DisplayWidth = 1920, DisplayHeight = 1080;
        private static readonly RefreshRate DisplayRate = new RefreshRate { numerator = 60, denominator = 1 };

        public static int width { get; private set; } = DisplayWidth;
        public static int height { get; private set; } = DisplayHeight;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// Always 96 here, whereas Unity reports the display's DPI, or 0 when it can't tell.
        /// </summary>
        public static float dpi => 96f;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            width = DisplayWidth;
            height = DisplayHeight;
            fullScreenMode = FullScreenMode.FullScreenWindow;
        }

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? (fullScreenMode == FullScreenMode.Windowed ? FullScreenMode.FullScreenWindow : fullScreenMode) : FullScreenMode.Windowed;
        }

        // In exclusive full screen the display runs at the game's resolution; otherwise it keeps the desktop's.
        public static Resolution currentResolution => fullScreenMode == FullScreenMode.ExclusiveFullScreen
            ? new Resolution { width = width, height = height, refreshRateRatio = DisplayRate }
            : new Resolution { width = DisplayWidth, height = DisplayHeight, refreshRateRatio = DisplayRate };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRateRatio = DisplayRate },
            new Resolution { width = 1600, height = 900, refreshRateRatio = DisplayRate },
            new Resolution { width = DisplayWidth, height = DisplayHeight, refreshRateRatio = DisplayRate },
        };

        /// <summary>
        /// Takes effect at once here, whereas Unity applies a resolution switch when the current
        /// frame is finished.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = Math.Max(1, width);
            Screen.height = Math.Max(1, height);
            fullScreenMode = fullscreenMode;
        }

        /// <summary>
        /// The preferred refresh rate is ignored here, so the rate stays at 60 Hz.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate) => SetResolution(width, height, fullscreenMode);
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public static class QualitySettings
    {
        /// <summary>
        /// These three levels are fixed here, whereas Unity takes its levels from the project's
        /// quality settings.
        /// </summary>
        private static readonly string[] s_Names = { "High", "Medium", "Low" };
        private static int s_Level;

        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static string[] names => (string[])s_Names.Clone();
        public static int count => s_Names.Length;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            s_Level = 0;
            vSyncCount = 1;
            antiAliasing = 0;
        }

        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_Level = Math.Clamp(index, 0, s_Names.Length - 1);
    }
}
