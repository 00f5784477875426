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
            string folder = Path.Combine(Path.GetTempPath(), "miraro-tests", Path.GetRandomFileName());
            return GameHost.Boot(folder, scene);
        }
    }
}
