/*
 * Lets the player build a route across the path network by aiming at an in-world screen. While the
 * player hovers, the aim ray is projected onto the screen plane and mapped to map coordinates, and
 * a click picks among the nodes reachable from the current path end. Start finds the start
 * checkpoint, discovers the reachable network and wires the lock, back and reset buttons;
 * LateUpdate then handles cursor input, recenters the map and sets the lamps. pathBuilder is the
 * shared working path, and locking hands that same object to the vehicle's navigation system.
 * DrawPathNetwork renders the network, the selection and the cursor.
 */
using System.Collections.Generic;
using FMODUnity;
using MiraRo.Graphics2D;
using MiraRo.Players;
using MiraRo.Serialization;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
	public class InteractiveMapPathSelector : MonoBehaviour, IHover, ISerializable, IPathNetworkDrawer
	{
		[SerializeField] private Button lockPathButton;
		[SerializeField] private Button backButton;
		[SerializeField] private Button resetButton;
		[SerializeField] private Lamp lockPathLamp;
		[SerializeField] private Lamp backLamp;
		[SerializeField] private Lamp resetLamp;
		[SerializeField] private WorldMapRenderer mapRenderer;
		[SerializeField] private bool removeNodesViaScreen = false;
		[SerializeField, Suffix("m")] private float cursorSelectRange = 20.0f;
		[SerializeField] private Vector3 screenCenterOffset = new Vector3(0.0f, 0.0f, 0.0f);
		[SerializeField] private float screenSize = 0.5f;
		[SerializeField] private float followLastWaypointLerpSpeed = 5.0f;
		[SerializeField] private Renderer[] renderersToOutline;
		/// <summary>
		/// Interaction is the same as hovering, so cursor handling runs only between BeginHover and
		/// EndHover.
		/// </summary>
		private bool isInteracting => isHovering;
		private bool isHovering;
		/// <summary>
		/// Neighbours of the path's end node, minus the node just before it. The list is empty once
		/// the path ends at a checkpoint, so nothing can be highlighted while locked.
		/// </summary>
		private readonly List<PathNode> nextSelectableNodes = new List<PathNode>();
		private CheckpointNode initialNode;
		private readonly List<PathNode> availableNodes = new List<PathNode>();
		private List<PathConnection> uniqueConnections = new List<PathConnection>();
		/// <summary>
		/// Filled by network discovery and drawn as destination icons.
		/// </summary>
		private readonly List<CheckpointNode> destinationCheckpoints = new List<CheckpointNode>();
		private readonly PlayerModifier interactionModifier = new PlayerModifier("MapPathSelector")
		{
			canMove = false
		};


		/// <summary>
		/// Needs at least two nodes, so the start checkpoint alone can never be locked.
		/// </summary>
		public bool CanLockPath => pathBuilder.NodeCount > 1 && pathBuilder.EndNode is CheckpointNode;
		public NavPath LockedPath { get; private set; } = null;
		/// <summary>
		/// A locked path that is no longer valid counts as unlocked, which re-enables the back and
		/// reset buttons and their lamps.
		/// </summary>
		public bool HasLockedPath => LockedPath != null && LockedPath.IsValid;
		public PathNode HighlightedNode { get; private set; }

		private NavPath pathBuilder;
		private Vector2 cursorPos;

		private void LockPath()
		{
			// LockedPath and pathBuilder are the same object after this, so the navigation system
			// receives the working path itself.
			LockedPath = pathBuilder;
			Vehicle.Instance.GetModule<NavigationSystem>().LockInPath(LockedPath, true);
			PlaySound("event:/Shots/PathSelectorSuccess");
		}

		private void UnlockPath()
		{
			LockedPath = null;
			// Dropping the destination checkpoint makes CanLockPath false again, so the rebuild
			// can offer the end node's neighbours once more.
			pathBuilder.RemoveLastNode();
			RebuildNextSelectableNodes();
			Vehicle.Instance.GetModule<NavigationSystem>().ClearLockedPath();
			PlaySound("event:/Shots/PathSelectorSelect");
		}

		private void PlaySound(string eventName)
		{
			RuntimeManager.PlayOneShot(eventName, transform.position);
		}

		/// <summary>
		/// Toggles the lock: it locks when the path ends at a checkpoint, and unlocks when a valid
		/// path is already locked.
		/// </summary>
		private void OnLockButton()
		{
			// Lock path if possible
			if (!HasLockedPath && CanLockPath)
			{
				LockPath();
				return;
			}
			// Unlock path if locked
			if (HasLockedPath) UnlockPath();
		}

		private void OnBackButton()
		{
			// The start node is never removed, and a locked path cannot be shortened.
			if (pathBuilder.NodeCount <= 1 || HasLockedPath) return;
			pathBuilder.RemoveLastNode();
			RebuildNextSelectableNodes();
			PlaySound("event:/Shots/PathSelectorSelect");
		}

		private void OnResetButton()
		{
			if (HasLockedPath) return;
			while (pathBuilder.NodeCount > 1) pathBuilder.RemoveLastNode();
			RebuildNextSelectableNodes();
			PlaySound("event:/Shots/PathSelectorSelect");
		}

		/// <summary>
		/// Example: for the path A→B where B connects to A, C and D, the list becomes C, D. Null
		/// connections are skipped.
		/// </summary>
		private void RebuildNextSelectableNodes()
		{
			nextSelectableNodes.Clear();
			// A path that already ends at a checkpoint offers no further nodes.
			if (CanLockPath) return;
			foreach (var connection in pathBuilder.EndNode.connections)
			{
				// With only the start node there is no predecessor, so every non-null connection
				// is offered.
				var last = pathBuilder.NodeCount > 1 ? pathBuilder[pathBuilder.NodeCount - 2] : null;
				if (connection && connection != last) nextSelectableNodes.Add(connection);
			}
		}

		void Start()
		{
			// The start checkpoint is the one nearest this object within 200 m. If none is found,
			// GatherAvailableNodes logs an error, pathBuilder stays null and the selector stays idle.
			initialNode = CheckpointNode.FindNearest(transform.position, 200f);
			GatherAvailableNodes();
			if (pathBuilder == null) return;
			// Hookup button events
			lockPathButton.Pressed += OnLockButton;
			backButton.Pressed += OnBackButton;
			resetButton.Pressed += OnResetButton;
		}

		void LateUpdate()
		{
			if (pathBuilder == null) return;
			// Handle cursor interactions
			if (isInteracting) HandleInteractions();
			// Follow last waypoint
			if (followLastWaypointLerpSpeed > 0.0f && mapRenderer)
			{
				Vector3 position;
				// When locked, the map centers on the bounds of the whole route; otherwise it
				// follows the path's end node.
				if (HasLockedPath)
				{
					// Encapsulate all nodes within the bounds
					var bounds = new Bounds(LockedPath.StartNode.transform.position, Vector3.zero);
					foreach (var node in LockedPath) bounds.Encapsulate(node.transform.position);
					position = bounds.center;
				}
				else position = pathBuilder.EndNode.transform.position;
				// The first frame snaps to the target, and later frames ease toward it. At a speed
				// of 5 and 60 fps, each frame closes about 8% of the gap.
				if (mapRenderer.OverrideCenterPosition != null)
					mapRenderer.OverrideCenterPosition = Vector3.Lerp(mapRenderer.OverrideCenterPosition.Value, position, Time.deltaTime * followLastWaypointLerpSpeed);
				else
					mapRenderer.OverrideCenterPosition = position;
			}
			// Set state of lamps
			lockPathLamp.SetState(HasLockedPath ? Lamp.State.On : (CanLockPath ? Lamp.State.Blinking : Lamp.State.Off));
			backLamp.SetState(pathBuilder.NodeCount <= 1 || HasLockedPath ? Lamp.State.Off : Lamp.State.On);
			resetLamp.SetState(pathBuilder.NodeCount <= 1 || HasLockedPath ? Lamp.State.Off : Lamp.State.On);
			// Render outline
			if (isHovering && !isInteracting) OutlineRenderer.Render(renderersToOutline);
		}

		private void HandleInteractions()
		{
			// While paused, the cursor and highlight keep their last values.
			if (TimeScaleController.Paused) return;

			var player = Player.LocalInstance;

			// Cast ray to plane to get cursor position
			var ray = new Ray(player.AimDirectionTransform.position, player.AimDirectionTransform.forward);
			// The plane passes through the screen center and faces the object's back direction, so
			// it matches the rectangle drawn by the gizmo.
			var plane = new Plane(transform.TransformVector(Vector3.back), transform.TransformPoint(screenCenterOffset));
			// If the ray misses the plane, cursorPos keeps its previous value.
			if (plane.Raycast(ray, out var enter))
			{
				var worldPoint = ray.GetPoint(enter);
				var localPoint = transform.InverseTransformPoint(worldPoint);
				localPoint -= screenCenterOffset;
				// Dividing by screenSize normalises the screen so its edges sit at ±0.5. A local
				// offset of 0.1 with a size of 0.5 gives 0.2.
				cursorPos = localPoint.XY() / screenSize;
			}
			cursorPos.x = Mathf.Clamp(cursorPos.x, -0.5f, 0.5f);
			cursorPos.y = Mathf.Clamp(cursorPos.y, -0.5f, 0.5f);

			// Check for highlighted node
			HighlightedNode = null;
			// Doubling maps the cursor to the ±1 range expected by ScreenToWorldPoint, so 0.2
			// becomes 0.4.
			var pos = mapRenderer.ScreenToWorldPoint(cursorPos * 2.0f, 0f);
			// If several nodes are in range, the last one in the list wins, not the nearest.
			foreach (var node in nextSelectableNodes) if (WorldPos.Distance(node.Position, pos) < cursorSelectRange) HighlightedNode = node;
			// The end node is offered only when it is not the start node and no path is locked, so
			// the start can never be highlighted for removal and a locked path is never cut.
			if (HighlightedNode == null && !HasLockedPath && pathBuilder.NodeCount > 1 && WorldPos.Distance(pathBuilder.EndNode.Position, pos) < cursorSelectRange) HighlightedNode = pathBuilder.EndNode;
			// Acts only on the frame the interact input is performed, so holding it does not
			// repeat selections.
			if (HighlightedNode && Player.LocalInstance.InputComponent.InteractInput.performedThisFrame)
			{
				// Clicking the end node removes it only when removeNodesViaScreen is set;
				// otherwise only the rebuild below runs.
				if (HighlightedNode == pathBuilder.EndNode)
				{
					// Remove last node if the last one is the highlighted node
					if (removeNodesViaScreen)
					{
						pathBuilder.RemoveLastNode();
						PlaySound("event:/Shots/PathSelectorSelect");
					}
				}
				else
				{
					// Add node when pressing while hovering over another one
					pathBuilder.AddNode(HighlightedNode, true);
					PlaySound("event:/Shots/PathSelectorSelect");
				}
				// Rebuilt after every click so the choices follow the new end node.
				RebuildNextSelectableNodes();
			}
		}

		private void GatherAvailableNodes()
		{
			if (!initialNode)
			{
				if (Application.isPlaying) Debug.LogError("Initial node not set for MapPathSelector.", this);
				return;
			}
			// The path starts with only the start checkpoint, and that node is kept by back and
			// reset.
			pathBuilder = new NavPath(new PathNode[] { initialNode });
			// Discovery fills availableNodes and destinationCheckpoints, and the unique
			// connections are derived from those nodes.
			PathNetwork.Instance.DiscoverAvailablePathsFromCheckpoint(initialNode, availableNodes, destinationCheckpoints);
			uniqueConnections = PathConnection.GetUniqueConnections(availableNodes);
			RebuildNextSelectableNodes();
		}

		/// <summary>
		/// Draws in layers: connections, nodes, checkpoint icons, the highlight marker, then the
		/// overlays after the matrix reset.
		/// </summary>
		public void DrawPathNetwork(MapGraphicsCompositor compositor)
		{
			// Lines
			foreach (var connection in uniqueConnections)
			{
				// A line stands out when it joins the end node to the highlighted node.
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
			var color = compositor.renderSettings.checkpointIcon.defaultColor;
			// Start visualization
			if (initialNode != null) compositor.Icons.Draw(initialNode.Position.ToVector2(), 0, GetIconIndex(initialNode), color);
			// Destination visualizations
			if (destinationCheckpoints != null)
			{
				foreach (var destination in destinationCheckpoints) compositor.Icons.Draw(destination.Position.ToVector2(), 0, GetIconIndex(destination), color);
			}
			// Highlighted node
			if (HighlightedNode != null)
			{
				var pos = HighlightedNode.Position.ToVector2();
				if (HighlightedNode == pathBuilder.EndNode)
				{
					// Show removal X-mark for last node
					if (removeNodesViaScreen)
					{
						compositor.Color = compositor.renderSettings.activePathStyle.color.WithAlpha(1.0f);
						// The removal mark is a cross 100 units wide, drawn in the same
						// coordinates as node positions.
						compositor.Lines.Draw(pos + new Vector2(-50, -50), pos + new Vector2(50, 50), DashStyle.Solid);
						compositor.Lines.Draw(pos + new Vector2(-50, 50), pos + new Vector2(50, -50), DashStyle.Solid);
					}
				}
				else
				{
					// Draw special dot on top of selectable node
					compositor.Color = compositor.renderSettings.activePathStyle.color.WithAlpha(1.0f);
					compositor.Shapes.FillCircle(pos, 0, Size.Normalized(0.01f));
				}
			}
			// Reset graphics compositor
			compositor.Matrix = Matrix4x4.identity;
			// Locked text
			if (HasLockedPath)
			{
				compositor.Color = compositor.renderSettings.activePathStyle.color.WithAlpha(1.0f);
				compositor.TextMeshes.Write("Path Locked", Vector2.zero, Vector2.one * 0.7f, 0.0f, Vector2.zero, TextAnchor.MiddleCenter);
				compositor.Shapes.OutlineSquare(Vector2.zero, 0.0f, Size.Normalized(0.45f), DashStyle.Dotted);
			}
			// Cursor
			if (isInteracting)
			{
				compositor.Color = compositor.renderSettings.activePathStyle.color.WithAlpha(1.0f);
				compositor.Shapes.OutlineCircle(cursorPos, 0.0f, Size.Normalized(0.02f), DashStyle.Solid);
				compositor.Lines.Draw(cursorPos.WithY(-1), cursorPos.WithY(1), DashStyle.Dotted);
				compositor.Lines.Draw(cursorPos.WithX(-1), cursorPos.WithX(1), DashStyle.Dotted);
			}
		}

		/// <summary>
		/// Returns an index into compositor.Icons. Artifact checkpoints get their own icon; every
		/// other checkpoint type shares one.
		/// </summary>
		private int GetIconIndex(CheckpointNode cn)
		{
			if (cn.checkpointType == CheckpointNode.CheckpointType.Artifact)
				return 3;
			return 1;
		}

		#region Interaction

		/// <summary>
		/// Only hovering drives behaviour here; the interact press itself is read directly in
		/// HandleInteractions.
		/// </summary>
		bool IInteractionBase.enabled => enabled;
		Transform IInteractionBase.transform => transform;
		GameObject IInteractionBase.gameObject => gameObject;
		public void InteractStart(PlayerInteractEventArgs e) { }
		public InteractionType GetAvailableInteraction(CanInteractCheckEventArgs args) => InteractionType.Interact;
		public PlayerInteractionFlags HoldInteractionFlags => PlayerInteractionFlags.None;
		/// <summary>
		/// No hand placement is offered.
		/// </summary>
		public bool GetHandPlacement(out Vector3 position, out Quaternion rotation) { position = new Vector3(); rotation = new Quaternion(); return false; }
		public void BeginHover(PlayerInteractEventArgs e) => isHovering = true;
		public void EndHover(Player player) => isHovering = false;
		public string InteractionDescription => "Select";

		#endregion

		/// <summary>
		/// Nothing is written or read, so a built or locked path is not persisted.
		/// </summary>
		public void Save(DataContainer data) { }
		public void Load(DataContainer data) { }

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.blue;
			Gizmos.matrix = transform.localToWorldMatrix;
			// The rectangle has side screenSize in local space at screenCenterOffset, the same
			// area the cursor is clamped to.
			ExtraGizmos.DrawWireRectangle(screenCenterOffset, Vector3.forward, new Vector2(1, 1) * screenSize, false);
		}

		private void OnValidate()
		{
		}
	}
}
