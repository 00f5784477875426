using System.Linq;
using FMODUnity;
using MiraRo.Host.Scenes;
using Xunit;

namespace MiraRo.Tests
{
    public class AudioTests
    {
        private static FmodInstance Live(string path) => FmodDevice.Instances.Last(i => i.Path == path && i.Valid);

        // J50: the world plays its ambience, freezing loop, music and the station radio; the global mix is set each frame;
        // the snapshot follows where the player is (outside, in the shelter, in the vehicle) and the loops' parameters with it.
        [Fact]
        public void TheLoopsPlayAndTheSnapshotFollowsThePlace()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 0.5");
            foreach (var path in new[] { WorldEnvironmentAudio.Ambience, WorldEnvironmentAudio.Freezing, WorldEnvironmentAudio.RadioNoise, "event:/Music/AllMusic", "snapshot:/Outside" })
                Assert.True(FmodDevice.IsPlaying(path), path);
            Assert.False(FmodDevice.IsPlaying("snapshot:/Checkpoint"));
            Assert.Contains("[Log] play Station Radio", host.Log);
            Assert.Equal(1f, FmodDevice.GetGlobalParameter("MasterVolume"));
            Assert.Equal(0f, FmodDevice.GetGlobalParameter("AudioFadeout"));
            Assert.Equal(0f, FmodDevice.GetGlobalParameter("IsCold"));
            Assert.Equal(0f, Live("event:/Music/AllMusic").Parameters["Healthloss"]);
            var ambience = Live(WorldEnvironmentAudio.Ambience);
            Assert.Equal(1f, ambience.Parameters["Outside"]);
            Assert.Equal(0f, ambience.Parameters["InBuilding"]);
            // -15 °C outside with 20 °C of insulation: the player is not cold.
            Assert.Equal(0f, Live(WorldEnvironmentAudio.Freezing).Parameters["Coldness"]);

            // Back from the spawn, round the crash barrier and into the vehicle (20 m behind) through its back doorway.
            WeatherStation.Run(host, "look 771.43 0", "wait 0.3", "hold W 2.5", "hold A 1.2", "hold W 2", "hold D 1.2", "hold W 2", "wait 0.5");
            Assert.True(FmodDevice.IsPlaying("snapshot:/Inside"));
            Assert.False(FmodDevice.IsPlaying("snapshot:/Outside"));
            Assert.Equal(0f, ambience.Parameters["Outside"]);
            Assert.Equal(1f, ambience.Parameters["InBuilding"]);

            // Out again and over to the shelter by the weather station.
            WeatherStation.Run(host, "hold S 3", "hold D 4", "hold S 1.5", "wait 0.5");
            Assert.True(FmodDevice.IsPlaying("snapshot:/Checkpoint"));
            Assert.False(FmodDevice.IsPlaying("snapshot:/Inside"));
            Assert.Equal(1f, ambience.Parameters["Outside"]);
            Assert.Equal(1f, ambience.Parameters["InBuilding"]);
        }
    }
}
