/*
 * Builds a route across the path network with five buttons. Left and right cycle a highlight
 * through the nodes reachable from the path end, forward appends the highlighted node, back
 * removes the last node, and lock-in hands the path to the vehicle's navigation system once it
 * ends at a checkpoint. Start finds the start checkpoint within 200 m and discovers the reachable
 * network; without one, no button is wired. Update recenters the map on the highlighted node or on
 * the locked route. Nothing in this class clears LockedPath, so once locked, every edit is
 * refused.
 */
using System.Collections.Generic;
using MiraRo.Graphics2D;
using MiraRo.Serialization;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
	public class MapPathSelector : MonoBehaviour, ISerializable, IPathNetworkDrawer
	{
		[Header("Controls")]
		[SerializeField] private Button forwardButton;
		[SerializeField] private Button backButton;
		[SerializeField] private Button leftButton;
		[SerializeField] private Button rightButton;
		[SerializeField] private Button lockInButton;

		[SerializeField] private WorldMapRenderer mapRenderer;
		[SerializeField] private float followLastWaypointLerpSpeed = 5.0f;

		private readonly List<PathNode> nextSelectableNodes = new List<PathNode>();

		private CheckpointNode initialNode;
		private List<PathNode> availableNodes = new List<PathNode>();
		private List<PathConnection> uniqueConnections = new List<PathConnection>();

		/// <summary>
		/// Position in nextSelectableNodes. It is reset to 0 on each rebuild and kept in range by
		/// wraparound.
		/// </summary>
		private int highlightedNextNodeIndex = 0;
		public bool CanLockPath => pathBuilder.NodeCount > 1 && pathBuilder.EndNode is CheckpointNode;
		public NavPath LockedPath { get; private set; } = null;
		/// <summary>
		/// Only a null check, so a locked path stays locked whatever its validity.
		/// </summary>
		public bool HasLockedPath => LockedPath != null;
		/// <summary>
		/// Null when the end node offers no choices.
		/// </summary>
		public PathNode HighlightedNode => nextSelectableNodes.Count > 0 ? nextSelectableNodes[highlightedNextNodeIndex] : null;

		private NavPath pathBuilder;

		private void OnUpKey()
		{
			if (HasLockedPath) return;
			// Refuses to extend a path that already ends at a checkpoint beyond the start.
			if (pathBuilder.NodeCount > 1 && pathBuilder.EndCheckpoint != null) return;
			pathBuilder.AddNode(HighlightedNode, true);
			RebuildNextSelectableNodes();
		}

		private void OnDownKey()
		{
			if (HasLockedPath) return;
			if (pathBuilder.NodeCount > 1)
			{
				pathBuilder.RemoveLastNode();
				RebuildNextSelectableNodes();
			}
		}

		private void OnLeftKey()
		{
			if (nextSelectableNodes.Count <= 0 || HasLockedPath) return;
			// Wraps backwards: index 0 of 3 becomes (−1+3)%3 = 2.
			highlightedNextNodeIndex = ((highlightedNextNodeIndex - 1) + nextSelectableNodes.Count) % nextSelectableNodes.Count;
		}

		private void OnRightKey()
		{
			if (nextSelectableNodes.Count <= 0 || HasLockedPath) return;
			// Wraps forwards: index 2 of 3 becomes 0.
			highlightedNextNodeIndex = (highlightedNextNodeIndex + 1) % nextSelectableNodes.Count;
		}

		private void OnLockInKey()
		{
			// One-way lock: unlike the cursor selector, pressing again does not unlock.
			if (CanLockPath) LockPath();
		}

		private void LockPath()
		{
			LockedPath = pathBuilder;
			Vehicle.Instance.GetModule<NavigationSystem>().LockInPath(LockedPath, true);
		}

		private void RebuildNextSelectableNodes()
		{
			nextSelectableNodes.Clear();
			// Once the path ends at a checkpoint, the list is empty and HighlightedNode becomes
			// null.
			if (CanLockPath) return;
			foreach (var connection in pathBuilder.EndNode.connections)
			{
				// Excludes the node just before the end so the route cannot double straight back.
				// With only the start node nothing is excluded.
				var last = pathBuilder.NodeCount > 1 ? pathBuilder[pathBuilder.NodeCount - 2] : null;
				if (connection && connection != last) nextSelectableNodes.Add(connection);
			}
			highlightedNextNodeIndex = 0; // Reset index to 0 after rebuilding
		}

		void Start()
		{
			initialNode = CheckpointNode.FindNearest(transform.position, 200f);
			GatherAvailableNodes();
			// With no checkpoint in range there is no path to build, and the selector stays idle.
			if (pathBuilder == null) return;

			// Hookup button events
			if (forwardButton) forwardButton.Pressed += OnUpKey;
			if (backButton) backButton.Pressed += OnDownKey;
			if (leftButton) leftButton.Pressed += OnLeftKey;
			if (rightButton) rightButton.Pressed += OnRightKey;
			if (lockInButton) lockInButton.Pressed += OnLockInKey;
		}

		void Update()
		{
			if (pathBuilder == null) return;
			// Follow last waypoint
			if (followLastWaypointLerpSpeed > 0.0f && mapRenderer)
			{
				Vector3 position;
				if (HasLockedPath)
				{
					// Encapsulate all nodes within the bounds
					var bounds = new Bounds(LockedPath.StartNode.transform.position, Vector3.zero);
					foreach (var node in LockedPath) bounds.Encapsulate(node.transform.position);
					position = bounds.center;
				}
				else position = HighlightedNode ? HighlightedNode.transform.position : pathBuilder.EndNode.transform.position;
				if (mapRenderer.OverrideCenterPosition != null)
					mapRenderer.OverrideCenterPosition = Vector3.Lerp(mapRenderer.OverrideCenterPosition.Value, position, Time.deltaTime * followLastWaypointLerpSpeed);
				else
					mapRenderer.OverrideCenterPosition = position;
			}
		}

		private void GatherAvailableNodes()
		{
			if (!initialNode)
			{
				if (Application.isPlaying) Debug.LogError("Initial node not set for MapPathSelector.", this);
				return;
			}
			pathBuilder = new NavPath(new PathNode[] { initialNode });
			// Passing null skips destination collection; this selector draws no checkpoint icons.
			availableNodes.Clear();
			PathNetwork.Instance.DiscoverAvailablePathsFromCheckpoint(initialNode, availableNodes, null);
			uniqueConnections = PathConnection.GetUniqueConnections(availableNodes);
			RebuildNextSelectableNodes();
		}

		public void Save(DataContainer data) { }
		public void Load(DataContainer data) { }

		public void DrawPathNetwork(MapGraphicsCompositor compositor)
		{
			// Lines
			foreach (var connection in uniqueConnections)
			{
				bool nextSelectable = connection.Matches(pathBuilder.EndNode, HighlightedNode);
				compositor.WaypointPath(connection, pathBuilder.ContainsConnection(connection), nextSelectable);
			}
			// Nodes
			foreach (var node in availableNodes)
			{
				bool used = pathBuilder.ContainsNode(node);
				bool nextSelectable = node == HighlightedNode || nextSelectableNodes.Contains(node);
				compositor.PathNode(node, used, nextSelectable);
			}
			// Locked text
			if (HasLockedPath)
			{
				// Reset graphics compositor
				compositor.Matrix = Matrix4x4.identity;

				compositor.Color = compositor.renderSettings.activePathStyle.color.WithAlpha(1.0f);
				compositor.TextMeshes.Write("Path Locked", Vector2.zero, Vector2.one * 0.7f, 0.0f, Vector2.zero, TextAnchor.MiddleCenter);
				compositor.Shapes.OutlineSquare(Vector2.zero, 0.0f, Size.Normalized(0.45f), DashStyle.Dotted);
			}
		}

		private void OnValidate()
		{
		}
	}
}
