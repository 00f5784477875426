using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MiraRo.Graphics2D;
using MiraRo.Host;
using MiraRo.Host.Scenes;
using MiraRo.Players;
using MiraRo.UI;
using UnityEngine;
using Xunit;

namespace MiraRo.Tests
{
    public class ItemTests
    {
        private static KCCPlayer Player => Assert.IsType<KCCPlayer>(Players.Player.LocalInstance);
        private static PlayerInteractionModule Hands => Player.GetModule<PlayerInteractionModule>();

        private static T Find<T>(string name) where T : Component =>
            Object.FindObjectsByType<T>(FindObjectsSortMode.InstanceID).Single(c => c.name == name);

        // The world, once the intro has handed the controls to the player.
        private static GameHost Boot()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 0.25");
            return host;
        }

        private static int OneShots(string path) => FMODUnity.FmodDevice.OneShots.Count(o => o.Path == path);

        // Places the player (its motor) with a level view.
        private static void Place(GameHost host, Vector3 position, float yaw)
        {
            var motor = Player.GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
            motor.SetPosition(position);
            motor.SetRotation(Quaternion.Euler(0, yaw, 0));
            Player.MouseLookTransform.localEulerAngles = Vector3.zero;
            host.Run("wait 0.1");
        }

        // Places the player beside the target, facing it, and turns the view down onto it with the mouse (the aim
        // direction is tilted from the view, so it is corrected until it points at the target).
        private static void Aim(GameHost host, Vector3 standAt, Vector3 target)
        {
            Vector3 flat = new Vector3(target.x - standAt.x, 0, target.z - standAt.z);
            Place(host, standAt, Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg);
            float before = AimPitch();
            host.Run("look 0 -100");
            float perUnit = (AimPitch() - before) / 100f;
            for (int i = 0; i < 3; i++)
            {
                Vector3 eye = Player.AimDirectionTransform.position;
                float wanted = Mathf.Atan2(eye.y - target.y, new Vector3(target.x - eye.x, 0, target.z - eye.z).magnitude) * Mathf.Rad2Deg;
                host.Run(System.FormattableString.Invariant($"look 0 {-(wanted - AimPitch()) / perUnit}"));
            }
            host.Run("wait 0.1");
        }

        // Degrees below the horizon.
        private static float AimPitch() => -Mathf.Asin(Player.AimDirectionTransform.forward.y) * Mathf.Rad2Deg;

        // Stands in front of the item table, at the given prop, and picks it up with E.
        private static Prop PickUpFromTable(GameHost host, string name)
        {
            var prop = Find<Prop>(name);
            Aim(host, new Vector3(prop.transform.position.x, 0, WorldItems.PropRowZ + 0.85f), prop.transform.position);
            Assert.Same(prop, Hands.AvailableTarget);
            host.Run("press E");
            Assert.Same(prop, Hands.HeldProp);
            return prop;
        }

