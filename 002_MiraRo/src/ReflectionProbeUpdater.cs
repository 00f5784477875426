/*
 * Re-renders the attached HDRP reflection probe at an interval chosen by the local player's
 * distance, using three nested box-shaped zones checked nearest first. Age grows with unscaled
 * time, so a timeScale of zero does not stop updates, and it resets whenever a render is
 * requested. Beyond the third zone, Update never requests a render. OnValidate requests one at
 * once when inspector values change during play.
 */
using System;
using MiraRo.Players;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEssentials;

namespace MiraRo {
    [RequireComponent(typeof(ReflectionProbe))]
    public class ReflectionProbeUpdater : MonoBehaviour {

        [Serializable]
        public class UpdateZone {
            [Suffix("s"), Min(0)]
            public float updateRate;
            [Suffix("m")]
            public float distance;

            public UpdateZone(float updateRate = 0.5f, float distance = 10f) {
                this.updateRate = updateRate;
                this.distance = distance;
            }
        }

        [SerializeField] private UpdateZone updateZone1 = new(0.1f, 5f);
        [SerializeField] private UpdateZone updateZone2 = new(0.5f, 15f);
        [SerializeField] private UpdateZone updateZone3 = new(2f, 50f);

        private HDAdditionalReflectionData probe;
        /// <summary>
        /// Starting at float.MaxValue makes the first frame inside any zone render immediately.
        /// </summary>
        private float age = float.MaxValue;

        void Start() {
            probe = GetComponent<HDAdditionalReflectionData>();
        }

        private void Update() {
            age += Time.unscaledDeltaTime;

            UpdateZone activeZone = null;
            // With no local player, distance is measured from the world origin.
            Vector3 playerPos = Player.LocalInstance ? Player.LocalInstance.CenterPoint : Vector3.zero;
            // The largest axis component gives a box-shaped zone matching the cube gizmos; e.g. an
            // offset of (3, -8, 2) yields 8.
            float dist = Vector3.Max(transform.position - playerPos, playerPos - transform.position).Max();
            // Zones must grow in distance because the first match wins. With 5, 15 and 50, a
            // distance of 8 picks zone 2 and its 0.5 s interval.
            if (dist < updateZone1.distance) {
                activeZone = updateZone1;
            } else if (dist < updateZone2.distance) {
                activeZone = updateZone2;
            } else if (dist < updateZone3.distance) {
                activeZone = updateZone3;
            }
            // updateRate is a minimum interval in seconds, so 0.1 allows at most about ten
            // requests per second.
            bool isReady = activeZone != null && age >= activeZone.updateRate;
            if (isReady) {
                RenderProbe();
                age = 0f;
            } 
        }

        private void OnValidate() {
            if (!Application.isPlaying) return;

            if (!probe) {
                probe = GetComponent<HDAdditionalReflectionData>();
            }

            RenderProbe();
        }

        void RenderProbe() {
            probe.RequestRenderNextUpdate();
        }

        void OnDrawGizmosSelected() {
            Gizmos.color = Color.cyan.WithAlpha(1f);
            // The cube's side is twice the zone distance, matching the per-axis test in Update.
            Gizmos.DrawWireCube(transform.position, updateZone1.distance * 2f * Vector3.one);
            Gizmos.color = Color.cyan.WithAlpha(0.5f);
            Gizmos.DrawWireCube(transform.position, updateZone2.distance * 2f * Vector3.one);
            Gizmos.color = Color.cyan.WithAlpha(0.15f);
            Gizmos.DrawWireCube(transform.position, updateZone3.distance * 2f * Vector3.one);
        }
    }
}
