using System.Collections.Generic;
using MiraRo.Graphics2D;
using MiraRo.UI;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEssentials;
using UnityEssentials.Collections;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    /// <summary>
    /// The items of the world: the item definitions and their prop prefabs in the ItemRegistry asset, a table of loose
    /// props (x 3..6, z about -5), a pedestal with an item slot, and a resource spawn point with its map marker.
    /// Definitions are looked up by ID with ItemDefinition.Get: FuelCanister, Book, BlowTorch, Datacard, Food, MusicDisc,
    /// Scrap.
    /// </summary>
    public static class WorldItems
    {
        public const string FuelCanister = "FuelCanister";
        public const string Book = "Book";
        public const string BlowTorch = "BlowTorch";
        public const string Datacard = "Datacard";
        public const string Food = "Food";
        public const string MusicDisc = "MusicDisc";
        public const string Scrap = "Scrap";

        // Fuel a full canister holds (FuelStorage reads the "fuel" property).
        public const float CanisterFuel = 20f;

        // The table of loose props: its top at 0.8 m; the props lie along x at z = PropRowZ.
        public static readonly Vector3 TableCenter = new Vector3(4.5f, 0.4f, -5f);
        public const float TableTop = 0.8f;
        public const float PropRowZ = -4.8f;

        // The item slot, on a pedestal behind the table.
        public static readonly Vector3 SlotPosition = new Vector3(3.5f, 0.8f, -7.5f);
        // The scrap heap, its top as high as the table's, with the resource spawn point on it.
        public static readonly Vector3 ResourceSpawnPoint = new Vector3(24f, 0.85f, 6f);

        private static readonly Dictionary<string, ItemDefinition> definitions = new Dictionary<string, ItemDefinition>();

        /// <summary>
        /// The definitions, their prop prefabs and the registry, as the project's assets hold them.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Register()
        {
            definitions.Clear();
            var registry = ScriptableObject.CreateInstance<ItemRegistry>();

            var fuel = Definition(FuelCanister, "Fuel Canister", ItemType.Gasoline, 15, 12f);
            var fuelProperties = new Item.Properties();
            fuelProperties.SetFloat("fuel", CanisterFuel);
            fuel.defaultProperties = fuelProperties;
            Prefab(fuel, new Vector3(0.25f, 0.35f, 0.15f), 12f);

            var book = Definition(Book, "Book", ItemType.Decoration, 5, 0.5f);
            Prefab<MiraRo.Book>(book, new Vector3(0.2f, 0.05f, 0.28f), 0.5f, ("content", BookContent()));

            var torch = Definition(BlowTorch, "Blow Torch", ItemType.Tool, 40, 1.5f);
            torch.advancedAttributes.holdOrientation = ItemDefinition.PropHoldOrientation.Wielded;
            var torchPrefab = Prefab<MiraRo.BlowTorch>(torch, new Vector3(0.08f, 0.3f, 0.08f), 1.5f,
                ("repairRate", 0.1f),
                ("raycastSettings", new Players.PlayerInteractionModule.RaycastSettings { range = 1.5f, rangeDownwardsExtenstion = 0.5f }));
            var grip = Object("Grip", torchPrefab.transform, new Vector3(0, -0.1f, 0));
            Set(torchPrefab.GetComponent<MiraRo.BlowTorch>(), "handPlacement", grip.transform);
            var flame = Object("Flame", torchPrefab.transform, new Vector3(0, 0.15f, 0.05f));
            Set(torchPrefab.GetComponent<MiraRo.BlowTorch>(), "particles", flame.AddComponent<ParticleSystem>());

            Prefab(Definition(Datacard, "Datacard", ItemType.Datacard, 25, 0.05f), new Vector3(0.09f, 0.01f, 0.06f), 0.05f);

            // The food is eaten where it lies: its Food comes before the Prop, so aiming at it offers "Consume".
            Prefab<Prop>(Definition(Food, "Food", ItemType.Ressource, 3, 0.4f), new Vector3(0.1f, 0.12f, 0.1f), 0.4f, before: typeof(MiraRo.Food));

            var disc = Definition(MusicDisc, "Music Disc", ItemType.MusicDisc, 8, 0.1f);
            disc.musicEvent = FMODUnity.EventReference.Find("event:/Music/Disc");
            Prefab(disc, new Vector3(0.12f, 0.01f, 0.12f), 0.1f);

            Prefab(Definition(Scrap, "Scrap Metal", ItemType.Ressource, 2, 2f), new Vector3(0.3f, 0.1f, 0.2f), 2f);

            var fallback = Assets.CreatePrefab("Fallback Prop");
            BoxProp<Prop>(fallback, new Vector3(0.2f, 0.2f, 0.2f), 1f);

            Set(registry, "definitions", new List<ItemDefinition>(definitions.Values));
            Set(registry, "fallbackPropPrefab", fallback);
            Set(registry, "hoverGhostMaterial", new Material(Shader.Find("Hidden/GhostHover")) { name = "Ghost Hover" });
            Set(registry, "proximityGhostMaterial", new Material(Shader.Find("Hidden/GhostProximity")) { name = "Ghost Proximity" });
            var colors = new SerializedDictionary<ItemCategory, Color>();
            colors[ItemCategory.Ressource] = new Color(0.9f, 0.6f, 0.2f);
            colors[ItemCategory.Part] = new Color(0.3f, 0.7f, 1f);
            colors[ItemCategory.Tool] = new Color(1f, 0.3f, 0.3f);
            registry.categoryColors = colors;
            Assets.Register(nameof(ItemRegistry), registry);
        }

        /// <summary>
        /// The loose props on a table, the item slot on a pedestal and the resource spawn point.
        /// </summary>
        public static void Build(Transform world, GameObject vehicle)
        {
            var table = Object("Item Table", world, TableCenter);
            Add<BoxCollider>(table, ("size", new Vector3(3f, TableTop, 1f)));

            float x = 3.3f;
            foreach (var id in new[] { FuelCanister, Book, BlowTorch, Food, MusicDisc })
            {
                var prefab = definitions[id].PropPrefab;
                var prop = UnityEngine.Object.Instantiate(prefab, world);
                prop.name = prefab.name;
                float lift = -prop.GetComponent<Prop>().Bounds.min.y;
                prop.transform.position = new Vector3(x, TableTop + lift, PropRowZ);
                x += 0.6f;
            }

            var pedestal = Object("Item Pedestal", world, new Vector3(SlotPosition.x, SlotPosition.y / 2, SlotPosition.z));
            Add<BoxCollider>(pedestal, ("size", new Vector3(0.6f, SlotPosition.y, 0.6f)));
            var slot = Object("Item Slot", world, SlotPosition);
            Add<BoxCollider>(slot, ("isTrigger", true), ("size", new Vector3(0.6f, 0.4f, 0.6f)), ("center", new Vector3(0, 0.2f, 0)));
            Add<ItemSlot>(slot, ("rigidbodyPropInteraction", ItemHolder.PropInteractions.Trigger));

            var heap = Object("Scrap Heap", world, new Vector3(ResourceSpawnPoint.x, TableTop / 2, ResourceSpawnPoint.z));
            Add<BoxCollider>(heap, ("size", new Vector3(1f, TableTop, 1f)));
            var spawn = Object("Resource Spawn", world, ResourceSpawnPoint);
            Add<ResourceSpawnLocation>(spawn,
                ("itemPool", new[] { new ResourceSpawnLocation.WeightedItemDefinition { item = definitions[Scrap], weight = 1f } }),
                ("spawnMode", ResourceSpawnLocation.SpawnMode.Multiple),
                ("spawnAmount", new IntRange(2, 3)),
                ("spawnRadius", 0.3f),
                ("spawnOnStart", true));
            var marker = Add<MapMarker>(spawn);
            Set(marker, "marker", new WaypointMarkerSettings { type = MarkerType.Resource, label = "Scrap" });
        }

        private static ItemDefinition Definition(string id, string displayName, ItemType type, int cost, float weight)
        {
            var definition = ScriptableObject.CreateInstance<ItemDefinition>();
            definition.name = id;
            Set(definition, "displayName", displayName);
            definition.type = type;
            definition.cost = cost;
            definition.weight = weight;
            definitions[id] = definition;
            return definition;
        }

        private static GameObject Prefab(ItemDefinition definition, Vector3 size, float mass) => Prefab<Prop>(definition, size, mass);

        /// <summary>
        /// The definition's prop prefab, named as the definition: a box mesh and collider, a rigidbody and the prop
        /// (with its item), after the component given in before.
        /// </summary>
        private static GameObject Prefab<T>(ItemDefinition definition, Vector3 size, float mass, params (string, object)[] fields) where T : Prop =>
            Prefab<T>(definition, size, mass, null, fields);

        private static GameObject Prefab<T>(ItemDefinition definition, Vector3 size, float mass, System.Type before, params (string, object)[] fields) where T : Prop
        {
            var prefab = Assets.CreatePrefab(definition.name);
            if (before != null) prefab.AddComponent(before);
            var prop = BoxProp<T>(prefab, size, mass);
            Set(prop, "item", new Item(definition));
            foreach (var (field, value) in fields)
                Set(prop, field, value);
            Set(definition, "propPrefab", prefab);
            return prefab;
        }

        private static T BoxProp<T>(GameObject go, Vector3 size, float mass) where T : Prop
        {
            var mesh = new Mesh { name = go.name, bounds = new Bounds(Vector3.zero, size) };
            Add<MeshFilter>(go, ("sharedMesh", mesh));
            Add<MeshRenderer>(go);
            Add<BoxCollider>(go, ("size", size));
            Add<Rigidbody>(go, ("mass", mass));
            return Add<T>(go);
        }

        /// <summary>
        /// A book of three blank pages.
        /// </summary>
        private static BookContent BookContent()
        {
            var content = ScriptableObject.CreateInstance<BookContent>();
            content.name = "Logbook";
            content.pages = new Sprite[3];
            for (int i = 0; i < content.pages.Length; i++)
            {
                var texture = new Texture2D(600, 800) { name = $"Logbook Page {i + 1}" };
                content.pages[i] = Sprite.Create(texture, new Rect(0, 0, 600, 800), new Vector2(0.5f, 0.5f));
            }
            return content;
        }
    }
}
