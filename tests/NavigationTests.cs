using System.Linq;
using System.Reflection;
using System.Text;
using KinematicCharacterController;
using MiraRo.Graphics2D;
using MiraRo.Host;
using MiraRo.Players;
using UnityEngine;
using Xunit;

namespace MiraRo.Tests
{
    public class NavigationTests
    {
        // J43 + J44: the power button starts the unit; the map screen shows "Starting..." then the map (heading, no
        // route) once startup has filled over 5 s; switching the Navigation breaker off cuts the unit off; leaving the
        // scene frees the map's layers.
        [Fact]
        public void PowerButtonStartsTheNavUnitAndTheMapAndPowerLossStopsIt()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 1");
            var nav = Vehicle.Instance.GetModule<NavigationSystem>();
            var map = Find("Map Screen").GetComponent<WorldMapRenderer>();
            Assert.False(nav.NavigationIsActive);
            Assert.Equal("", MapText(map).Trim());

            Press(host, "Nav Power Button");
            Assert.True(nav.IsOperational);
            host.Run("wait 1");
            Assert.InRange(nav.StartupProgress, 0.15f, 0.3f);
            Assert.Contains("Starting...", MapText(map));
            Assert.Equal(Lamp.State.On, Find("Nav State Lamp").GetComponent<Lamp>().CurrentState);
            Assert.NotNull(FMODUnity.FmodDevice.LastInstance("event:/Vehicle/NavStartup"));
            host.Run("wait 4.5");
            Assert.Equal(1f, nav.StartupProgress);
            string text = MapText(map);
            Assert.DoesNotContain("Start", text);
            Assert.Contains("NO ROUTE SET", text);
            Assert.StartsWith("S", text); // the vehicle faces -Z

            Press(host, "Navigation Breaker");
            host.Run("wait 0.2");
            Assert.False(nav.HasPower);
            Assert.False(nav.NavigationIsActive);
            Assert.Equal(Lamp.State.Off, Find("Nav State Lamp").GetComponent<Lamp>().CurrentState);
            Assert.Equal("", MapText(map).Trim());
            Assert.NotNull(FMODUnity.FmodDevice.LastInstance("event:/Vehicle/NavShutdown"));
            // A map that keeps some layers while off tells that the unit is offline.
            MiraRo.Host.Scenes.SceneKit.Set(map, "visibleLayersWhenOff", WorldMapRenderer.MapLayers.Markers);
            host.Run("wait 0.1");
            Assert.Contains("Nav offline", MapText(map));
            Assert.DoesNotContain(host.Log, line => line.StartsWith("[Exception]") && !line.Contains("same key"));

            // Reloading the scene tears the map down: its layers' materials are destroyed and their buffers released.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            var compositor = (MapGraphicsCompositor)typeof(ScreenGraphicsRenderer).GetField("compositor", flags).GetValue(map);
            var layers = new GraphicsLayer[] { compositor.Shapes, compositor.Lines, compositor.Icons };
            var material = typeof(GraphicsLayer).GetField("material", flags);
            var buffers = layers.Select(l => l.GetType().GetField("buffer", flags).GetValue(l))
                .Select(b => (GraphicsBuffer)b.GetType().GetField("buffer", flags).GetValue(b)).ToArray();
            Assert.All(layers, l => Assert.True((Material)material.GetValue(l)));
            foreach (var command in new[] { "down RightShift", "press Tab", "up RightShift", "click Reload Scene", "wait 0.1" })
                host.Run(command);
            Assert.All(layers, l => Assert.False((Material)material.GetValue(l)));
            Assert.All(buffers, b => Assert.False(b.IsValid()));
        }

        // J45 (button planner) + J46: forward/left/forward/forward builds A > 1 > 3 > B, lock sets A as start (front gate
        // open, its inner light on) and B as destination (outer lights on); the sensors then work the gates as the
        // vehicle passes; guidance moves on node by node and clears at B, which locks both checkpoints again.
        [Fact]
        public void ButtonPlannerLocksARouteThatWorksTheGatesAndGuidanceClearsAtTheEnd()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 1");
            var nav = Vehicle.Instance.GetModule<NavigationSystem>();
            var a = Find("Checkpoint A").GetComponent<Checkpoint>();
            var b = Find("Checkpoint B").GetComponent<Checkpoint>();
            Assert.Equal(Checkpoint.State.Locked, a.CurrentState);

