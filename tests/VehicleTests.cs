using System;
using System.Linq;
using System.Reflection;
using FMODUnity;
using MiraRo.Host;
using MiraRo.Host.Scenes;
using MiraRo.Players;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace MiraRo.Tests
{
    /// <summary>
    /// The vehicle driven from its cockpit as a player does: standing at a control, aiming at it, holding E and moving
    /// the mouse (levers), pressing E (buttons).
    /// </summary>
    public class VehicleTests
    {
        internal static Vehicle Vehicle => Vehicle.Instance;
        internal static T Module<T>() where T : VehicleModule => Vehicle.GetModule<T>();

        internal static T Find<T>(string name) where T : Component =>
            Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID).Single(c => c.name == name);

        internal static GameHost Boot()
        {
            var host = TestHost.Boot("World");
            host.Run("wait 0.25");
            return host;
        }

        internal static void RunDevCommand(GameHost host, params string[] path)
        {
            host.Run("down RightShift");
            host.Run("press Tab");
            host.Run("up RightShift");
            foreach (var button in path)
                Assert.Equal("", host.Run("click " + button));
        }

        // Puts the player 0.6 m in front of the named control, looking level along the control's forward: the controls
        // sit at eye height, so the player aims at it.
        internal static void StandAt(GameHost host, string control)
        {
            var target = Find<Transform>(control);
            var forward = Vector3.ProjectOnPlane(target.forward, Vector3.up).normalized;
            Place(host, target.position - forward * WorldVehicle.ControlDistance - Vector3.up * (WorldVehicle.EyeHeight - 0.05f), forward);
            Assert.Equal(control, (Player.LocalInstance.GetModule<PlayerInteractionModule>().AvailableTarget as Component)?.name);
        }

        // Places the player's motor there with a level view along forward.
        internal static void Place(GameHost host, Vector3 position, Vector3 forward)
        {
            var player = (KCCPlayer)Player.LocalInstance;
            var motor = player.GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
            motor.SetPosition(position);
            motor.SetRotation(Quaternion.LookRotation(forward));
            player.MouseLookTransform.localEulerAngles = Vector3.zero;
            host.Run("wait 0.4");
        }

        // Holds E on the aimed control and moves the mouse by (dx, dy) each frame for the given frames.
        internal static void Drag(GameHost host, float dx, float dy, int frames)
        {
            host.Run("down E");
            host.Run("wait 0.05");
            for (int i = 0; i < frames; i++)
                host.Run(FormattableString.Invariant($"look {dx} {dy}"));
            host.Run("up E");
            host.Run("wait 0.1");
        }

        internal static void Press(GameHost host, string control)
        {
            StandAt(host, control);
            host.Run("press E");
        }

        // Three full pulls of the starter lever (it springs back after each), then the ignition button.
        internal static void CrankAndStart(GameHost host)
        {
            StandAt(host, "Starter Lever");
            for (int i = 0; i < 3; i++)
            {
                Drag(host, 0, 40, 36);
                host.Run("wait 0.3");
            }
            Press(host, "Ignition Button");
            // The start shakes the camera for a moment.
            host.Run("wait 1");
        }

        private static float Parameter(string path, string name) => FmodDevice.LastInstance(path).Parameters[name];

        // J34, J24, J25, J35, J18: the brake lever is pushed off, the gear lever stepped to drive, the starter cranked and
        // the ignition pressed; steering and throttle drive the vehicle off with the player riding inside (standing and
        // jumping); the brake stops it.
        [Fact]
        public void DriveOffFromTheCockpitWithThePlayerInside()
        {
            var host = Boot();
            var engine = Module<Engine>();
            var interior = Vehicle.Interior;

            StandAt(host, "Brake Lever");
            Drag(host, 0, -40, 40);
            Assert.Equal(0f, Vehicle.Inputs.Brake.ReadValue().Analog);
            Assert.False(Vehicle.ParkingBrakeSet);

            StandAt(host, "Gear Lever");
            Drag(host, 0, 50, 25);
            Assert.Equal(1, Vehicle.CurrentGear);

            CrankAndStart(host);
            Assert.True(engine.IgnitionState);
            Assert.Equal(Lamp.State.On, Find<Lamp>("Ignition Lamp").CurrentState);
            Assert.Contains(FmodDevice.OneShots, o => o.Path.StartsWith("event:/Shots/VHControlsButton"));
            // The engine's start unlocks and opens the cockpit door.
            Assert.True(Find<Door>("Cockpit Door").Open);

            StandAt(host, "Steering Lever");
            Drag(host, 40, 0, 6);
            float steering = Vehicle.Inputs.Steering.ReadValue().Analog;
            Assert.InRange(steering, 0.55f, 0.8f);
            // Grabbed again between its detents and not moved, it stays where it is.
            Drag(host, 0, 0, 6);
            Assert.Equal(steering, Vehicle.Inputs.Steering.ReadValue().Analog, 3);

            float fuel = Module<FuelStorage>().FuelAmount;
            float heading = Vehicle.Heading;
            Vector3 start = Vehicle.transform.position;
            StandAt(host, "Throttle Lever");
            Vector3 seat = interior.transform.InverseTransformPoint(Player.LocalInstance.transform.position);
            Drag(host, 0, 40, 40);
            host.Run("wait 2");

            Assert.InRange(Vehicle.ForwardVelocityKmH, 5f, 60f);
            Assert.True(Vector3.Distance(Vehicle.transform.position, start) > 4f);
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(heading, Vehicle.Heading)) > 5f);
            Assert.True(engine.RPM > 2000f);
            Assert.True(Module<FuelStorage>().FuelAmount < fuel);
            Assert.True(Parameter("event:/Loops/VHEngine", "RPM") > 0.2f);
            // The player rode along where they stood; a jump keeps the vehicle's velocity in the air, so they land inside.
            Assert.True(Vector3.Distance(seat, interior.transform.InverseTransformPoint(Player.LocalInstance.transform.position)) < 0.3f);
            var motor = Player.LocalInstance.GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
            host.Run("press Space");
            host.Run("wait 0.1");
            Assert.False(motor.GroundingStatus.FoundAnyGround);
            host.Run("wait 1");
            Assert.True(interior.IsInside(Player.LocalInstance.CenterPoint));
            Assert.True(motor.GroundingStatus.IsStableOnGround);

            Drag(host, 0, -40, 40);
            StandAt(host, "Brake Lever");
            Drag(host, 0, 40, 40);
            host.Run("wait 2");
            Assert.InRange(Vehicle.ForwardVelocityKmH, -1f, 1f);
            Assert.True(Vehicle.ParkingBrakeSet);
        }

        // J34, J38 (semaphore): the parking brake sets itself once the player has been out of the vehicle for more than 3 s with the brake
        // off (not before), and the throttle closes.
        [Fact]
        public void ParkingBrakeSetsItselfWhenThePlayerLeaves()
        {
            var host = Boot();
            // The semaphore shows stop while parked, go once the brake is off.
            Assert.Equal(Lamp.State.On, Find<Lamp>("Semaphore Stop Light").CurrentState);
            StandAt(host, "Brake Lever");
            Drag(host, 0, -40, 40);
            Assert.False(Vehicle.ParkingBrakeSet);
            Assert.Equal(Lamp.State.On, Find<Lamp>("Semaphore Go Light").CurrentState);
            Assert.Equal(Lamp.State.Off, Find<Lamp>("Semaphore Stop Light").CurrentState);

            Place(host, WorldPlayer.SpawnPoint, Vector3.forward);
            host.Run("wait 2");
            Assert.False(Vehicle.ParkingBrakeSet);
            host.Run("wait 1.5");
            Assert.True(Vehicle.ParkingBrakeSet);
            Assert.Equal(0f, Vehicle.Inputs.Throttle.ReadValue().Analog);
            Assert.Contains("[Warning] Forcing parking brake due to player absence", host.Log);
        }

        // J35: ignition below the required starter charge does nothing; once running, full throttle in neutral charges
        // the boost (the boost button then gives more torque) and builds pressure until the engine stops overstressed;
        // holding the cooling button brings the pressure down until the overstress clears.
        [Fact]
        public void EngineBoostsThenStopsOverpressuredAndCoolsDown()
        {
            var host = Boot();
            var engine = Module<Engine>();

            StandAt(host, "Starter Lever");
            Drag(host, 0, 40, 36);
            Assert.InRange(engine.StarterCharge, 0.5f, 3f);
            Press(host, "Ignition Button");
            Assert.False(engine.IgnitionState);

            CrankAndStart(host);
            Assert.True(engine.IgnitionState);
            Assert.Equal(1f, Find<Animator>("Engine").GetBool("engineIgnited") ? 1f : 0f);

            StandAt(host, "Throttle Lever");
            Drag(host, 0, 40, 40);
            host.Run("wait 1");
            Assert.True(engine.BoostReady);
            Assert.Equal(Lamp.State.Error, Find<Lamp>("Boost Lamp").CurrentState);
            Press(host, "Boost Button");
            Assert.True(engine.BoostActive);

            host.Run("wait 3");
            Assert.False(engine.IgnitionState);
            Assert.True(engine.IsOverstressed);
            Assert.Equal(Lamp.State.Error, Find<Lamp>("Overstress Lamp").CurrentState);
            Assert.False(engine.BoostActive);

            // Still overstressed: ignition is refused until the pressure is gone.
            CrankAndStart(host);
            Assert.False(engine.IgnitionState);
            StandAt(host, "Cooling Button");
            host.Run("hold E 4");
            Assert.False(engine.IsOverstressed);
            Assert.Equal(0f, engine.EnginePressure);
        }

        // J36: a fuel canister taken from the table and put into the fuel slot empties into the tank; a running engine
        // stalls when the tank runs dry; Max Fuel fills the tank.
        [Fact]
        public void RefuelFromACanisterStallOnEmptyAndMaxFuel()
        {
            var host = Boot();
            var fuel = Module<FuelStorage>();
            fuel.SetFuel(10);

            var canister = Object.FindObjectsByType<Prop>(FindObjectsSortMode.InstanceID).First(p => p.Item.definition.type == ItemType.Gasoline);
            float inCanister = canister.Item.properties.GetFloat("fuel");
            Assert.True(inCanister > 0);
            var standAt = canister.transform.position + new Vector3(0, 0, 0.7f);
            Place(host, new Vector3(standAt.x, 0, standAt.z), Vector3.back);
            var hands = Player.LocalInstance.GetModule<PlayerInteractionModule>();
            for (int i = 0; i < 40 && !ReferenceEquals(hands.AvailableTarget, canister); i++)
                host.Run("look 0 -20");
            host.Run("press E");
            Assert.Same(canister, hands.itemHandling.HeldProp);

            StandAt(host, "Fuel Slot");
            host.Run("press E");
            var slot = Find<ItemSlot>("Fuel Slot");
            Assert.Same(canister, slot.Prop);
            host.Run("wait 1");
            Assert.True(fuel.FuelAmount > 10.5f);
            Assert.True(canister.Item.properties.GetFloat("fuel") < inCanister);

            CrankAndStart(host);
            Assert.True(Module<Engine>().IgnitionState);
            fuel.SetFuel(0);
            slot.EjectProp();
            host.Run("wait 0.2");
            Assert.False(Module<Engine>().IgnitionState);
            Assert.False(Find<Animator>("Engine").GetBool("engineIgnited"));

            RunDevCommand(host, "Vehicle >", "Max Fuel");
            Assert.Equal(fuel.MaxFuelAmount, fuel.FuelAmount);
        }

        // J37: a hard hit (the vehicle backed into the barrier at 20 m/s) opens a hull fracture; the hull's durability
        // falls with it, and the interior's insulation with the durability; small hits do nothing.
        [Fact]
        public void AHardHitOpensAHullFracture()
        {
            var host = Boot();
            var hull = Module<Hull>();
            var interior = Vehicle.Interior;
            Assert.Equal(0, hull.ActiveFractureCount);
            Assert.Equal(50f, interior.HullInsulation);

            Vehicle.Rigidbody.linearVelocity = -Vehicle.transform.forward * 1f;
            host.Run("wait 0.5");
            Assert.Equal(0, hull.ActiveFractureCount);

            Vehicle.Inputs.Brake.WriteValue(0f);
            Vehicle.Rigidbody.linearVelocity = -Vehicle.transform.forward * 20f;
            host.Run("wait 1");
            Assert.Equal(1, hull.ActiveFractureCount);
            host.Run("wait 1");
            Assert.Equal(0.8f, hull.Durability, 3);
            Assert.Equal(0.8f, interior.HullDurability, 3);
            Assert.Equal(40f, interior.HullInsulation, 3);
            Assert.True(FmodDevice.LastInstance("event:/Shots/VHImpact").Parameters.ContainsKey("ImpactPower"));
        }

        // J38: with the engine running, the generator button starts the generator; the storage charges and its screen
        // shows the flow; the lights breaker cuts the cabin lamps off; the cables glow with flow.
        [Fact]
        public void GeneratorChargesTheStorageAndBreakersCutGrids()
        {
            var host = Boot();
            var storage = Module<PowerStorage>();
            var generator = Module<PowerGenerator>();
            var manager = Module<PowerManager>();
            storage.SetStoredPower(50);

            StandAt(host, "Light Switch");
            host.Run("press E");
            Assert.Equal(Lamp.State.On, Find<Lamp>("Cabin Lamp Front").CurrentState);
            host.Run("wait 1");
            Assert.True(storage.StoredPower < 50);
            Assert.True(manager.GetPowerConsumptionRate(PowerGridType.Lights) >= 2);

            CrankAndStart(host);
            Press(host, "Generator Button");
            Assert.True(generator.generatorIsActive);
            StandAt(host, "Throttle Lever");
            Drag(host, 0, 40, 40);
            host.Run("wait 1");
            Assert.True(generator.GeneratesEnergy);
            Assert.True(generator.GeneratedEnergy > 0);
            Assert.Equal(Lamp.State.On, Find<Lamp>("Generator Lamp").CurrentState);
            Assert.True(storage.IntakeRatePerSecond > 0);
            float charging = storage.StoredPower;
            host.Run("wait 1");
            Assert.True(storage.StoredPower > charging);
            Assert.Contains("POWER STORAGE", ScreenText(Find<PowerStorageScreen>("Power Storage Screen")));
            Assert.Contains("IN: ", ScreenText(Find<PowerStorageScreen>("Power Storage Screen")));
            Assert.Equal(1f, CableEmission("Generator Cable"));
            // The indicator panel's first light is the engine running.
            var block = new MaterialPropertyBlock();
            Find<MeshRenderer>("Indicator Panel").GetPropertyBlock(block);
            Assert.Equal(1f, block.GetVector("_InputStates0").x);

            Press(host, "Lights Breaker");
            host.Run("wait 0.5");
            Assert.False(manager.HasPower(PowerGridType.Lights));
            Assert.False(Find<Lamp>("Cabin Lamp Front").HasPower);
            Assert.Equal(Lamp.State.Dim, Find<Lamp>("Lights Breaker Lamp").CurrentState);
            Assert.Equal(0f, CableEmission("Lights Cable"));
        }

        internal static float CableEmission(string cable)
        {
            var block = new MaterialPropertyBlock();
            Find<MeshRenderer>(cable).GetPropertyBlock(block);
            return block.GetFloat("_EmissionMultiplier");
        }

        // The text a screen shows, read from its text layer's cells (glyph indexes into the layer's character set).
        internal static string ScreenText(Graphics2D.TextScreenRenderer screen)
        {
            var layer = screen.TextLayer;
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            var buffer = (Vector4[])typeof(Graphics2D.TextGridLayer).GetField("charBuffer", flags).GetValue(layer);
            var charset = (string)typeof(Graphics2D.TextGridLayer).GetField("charset", flags).GetValue(layer);
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < layer.characterCounts.x * layer.characterCounts.y; i++)
            {
                if (i > 0 && i % layer.characterCounts.x == 0) text.Append('\n');
                int glyph = (int)buffer[i].x;
                text.Append(glyph >= 0 && glyph < charset.Length ? charset[glyph] : '?');
            }
            return text.ToString();
        }

        // J39: the entrance opens and closes by hand with its sound; the locked cockpit door stays shut; the engine room
        // door follows its open/close buttons (their lamps show which); the powered roof hatch opens by its trigger
        // only while the master grid has power; Unlock Doors unlocks the cockpit door.
        [Fact]
        public void DoorsOpenByHandByButtonsAndWithPower()
        {
            var host = Boot();
            // Doors are silent in the first second after the level loads.
            host.Run("wait 1");
            var entrance = Find<Door>("Entrance Door");
            StandAt(host, "Entrance Door");
            host.Run("press E");
            Assert.True(entrance.Open);
            Assert.True(Find<Animator>("Entrance Door").GetBool("open"));
            Assert.True(FmodDevice.LastInstance("event:/Shots/VHInsideDoorOpen") != null);
            host.Run("press E");
            Assert.False(entrance.Open);

            var cockpit = Find<Door>("Cockpit Door");
            StandAt(host, "Cockpit Door");
            host.Run("press E");
            Assert.False(cockpit.Open);

            var engineRoom = Find<Door>("Engine Room Door");
            Press(host, "Engine Room Open");
            Assert.True(engineRoom.Open);
            Assert.Equal(Lamp.State.On, Find<Lamp>("Engine Room Open Lamp").CurrentState);
            Assert.Equal(Lamp.State.Off, Find<Lamp>("Engine Room Closed Lamp").CurrentState);
            Press(host, "Engine Room Close");
            Assert.False(engineRoom.Open);

            var hatch = Find<Door>("Roof Hatch");
            Module<PowerStorage>().SetStoredPower(0);
            host.Run("wait 0.3");
            Press(host, "Hatch Open");
            Assert.False(hatch.Open);
            Module<PowerStorage>().SetStoredPower(50);
            host.Run("wait 0.3");
            Press(host, "Hatch Open");
            Assert.True(hatch.Open);
            Press(host, "Hatch Close");
            Assert.False(hatch.Open);

            RunDevCommand(host, "Vehicle >", "Unlock Doors");
            Assert.False(cockpit.Locked);
        }

        // J40: the hand-cranked generator: cranked past its charge it blinks ready, the start button ignites it (its
        // shed door unlocks and opens, its light comes on, its sound runs) and a second press stops it.
        [Fact]
        public void HandCrankedGeneratorStartsAndOpensItsShed()
        {
            var host = Boot();
            var generator = Object.FindObjectsByType<GeneratorEngine>(FindObjectsSortMode.InstanceID).Single();
            var door = Find<Door>("Generator Shed Door");
            Press(host, "Generator Start");
            Assert.False(generator.IsIgnited);

            StandAt(host, "Generator Crank");
            Drag(host, 0, 40, 36);
            host.Run("wait 0.3");
            Drag(host, 0, 40, 36);
            Assert.True(generator.CanIgnite);
            Assert.Equal(Lamp.State.Blinking, Find<Lamp>("Generator Status Lamp").CurrentState);

            Press(host, "Generator Start");
            Assert.True(generator.IsIgnited);
            Assert.True(door.Open);
            Assert.False(door.Locked);
            Assert.Equal(Lamp.State.On, Find<Lamp>("Generator Shed Light").CurrentState);
            Assert.Equal(1f, Parameter("event:/Loops/HandGenerator", "IgnitionState"));

            host.Run("press E");
            Assert.False(generator.IsIgnited);
            Assert.False(door.Open);
            Assert.True(door.Locked);
        }

        // J41: a music disc put into the radio's slot joins its library; power plays it (while the decorations grid has
        // power), play/pause pauses it, the dial sets the volume, next restarts from the library; power loss stops it; a
        // scene reload releases it.
        [Fact]
        public void RadioPlaysAnInsertedDisc()
        {
            var host = Boot();
            var disc = Object.FindObjectsByType<Prop>(FindObjectsSortMode.InstanceID).First(p => p.Item.definition.type == ItemType.MusicDisc);
            string track = disc.Item.definition.musicEvent.Path;
            Find<ItemSlot>("Disc Slot").PlaceProp(disc);

            Press(host, "Radio Power");
            host.Run("wait 0.2");
            var music = FmodDevice.LastInstance(track);
            Assert.True(music.Playing);
            Assert.False(music.Paused);

            Press(host, "Radio Play");
            Assert.True(music.Paused);
            Press(host, "Radio Play");
            Assert.False(music.Paused);

            StandAt(host, "Radio Volume");
            Drag(host, 0, -40, 30);
            host.Run("wait 0.2");
            Assert.True(music.Volume < 0.2f);

            Module<PowerStorage>().SetStoredPower(0);
            host.Run("wait 0.3");
            Assert.True(music.Paused);

            // Reloading the scene destroys the radio, and its track goes with it.
            RunDevCommand(host, "Reload Scene");
            host.Run("wait 0.2");
            Assert.False(music.Valid);
        }

        // J42: the Airlock Toggle dev command swaps which of the airlock's doors is open.
        [Fact]
        public void AirlockToggleSwapsItsDoors()
        {
            var host = Boot();
            var outer = Find<Door>("Airlock Outer Door");
            var inner = Find<Door>("Airlock Inner Door");
            Assert.False(outer.open || inner.open);

            RunDevCommand(host, "Vehicle >", "Airlock Toggle");
            Assert.True(outer.open);
            Assert.False(inner.open);
            RunDevCommand(host, "Vehicle >", "Airlock Toggle");
            Assert.False(outer.open);
            Assert.True(inner.open);
        }
    }
}
