/*
 * Each frame, classifies the local player's camera position against the interior areas. When the
 * category changes, it stops the previous category's snapshot emitter and plays the new one. A
 * vehicle-type area maps to Inside, any other interior maps to Checkpoint, and no area maps to
 * Outside.
 */
using FMODUnity;
using MiraRo.Players;
using UnityEngine;

namespace MiraRo
{
    public class SnapshotController : MonoBehaviour
    {
        
        public enum SnapshotType
        {
            None,
            Inside,
            Outside,
            Checkpoint,
        }

        [SerializeField]
        private StudioEventEmitter insideSnapshotEmitter;
        [SerializeField]
        private StudioEventEmitter outsideSnapshotEmitter;
        [SerializeField]
        private StudioEventEmitter checkpointSnapshotEmitter;
        
        /// <summary>
        /// This is the category chosen in the current frame.
        /// </summary>
        private SnapshotType activeSnapshotType;
        /// <summary>
        /// Starts as None, so the first Update with a player always counts as a change and starts
        /// the first snapshot.
        /// </summary>
        private SnapshotType lastActiveSnapshotType;
        
        private void Update()
        {
            var player = Player.LocalInstance;
            
            if (!player)
                return;

            bool inside = false, insideVehicle = false;
                
            Vector3 playerPos = player.Camera.transform.position;
            foreach (var area in InteriorArea.Instances)
            {
                if (area.IsPointInside(playerPos))
                {
                    inside = true;
                    if (area.Type == InteriorArea.InteriorType.Vehicle)
                        insideVehicle = true;
                }
            }
            
            // A vehicle area takes precedence when it overlaps another interior.
            activeSnapshotType = insideVehicle ? SnapshotType.Inside : inside ? SnapshotType.Checkpoint : SnapshotType.Outside;
            
            if (activeSnapshotType != lastActiveSnapshotType)
            {
                OnSnapshotChanged();
                // This is updated only after OnSnapshotChanged, because that method reads both the
                // old and the new category.
                lastActiveSnapshotType = activeSnapshotType;
            }
        }

        private void OnSnapshotChanged()
        {
            var lastSnapshot = GetEmitter(lastActiveSnapshotType);
            var snapshot = GetEmitter(activeSnapshotType);

            if (lastSnapshot != null)
                lastSnapshot.Stop();
            
            if (snapshot != null)
                snapshot.Play();
        }
        
        /// <summary>
        /// None has no emitter and yields null, and OnSnapshotChanged skips null emitters.
        /// </summary>
        private StudioEventEmitter GetEmitter(SnapshotType snapshotType)
        {
            return snapshotType switch
            {
                SnapshotType.Inside => insideSnapshotEmitter,
                SnapshotType.Outside => outsideSnapshotEmitter,
                SnapshotType.Checkpoint => checkpointSnapshotEmitter,
                _ => null
            };
        }
    }
}
