/*
 * Combines camera shake from every enabled CameraShakeSource into one amplitude per point, and
 * spawns short-lived impulse sources that fade out by themselves. Sources join and leave the
 * shared list through RegisterShakeSource and RemoveShakeSource, which CameraShakeSource calls
 * from OnEnable and OnDisable. Impulses sit in a second list that a player-loop Update hook walks
 * each frame. The hook lowers each impulse's intensity and destroys the impulse when its time runs
 * out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiraRo.Players
{
    public static class CameraShakeController
    {
        [RuntimeInitializeOnLoadMethod]
        internal static void Init()
        {
            UnityEssentials.PlayerLoop.UpdateLoop.Update += UpdateTemporarySources;
        }

        private static List<CameraShakeSource> sources = new List<CameraShakeSource>();

        /// <summary>
        /// Takes the strongest source rather than a sum, so sources giving 0.3 and 0.8 at a point
        /// yield 0.8, not 1.1. An empty list returns 0. Destroyed components compare equal to null
        /// through Unity's overloaded operator, so they are skipped.
        /// </summary>
        public static float GetIntensityAtPoint(Vector3 position)
        {
            float amp = 0f;
            for (int i = 0; i < sources.Count; i++)
            {
                if (sources[i] != null)
                {
                    float a = sources[i].GetShakeAmplitude(position);
                    amp = Mathf.Max(amp, a);
                }
            }

            return amp;
        }

        public static void RegisterShakeSource(CameraShakeSource src)
        {
            if (sources.Contains(src))
            {
                Debug.LogWarning("The given source was already added.");
                return;
            }

            sources.Add(src);
        }
        public static void RemoveShakeSource(CameraShakeSource src)
        {
            if (!sources.Contains(src))
            {
                Debug.LogWarning("The given source was not present in the list of sources.");
                return;
            }

            sources.Remove(src);
        }

        #region Impulses
        #region Temporary impulses
        public static CameraShakeSource AddImpulseAtPoint(Vector3 point, float magnitude, float radius, float duration)
        {
            // The constructor adds itself to temporaryShakeSources. AddComponent enables the new
            // CameraShakeSource at once, so the source is already in the controller's sources when
            // this returns. The returned component is destroyed once duration has elapsed.
            return new TemporaryShakeSource(point, magnitude, radius, duration).source;
        }

        private static List<TemporaryShakeSource> temporaryShakeSources = new List<TemporaryShakeSource>();

        static void UpdateTemporarySources()
        {
            // Backwards, since an expired source removes itself from the list.
            for (int i = temporaryShakeSources.Count - 1; i >= 0; i--)
            {
                temporaryShakeSources[i].Update();
            }
        }

        class TemporaryShakeSource
        {
            public CameraShakeSource source;

            public float magnitude;
            public float duration;
            public float lifeTimeLeft;

            public TemporaryShakeSource(Vector3 point, float magnitude, float radius, float duration)
            {
                source = new GameObject("CameraShakeSource").AddComponent<CameraShakeSource>();
                source.transform.position = point;
                // GetSourceIntensity fades the shake from the impulse point out to radius. A
                // radius of 0 or less yields 0 everywhere.
                source.pointFadeDistances = new(0f, radius);

                this.magnitude = magnitude;
                this.duration = duration;
                lifeTimeLeft = duration;

                temporaryShakeSources.Add(this);
            }

            public void Update()
            {
                // Intensity falls linearly with the time left. With magnitude 4 and duration 2,
                // after 0.5 s it is (1.5 / 2) * 4 = 3. With duration 0 the first Update already
                // lands in the else branch, so the division is never reached.
                lifeTimeLeft -= Time.deltaTime;
                if (lifeTimeLeft > 0f)
                    source.intensity = (lifeTimeLeft / duration) * magnitude;
                else
                {
                    // Destroying the object disables the component, and its OnDisable removes it
                    // from the controller's sources. A scene change may have destroyed it already.
                    if (source)
                        Object.Destroy(source.gameObject);
                    temporaryShakeSources.Remove(this);
                }
            }
        }
        #endregion Temporary impulses
        #endregion Impulses
    }
}