        // J20: E picks a loose prop up into the hold point; G drops it and it falls, and it is picked up from the ground; a tap of the right button throws with
        // the least force, holding it charges the throw, which goes farther.
        [Fact]
        public void CarryDropAndThrowProps()
        {
            var host = Boot();
            var canister = PickUpFromTable(host, WorldItems.FuelCanister);
            Assert.True(canister.IsHeld);
            Assert.Equal(1, OneShots("event:/Shots/PLPropGrab"));
            host.Run("hold S 1");
            Assert.True((canister.transform.position - Player.AimDirectionTransform.position).magnitude < 1f);

            host.Run("press G");
            Assert.False(canister.IsHeld);
            Assert.Null(Hands.HeldProp);
            Assert.Equal(1, OneShots("event:/Shots/PLPropDrop"));
            host.Run("wait 1.5");
            Assert.InRange(canister.transform.position.y, 0f, 0.3f);

            // From the ground it is picked up again, looking down at it from beside it.
            Vector3 lying = canister.transform.position;
            Aim(host, new Vector3(lying.x, 0, lying.z + 0.5f), lying);
            Assert.Same(canister, Hands.AvailableTarget);
            host.Run("press E");
            Assert.Same(canister, Hands.HeldProp);
            host.Run("press G");

            var torch = PickUpFromTable(host, WorldItems.BlowTorch);
            host.Run("look 0 200");
            Vector3 start = Player.transform.position;
            host.Run("press RightButton");
            Assert.False(torch.IsHeld);
            host.Run("wait 2");
            float tapped = Vector3.Distance(torch.transform.position, start);

            PickUpFromTable(host, WorldItems.Book);
            host.Run("look 0 200");
            start = Player.transform.position;
            host.Run("hold RightButton 0.6");
            host.Run("wait 2");
            float charged = Vector3.Distance(Find<Prop>(WorldItems.Book).transform.position, start);
            Assert.True(tapped > 1f, $"tap throw {tapped}");
            Assert.True(charged > tapped * 1.5f, $"tap throw {tapped}, charged throw {charged}");
        }

        // J21: aiming at food offers "Consume"; E eats it, which restores health, and the food is gone.
        [Fact]
        public void EatingFoodRestoresHealthAndUsesItUp()
        {
            var host = Boot();
            var food = Find<Food>(WorldItems.Food);
            Aim(host, new Vector3(food.transform.position.x, 0, WorldItems.PropRowZ + 0.85f), food.transform.position);
            var stats = Player.GetModule<PlayerStatsModule>();
            SceneKit.Set(stats, "health", 50f);
            Assert.Equal("Consume", ((IInteractive)Hands.AvailableTarget).InteractionDescription);
            host.Run("down E");
            host.Run("wait 0.1");
            Assert.InRange(stats.Health, 79f, 81f);
            Assert.False(food);
            Assert.Null(Hands.HeldProp);
            // E still held: the eaten food is no longer the interaction's target.
            Assert.Null(Hands.CurrentInteractingTarget);
            host.Run("up E");
        }

        // J29: near the slot (not farther) with a prop in hand a ghost shows where it will go; E places it (it settles into place,
        // the slot reports the change), E takes it back; a prop dropped onto the slot is placed by its trigger.
        [Fact]
        public void PutAPropIntoASlotAndTakeItBack()
        {
            var host = Boot();
            var slot = Find<ItemSlot>("Item Slot");
            var changes = new List<(Prop, Prop)>();
            slot.ContentChanged += (previous, current) => changes.Add((previous, current));
            var canister = PickUpFromTable(host, WorldItems.FuelCanister);
            Mesh mesh = canister.GetComponent<MeshFilter>().sharedMesh;
            Assert.DoesNotContain(OutlineRenderer.outlinedRenderers, o => o.mesh == mesh);

            Aim(host, WorldItems.SlotPosition + new Vector3(0, -WorldItems.SlotPosition.y, 0.85f), WorldItems.SlotPosition + Vector3.up * 0.2f);
            Assert.Same(slot, Hands.AvailableTarget);
            Vector3 ghost = OutlineRenderer.outlinedRenderers.Single(o => o.mesh == mesh).matrix.GetPosition();
            host.Run("press E");
            Assert.Same(canister, slot.Prop);
            Assert.Null(Hands.HeldProp);
            Assert.Same(slot.transform, canister.transform.parent);
            Assert.Equal((null, canister), changes.Single());
            float settled = canister.Bounds.extents.y;
            Assert.True(canister.transform.localPosition.y > settled + 0.02f);
            host.Run("wait 0.5");
            Assert.Equal(settled, canister.transform.localPosition.y, 3);
            Assert.True(Vector3.Distance(ghost, canister.transform.position) < 0.001f, $"ghost at {ghost}, placed at {canister.transform.position}");
            Assert.DoesNotContain(OutlineRenderer.outlinedRenderers, o => o.mesh == mesh);

            host.Run("press E");
            Assert.Same(canister, Hands.HeldProp);
            Assert.Null(slot.Prop);
            Assert.Equal((canister, null), changes.Last());

            // Dropped from the hold point above the slot, it falls into the slot's trigger.
            Place(host, WorldItems.SlotPosition + new Vector3(0.25f, -WorldItems.SlotPosition.y, 0.7f), 180);
            host.Run("look 0 -80");
            host.Run("press G");
            host.Run("wait 1");
            Assert.Same(canister, slot.Prop);
            Assert.Contains("[Log] Placing item from rigidbody interaction", host.Log);
            Assert.Equal(3, changes.Count);
        }

