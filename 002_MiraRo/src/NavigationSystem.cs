/*
 * Tracks which path nodes and connections the vehicle has discovered, holds a locked route, and
 * works out the next node to steer toward. A datacard placed in the slot adds the checkpoint nodes
 * listed in its properties, plus the nodes reachable from a source checkpoint, and the connection
 * list is then rebuilt from the node list. TickUpdate advances startup progress while navigation
 * is on, counts a grace period down while it is off, and sets the state lamp. LowTickUpdate caches
 * the next target along the locked path. Power arrives through HasPower, whose setter turns
 * navigation off when power is cut. Save and Load store the route and the ids of discovered nodes
 * and connections as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiraRo.Graphics2D;
using MiraRo.Serialization;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEssentials;

namespace MiraRo {
    public class NavigationSystem : VehicleModule, IPowerConsumer, IPathNetworkDrawer, IVariableProvider {

        [Header("Value Provider")]
        [SerializeField] private Button navigationSystemButton;
        [SerializeField] private Lamp navigationStateLamp;
        /// <summary>
        /// Read into additionalSignalStrength on every tick while navigation is active.
        /// </summary>
        [SerializeField] private ValueProvider addSgnlStrgthCntrl;
        [SerializeField] private ItemSlot datacardSlot;
        
        [Header("References")]
        public MapPathSelector mapPathSelector;

        [Header("Path")]
        private NavPath lockedPath;
        public int lockedPathIndex = 0;
        
        [SerializeField] 
        [Persistent]
        private float additionalSignalStrength;

        [SerializeField]
        [Persistent]
        private bool navigationIsActive;

        [FormerlySerializedAs("energyConsumptionRate")]
        [Header("Power")] 
        [SerializeField] private bool hasPower;

        /// <summary>
        /// Counts up from zero in seconds while active. While inactive it is reset to zero once and
        /// then counts down, so -4 means the system has been off for about four seconds.
        /// </summary>
        [Persistent] private float activeTime = 0f;

        /// <summary>
        /// Every add site checks Contains first, so a node appears only once. The connection list
        /// is rebuilt from this list, or restored from a save.
        /// </summary>
        private List<PathNode> discoveredNodes = new();
        private List<PathConnection> discoveredConnections = new();

        #region Exposed Members

        
        [Header("Navigation properties")]
        [SerializeField] private float signalStrength = 100f;
        private float maxSignalStrength = 100f;

        [SerializeField] private int powerConsumptionRate = 1;
        [SerializeField, Suffix("s")] private float startupSequenceDuration = 5f;
        [SerializeField, Suffix("s")] private float restartGracePeriod = 10f;
        
        public NavPath LockedPath => lockedPath;
        public Checkpoint LockedCheckpoint { get; private set; }

        public bool HasLockedPath => lockedPath is { NodeCount: > 0 };
        public float SignalStrength => signalStrength;
        /// <summary>
        /// Example: a signal of 75 over the maximum of 100 gives 0.75.
        /// </summary>
        public float NormalizedSignalStrength => signalStrength / maxSignalStrength;
        public bool NavigationIsActive => navigationIsActive;
        public float StartupSequenceDuration => startupSequenceDuration;
        public float RestartGracePeriod => restartGracePeriod;
        public float ActiveTime => activeTime;
        [Persistent]
        public float StartupProgress { get; private set; } = 0f;

        public List<PathNode> DiscoveredNodes => discoveredNodes;
        public List<PathConnection> DiscoveredConnections => discoveredConnections;
        public PathNode NextPathTarget => nextPathTarget;
        #endregion
        
        /// Event is fired when a datacard was inserted
        public event Action DatacardInserted;

        public event Action<NavPath> LockedPathChanged;
        
        /// <summary>
        /// Needs both the switch state and the power flag that PowerManager writes each pre-tick.
        /// </summary>
        public bool IsOperational => navigationIsActive && HasPower;


        /// <summary>
        /// Button handler. Resetting activeTime makes both the startup count and the grace-period
        /// countdown start from zero.
        /// </summary>
        private void ToggleNavigationSystem() {
            navigationIsActive = !navigationIsActive;
            activeTime = 0f;
        }

        /// <summary>
        /// Also runs when the datacard is removed, with p null. In that case only the connection
        /// rebuild and the DatacardInserted event happen.
        /// </summary>
        private void OnDatacardInsert(Prop p) {
            // get additional checkpoint nodes from datacard's properties if it is applicable
            if (p != null && p.Item.definition.type == ItemType.Datacard && 
                p.Item.properties.Has("availableCheckpoints")) {
                
                // The property is a comma-separated list of integer indices: "3,7" yields 3 and 7.
                // int.Parse throws on any entry that is not numeric.
                int[] indices = p
                    .Item.properties.GetString("availableCheckpoints", null)
                    .Split(",").Select(s => int.Parse(s))
                    .ToArray();
                
                foreach (int i in indices) {
                    CheckpointNode requestedCheckpoint = CheckpointNode.Checkpoints[i];
                    // A null entry returns from the whole handler. The remaining indices, the
                    // source-checkpoint discovery, the connection rebuild and DatacardInserted are
                    // all skipped.
                    if (requestedCheckpoint == null) {
                        return;
                    }

                    if (!discoveredNodes.Contains(requestedCheckpoint)) {
                        discoveredNodes.Add(requestedCheckpoint);
                    }
                }

                // from these starting points we can then calculate the network
                if (p.Item.properties.Has("sourceCheckpoint")) {
                    int idx = p.Item.properties.GetInt("sourceCheckpoint");
                    CheckpointNode sourceCheckpoint = CheckpointNode.Checkpoints[idx];
                    List<PathNode> newlyDiscoveredNodes = new(); 
                    // The empty list is handed in to be filled with the reachable nodes, which
                    // DiscoverNodes then merges in.
                    PathNetwork.Instance.DiscoverAvailablePathsFromCheckpoint(sourceCheckpoint, newlyDiscoveredNodes);
                    DiscoverNodes(newlyDiscoveredNodes);
                }
            }


            // re-calculate the connections
            discoveredConnections = PathConnection.GetUniqueConnections(discoveredNodes);
            DatacardInserted?.Invoke();
            return;
        }
        
        /// <summary>
        /// Appends only nodes not already present and keeps their order. It leaves
        /// discoveredConnections untouched, so OnDatacardInsert rebuilds those afterwards.
        /// </summary>
        public void DiscoverNodes(IEnumerable<PathNode> nodes) {
            foreach (PathNode p in nodes) {
                if (!discoveredNodes.Contains(p)) {
                    discoveredNodes.Add(p);
                }
            }
        }

        /// <summary>
        /// Checks run in this order: null, fewer than two nodes, then a missing end checkpoint
        /// unless force is set. Each failure logs a warning and returns false. With force, every
        /// node of the path is also marked discovered and the connections are rebuilt, so the route
        /// can be drawn on the map.
        /// </summary>
        public bool LockInPath(NavPath path, bool force = false) {
            if (path == null) {
                Debug.LogWarning("Could not lock path, path is null.");
                return false;
            }
            
            if (path.NodeCount < 2) {
                Debug.LogWarning("Could not lock path, path needs to contain at least 2 nodes.");
                return false;
            }

            if (path.EndCheckpoint == null && !force) {
                Debug.LogWarning("Could not lock path, path needs to end at a checkpoint.");
                return false;
            }

            if (force) {
                foreach (PathNode node in path) {
                    if (!discoveredNodes.Contains(node)) {
                        discoveredNodes.Add(node);
                    }
                }
                discoveredConnections = PathConnection.GetUniqueConnections(discoveredNodes);
            }
            lockedPath = path;
            // Listeners are notified before CheckpointNetwork.LockPath runs.
            LockedPathChanged?.Invoke(lockedPath);
            
            CheckpointNetwork.LockPath(lockedPath);

            return true;
        }

        /// <summary>
        /// Fires LockedPathChanged with null so listeners can drop the route.
        /// </summary>
        public void ClearLockedPath() {
            lockedPath = null;
            LockedPathChanged?.Invoke(lockedPath);
        }
        
        /// <summary>
        /// For each segment from a node to its successor, finds the point on the segment closest to
        /// the position and keeps that segment's end node as the candidate. Once within 20 units of
        /// the candidate, the target moves on to the node after it; at the end node the path is
        /// cleared and null is returned. Example: on route A-B-C, 30 units from B gives B, and 15
        /// units from B gives C.
        /// </summary>
        private PathNode GetNextPathTarget(Vector3 transformPosition) {
            if (!HasLockedPath) {
                return null;
            }
            
            float closestDistance = float.PositiveInfinity;
            PathNode closestPathNode = null;
            
            foreach (PathNode node in lockedPath) {
                int nodeIndex = lockedPath.IndexOf(node);
                // The last node has no successor, so it adds no segment of its own.
                PathNode nextNode = (nodeIndex + 1 < lockedPath.NodeCount)
                    ? lockedPath[nodeIndex + 1]
                    : null;
                    
                if (nextNode != null) {
                    Vector3 pointOnSegment = GetClosestPointOnSegment(node, nextNode, transformPosition);
                    
                    // The comparison is strict, so on equal distances the earlier segment wins.
                    if (closestDistance > Vector3.Distance(pointOnSegment, transformPosition)) {
                        closestDistance = Vector3.Distance(pointOnSegment, transformPosition);
                        closestPathNode = nextNode;
                    }
                }
            }
            
            if (closestPathNode != null
                && Vector3.Distance(transformPosition, closestPathNode.transform.position) < 20f) {
                if (closestPathNode == lockedPath.EndNode) {
                    // Clears the route, which fires LockedPathChanged from inside LowTickUpdate.
                    ClearLockedPath();
                    closestPathNode = null;
                }
                else {
                    closestPathNode = lockedPath[lockedPath.IndexOf(closestPathNode) + 1];
                }
            }

            return closestPathNode;
        }
        
        /// <summary>
        /// Projects the target onto a→b and clamps the projection to the segment's length. Example:
        /// with a=(0,0,0) and b=(10,0,0), a target of (4,3,0) gives (4,0,0), and (-5,2,0) clamps to
        /// a. If a and b coincide, the direction is zero and the result is a.
        /// </summary>
        private static Vector3 GetClosestPointOnSegment(PathNode a, PathNode b, Vector3 target) {
            // get vector representing segment of path
            Vector3 abStep = (b.transform.position - a.transform.position);
            
            // magnitude of the vector representing segment of path 
            float stepMag = abStep.magnitude;

            // a unit vector of segment of path
            Vector3 forwardDir = abStep.normalized;

            // magnitude of the vector projected between a and the target
            float lineNormalDistance = 
                Mathf.Clamp(Vector3.Dot(target - a.transform.position, forwardDir), 0, stepMag);

            // offset from a along the segment
            Vector3 lateralStep = forwardDir * lineNormalDistance;
            
            return a.transform.position + lateralStep;
        }

        /// <summary>
        /// Quickstart skips the startup sequence. Turning the system off here does not clear
        /// StartupProgress; TickUpdate does that once the grace period runs out.
        /// </summary>
        public void SetSystemActive(bool active, bool quickstart = false) {
            navigationIsActive = active;
            activeTime = 0;

            if (navigationIsActive && quickstart) {
                StartupProgress = 1f;
            }
        }

        #region Implemented Methods

        protected override void OnEnable() {
            base.OnEnable();
            
            // Every handler added here is removed in OnDisable.
            navigationSystemButton.Pressed += ToggleNavigationSystem;
            datacardSlot.ContentChanged += OnDatacardSlotChanged;
        }

        protected override void OnDisable() {
            base.OnDisable();
            
            navigationSystemButton.Pressed -= ToggleNavigationSystem;
            datacardSlot.ContentChanged -= OnDatacardSlotChanged;
        }

        /// <summary>
        /// Ignores the previous prop, so both insert and removal go through OnDatacardInsert.
        /// </summary>
        private void OnDatacardSlotChanged(Prop prevP, Prop p) => OnDatacardInsert(p);

        protected override void Start() {
            base.Start();
        }

        /// <summary>
        /// Startup advances by TickDelta divided by startupSequenceDuration: with 5 s and a 0.1 s
        /// tick that is 0.02 per tick, so full after 50 ticks. When the system is off for longer
        /// than restartGracePeriod, progress drops to 0. A restart within that time keeps the
        /// progress it had.
        /// </summary>
        protected override void TickUpdate() {
            PowerManager pm = Vehicle.GetModule<PowerManager>();
            
            float environmentalSignal = World.GetReducedSignal(Vehicle.transform.position);
            
            // process signal
            if (navigationIsActive) {
                activeTime += TickSystem.TickDelta;
                additionalSignalStrength = (float)addSgnlStrgthCntrl.ReadValue();

                // process startup inertia
                StartupProgress = Mathf.Clamp01(StartupProgress
                                                + TickSystem.TickDelta / startupSequenceDuration);
            }
            else {
                // process deactivation grace period
                if (activeTime > 0) {
                    activeTime = 0;
                }

                activeTime -= TickSystem.TickDelta;

                if (StartupProgress > 0 && activeTime < -restartGracePeriod) {
                    StartupProgress = 0;
                }
            }
            
            // update navigation state lamp
            if (navigationStateLamp) {
                // The lamp is On when the system is operational, Dim when it has power but is
                // switched off, and Off without power.
                if (IsOperational) {
                    navigationStateLamp.SetState(Lamp.State.On);
                } else {
                    navigationStateLamp.SetState(HasPower
                        ? Lamp.State.Dim 
                        : Lamp.State.Off);
                }
            }
        }

        /// <summary>
        /// Recomputed only in LowTickUpdate, so NextPathTarget can lag behind the vehicle's motion.
        /// </summary>
        private PathNode nextPathTarget = null;
        protected override void LowTickUpdate() {
            base.LowTickUpdate();

            nextPathTarget = GetNextPathTarget(Vehicle.transform.position);
        }

        /// <summary>
        /// Nodes are saved as comma-joined NodeIds, for example "n1,n2", and connections as "a-b"
        /// pairs, for example "n1-n2". The route is written only when one is locked.
        /// </summary>
        public override void Save(DataContainer data) {
            if (lockedPath != null) {
                data.Add("lockedPath", lockedPath.Serialize());
            }
            
            data.Add("discoveredNodes", string.Join(",", discoveredNodes.Select(n => n.NodeId).ToArray()));
            data.Add("discoveredConnections", string.Join(",", discoveredConnections.Select(c => $"{c.a.NodeId}-{c.b.NodeId}")));
        }

        /// <summary>
        /// Merges into the current lists rather than replacing them. Ids that PathNode.Find cannot
        /// resolve are dropped, as are connection entries that do not split into exactly two ids.
        /// </summary>
        public override void Load(DataContainer data) {
            if (data.TryGetContainer("lockedPath", out DataContainer container)) {
                lockedPath = NavPath.Deserialize(container);
                LockedPathChanged?.Invoke(lockedPath);
            }
            if (data.TryGet("discoveredNodes", out string nodeIds)) {
                foreach (string id in nodeIds.Split(",", StringSplitOptions.RemoveEmptyEntries)) {
                    if (PathNode.Find(id) is { } node) {
                        if (!discoveredNodes.Contains(node)) {
                            discoveredNodes.Add(node);
                        }
                    }
                }
            }

            if (data.TryGet("discoveredConnections", out string connectionIds)) {
                foreach (string serializedConnection in
                         connectionIds.Split(",", StringSplitOptions.RemoveEmptyEntries)) {
                    string[] connectionNodeIds = serializedConnection.Split("-");

                    if (connectionNodeIds.Length == 2) {
                        if (PathNode.Find(connectionNodeIds[0]) is { } A
                            && PathNode.Find(connectionNodeIds[1]) is { } B) {
                            
                            PathConnection connection = new PathConnection(A, B);
                            
                            // Contains keeps a connection already present, for example from a
                            // datacard, from being added twice.
                            if (!discoveredConnections.Contains(connection)) {
                                discoveredConnections.Add(connection);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Power Consumer

        public bool HasPower {
            get => hasPower;
            // Cutting power also switches navigation off and writes false back to the button.
            // Restoring power does not switch it back on.
            set {
                hasPower = value;
                
                if (!value) {
                    navigationIsActive = false;
                    navigationSystemButton.WriteValue(false);
                }
            }
        }

        #endregion

        
        /// <summary>
        /// Reports the rate whenever navigation is switched on, whether or not it currently has
        /// power. PowerManager uses this to decide whether the grid can feed it.
        /// </summary>
        public void GetConsumption(out int powerUnits, out PowerGridType gridType) {
            powerUnits = navigationIsActive ? powerConsumptionRate : 0;
            gridType = PowerGridType.Navigation;
        }

        /// <summary>
        /// Draws the discovered nodes, then the connections, highlighting those on the locked
        /// route. With no route, it draws a small cross at the origin under an identity matrix and
        /// writes "NO ROUTE SET" in the active path colour.
        /// </summary>
        public void DrawPathNetwork(MapGraphicsCompositor compositor) {
            foreach (PathNode pathNode in discoveredNodes) {
                bool pathNodeIncludedInLockedPath = lockedPath?.ContainsNode(pathNode) ?? false;
                
                compositor.WaypointMarker(
                    pathNode.Position.ToVector2(), 
                    false, isHighlighted: pathNodeIncludedInLockedPath);
            }

            foreach (PathConnection pathConnection in discoveredConnections) {
                bool pathConnectionIncludedInLockedPath = lockedPath?.ContainsConnection(pathConnection) ?? false;
                
                compositor.WaypointPath(
                    pathConnection, 
                    false, isHighlighted: pathConnectionIncludedInLockedPath);
            }
            
            if (lockedPath == null) {
                compositor.Color = compositor.renderSettings.activePathStyle.color;
                compositor.Matrix = Matrix4x4.identity;
                compositor.Lines.Draw(new Vector2(-0.15f, -0.15f), new Vector2(0.15f, 0.15f));
                compositor.Lines.Draw(new Vector2(-0.15f, 0.15f), new Vector2(0.15f, -0.15f));
                compositor.TextGrid.SetCursorTo(TextAnchor.UpperCenter);
                compositor.TextGrid.WriteCentered("NO ROUTE SET", compositor.Color);
            }
        }

        /// <summary>
        /// Any index other than 0 or 1 leaves both value and id unchanged.
        /// </summary>
        public void GetExposedVariable(int index, ref ControlValue value, ref string id) {
            switch (index) {
                case 0:
                    id = "Durability";
                    value = Durability;
                    break;
                
                case 1:
                    id = "NormalizedSignalStrength";
                    value = NormalizedSignalStrength;
                    break;
                
            }
        }
    }
}
