using System.IO;
using MiraRo.Host;

namespace MiraRo.Tests
{
    /// <summary>
    /// Boots the host on a fresh temporary data folder, as the command line does.
    /// </summary>
    public static class TestHost
    {
        public static GameHost Boot(string scene = null)
        {
            // A new run of the program starts with its statics fresh; the time scale is the one a failed test can leave behind.
            TimeScaleController.Paused = false;
            TimeScaleController.CustomTimeScale = 1f;
            string folder = Path.Combine(Path.GetTempPath(), "miraro-tests", Path.GetRandomFileName());
            return GameHost.Boot(folder, scene);
        }
    }
}