            foreach (var button in new[] { "Route Forward Button", "Route Right Button", "Route Forward Button", "Route Forward Button", "Route Lock In Button" })
                Press(host, button);
            Assert.True(nav.HasLockedPath);
            Assert.Equal(new[] { "CPA01", "N0001", "N0003", "CPB01" }, nav.LockedPath.Select(n => n.NodeId));
            Assert.Same(a, CheckpointNetwork.PathStartPoint);
            Assert.Same(b, CheckpointNetwork.PathDestinationPoint);
            Assert.Equal(Checkpoint.State.PathStart, a.CurrentState);
            Assert.Equal(Checkpoint.State.PathDestination, b.CurrentState);
            Assert.True(Gate(a, "Front Gate").Open);
            Assert.False(Gate(a, "Back Gate").Open);
            Assert.Equal(new[] { false, true, false, false }, Signals(a));
            Assert.Equal(new[] { true, false, true, false }, Signals(b));
            Assert.Contains("[Log] Checkpoint state set to PathStart for checkpoint Checkpoint A.", host.Log);

            // Guidance: the first target is node 1; near it, the target moves on to node 3.
            host.Run("wait 0.5");
            Assert.Equal("N0001", nav.NextPathTarget.NodeId);
            MoveVehicle(host, new Vector3(0, 0, -170));
            Assert.Equal("N0003", nav.NextPathTarget.NodeId);

            // Leaving A through its front sensor closes the gate behind the vehicle.
            MoveVehicle(host, a.transform.position + new Vector3(0, 0, -30));
            Assert.False(Gate(a, "Front Gate").Open);