        // J30: using a held book opens it at its first page; scrolling down turns pages (not past the last), up turns
        // back; using it again closes it; dropping it closes it too. Each step plays its sound.
        [Fact]
        public void ReadABook()
        {
            var host = Boot();
            var book = PickUpFromTable(host, WorldItems.Book);
            var ui = UserInterface.Instance.BookUI;
            var pageImage = ui.transform.Find("Page").GetComponent<UnityEngine.UI.Image>();
            var content = (BookContent)typeof(Book).GetField("content", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(book);
            Assert.False(ui.IsOpen);

            // The press that picked the book up does not open it; a use after that does.
            host.Run("wait 0.2");
            host.Run("press LeftButton");
            Assert.True(ui.IsOpen);
            Assert.Equal(1f, ui.GetComponent<CanvasGroup>().alpha);
            Assert.Same(content.pages[0], pageImage.sprite);
            Assert.Equal(1, OneShots("event:/Shots/BookOpen"));
            Assert.Contains("Next page", host.Run("screen"));

            foreach (var _ in content.pages)
            {
                host.Run("scroll -1");
                host.Run("wait 0.1");
            }
            Assert.Same(content.pages[^1], pageImage.sprite);
            Assert.Equal(content.pages.Length - 1, OneShots("event:/Shots/BookPageFlip"));
            host.Run("scroll 1");
            host.Run("wait 0.1");
            Assert.Same(content.pages[^2], pageImage.sprite);

            host.Run("press LeftButton");
            Assert.False(ui.IsOpen);
            Assert.Equal(0f, ui.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(1, OneShots("event:/Shots/BookClose"));
            Assert.DoesNotContain("Next page", host.Run("screen"));

            host.Run("press LeftButton");
            Assert.True(ui.IsOpen);
            host.Run("press G");
            Assert.False(ui.IsOpen);
            Assert.False(book.IsHeld);
            Assert.Equal(2, OneShots("event:/Shots/BookClose"));
        }

        // J31: holding use with the blow torch aimed at a hull fracture (opened as a hard hit would) burns it closed;
        // the flame plays while it repairs and stops when the use is let go.
        [Fact]
        public void RepairAHullFractureWithTheBlowTorch()
        {
            var host = Boot();
            var hull = Object.FindObjectsByType<Hull>(FindObjectsSortMode.InstanceID).Single();
            var fracture = Object.FindObjectsByType<HullFracture>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID).Single(f => f.name == "Fracture 1");
            fracture.SetActive(true);
            Assert.Equal(1, hull.ActiveFractureCount);

            var torch = PickUpFromTable(host, WorldItems.BlowTorch);
            var flame = torch.GetComponentInChildren<ParticleSystem>();
            Vector3 at = fracture.transform.position, floor = fracture.transform.parent.parent.position;
            Vector3 inward = new Vector3(floor.x - at.x, 0, floor.z - at.z);
            inward = Vector3.Project(inward, fracture.transform.parent.parent.right).normalized;
            Aim(host, new Vector3(at.x, floor.y + WorldVehicle.FloorHeight, at.z) + inward * 0.8f, at);

            host.Run("down LeftButton");
            host.Run("wait 1");
            Assert.True(flame.isPlaying);
            Assert.True(fracture.gameObject.activeSelf);
            host.Run("wait 3");
            host.Run("up LeftButton");
            Assert.False(fracture.gameObject.activeSelf);
            Assert.Equal(0, hull.ActiveFractureCount);
            host.Run("wait 0.1");
            Assert.False(flame.isPlaying);
        }

        // J33: the spawn point puts its scrap on the heap at the start; the map marker stays on until the last piece is
        // taken.
        [Fact]
        public void ResourcesSpawnAndTheMarkerGoesOffWhenAllAreTaken()
        {
            var host = Boot();
            host.Run("wait 1");
            var marker = Find<MapMarker>("Resource Spawn");
            var scrap = Object.FindObjectsByType<Prop>(FindObjectsSortMode.InstanceID)
                .Where(p => p.Item.definition == ItemDefinition.Get(WorldItems.Scrap)).ToList();
            Assert.InRange(scrap.Count, 2, 3);
            Assert.All(scrap, p => Assert.True(Vector3.Distance(p.transform.position, WorldItems.ResourceSpawnPoint) < 0.6f));
            Assert.True(marker.enabled);

            // The highest piece first, from the side of the heap it lies nearest; each is thrown away once taken, and has landed
            // far off before the next is aimed at.
            while (scrap.Count > 0)
            {
                Assert.True(marker.enabled);
                var piece = scrap.OrderByDescending(p => p.transform.position.y).First();
                Vector3 at = piece.transform.position, off = at - WorldItems.ResourceSpawnPoint;
                Vector3 center = WorldItems.ResourceSpawnPoint;
                Vector3 standAt = Mathf.Abs(off.x) > Mathf.Abs(off.z)
                    ? new Vector3(center.x + Mathf.Sign(off.x) * 0.9f, 0, at.z)
                    : new Vector3(at.x, 0, center.z + Mathf.Sign(off.z) * 0.9f);
                Aim(host, standAt, at);
                host.Run("press E");
                Assert.True(scrap.Remove(Hands.HeldProp));
                host.Run("look 0 200");
                host.Run("hold RightButton 0.6");
                host.Run("wait 1");
            }
            Assert.False(marker.enabled);
        }

        // J28: definitions load by their ID, unknown IDs warn; an item starts from its definition's properties, and its
        // own values (quality kept within 0..1, strings, ints) are set and read back.
        [Fact]
        public void DefinitionsLoadByIdAndItemsCarryProperties()
        {
            var host = Boot();
            var canister = ItemDefinition.Get(WorldItems.FuelCanister);
            Assert.Equal(WorldItems.FuelCanister, canister.ID);
            Assert.Equal("Fuel Canister", canister.DisplayName);
            Assert.Equal(ItemCategory.Ressource, canister.Category);
            Assert.Same(canister, canister.PropPrefab.GetComponent<Prop>().Item.definition);
            Assert.Equal(ItemCategory.Tool, ItemDefinition.Get(WorldItems.BlowTorch).Category);
            Assert.Null(ItemDefinition.Get("Nothing"));
            Assert.Contains("[Warning] ItemDefinition with ID 'Nothing' not found.", host.Log);
            Assert.DoesNotContain(host.Log, l => l.Contains("ItemDefinition validation found"));

            var item = new Item(canister, 0.5f);
            Assert.Equal(WorldItems.CanisterFuel, item.properties.GetFloat("fuel"));
            Assert.Equal("Fuel Canister (50%)", item.ToString());
            item.Quality = 3f;
            Assert.Equal(1f, item.Quality);
            item.properties.SetString("availableCheckpoints", "3,7");
            item.properties.SetInt("sourceCheckpoint", 2);
            var clone = item.Clone();
            Assert.Equal("3,7", clone.properties.GetString("availableCheckpoints"));
            Assert.Equal(2, clone.properties.GetInt("sourceCheckpoint"));
            Assert.Equal(WorldItems.CanisterFuel, new Item(canister).properties.GetFloat("fuel"));
        }

        // A slot's restriction takes the category first, then the type, then the one item; a slot accepts no Debug item;
        // types whose number is a category's fall into it, the rest into Other.
        [Fact]
        public void SlotRestrictionsAndCategories()
        {
            Boot();
            ItemDefinition canister = ItemDefinition.Get(WorldItems.FuelCanister), book = ItemDefinition.Get(WorldItems.Book),
                torch = ItemDefinition.Get(WorldItems.BlowTorch), scrap = ItemDefinition.Get(WorldItems.Scrap);
            var byType = new ItemHolder.Restrictions { limitType = new UnityEssentials.NullableEnum<ItemType>(ItemType.Gasoline) };
            Assert.True(byType.IsAllowed(canister));
            Assert.False(byType.IsAllowed(book));
            var byCategory = new ItemHolder.Restrictions { limitCategory = new UnityEssentials.NullableEnum<ItemCategory>(ItemCategory.Tool), limitType = byType.limitType };
            Assert.True(byCategory.IsAllowed(torch));
            Assert.False(byCategory.IsAllowed(canister));
            Assert.True(new ItemHolder.Restrictions { limitItem = book }.IsAllowed(book));
            Assert.False(new ItemHolder.Restrictions { limitItem = book }.IsAllowed(scrap));

            Assert.Equal(ItemCategory.Ressource, ItemType.Gasoline.GetCategory());
            Assert.Equal(ItemCategory.Part, ItemType.Datacard.GetCategory());
            Assert.Equal(ItemCategory.Decoration, ItemType.Decoration.GetCategory());
            Assert.Equal(ItemCategory.Other, ItemType.MusicDisc.GetCategory());

            var slot = Find<ItemSlot>("Item Slot");
            Assert.True(slot.AcceptsItem(new Item(book)));
            var debug = ScriptableObject.CreateInstance<ItemDefinition>();
            debug.type = ItemType.Debug;
            Assert.False(slot.AcceptsItem(new Item(debug)));
        }

        // The registry keeps the first of two definitions with one name and skips an empty entry; its validation reports a
        // prefab without a Prop as an error and a prefab named unlike its definition as a warning, then counts them.
        [Fact]
        public void RegistryValidationReportsErrorsAndWarnings()
        {
            var host = Boot();
            ItemDefinition Definition(string name, GameObject prefab)
            {
                var d = ScriptableObject.CreateInstance<ItemDefinition>();
                d.name = name;
                SceneKit.Set(d, "propPrefab", prefab);
                return d;
            }
            var first = Definition("Good", ItemDefinition.Get(WorldItems.Scrap).PropPrefab);
            var noProp = Definition("NoProp", new GameObject("NoProp"));
            var misnamed = Definition("Misnamed", ItemDefinition.Get(WorldItems.Food).PropPrefab);
            var registry = ScriptableObject.CreateInstance<ItemRegistry>();
            SceneKit.Set(registry, "definitions", new List<ItemDefinition> { first, Definition("Good", null), null, noProp, misnamed });
            typeof(ItemRegistry).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(registry, new object[] { false });

            Assert.Same(first, ItemDefinition.Get("Good"));
            Assert.Contains("[Warning] Duplicate ItemDefinition found: Good, skipping.", host.Log);
            Assert.Contains("[Error] ItemDefinition 'NoProp' Prop Prefab does not have a Prop component.", host.Log);
            Assert.Contains(host.Log, l => l.StartsWith("[Error] ItemDefinition 'Misnamed' Prop Prefab has a different Item assigned"));
            Assert.Contains(host.Log, l => l.StartsWith("[Warning] ItemDefinition 'Misnamed' Prop Prefab name does not match"));
            Assert.Contains("[Log] ItemDefinition validation found 3 assets with errors and 2 assets with warnings.", host.Log);
        }
    }
}
