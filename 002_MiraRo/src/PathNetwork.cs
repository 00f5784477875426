using System.Collections.Generic;
using MiraRo.Graphics2D;
using UnityEngine;
using static UnityEssentials.ExtraGizmos;
using UnityEssentials;
using System.Linq;

namespace MiraRo
{
    [RequireComponent(typeof(NavigationSystem))]
    public class PathNetwork : MonoBehaviour, IPathNetworkDrawer
    {
        [SerializeField, EditorButton("CreateConnections", "AlignHeight")]
        private Null _;

        public static PathNetwork Instance { get; private set; }

        private List<PathNode> nodes = new();

        private List<PathConnection> uniqueConnections;

        private void Init()
        {
            Instance = this;
            // Only PathNodes under this object are gathered by default; nodes elsewhere in the
            // scene need includeNonNetworkNodes.
            GatherNodes(false);
        }
        
        public void GatherNodes(bool includeNonNetworkNodes = false)
        {
            if (includeNonNetworkNodes)
                nodes = FindObjectsByType<PathNode>(FindObjectsSortMode.None).ToList();
            else
                nodes = GetComponentsInChildren<PathNode>().ToList();
            uniqueConnections = PathConnection.GetUniqueConnections(nodes);
        }
        
        public void AddNode(PathNode node)
        {
            // The added node is not folded into uniqueConnections until GatherNodes runs again.
            nodes.Add(node);
        }

        /// <summary>
        /// Attempts to find the closest point on the path network to the given position,
        /// </summary>
        /// <remarks>The method searches all available nodes and determines the nearest one based on
        /// Euclidean distance. If no nodes are available, the method returns null.</remarks>
        /// <param name="position">The position, in world space, from which to search for the nearest node.</param>
        /// <returns>A <see cref="PathNode"/> representing the closest node to the specified position, or <see langword="null"/>
        /// if no nodes are available.</returns>
        public PathNode FindNearestNode(Vector3 position)
        {
            float minDistance = float.MaxValue;
            PathNode nearestNode = null;

            foreach (var node in nodes)
            {
                float distance = Vector3.Distance(position, node.transform.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestNode = node;
                }
            }

            return nearestNode;
        }

        /// <summary>
        /// Populates the provided list with all nodes and checkpoints that can be reached from the specified
        /// checkpoint node, discovering only nodes that are directly or indirectly connected via non-checkpoint nodes.
        /// This will stop at checkpoints to avoid revealing unvisited areas.
        /// </summary>
        /// <remarks>This method performs a traversal of the network starting from the given checkpoint,
        /// discovering only those nodes and checkpoints that are directly or indirectly connected via
        /// non-checkpoint nodes. As a result, the list may not include the entire network if some areas are only
        /// reachable through checkpoints that have not been discovered.</remarks>
        /// <param name="start">The starting checkpoint node from which to traverse and discover available paths in the network.</param>
        /// <param name="nodes">The list that will be populated with all nodes reachable from the specified checkpoint.</param>
        public void DiscoverAvailablePathsFromCheckpoint(PathNode start, List<PathNode> nodes, List<CheckpointNode> checkpoints = null)
        {
            // The start is added first so the traversal never returns to it.
            nodes.Add(start);
            DiscoverNodes(start, nodes, checkpoints, true);
        }

        private void DiscoverNodes(PathNode node, List<PathNode> checkedNodes, List<CheckpointNode> checkpoints, bool stopAtCheckpoint)
        {
            if (!node)
                return;

            // Recursive depth-first walk; a very long chain of plain nodes deepens the call stack
            // per node. Null entries in connections would throw at the Contains test or the type
            // check.
            foreach(var other in node.connections)
            {
                if (checkedNodes.Contains(other))
                    continue;
                checkedNodes.Add(other);

                // A checkpoint is listed and marked visited but not passed through when
                // stopAtCheckpoint is set, so areas behind it stay hidden.
                if (other is CheckpointNode cn)
                {
                    checkpoints?.Add(cn);
                    if (stopAtCheckpoint)
                        continue;
                }

                DiscoverNodes(other, checkedNodes, checkpoints, stopAtCheckpoint);
            }
        }

        private void Awake()
        {
            Init();
        }

        public void DrawPathNetwork(MapGraphicsCompositor compositor)
        {
            foreach (var node in nodes)
            {
                if (!node) continue;
                compositor.PathNode(node, false, false);
            }

            foreach (var connection in uniqueConnections)
                compositor.WaypointPath(connection.a, connection.b, false, false);
        }
    }
}
