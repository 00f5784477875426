using FMODUnity;
using EldaRen;
using MiraRo.Graphics2D;
using MiraRo.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEssentials;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    public static partial class WorldVehicle
    {
        /// <summary>
        /// What the interior hands on to the parts built after the modules.
        /// </summary>
        public sealed class Parts
        {
            public Door CockpitDoor, EngineRoomDoor;
        }

        // Controls sit on panels at eye height (1.6 m over the floor), so that a player standing 0.6 m in front of one,
        // looking level along the panel's forward, aims at it.
        public const float EyeHeight = 1.6f;
        public const float ControlDistance = 0.6f;
        private const float PanelHeight = FloorHeight + EyeHeight;

        // Interior layout (local to the interior; +Z is the vehicle's front):
        //   dashboard   at z = 2.2, facing +Z: driving and engine controls, lamps above, gauges above those;
        //   power panel on the right wall (x = 1.1), facing +X, z -1.9..0.8 (panel x runs to -z): generator, breakers,
        //               radiator, engine room and hatch buttons, power screens above;
        //   radio       on the left wall (x = -1.1), facing -X, z -1.6..-0.5 (panel x runs to +z), the fuel slot at z = -0.1;
        //   doors       entrance (back doorway), cockpit (z = 1, right), engine room and airlock (z -2.2..-2.5);
        //   free        the left wall's front half (z 0.2..2.0) for the navigation unit, the map and the datacard slot.
        private static Parts BuildModules(Transform interior, Vehicle vehicle)
        {
            var parts = new Parts();
            var modules = Object("Modules", interior);

            var dash = Panel("Dashboard", interior, new Vector3(0, PanelHeight, 2.2f), 0);
            var power = Panel("Power Panel", interior, new Vector3(1.1f, PanelHeight, 0), 90);
            var radio = Panel("Radio Panel", interior, new Vector3(-1.1f, PanelHeight, 0), -90);

            // Driving controls: brake (starts pulled: parked), throttle, steering (0.5 straight), gear (R/N/D, starts at N).
            var brake = MakeLever("Brake Lever", dash, -0.72f, AxisDirection.Positive_Y, 1f, detents: 2);
            var throttleGroup = Object("Throttle", dash);
            var throttle = MakeLever("Throttle Lever", throttleGroup.transform, -0.56f, AxisDirection.Positive_Y, 0f);
            var steering = MakeLever("Steering Lever", dash, -0.4f, AxisDirection.Positive_X, 0.5f, detents: 3);
            var gear = MakeSteppedLever("Gear Lever", dash, -0.24f, 3, 1);
            Add<VehicleInputs>(Object("Vehicle Inputs", modules.transform),
                ("brake", brake), ("throttle", throttle), ("steering", steering), ("gearShifter", gear));

            // Engine: the starter lever springs back after each pull; ignition, boost and cooling buttons; their lamps.
            var starter = MakeLever("Starter Lever", dash, -0.08f, AxisDirection.Positive_Y, 0f);
            Set(starter, "spring", NewSpring(0f));
            var ignition = MakeButton("Ignition Button", dash, 0.08f);
            var boost = MakeButton("Boost Button", dash, 0.24f);
            var cooling = MakeButton("Cooling Button", dash, 0.4f);
            var engineGo = Object("Engine", modules.transform);
            var engine = Add<Engine>(engineGo,
                ("starterLever", starter), ("starterIncreaseRate", 3f), ("engineIgnition", ignition), ("engineCoolingControl", cooling),
                ("ignitionStateLamp", MakeLamp("Ignition Lamp", dash, 0.08f)),
                ("overstressedStateLamp", MakeLamp("Overstress Lamp", dash, 0.4f)),
                ("animator", Add<Animator>(engineGo, ("runtimeAnimatorController", Controller("Engine", ("engineIgnited", AnimatorControllerParameterType.Bool))))),
                ("rpmSeekerSpeed", 4000f), ("rpmTorqueCurve", new AnimationCurve(new Keyframe(0, 0.6f), new Keyframe(0.5f, 1f), new Keyframe(1, 0.8f))),
                ("fuelConsumptionCurve", AnimationCurve.Linear(0, 0.05f, 1, 0.5f)),
                ("pressureBuildUpRate", 30f),
                ("boostButton", boost), ("boostStateIndicator", MakeLamp("Boost Lamp", dash, 0.24f)), ("boostActivationThreshold", 0.5f), ("boostBuildUpSpeed", 0.5f));
            var engineSound = Add<AudioEmitter>(engineGo, ("eventReference", EventReference.Find("event:/Loops/VHEngine")));
            var chargerSound = Add<AudioEmitter>(Object("Starter Charger", engineGo.transform), ("eventReference", EventReference.Find("event:/Loops/VHEngineStarter")));
            Add<EngineSounds>(engineGo, ("engine", new ObjectReference<IEngine>(engine)), ("emitter", engineSound), ("chargerEmitter", chargerSound));

            // Autopilot: engages toward the navigation's next path target.
            Add<Autopilot>(Object("Autopilot", modules.transform), ("engageControl", MakeButton("Autopilot Button", dash, 0.56f)),
                ("stateLamp", MakeLamp("Autopilot Lamp", dash, 0.56f)));

            // Cabin lights: a switch that the lamps follow while the lights grid has power.
            var lightSwitch = MakeSwitch("Light Switch", dash, 0.72f);
            var lights = Object("Cabin Lights", interior, new Vector3(0, FloorHeight + 2.2f, 0));
            MakeLamp("Cabin Lamp Front", lights.transform, new Vector3(0, 0, 1.2f), 1);
            MakeLamp("Cabin Lamp Back", lights.transform, new Vector3(0, 0, -1.2f), 1);
            Add<LightSwitch>(lights, ("control", lightSwitch), ("lightsStateLamp", MakeLamp("Lights Lamp", dash, 0.72f)),
                ("getLampsFromChildren", true), ("soundLoopEmitter", Emitter(lights, "event:/Loops/VHLightsHum")));

            Add<FuelStorage>(Object("Fuel Storage", modules.transform), ("inputSlot", MakeSlot("Fuel Slot", radio, -0.1f, ItemType.Gasoline)));
            Add<Hull>(Object("Hull", modules.transform));
            BuildFractures(interior);

            // Power: storage, manager with a breaker, lamp and consumption read-out per grid, generator.
            var storage = Add<PowerStorage>(Object("Power Storage", modules.transform));
            Add<PowerManager>(Object("Power Manager", modules.transform),
                ("master", Grid(power, "Master", 1.4f)), ("lights", Grid(power, "Lights", 1.2f)),
                ("navigation", Grid(power, "Navigation", 1.0f)), ("heating", Grid(power, "Heating", 0.8f)),
                ("decorations", Grid(power, "Decorations", 0.6f)));
            var generatorGo = Object("Power Generator", modules.transform);
            var generatorMesh = Add<MeshRenderer>(generatorGo);
            Add<PowerGenerator>(generatorGo, ("generatorIgnition", MakeButton("Generator Button", power, 1.6f)),
                ("generatorStateLamp", MakeLamp("Generator Lamp", power, 1.6f)), ("meshRenderer", generatorMesh),
                ("animator", Add<Animator>(generatorGo, ("runtimeAnimatorController", Controller("Generator", ("GeneratesEnergy", AnimatorControllerParameterType.Bool))))),
                ("soundEmitter", Emitter(generatorGo, "event:/Loops/VHPowerGenerator")));

            // Radiator: a power switch and a stage selector; it heats the interior while the heating grid has power.
            Add<Radiator>(Object("Radiator", modules.transform), ("powerSwitch", MakeButton("Radiator Switch", power, 0.3f)),
                ("stageSelector", MakeSteppedLever("Radiator Stage", power, 0.1f, 3, 0)), ("stateLamp", MakeLamp("Radiator Lamp", power, 0.3f)));

            // Radio: power, play/pause, previous, next, a volume dial and the disc slot.
            Add<MusicPlayerModule>(Object("Radio", modules.transform),
                ("btnPowerSwitch", MakeButton("Radio Power", radio, -1.6f)), ("btnPlayPause", MakeButton("Radio Play", radio, -1.4f)),
                ("btnPreviousSong", MakeButton("Radio Previous", radio, -1.2f)), ("btnNextSong", MakeButton("Radio Next", radio, -1.0f)),
                ("volumeDial", MakeLever("Radio Volume", radio, -0.8f, AxisDirection.Positive_Y, 0.5f)),
                ("itemSlot", MakeSlot("Disc Slot", radio, -0.5f, ItemType.MusicDisc)));

            BuildDoors(interior, modules.transform, power, parts);
            BuildReadouts(interior, dash, power, throttleGroup.transform, vehicle, storage);
            BuildSounds(vehicle);
            return parts;
        }

        /// <summary>
        /// Doors: the entrance (opened by hand), the cockpit door (locked until the engine starts), the engine room door
        /// (follows a two-button toggle with lamps), the roof hatch (powered, with open and close buttons) and the airlock.
        /// </summary>
        private static void BuildDoors(Transform interior, Transform modules, Transform power, Parts parts)
        {
            MakeDoor("Entrance Door", interior, new Vector3(0, FloorHeight + 1f, -2.55f), Door.ControlMode.DirectInteraction, false);
            parts.CockpitDoor = MakeDoor("Cockpit Door", interior, new Vector3(0.7f, FloorHeight + 1f, 1f), Door.ControlMode.DirectInteraction, true);

            var toggle = Object("Engine Room Toggle", power);
            var onButton = MakeButton("Engine Room Open", power, -0.2f);
            var offButton = MakeButton("Engine Room Close", power, -0.4f);
            var buttonToggle = Add<ButtonToggle>(toggle, ("onButtons", new[] { onButton }), ("offButtons", new[] { offButton }),
                ("onLamps", new[] { MakeLamp("Engine Room Open Lamp", power, -0.2f) }), ("offLamps", new[] { MakeLamp("Engine Room Closed Lamp", power, -0.4f) }));
            parts.EngineRoomDoor = MakeDoor("Engine Room Door", interior, new Vector3(0.85f, FloorHeight + 1f, -2.2f), Door.ControlMode.StateProvider, false,
                stateController: buttonToggle);

            var hatch = MakeDoor("Roof Hatch", interior, new Vector3(0, FloorHeight + 2.25f, -1.5f), Door.ControlMode.SeparateTriggers, false, needsPower: true,
                rotation: Quaternion.Euler(90, 0, 0));
            Set(hatch, "openTrigger", MakeButton("Hatch Open", power, -0.6f));
            Set(hatch, "closeTrigger", MakeButton("Hatch Close", power, -0.8f));

            var outer = MakeDoor("Airlock Outer Door", interior, new Vector3(-0.85f, FloorHeight + 1f, -2.5f), Door.ControlMode.Manual, true, width: 0.6f);
            var inner = MakeDoor("Airlock Inner Door", interior, new Vector3(-0.85f, FloorHeight + 1f, -2.2f), Door.ControlMode.Manual, true, width: 0.6f);
            Set(outer, "soundType", DoorSoundType.Airlock);
            Set(inner, "soundType", DoorSoundType.Airlock);
            Add<Airlock>(Object("Airlock", modules), ("outerDoor", outer), ("innerDoor", inner));
        }

        /// <summary>
        /// Fracture points on the walls: hidden at start, opened by hard hits, closed by the blow torch.
        /// </summary>
        private static void BuildFractures(Transform interior)
        {
            var fractures = Object("Hull Fractures", interior);
            var points = new[] { new Vector3(-1.15f, FloorHeight + 0.5f, -0.5f), new Vector3(1.15f, FloorHeight + 0.5f, -0.2f), new Vector3(0, FloorHeight + 0.5f, 2.45f) };
            for (int i = 0; i < points.Length; i++)
            {
                var go = Object("Fracture " + (i + 1), fractures.transform, points[i]);
                go.layer = InteriorLayer;
                Add<BoxCollider>(go, ("size", new Vector3(0.3f, 0.3f, 0.3f)), ("isTrigger", true));
                Add<HullFracture>(go);
            }
        }

        /// <summary>
        /// Read-outs: speed text, rpm needle, compass, fuel bar, the throttle's own read-out (found by FindValueProvider),
        /// a dash brightness lever bound to the dash light, consumption per grid, the power panel screens, the storage
        /// screen, an indicator panel, a semaphore and the power cables.
        /// </summary>
        private static void BuildReadouts(Transform interior, Transform dash, Transform power, Transform throttleGroup, Vehicle vehicle, PowerStorage storage)
        {
            var gauges = Object("Gauges", dash, new Vector3(0, 0.5f, 0)).transform;
            var engine = vehicle.transform.parent.GetComponentInChildren<Engine>();
            var fuel = vehicle.transform.parent.GetComponentInChildren<FuelStorage>();

            // Speed in km/h: the vehicle's exposed variable 0.
            TextGauge(gauges, "Speed Gauge", new Vector3(-0.6f, 0, 0), Exposed(vehicle, 0), "{0} km/h", 0);

            // Engine rpm: a needle from a member path, 0..max rpm.
            var rpm = Object("RPM Gauge", gauges, new Vector3(-0.2f, 0, 0));
            Add<RotaryGauge>(rpm, ("value", Member(engine, "RPM")), ("minValue", Constant(0)), ("maxValue", Constant(7200)),
                ("needle", Object("Needle", rpm.transform).transform));

            // Compass: the vehicle's heading.
            var compass = Object("Compass", gauges, new Vector3(0.2f, 0, 0));
            Add<CircularGauge>(compass, ("inputValue", Member(vehicle, "Heading")), ("needle", Object("Needle", compass.transform).transform));

            // Fuel: a bar from the fuel storage's normalized amount (exposed variable 2).
            var fuelBar = Object("Fuel Gauge", gauges, new Vector3(0.6f, 0, 0));
            Add<MeterGauge>(fuelBar, ("value", Exposed(fuel, 2)), ("minValue", Constant(0)), ("maxValue", Constant(1)),
                ("meterRenderer", Add<MeshRenderer>(fuelBar)));

            // The throttle's own read-out: FindValueProvider hands it the lever beside it.
            var throttleDisplay = Object("Throttle Display", throttleGroup, new Vector3(-0.56f, 0.25f, 0));
            Add<FindValueProvider>(throttleDisplay);
            TextGauge(throttleDisplay.transform, "Throttle Gauge", Vector3.zero, new ValueRef { type = ValueRefType.ValueProvider }, "THR {0}", 2);

            // Dash brightness: a lever whose value is written into the dash light's intensity (0..2).
            var dashLight = Add<Light>(Object("Dash Light", dash, new Vector3(0, 0.8f, -0.3f)), ("type", LightType.Point), ("intensity", 1f));
            var brightness = MakeLever("Dash Brightness", power, 1.9f, AxisDirection.Positive_Y, 0.5f);
            var binding = new ComponentMemberPath();
            Set(binding, "root", dashLight);
            Set(binding, "path", "intensity");
            Add<ValueBinding>(brightness.gameObject, ("target", binding), ("analogValueRange", new FloatRange(0, 2)));

            // The power panel's screens: stored %, generated/consumed and the difference; the storage screen.
            var screens = Object("Power Screens", power, new Vector3(0, 0.6f, 0)).transform;
            var mainScreen = Add<TextScreenRenderer>(Screen("Power Main Screen", screens, 0.8f), ("characterAtlas", Atlas));
            var deltaScreen = Add<TextScreenRenderer>(Screen("Power Delta Screen", screens, 0.4f), ("characterCounts", new Vector2Int(10, 1)), ("characterAtlas", Atlas));
            Add<PowerGenPanel>(screens.gameObject, ("mainScreen", mainScreen), ("deltaScreen", deltaScreen));
            Add<PowerStorageScreen>(Screen("Power Storage Screen", screens, 0f), ("storage", storage), ("characterAtlas", Atlas));

            // Indicator panel: engine running, fuel low, overstressed, interior cold.
            var indicatorGo = Object("Indicator Panel", gauges, new Vector3(0, 0.25f, 0));
            var indicator = Add<IndicatorPanel>(indicatorGo, ("panelRenderer", Add<MeshRenderer>(indicatorGo)));
            Set(indicator, "states", new[]
            {
                new IndicatorPanel.State { reference = Var(engine, 0) },
                new IndicatorPanel.State { reference = Var(fuel, 3) },
                new IndicatorPanel.State { reference = Var(engine, 5) },
                new IndicatorPanel.State { reference = Var(interior.GetComponent<VehicleInterior>(), 3) },
            });

            // Semaphore: stop while the parking brake is set, go when it is released.
            var semaphore = Object("Brake Semaphore", gauges, new Vector3(0.9f, 0, 0));
            Add<Semaphore>(semaphore, ("mode", Semaphore.ControlMode.ExposedVariable), ("exposedVariableSource", Var(vehicle, 5)), ("invert", true),
                ("stopLight", MakeLamp("Semaphore Stop Light", semaphore.transform, new Vector3(0, 0.1f, 0))),
                ("goLight", MakeLamp("Semaphore Go Light", semaphore.transform, new Vector3(0, -0.1f, 0))));

            // Cables: from the generator, from the storage, and the lights grid.
            var cables = Object("Cables", interior, new Vector3(0, FloorHeight + 0.05f, 0)).transform;
            Cable(cables, "Generator Cable", CablePowerFlowController.ControlMode.PowerGenerator);
            Cable(cables, "Storage Cable", CablePowerFlowController.ControlMode.PowerStorage);
            Cable(cables, "Lights Cable", CablePowerFlowController.ControlMode.PowerGrid);
        }

        private static CablePowerFlowController Cable(Transform parent, string name, CablePowerFlowController.ControlMode mode)
        {
            var go = Object(name, parent);
            return Add<CablePowerFlowController>(go, ("controlMode", mode), ("gridType", PowerGridType.Lights),
                ("cableRenderers", new[] { Add<MeshRenderer>(go) }));
        }

        /// <summary>
        /// The vehicle's rolling, rumble, brake and impact sounds.
        /// </summary>
        private static void BuildSounds(Vehicle vehicle)
        {
            var go = Object("Vehicle Sounds", vehicle.transform);
            Add<VehicleSounds>(go,
                ("rollingSoundEmitter", Emitter(Object("Rolling", go.transform), "event:/Loops/VHRolling")),
                ("rumblingSoundEmitter", Emitter(Object("Rumbling", go.transform), "event:/Loops/VHRumbling")),
                ("brakeSoundEmitter", Emitter(Object("Brake", go.transform), "event:/Loops/VHBrake")),
                ("impactSoundEmitter", Emitter(Object("Impact", go.transform), "event:/Shots/VHImpact")));
        }

        // ---- parts ----

        private static Transform Panel(string name, Transform interior, Vector3 position, float yaw)
        {
            var panel = Object(name, interior, position);
            panel.transform.localRotation = Quaternion.Euler(0, yaw, 0);
            return panel.transform;
        }

        private static PowerManager.PowerGrid Grid(Transform power, string name, float x) => new PowerManager.PowerGrid
        {
            breaker = MakeButton(name + " Breaker", power, x),
            breakerLamp = MakeLamp(name + " Breaker Lamp", power, x),
            consumptionDisplay = TextGauge(power, name + " Consumption", new Vector3(x, 0.45f, 0), Constant(0), "{0}~", 0),
        };

        internal static Lever.LeverSpring NewSpring(float rest)
        {
            var spring = new Lever.LeverSpring();
            Set(spring, "enabled", true);
            Set(spring, "restPosition", rest);
            return spring;
        }

        // A control's shape on a panel: at x along it, a small box collider (what the player aims at) and a handle.
        internal static GameObject ControlObject(string name, Transform panel, Vector3 position, Vector3 size)
        {
            var go = Object(name, panel, position);
            go.layer = InteriorLayer;
            Add<BoxCollider>(go, ("size", size));
            return go;
        }

        internal static Lever MakeLever(string name, Transform panel, float x, AxisDirection drag, float state, int detents = 0) =>
            MakeLever(name, panel, new Vector3(x, 0, 0), drag, state, detents);

        internal static Lever MakeLever(string name, Transform parent, Vector3 position, AxisDirection drag, float state, int detents = 0)
        {
            var go = ControlObject(name, parent, position, new Vector3(0.1f, 0.2f, 0.1f));
            var d = new Lever.Detents();
            Set(d, "enabled", detents >= 2);
            if (detents >= 2) d.detentCount = detents;
            return Add<Lever>(go, ("handle", Object("Handle", go.transform).transform), ("dragDirection", drag), ("state", state),
                ("allowedCameraAxes", Control.AllowedCameraAxes.None), ("handleAxis", Axis.X), ("description", name),
                ("detents", d), ("spring", new Lever.LeverSpring()));
        }

        internal static SteppedLever MakeSteppedLever(string name, Transform panel, float x, int count, int state)
        {
            var go = ControlObject(name, panel, new Vector3(x, 0, 0), new Vector3(0.1f, 0.2f, 0.1f));
            return Add<SteppedLever>(go, ("handle", Object("Handle", go.transform).transform), ("stateCount", count), ("state", state),
                ("dragDirection", AxisDirection.Positive_Y), ("allowedCameraAxes", Control.AllowedCameraAxes.None),
                ("handleAxis", Axis.X), ("description", name));
        }

        internal static Button MakeButton(string name, Transform panel, float x) => MakeButton(name, panel, new Vector3(x, 0, 0));

        internal static Button MakeButton(string name, Transform parent, Vector3 position)
        {
            var go = ControlObject(name, parent, position, new Vector3(0.1f, 0.1f, 0.06f));
            return Add<Button>(go, ("button", Object("Cap", go.transform).transform), ("positionPressed", 0.02f),
                ("pressCurve", AnimationCurve.Linear(0, 0, 1, 1)), ("releaseCurve", AnimationCurve.Linear(0, 0, 1, 1)),
                ("description", name));
        }

        internal static Switch MakeSwitch(string name, Transform panel, float x)
        {
            var go = ControlObject(name, panel, new Vector3(x, 0, 0), new Vector3(0.1f, 0.1f, 0.06f));
            return Add<Switch>(go, ("lever", Object("Toggle", go.transform).transform), ("leverRotationAxis", Axis.X),
                ("leverRotationRange", new FloatRange(-30, 30)), ("description", name));
        }

        // A status lamp 0.25 m above the control at x (no collider: it is not aimed at).
        internal static Lamp MakeLamp(string name, Transform panel, float x) => MakeLamp(name, panel, new Vector3(x, 0.25f, 0));

        internal static Lamp MakeLamp(string name, Transform parent, Vector3 position, int? consumption = null)
        {
            var go = Object(name, parent, position);
            var light = Add<Light>(go, ("type", LightType.Point), ("range", 1f));
            light.enabled = false;
            var lamp = Add<Lamp>(go, ("lightSource", light), ("hasBlinkingState", true), ("colorTemperatureFilter", new NullableInt(false, 6500)),
                ("colorProperty", new Lamp.ColorProperty("_EmissionColor")));
            if (consumption.HasValue)
                Set(lamp, "powerConsumption", new NullableInt(true, consumption.Value));
            return lamp;
        }

        internal static Door MakeDoor(string name, Transform parent, Vector3 position, Door.ControlMode mode, bool locked,
            ValueProvider stateController = null, bool needsPower = false, Quaternion? rotation = null, float width = 0.9f)
        {
            var go = Object(name, parent, position);
            go.transform.localRotation = rotation ?? Quaternion.identity;
            go.layer = InteriorLayer;
            // A trigger: the player aims at it; the stand-in animator does not move a panel out of the way.
            Add<BoxCollider>(go, ("size", new Vector3(width, 2f, 0.05f)), ("isTrigger", true));
            var animator = Add<Animator>(go, ("runtimeAnimatorController",
                Controller("Door", ("open", AnimatorControllerParameterType.Bool), ("speed", AnimatorControllerParameterType.Float))));
            return Add<Door>(go, ("controlMode", mode), ("locked", locked), ("animator", animator), ("soundEmitter", Add<AudioEmitter>(go)),
                ("stateController", stateController), ("needsPower", needsPower), ("soundType", DoorSoundType.Vehicle));
        }

        internal static ItemSlot MakeSlot(string name, Transform panel, float x, ItemType type)
        {
            var go = Object(name, panel, new Vector3(x, 0, 0));
            go.layer = InteriorLayer;
            Add<BoxCollider>(go, ("size", new Vector3(0.3f, 0.3f, 0.3f)), ("isTrigger", true));
            var slot = Add<ItemSlot>(go, ("groundedPlacement", false), ("rigidbodyPropInteraction", ItemHolder.PropInteractions.Trigger));
            slot.itemRestrictions = new ItemHolder.Restrictions { limitCategory = new NullableEnum<ItemCategory>(), limitType = new NullableEnum<ItemType>(type) };
            return slot;
        }

        internal static StudioEventEmitter Emitter(GameObject go, string path) =>
            Add<StudioEventEmitter>(go, ("EventReference", EventReference.Find(path)));

        // A screen's surface; its text renderer gets the character atlas (one blank 16x8 glyph sheet for all screens).
        private static GameObject Screen(string name, Transform parent, float y)
        {
            var go = Object(name, parent, new Vector3(0, y, 0));
            Add<MeshRenderer>(go);
            return go;
        }

        private static TextGridAtlas atlas;

        internal static TextGridAtlas Atlas
        {
            get
            {
                if (atlas) return atlas;
                atlas = ScriptableObject.CreateInstance<TextGridAtlas>();
                atlas.name = "Screen Font";
                atlas.atlasTexture = new Texture2D(256, 128);
                return atlas;
            }
        }

        internal static TextGauge TextGauge(Transform parent, string name, Vector3 position, ValueRef value, string format, int decimals)
        {
            var go = Object(name, parent, position);
            var text = go.AddComponent<TextMeshPro>();
            return Add<TextGauge>(go, ("value", value), ("minValue", new ValueRef { type = ValueRefType.None }),
                ("maxValue", new ValueRef { type = ValueRefType.None }), ("textObject", text), ("textFormat", format),
                ("decimalPlaces", new NullableInt(true, decimals)));
        }

        internal static ValueRef Constant(float value) => new ValueRef { type = ValueRefType.Constant, constantValue = value };

        internal static ValueRef Exposed(Object provider, int index) => new ValueRef { type = ValueRefType.ExposedVariable, exposedVariable = Var(provider, index) };

        internal static ExposedVarRef Var(Object provider, int index)
        {
            var reference = new ExposedVarRef();
            Set(reference, "target", new ObjectReference<IVariableProvider>(provider));
            Set(reference, "variableIndex", index);
            return reference;
        }

        internal static ValueRef Member(Component root, string path)
        {
            var member = new ComponentMemberPath();
            Set(member, "root", root);
            Set(member, "path", path);
            return new ValueRef { type = ValueRefType.Variable, valueSource = member };
        }
    }
}
