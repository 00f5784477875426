/*
 * Holds an ordered list of PathNodes. Each added node is checked against the current end through
 * ConnectsTo. Paths are built by the breadth-first Find, by the constructors, or by Deserialize
 * from comma-joined node IDs. Start and end checkpoints are derived from the end nodes rather than
 * stored. The path can be enumerated directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiraRo.Serialization;

namespace MiraRo
{
    /// <summary>
    /// Represents a path between <see cref="PathNode"/>s.
    /// Nodes included in a NavPath instance are guaranteed to be connected.
    /// </summary>
    [System.Serializable]
    public class NavPath : IEnumerable<PathNode>
    {
        private readonly List<PathNode> nodes = new();
        public bool IsValid => nodes != null && nodes.Count > 0;
        public PathNode StartNode => nodes?.Count > 0 ? nodes[0] : null;
        public PathNode EndNode => nodes?.Count > 0 ? nodes[nodes.Count - 1] : null;
        /// <summary>
        /// Null unless the first node is a CheckpointNode whose Checkpoint has been assigned.
        /// </summary>
        public Checkpoint StartCheckpoint => StartNode is CheckpointNode { Checkpoint: var chk } ? chk : null;
        public Checkpoint EndCheckpoint => EndNode is CheckpointNode { Checkpoint: var chk } ? chk : null;
        public int NodeCount => nodes?.Count ?? 0;
        /// <summary>
        /// Throws for an index outside 0..NodeCount-1.
        /// </summary>
        public PathNode this[int index] => nodes[index];
        
        /// <summary>
        /// Every node passes through AddNode, so a disconnected node is dropped with a logged error
        /// and a null element throws.
        /// </summary>
        public NavPath(IEnumerable<PathNode> nodes)
        {
            foreach (var node in nodes)
                AddNode(node);
        }
        
        public NavPath(params PathNode[] nodes)
        {
            foreach (var node in nodes)
                AddNode(node);
        }
        
        /// <summary>
        /// Builds a new list holding the same node objects, and runs the connection checks again.
        /// </summary>
        public NavPath Clone() => new NavPath(nodes);

        /// <summary>
        /// Add a <see cref="PathNode"/> to the path.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="checkValidConnection">If this is false, the path is allowed to contain nodes that are not connected.</param>
        /// <exception cref="System.NullReferenceException">Thrown when attempting to add a null node.</exception>
        public void AddNode(PathNode node, bool checkValidConnection = true)
        {
            if (node == null)
                throw new System.NullReferenceException();
            // Every node after the first is checked against the current end node. A rejected node
            // is logged and dropped, leaving the path shorter without an exception.
            if (checkValidConnection && NodeCount > 0 && !node.ConnectsTo(EndNode))
            {
                Debug.LogError("Attempted to add a disconnected path node to a path.");
                return;
            }
            nodes.Add(node);
        }
        
        /// <summary>
        /// Throws on an empty path.
        /// </summary>
        public void RemoveLastNode() => nodes.RemoveAt(nodes.Count - 1);
        
        public bool ContainsNode(PathNode node) => nodes.Contains(node);
        
        public bool ContainsConnection(PathNode a, PathNode b)
        {
            for(int i = 0; i < nodes.Count - 1; i++)
            {
                // Matches consecutive pairs in either order. Example: for path A,B,C, (C,B) is
                // true and (A,C) is false.
                if (nodes[i] == a && nodes[i + 1] == b || nodes[i] == b && nodes[i + 1] == a)
                    return true;
            }
            return false;
        }
        
        public bool ContainsConnection(PathConnection conn) => ContainsConnection(conn.a, conn.b);
        
        public int IndexOf(PathNode node) => nodes?.IndexOf(node) ?? -1;
        
        /// <summary>
        /// Returns null for a missing endpoint or identical endpoints, rather than a one-node path.
        /// </summary>
        public static NavPath Find(PathNode start, PathNode end)
        {
            if (!start || !end)
                return null;
            if (start == end)
                return null;
            
            // Queue-based deterministic path finder.
            var frontier = new Queue<PathNode>();
            var visited = new HashSet<PathNode>();
            var parent = new Dictionary<PathNode, PathNode>();

            frontier.Enqueue(start);
            // Nodes are marked visited when queued, so each is queued at most once. Checking for
            // the end on discovery returns a path with the fewest hops. Ties go to the earlier
            // neighbor in the connections list. Example: A lists B then C, and both list D, so the
            // result is A,B,D.
            visited.Add(start);

            while (frontier.Count > 0)
            {
                var current = frontier.Dequeue();
                if (current.connections == null) continue;

                foreach (var neighbor in current.connections)
                {
                    if (!neighbor || visited.Contains(neighbor)) continue;

                    visited.Add(neighbor);
                    parent[neighbor] = current;

                    if (neighbor == end) {
                        // Reconstruct path by walking parents back to start.
                        var reversed = new List<PathNode> { end };
                        var step = end;
                        while (step != start) {
                            // Every visited node except start has a parent, so the walk ends at
                            // start.
                            if (!parent.TryGetValue(step, out step))
                                return null; // Failed to reconstruct path
                            reversed.Add(step);
                        }
                        reversed.Reverse();
                        // The new NavPath runs AddNode on each step, which checks that the later
                        // node lists the earlier one.
                        return new NavPath(reversed);
                    }

                    frontier.Enqueue(neighbor);
                }
            }

            return null;
        }
        
        public static bool TryFind(PathNode start, PathNode end, out NavPath result)
        {
            result = Find(start, end);
            return result != null;
        }

        public IEnumerator<PathNode> GetEnumerator() => nodes.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        #region Serialization

        public DataContainer Serialize()
        {
            return new DataContainer
            {
                { "nodeIds",  string.Join(',', nodes.Select(n => n.NodeId))}
            };
        }
        
        public static NavPath Deserialize(DataContainer data)
        {
            if (!data.TryGet("nodeIds", out string nodeIds))
                return null;

            // Because empty entries are removed, an empty string gives a path with zero nodes
            // (IsValid false), not null.
            var ids = nodeIds.Split(',', System.StringSplitOptions.RemoveEmptyEntries);
            var path = new List<PathNode>();
            foreach (var id in ids)
            {
                // Lookup is case-insensitive and scans the scene each time. One unknown ID fails
                // the whole path.
                var node = PathNode.Find(id);
                if (node == null)
                {
                    Debug.LogError($"Failed to deserialize NavPath: Node with ID {id} not found.");
                    return null;
                }
                path.Add(node);
            }
            return new NavPath(path);
        }

        #endregion
    }
}
