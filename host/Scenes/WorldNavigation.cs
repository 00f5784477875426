using System.Collections.Generic;
using System.Linq;
using MiraRo.Graphics2D;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    /// <summary>
    /// The path network along -Z with its checkpoints (gates, sensors, signal lights), the weather map, the datacard
    /// spawner, and in the vehicle's interior the navigation unit, the map screen, its controls and the route selectors.
    /// </summary>
    public static partial class WorldNavigation
    {
        // The checkpoint the vehicle starts next to, the one a route leads to, and the artifact checkpoint aside.
        public const string StartCheckpoint = "Checkpoint A";
        public const string DestinationCheckpoint = "Checkpoint B";

        private static WorldMapRenderSettings renderSettings;

        /// <summary>
        /// The map render settings asset (styles, text grid atlas, text renderer prefab), as the project ships it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void RegisterAssets()
        {
            var atlas = ScriptableObject.CreateInstance<TextGridAtlas>();
            atlas.name = "Map Text Atlas";
            atlas.atlasTexture = new Texture2D(256, 128);
            atlas.atlasSize = new Vector2Int(16, 8);

            var textPrefab = Assets.CreatePrefab("Map Text Renderer");
            textPrefab.AddComponent<MeshFilter>();
            textPrefab.AddComponent<MeshRenderer>();
            var textMesh = textPrefab.AddComponent<TextMeshPro>();
            Add<TextRenderer>(textPrefab, ("textMesh", textMesh));

            renderSettings = ScriptableObject.CreateInstance<WorldMapRenderSettings>();
            renderSettings.name = "Map Render Settings";
            renderSettings.activePathStyle = new WorldMapRenderSettings.PathStyle { color = Color.green, dashStyleType = DashStyleType.Solid };
            renderSettings.inactivePathStyle = new WorldMapRenderSettings.PathStyle { color = Color.gray, dashStyleType = DashStyleType.Dotted };
            renderSettings.highlightedPathStyle = new WorldMapRenderSettings.PathStyle { color = Color.yellow, dashStyleType = DashStyleType.Solid, colorAnimation = WorldMapRenderSettings.PathStyle.Animation.Animated };
            renderSettings.vehicleIcon = new WorldMapRenderSettings.Icon { spriteIndex = 0 };
            renderSettings.checkpointIcon = new WorldMapRenderSettings.Icon { spriteIndex = 1 };
            renderSettings.resourceIcon = new WorldMapRenderSettings.Icon { spriteIndex = 2 };
            renderSettings.textGridAtlas = atlas;
            Set(renderSettings, "textRendererPrefab", textPrefab.GetComponent<TextRenderer>());
            Assets.Register("Map Render Settings", renderSettings);
        }

        public static void Build(Transform world, GameObject vehicle)
        {
            var nodes = BuildNetwork(world);
            BuildCheckpoint(world, StartCheckpoint, nodes[StartCheckpoint].transform.position);
            BuildCheckpoint(world, DestinationCheckpoint, nodes[DestinationCheckpoint].transform.position);

            var worldMap = Object("World Map", world, new Vector3(0, 0, -300));
            Add<WorldMap>(worldMap, ("mapSize", 1000f), ("weatherMapResolution", 32));

            BuildDatacardCreator(world, nodes);

            var interior = vehicle ? vehicle.transform.Find("Interior") : null;
            if (interior)
                BuildConsole(interior);
        }

        /// <summary>
        /// The network, gathered by PathNetwork from its children: start checkpoint A at z -100, a fork, destination
        /// checkpoint B at z -350, an artifact checkpoint C to the side, and D behind B (only a datacard reveals it).
        /// </summary>
        private static Dictionary<string, PathNode> BuildNetwork(Transform world)
        {
            var network = Object("Path Network", world);
            Add<PathNetwork>(network);
            var nodes = new Dictionary<string, PathNode>();

            PathNode Node<T>(string name, string id, Vector3 position) where T : PathNode
            {
                var node = Add<T>(Object($"{name} ({id})", network.transform, position), ("nodeId", id), ("useCustomName", true));
                nodes[name] = node;
                return node;
            }

            var a = Node<CheckpointNode>(StartCheckpoint, "CPA01", new Vector3(0, 0, -100));
            var n1 = Node<PathNode>("Node 1", "N0001", new Vector3(0, 0, -160));
            var n2 = Node<PathNode>("Node 2", "N0002", new Vector3(-60, 0, -250));
            var n3 = Node<PathNode>("Node 3", "N0003", new Vector3(60, 0, -250));
            var b = Node<CheckpointNode>(DestinationCheckpoint, "CPB01", new Vector3(0, 0, -350));
            var c = Node<CheckpointNode>("Checkpoint C", "CPC01", new Vector3(160, 0, -300));
            ((CheckpointNode)c).checkpointType = CheckpointNode.CheckpointType.Artifact;
            var n4 = Node<PathNode>("Node 4", "N0004", new Vector3(0, 0, -450));
            var d = Node<CheckpointNode>("Checkpoint D", "CPD01", new Vector3(0, 0, -550));

            a.Connect(n1);
            n1.Connect(n2);
            n1.Connect(n3);
            n2.Connect(b);
            n3.Connect(b);
            n3.Connect(c);
            b.Connect(n4);
            n4.Connect(d);
            return nodes;
        }

        /// <summary>
        /// A checkpoint facing +Z, 50 m long: the front gate on its -Z side, the back gate on its +Z side, a vehicle sensor
        /// outside each gate and one inside (guidance ends within 20 m of the node, so the gates stand farther out), and a signal light (stop and go lamps) on each side of each gate.
        /// </summary>
        private static Checkpoint BuildCheckpoint(Transform world, string name, Vector3 position)
        {
            var root = Object(name, world, position);

            Door Gate(string gateName, float z)
            {
                var go = Object(gateName, root.transform, new Vector3(0, 0, z));
                var controller = new AnimatorController { name = "Gate" };
                controller.AddParameter("open", AnimatorControllerParameterType.Bool);
                controller.AddParameter("speed", AnimatorControllerParameterType.Float);
                controller.AddLayer("Base Layer", 1f, "Closed");
                var animator = Add<Animator>(go, ("runtimeAnimatorController", controller));
                var emitter = Add<AudioEmitter>(go);
                return Add<Door>(go, ("controlMode", Door.ControlMode.Manual), ("animator", animator), ("soundEmitter", emitter),
                    ("soundType", DoorSoundType.CheckpointGate));
            }

            VehicleDetector Sensor(string sensorName, float z, float length)
            {
                var go = Object(sensorName, root.transform, new Vector3(0, 1, z));
                Add<BoxCollider>(go, ("size", new Vector3(8, 4, length)), ("isTrigger", true));
                return Add<VehicleDetector>(go);
            }

            Semaphore Signal(string signalName, float z)
            {
                var go = Object(signalName, root.transform, new Vector3(4, 3, z));
                var stop = Add<Lamp>(Object("Stop Light", go.transform));
                var light = Add<Light>(Object("Go Light", go.transform, new Vector3(0, -0.3f, 0)), ("type", LightType.Point), ("range", 5f));
                light.enabled = false;
                var go2 = Add<Lamp>(light.gameObject, ("lightSource", light));
                return Add<Semaphore>(go, ("mode", Semaphore.ControlMode.Manual), ("stopLight", stop), ("goLight", go2));
            }

            var frontGate = Gate("Front Gate", -25);
            var backGate = Gate("Back Gate", 25);
            return Add<Checkpoint>(root,
                ("frontGate", frontGate), ("backGate", backGate),
                ("frontGateExtSemaphore", Signal("Front Gate Signal Ext", -26)), ("frontGateIntSemaphore", Signal("Front Gate Signal Int", -24)),
                ("backGateExtSemaphore", Signal("Back Gate Signal Ext", 26)), ("backGateIntSemaphore", Signal("Back Gate Signal Int", 24)),
                ("frontEntranceSensor", Sensor("Front Entrance Sensor", -30, 10)),
                ("backEntranceSensor", Sensor("Back Entrance Sensor", 30, 10)),
                ("interiorSensor", Sensor("Interior Sensor", 0, 40)));
        }

        /// <summary>
        /// The spawner on a stand in the props area: one datacard telling of checkpoints B and D, with D as the source of
        /// the search (which stops at B).
        /// The datacard's item definition is the items' own, found by its type in the item registry.
        /// </summary>
        private static void BuildDatacardCreator(Transform world, Dictionary<string, PathNode> nodes)
        {
            var definition = ItemRegistry.Instance
                ? ItemRegistry.Enumerate(d => d && d.type == ItemType.Datacard).FirstOrDefault()
                : null;
            var stand = Object("Datacard Stand", world, new Vector3(5.5f, 0.4f, -7.5f));
            Add<BoxCollider>(stand, ("size", new Vector3(0.5f, 0.8f, 0.5f)));
            var go = Object("Datacard Creator", world, new Vector3(5.5f, 0.9f, -7.5f));
            Add<DatacardCreator>(go,
                ("sourceCheckpoint", (CheckpointNode)nodes["Checkpoint D"]),
                ("checkpointNodes", new List<CheckpointNode> { (CheckpointNode)nodes[DestinationCheckpoint], (CheckpointNode)nodes["Checkpoint D"] }),
                ("datacardItem", definition));
        }
    }
}
