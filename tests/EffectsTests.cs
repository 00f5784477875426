using System.Linq;
using MiraRo.Host.Scenes;
using MiraRo.Players;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

namespace MiraRo.Tests
{
    public class EffectsTests
    {
        // J51: the effect volumes register by type and the frost overlay's weight follows the cold; the aimed lever is
        // outlined; the occlusion and ambient light buffers are uploaded; the reflection probe refreshes faster as the
        // player comes near; the portal camera follows the player's camera; the station's sign holds its text.
        [Fact]
        public void TheRenderEffectsFollowThePlayerAndTheWeather()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 0.5");
            var freeze = VolumeSingleton.Get(VolumeSingleton.Type.FreezeEffect);
            Assert.True(freeze.sharedProfile.TryGet<FrostOverlay>(out _));
            Assert.True(VolumeSingleton.Get(VolumeSingleton.Type.LowHealthEffect).sharedProfile.Has<EdgeBleed>());
            Assert.True(VolumeSingleton.Get(VolumeSingleton.Type.SleepEffect).sharedProfile.Has<ColorOverlay>());
            Assert.True(VolumeSingleton.Get(VolumeSingleton.Type.PhotoFilter).sharedProfile.Has<ColorFilter>());
            Assert.Equal(0f, freeze.weight);

            Assert.True(Shader.GetGlobalInt("_AmbientOcclusionVolumeCount") >= 1);
            Assert.True(Shader.GetGlobalInt("_AmbientLightSourceCount") >= 1);

            var sign = new MaterialPropertyBlock();
            Object.FindAnyObjectByType<ApplyText>().GetComponent<Renderer>().GetPropertyBlock(sign);
            Assert.Equal("WEATHER STATION".Select(c => c == ' ' ? -1f : c - 32f), sign.GetFloatArray("_Text"));
            Assert.Equal(15, sign.GetInt("_TextLength"));

            // 9 m from the probe: the middle band, a render every 0.5 s.
            var probe = Object.FindAnyObjectByType<HDAdditionalReflectionData>();
            int renders = probe.renderCount;
            host.Run("wait 2");
            Assert.InRange(probe.renderCount - renders, 3, 5);

            WeatherStation.Run(host, WeatherStation.WalkToPanel.Skip(1).ToArray());
            var lever = Object.FindObjectsByType<Lever>(FindObjectsSortMode.InstanceID).Single(l => l.name == "Temperature Lever");
            Assert.Contains(OutlineRenderer.outlinedRenderers, o => o.renderer == lever.GetComponent<Renderer>());

            // Under 5 m now: a render every 0.1 s.
            renders = probe.renderCount;
            host.Run("wait 1");
            Assert.InRange(probe.renderCount - renders, 9, 11);

            // The portal's camera stands where the player's camera stands relative to the portal's entrance.
            var portal = Object.FindAnyObjectByType<CameraPortal>();
            var entrance = portal.transform.Find("Portal Entrance");
            var exitCamera = Object.FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID).Single(c => c.name == "Portal Camera");
            var exit = exitCamera.transform.parent;
            var eye = Player.LocalInstance.Camera.transform.position;
            Vector3 expected = exit.localToWorldMatrix.MultiplyPoint(entrance.worldToLocalMatrix.MultiplyPoint(eye));
            Assert.True(Vector3.Distance(expected, exitCamera.transform.position) < 0.01f);
            Assert.Equal(Screen.width, exitCamera.targetTexture.width);
            Assert.Same(exitCamera.targetTexture, portal.GetComponent<Renderer>().material.GetTexture("_MainTex"));

            // Colder weather: the player freezes and the frost overlay's volume fades in.
            WeatherStation.DragUp(host, 4);
            host.Run("wait 2");
            Assert.True(Player.LocalInstance.GetModule<PlayerStatsModule>().PlayerTemperature < -20f);
            Assert.InRange(freeze.weight, 0.3f, 1f);
            // The audio follows too (J50): the player is cold, and the sleep effect that the lost health fades in fades
            // the audio out by as much.
            Assert.Equal(1f, FMODUnity.FmodDevice.GetGlobalParameter("IsCold"));
            Assert.True(FMODUnity.FmodDevice.Instances.Last(i => i.Path == WorldEnvironmentAudio.Freezing).Parameters["Coldness"] > 0.4f);
            float sleep = VolumeSingleton.Get(VolumeSingleton.Type.SleepEffect).weight;
            Assert.True(sleep > 0f);
            Assert.Equal(sleep, FMODUnity.FmodDevice.GetGlobalParameter("AudioFadeout"));
        }

        // The refresh band is measured by the largest distance along any axis, on either side of the probe.
        [Fact]
        public void AProbeBeyondTheLastBandIsNotRefreshedOnEitherSide()
        {
            var host = TestHost.Boot("World");
            var near = SceneKit.Object("Near Probe", null, new Vector3(-3, 0, -3));
            var far = SceneKit.Object("Far Probe", null, new Vector3(-60, 0, -60));
            var behind = SceneKit.Object("Probe Behind", null, new Vector3(60, 0, 60));
            try
            {
                foreach (var go in new[] { near, far, behind })
                {
                    go.AddComponent<HDAdditionalReflectionData>();
                    go.AddComponent<ReflectionProbeUpdater>();
                }
                host.Run("wait 1");
                Assert.InRange(near.GetComponent<HDAdditionalReflectionData>().renderCount, 9, 11);
                Assert.Equal(0, far.GetComponent<HDAdditionalReflectionData>().renderCount);
                Assert.Equal(0, behind.GetComponent<HDAdditionalReflectionData>().renderCount);
            }
            finally
            {
                foreach (var go in new[] { near, far, behind }) Object.DestroyImmediate(go);
            }
        }
    }
}
