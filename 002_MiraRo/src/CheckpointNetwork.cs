/*
 * Keeps a static registry of live Checkpoint components, filled by their Start and OnDestroy, with
 * a nearest-point search. It also keeps two static fields that hold the end checkpoints of the
 * last path passed to LockPath.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiraRo
{
    public static class CheckpointNetwork
    {
        private static readonly List<Checkpoint> checkpoints = new();

        public static Checkpoint PathStartPoint;

        public static Checkpoint PathDestinationPoint;

        public static void RegisterCheckpoint(Checkpoint checkpoint)
        {
            checkpoints.Add(checkpoint);
        }

        public static void UnregisterCheckpoint(Checkpoint checkpoint)
        {
            checkpoints.Remove(checkpoint);
        }

        /// <summary>
        /// Uses a strict less-than comparison, so a checkpoint exactly at maxDistance is not
        /// returned. Returns null when the registry is empty.
        /// </summary>
        public static Checkpoint FindNearest(WorldPos pos, float maxDistance = float.MaxValue)
        {
            float minDistance = maxDistance;
            Checkpoint found = null;
            foreach (var checkpoint in checkpoints)
            {
                WorldPos pos2 = checkpoint.transform.position;
                float distance = WorldPos.Distance(pos, pos2);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    found = checkpoint;
                }
            }
            return found;
        }

        public static void LockPath(NavPath path)
        {
            // Either value can be null when that end of the path is not a bound CheckpointNode.
            PathStartPoint = path.StartCheckpoint;
            PathDestinationPoint = path.EndCheckpoint;
        }
    }
}