            // At B the back sensor opens the back gate, the interior sensor shuts both, and the route is done.
            MoveVehicle(host, b.transform.position + new Vector3(0, 0, 30));
            Assert.True(Gate(b, "Back Gate").Open);
            Assert.True(nav.HasLockedPath);
            MoveVehicle(host, b.transform.position + new Vector3(0, 0, 15));
            Assert.False(Gate(b, "Back Gate").Open);
            Assert.False(Gate(b, "Front Gate").Open);
            Assert.False(nav.HasLockedPath);
            Assert.Null(nav.NextPathTarget);
            Assert.Equal(Checkpoint.State.Locked, b.CurrentState);
            Assert.Equal(new[] { false, false, false, false }, Signals(b));
        }

        // J44 (map controls): with the unit running, the terrain and orientation buttons toggle the map's modes (lamps
        // On, else blinking), the range lever steps the range (100/200/400 m); the weather layer gets the weather map.
        [Fact]
        public void MapControlsToggleTerrainAndOrientationAndStepTheRange()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 1");
            var map = Find("Map Screen").GetComponent<WorldMapRenderer>();
            Assert.Equal(200f, map.ActualRange);
            Press(host, "Nav Power Button");
            host.Run("wait 5.5");
            Assert.Equal(Lamp.State.Blinking, Find("Map Terrain Lamp").GetComponent<Lamp>().CurrentState);

            Press(host, "Map Terrain Button");
            Press(host, "Map Orientation Button");
            host.Run("wait 0.3");
            Assert.True(map.RenderTerrain);
            Assert.True(map.AlignRotation);
            Assert.Equal(180f, map.Rotation, 1);
            Assert.Equal(Lamp.State.On, Find("Map Terrain Lamp").GetComponent<Lamp>().CurrentState);
            Assert.Equal(Lamp.State.On, Find("Map Orientation Lamp").GetComponent<Lamp>().CurrentState);

            var lever = Find("Map Range Selector");
            var stand = lever.position - lever.forward * 0.6f;
            stand.y = Find("Navigation Console").position.y + 0.02f;
            Aim(host, lever.position, stand);
            host.Run("down E");
            host.Run("look 0 1500");
            host.Run("up E");
            host.Run("wait 0.1");
            Assert.Equal(2, (int)lever.GetComponent<SteppedLever>().ReadValue().Digital);
            Assert.Equal(400f, map.ActualRange);

            var compositor = (MapGraphicsCompositor)typeof(ScreenGraphicsRenderer)
                .GetField("compositor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map);
            Assert.Same(WorldMap.Instance.WeatherMap, compositor.WeatherLayer.weatherMap);
        }

        // J47: each low tick the weather map material takes the global zone's temperature and snow, and the local
        // zones (none here: one empty entry, as an empty array cannot be sent), and is blitted into the weather map.
        [Fact]
        public void WeatherMapTakesTheZonesOnEachLowTick()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 0.5");
            var material = (Material)typeof(WorldMap).GetField("weatherMapGenMaterial", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(WorldMap.Instance);
            var zone = EnvironmentZone.GetGlobalZone();
            Assert.Equal(zone.Temperature, material.GetFloat("_GlobalTemperature"));
            Assert.Equal(zone.SnowDensity, material.GetFloat("_GlobalStormIntensity"));
            Assert.Equal(EnvironmentZone.EnumerateLocalZones().Count() is var n && n > 0 ? n : 1, material.GetInt("_EnvironmentZoneCount"));

            host.Run("wait 5");
            Assert.Equal(zone.Temperature, material.GetFloat("_GlobalTemperature"), 1);
            Assert.Equal(32, WorldMap.Instance.WeatherMap.width);
        }

        // J32: the spawner's datacard carries checkpoints B and D with D as the source; carried to the nav unit's slot it
        // makes B, D and what lies between them (node 4; the search stops at B) known, with their connections.
        [Fact]
        public void DatacardFromTheSpawnerDiscoversItsCheckpointsInTheNavUnit()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 1");
            var nav = Vehicle.Instance.GetModule<NavigationSystem>();
            var b = (CheckpointNode)Find("Checkpoint B (CPB01)").GetComponent<PathNode>();
            var d = (CheckpointNode)Find("Checkpoint D (CPD01)").GetComponent<PathNode>();
            var card = Object.FindObjectsByType<Prop>(FindObjectsSortMode.None).Single(p => p.Item.properties.Has("availableCheckpoints"));
            Assert.Equal($"{b.Index},{d.Index}", card.Item.properties.GetString("availableCheckpoints"));
            Assert.Equal(d.Index, card.Item.properties.GetInt("sourceCheckpoint"));
            Assert.Empty(nav.DiscoveredNodes);

            Aim(host, card.transform.position, card.transform.position + new Vector3(-0.4f, -card.transform.position.y, 0));
            host.Run("press E");
            Assert.Same(card, Player.LocalInstance.GetModule<PlayerInteractionModule>().HeldProp);
            Press(host, "Datacard Slot");
            host.Run("wait 0.5");
            Assert.Same(card, Find("Datacard Slot").GetComponent<ItemSlot>().Prop);
            Assert.Equal(new[] { "CPB01", "CPD01", "N0004" }, nav.DiscoveredNodes.Select(n => n.NodeId).OrderBy(id => id));
            // Every connection of a known node counts, also those leading to nodes not yet known.
            Assert.Equal(new[] { "CPB01-N0002", "CPB01-N0003", "CPB01-N0004", "CPD01-N0004" },
                nav.DiscoveredConnections.Select(c => string.Join("-", new[] { c.a.NodeId, c.b.NodeId }.OrderBy(id => id))).OrderBy(id => id));
        }

        // J45 (interactive planner): aiming at a node on the map screen and pressing E adds it (start: A, the nearest
        // checkpoint); lock locks A > 1 > 2 > B into the unit (its end is then not removable), pressing lock again
        // unlocks and drops B (offering it again), back and reset take nodes off again; lamps and one-shots follow.
        [Fact]
        public void InteractiveMapPlannerAddsNodesByAimAndLocksTheRoute()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 0.5");
            Press(host, "Nav Power Button");
            host.Run("wait 5.5");
            var nav = Vehicle.Instance.GetModule<NavigationSystem>();
            var selector = Find("Map Screen").GetComponent<InteractiveMapPathSelector>();
            var map = Find("Map Screen").GetComponent<WorldMapRenderer>();
            var compositor = (MapGraphicsCompositor)typeof(ScreenGraphicsRenderer)
                .GetField("compositor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map);
            int shapes = compositor.Shapes.ShapeCount; // the network's nodes as the planner draws them
            Assert.True(shapes >= 5);
            Assert.Equal(Lamp.State.Off, Find("Route Lock Lamp").GetComponent<Lamp>().CurrentState);

            foreach (var id in new[] { "N0001", "N0002", "CPB01" })
            {
                AimAtMapNode(host, id);
                Assert.Equal(id, selector.HighlightedNode?.NodeId);
                host.Run("press E");
                host.Run("wait 2");
            }
            Assert.True(selector.CanLockPath);
            Assert.Equal(Lamp.State.Blinking, Find("Route Lock Lamp").GetComponent<Lamp>().CurrentState);
            Assert.Equal(3, FMODUnity.FmodDevice.OneShots.Count(s => s.Path == "event:/Shots/PathSelectorSelect"));

            Press(host, "Route Lock Button");
            Assert.Equal(new[] { "CPA01", "N0001", "N0002", "CPB01" }, nav.LockedPath.Select(n => n.NodeId));
            Assert.Same(selector.LockedPath, nav.LockedPath);
            Assert.Contains(FMODUnity.FmodDevice.OneShots, s => s.Path == "event:/Shots/PathSelectorSuccess");
            host.Run("wait 0.1");
            Assert.Equal(Lamp.State.On, Find("Route Lock Lamp").GetComponent<Lamp>().CurrentState);
            Assert.Equal(Lamp.State.Off, Find("Route Back Lamp").GetComponent<Lamp>().CurrentState);
            Assert.True(compositor.Shapes.ShapeCount > shapes); // the locked route's markers and the "Path Locked" frame
            // While locked, the route's end is not offered for removal: E on it leaves the unit's route whole.
            host.Run("wait 2");
            AimAtMapNode(host, "CPB01");
            Assert.Null(selector.HighlightedNode);
            host.Run("press E");
            Assert.Equal(4, nav.LockedPath.NodeCount);

            // A second lock press unlocks: the unit's route is cleared and the destination dropped from the plan.
            Press(host, "Route Lock Button");
            Assert.False(nav.HasLockedPath);
            Assert.False(selector.HasLockedPath);
            Assert.False(selector.CanLockPath);
            host.Run("wait 2");
            AimAtMapNode(host, "CPB01");
            Assert.Equal("CPB01", selector.HighlightedNode?.NodeId); // offered again at once
            Press(host, "Route Back Button");
            host.Run("wait 2");
            AimAtMapNode(host, "N0001");
            Assert.Equal("N0001", selector.HighlightedNode?.NodeId); // the end node again, offered for removal
            Press(host, "Route Reset Button");
            host.Run("wait 0.1");
            Assert.Equal(Lamp.State.Off, Find("Route Reset Lamp").GetComponent<Lamp>().CurrentState);
            Assert.DoesNotContain(host.Log, line => (line.StartsWith("[Exception]") || line.StartsWith("[Warning]")) && !line.Contains("same key"));
        }

        // Looks at the point of the map screen where the node is drawn (the screen maps -0.5..0.5 of its size onto
        // the map's range around its centre).
        private static void AimAtMapNode(GameHost host, string nodeId)
        {
            var screen = Find("Map Screen");
            var map = screen.GetComponent<WorldMapRenderer>();
            var node = Object.FindObjectsByType<PathNode>(FindObjectsSortMode.None).Single(n => n.NodeId == nodeId);
            var onScreen = map.ScreenToWorldMatrix.inverse.MultiplyPoint(node.transform.position) * 0.5f;
            var point = screen.TransformPoint(new Vector3(onScreen.x, onScreen.z, 0) * 0.5f);
            var stand = screen.position - screen.forward * 0.6f;
            stand.y = Find("Navigation Console").position.y + 0.02f;
            Aim(host, point, stand);
        }

        // Rules the route jobs rest on: the route search takes the first-found shortest way; a lock needs two nodes and a
        // checkpoint at the end unless forced (a forced lock makes its nodes known); a node not connected to the end
        // (also the second) is refused; the unit saves its route and known nodes as ids and loads them back.
        [Fact]
        public void RouteSearchLockRulesAndTheSavedRoute()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 0.2");
            var nav = Vehicle.Instance.GetModule<NavigationSystem>();
            PathNode Node(string id) => Object.FindObjectsByType<PathNode>(FindObjectsSortMode.None).Single(n => n.NodeId == id);

            var route = NavPath.Find(Node("CPA01"), Node("CPD01"));
            Assert.Equal(new[] { "CPA01", "N0001", "N0002", "CPB01", "N0004", "CPD01" }, route.Select(n => n.NodeId));
            Assert.Null(NavPath.Find(Node("CPA01"), Node("CPA01")));

            Assert.False(nav.LockInPath(null));
            Assert.False(nav.LockInPath(new NavPath(Node("CPA01"))));
            var open = new NavPath(Node("CPA01"), Node("N0001"));
            Assert.False(nav.LockInPath(open));
            Assert.Contains("[Warning] Could not lock path, path needs to end at a checkpoint.", host.Log);
            Assert.Empty(nav.DiscoveredNodes);
            Assert.True(nav.LockInPath(open, force: true));
            Assert.Equal(new[] { "CPA01", "N0001" }, nav.DiscoveredNodes.Select(n => n.NodeId));

            open.AddNode(Node("N0004"));
            Assert.Equal(2, open.NodeCount);
            Assert.Equal(1, new NavPath(Node("CPA01"), Node("N0004")).NodeCount);
            Assert.Contains("[Error] Attempted to add a disconnected path node to a path.", host.Log);

            // D has no checkpoint building, so a route to it cannot be locked; one to B can.
            Assert.False(nav.LockInPath(route));
            route = NavPath.Find(Node("CPA01"), Node("CPB01"));
            Assert.True(nav.LockInPath(route));
            var saved = new MiraRo.Serialization.DataContainer();
            nav.Save(saved);
            Assert.Equal("CPA01,N0001", saved.Get<string>("discoveredNodes"));
            nav.ClearLockedPath();
            Assert.Equal(Checkpoint.State.Locked, Find("Checkpoint A").GetComponent<Checkpoint>().CurrentState);
            nav.Load(saved);
            Assert.Equal(route.Select(n => n.NodeId), nav.LockedPath.Select(n => n.NodeId));
            Assert.Equal(Checkpoint.State.PathStart, Find("Checkpoint A").GetComponent<Checkpoint>().CurrentState);
        }

        // Startup survives a switch-off shorter than the 10 s grace period and is lost after a longer one.
        [Fact]
        public void StartupProgressSurvivesAShortSwitchOffOnly()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 0.5");
            var nav = Vehicle.Instance.GetModule<NavigationSystem>();
            Press(host, "Nav Power Button");
            host.Run("wait 3");
            Press(host, "Nav Power Button");
            float progress = nav.StartupProgress;
            Assert.InRange(progress, 0.55f, 0.7f);
            host.Run("wait 5");
            Assert.Equal(progress, nav.StartupProgress);
            Press(host, "Nav Power Button");
            host.Run("wait 1");
            Assert.True(nav.StartupProgress > progress + 0.15f);
            Press(host, "Nav Power Button");
            host.Run("wait 10.5");
            Assert.Equal(0f, nav.StartupProgress);
        }

        private static Door Gate(Checkpoint checkpoint, string name) =>
            checkpoint.GetComponentsInChildren<Door>().Single(d => d.name == name);

        // Front outer, front inner, back outer, back inner.
        private static bool[] Signals(Checkpoint checkpoint) =>
            new[] { "Front Gate Signal Ext", "Front Gate Signal Int", "Back Gate Signal Ext", "Back Gate Signal Int" }
                .Select(n => checkpoint.GetComponentsInChildren<Semaphore>().Single(s => s.name == n).State).ToArray();

        // Puts the vehicle (body and the interior riding with it) somewhere along the road and lets the low ticks run.
        private static void MoveVehicle(GameHost host, Vector3 position)
        {
            var vehicle = Vehicle.Instance;
            vehicle.Rigidbody.position = position;
            vehicle.transform.position = position;
            vehicle.Rigidbody.linearVelocity = Vector3.zero;
            host.Run("wait 0.5");
        }

        // The player stands 0.6 m in front of a panel part (panels face the room along their -Z), looks at it and
        // presses E.
        private static void Press(GameHost host, string part)
        {
            var target = Find(part);
            var stand = target.position - target.forward * 0.6f;
            stand.y = Find("Navigation Console").position.y + 0.02f;
            Aim(host, target.position, stand);
            host.Run("press E");
        }

        private static void Aim(GameHost host, Vector3 target, Vector3 stand)
        {
            var player = Player.LocalInstance;
            var motor = player.GetComponent<KinematicCharacterMotor>();
            // The player drifts on the vehicle's floor, so it is placed and turned anew just before the press.
            for (int i = 0; i < 3; i++)
            {
                motor.SetPosition(stand);
                motor.BaseVelocity = Vector3.zero;
                host.Run("wait 0.02");
                var look = Quaternion.LookRotation(target - player.Camera.transform.position).eulerAngles;
                motor.SetRotation(Quaternion.Euler(0, look.y, 0));
                player.MouseLookTransform.localEulerAngles = new Vector3(look.x, 0, 0);
                host.Run("wait 0.02");
            }
        }

        private static Transform Find(string name) =>
            Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Single(t => t.name == name);

        // What the map's text grid shows after the last frame, one line per row.
        private static string MapText(WorldMapRenderer map)
        {
            var compositor = (MapGraphicsCompositor)typeof(ScreenGraphicsRenderer)
                .GetField("compositor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map);
            var grid = compositor.TextGrid;
            var cells = (Vector4[])typeof(TextGridLayer).GetField("charBuffer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid);
            var charset = (string)typeof(TextGridLayer).GetField("charset", BindingFlags.Static | BindingFlags.NonPublic).GetRawConstantValue();
            var sb = new StringBuilder();
            for (int y = 0; y < grid.characterCounts.y; y++)
            {
                for (int x = 0; x < grid.characterCounts.x; x++)
                {
                    int index = (int)cells[y * grid.characterCounts.x + x].x;
                    sb.Append(index >= 0 && index < charset.Length ? charset[index] : '?');
                }
                sb.Append('\n');
            }
            return sb.ToString().TrimEnd();
        }
    }
}
