/*
 * Repairs whatever the held torch is aimed at while the primary input is down, and plays its
 * particles only on frames where a repair is reported. The input callbacks set a pressed flag, and
 * dropping the torch clears it. Each Update, if the torch is held and pressed, it casts a ray from
 * the local player's aim transform. It then takes the nearest hit collider that carries an
 * IRepairable and repairs it by the rate scaled by frame time.
 */
using System.Linq;
using UnityEngine;

namespace MiraRo {
    public class BlowTorch : Prop, IPropInteractions {
        [SerializeField] private float repairRate = 0.1f;
        [SerializeField] private ParticleSystem particles;
        [SerializeField] private Players.PlayerInteractionModule.RaycastSettings raycastSettings;

        private IPropInteractions propInteractionsImplementation;
        private bool blowTorchPressed;
        private Prop prop;

        /// <summary>
        /// The hit buffer is reused every cast, so at most eight hits are reported per cast and any
        /// further hits are dropped.
        /// </summary>
        private RaycastHit[] raycastHits = new RaycastHit[8];

        public Ray InteractionRay => new(Players.Player.LocalInstance.AimDirectionTransform.position, Players.Player.LocalInstance.AimDirectionTransform.forward);

        private System.Collections.Generic.IEnumerable<RaycastHit> GetInteractionOptions(bool debug) {
            var ray = InteractionRay;
            // Range grows as the aim points down. A direction.y of -1 adds the full extension,
            // while level or upward aims add nothing because Lerp clamps t to 0..1. For example, a
            // range of 2, an extension of 1 and y of -0.5 give 2.5.
            float range = raycastSettings.range + Mathf.Lerp(0f, raycastSettings.rangeDownwardsExtenstion, -ray.direction.y);
            int hitCount = Physics.RaycastNonAlloc(ray, raycastHits, range, raycastSettings.layerMask, raycastSettings.queryTriggers);
            if (debug) {
                UnityEssentials.DebugUtility.DrawRaycast(ray, raycastHits[0], range, 0.05f, Color.cyan);
                Debug.Log("Hit: " + (raycastHits[0].collider ? raycastHits[0].collider.name : "(null)"));
            }

            // Only the first hitCount entries belong to this cast; later slots keep hits from
            // earlier casts. The results are sorted nearest first because RaycastNonAlloc returns
            // them in no set order.
            return raycastHits.Take(hitCount).Where(hit => hit.collider).OrderBy(hit => hit.distance);
        }

        /// <summary>
        /// Checks obj itself first and then walks up at most maxDepth transforms in total. It
        /// returns null when it passes the root or runs out of depth, so a maxDepth of 0 always
        /// gives null.
        /// </summary>
        private T GetComponentInParentLimited<T>(Transform obj, int maxDepth) where T : class {
            while (maxDepth-- > 0) {
                if (obj.TryGetComponent(out T found))
                    return found;

                if (!obj.parent)
                    return null;

                obj = obj.parent;
            }

            return null;
        }

        public bool OnPrimaryInputPressed() {
            blowTorchPressed = true;
            return true;
        }

        public bool OnPrimaryInputReleased() {
            blowTorchPressed = false;
            return false;
        }

        // A release after the drop never reaches the torch, so the press ends with the drop.
        protected override void OnDrop(Players.PlayerInteractionModule holder) => blowTorchPressed = false;

        public bool OnSecondaryInputPressed() {
            return false;
        }

        public bool OnSecondaryInputReleased() {
            return false;
        }

        void Update() {
            bool repairFound = false;

            // Repairs run only while held and the primary input is down.
            if (IsHeld && blowTorchPressed) {
                var repairable = GetRepairable();
                if (repairable != null) {
                    // The amount is per frame: a rate of 0.1 at 60 fps gives about 0.00167 each
                    // frame.
                    repairFound = ApplyRepairs(repairable, Time.deltaTime);
                }
            }

            // Particle effect logic
            if (repairFound) {
                if (!particles.isPlaying) particles.Play();
            } else {
                if (particles.isPlaying) particles.Stop();
            }
        }

        private IRepairable GetRepairable() {
            foreach (var hit in GetInteractionOptions(raycastSettings.debugHits)) {
                // Only the hit collider's own GameObject is searched, so an IRepairable on a
                // parent is not found here.
                if (hit.collider.TryGetComponent(out IRepairable repairable)) return repairable;
            }
            return null;
        }

        private bool ApplyRepairs(IRepairable repairable, float deltaTime) {
            if (repairable == null) return false;
            return repairable.OnRepair(repairRate * deltaTime);
        }



        bool IPropInteractions.enabled => enabled;
    }
}
