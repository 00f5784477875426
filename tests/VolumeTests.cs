/*
 * Checks that the first VolumeSingleton of a type is the one registered for that type. A second
 * one of the same type removes itself and logs an error, and destroying the first clears the
 * type's slot.
 */
using MiraRo.Host.Scenes;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace MiraRo.Tests
{
    public class VolumeTests
    {
        [Fact]
        public void TheFirstVolumeOfATypeKeepsItsSlotUntilItIsDestroyed()
        {
            var host = TestHost.Boot();
            var first = new GameObject("Freeze", typeof(Volume)).AddComponent<VolumeSingleton>();
            SceneKit.Set(first, "type", VolumeSingleton.Type.FreezeEffect);
            var duplicateObject = new GameObject("Freeze 2", typeof(Volume));
            var duplicate = duplicateObject.AddComponent<VolumeSingleton>();
            SceneKit.Set(duplicate, "type", VolumeSingleton.Type.FreezeEffect);
            try
            {
                // The registration and duplicate checks are asserted only after the host has run a
                // short wait with both components in the scene.
                host.Run("wait 0.1");

                Assert.Same(first.GetComponent<Volume>(), VolumeSingleton.Get(VolumeSingleton.Type.FreezeEffect));
                Assert.Null(VolumeSingleton.Get(VolumeSingleton.Type.SleepEffect));
                // The duplicate removed itself, kept its Volume and left the original registered.
                Assert.True(duplicate == null);
                Assert.NotNull(duplicateObject.GetComponent<Volume>());
                Assert.Contains(host.Log, l => l.StartsWith("[Error] Multiple instances of VolumeSingleton"));

                Object.DestroyImmediate(first.gameObject);
                Assert.Null(VolumeSingleton.Get(VolumeSingleton.Type.FreezeEffect));
            }
            finally
            {
                // By this point first may already be destroyed. Unity's bool check on a destroyed
                // object is false, so its gameObject is not read.
                Object.DestroyImmediate(first ? first.gameObject : null);
                Object.DestroyImmediate(duplicateObject);
            }
        }
    }
}
