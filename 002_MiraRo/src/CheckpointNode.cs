/*
 * A path node that marks a checkpoint location. It stays in a static list while enabled, and that
 * list backs both its index and the nearest-node search. Checkpoint.Start sets the Checkpoint
 * back-reference.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class CheckpointNode : PathNode
    {
        public static List<CheckpointNode> Checkpoints = new();

        public enum CheckpointType
        {
            Normal,
            Artifact
        }

        public CheckpointType checkpointType;

        /// <summary>
        /// Position in the enabled list, or -1 while disabled. It shifts as other nodes are enabled
        /// or disabled.
        /// </summary>
        public int Index => Checkpoints.IndexOf(this);

        public Checkpoint Checkpoint { get; set; }

        public static CheckpointNode FindNearest(Vector3 position, float maxDistance)
        {
            CheckpointNode nearest = null;
            // Compares squared distances to avoid square roots. Example: maxDistance 100 becomes
            // 10000, so a node 50 away (2500) qualifies and one 100 away does not.
            float minDistance = maxDistance * maxDistance;
            foreach (var checkpoint in Checkpoints)
            {
                var distance = (checkpoint.transform.position - position).sqrMagnitude;
                if (distance < minDistance)
                {
                    nearest = checkpoint;
                    minDistance = distance;
                }
            }

            return nearest;
        }

        private void OnEnable()
        {
            Checkpoints.Add(this);
        }

        private void OnDisable()
        {
            Checkpoints.Remove(this);
        }

        protected override void OnDrawGizmos()
        {
            if (connections is null) return;
            bool isSelected = ComponentExtensions.IsSelectedInEditor(gameObject);
            Gizmos.color = Color.darkBlue;
            // Radius 15, so checkpoint nodes draw larger than plain nodes at 10.
            ExtraGizmos.DrawWireSphere(transform.position, 15, 4, false, true);
            Gizmos.color = Color.green;
            foreach (var connection in connections)
            {
                if (connection)
                    Gizmos.DrawLine(transform.position, connection.transform.position);
            }
        }
    }
}
