/*
 * Builds the navigation console inside the vehicle's interior: a rotated root holding the
 * navigation unit, a map screen with its renderer and on-screen route selector, the map controls,
 * and a second, button-driven route planner. MakeButton, MakeLamp and ControlObject from the
 * statically imported helpers create each control, and Add and Set then wire the objects into
 * components by field name. The screen's WorldMapRenderer takes the renderSettings that
 * RegisterAssets builds at load in the other half of this class. Build calls BuildConsole only
 * when the vehicle has an "Interior" child.
 */
using FMODUnity;
using MiraRo.Graphics2D;
using MiraRo.Graphics2D.MapFeatures;
using UnityEngine;
using UnityEssentials;
using static MiraRo.Host.Scenes.SceneKit;
using static MiraRo.Host.Scenes.WorldVehicle;

namespace MiraRo.Host.Scenes
{
    public static partial class WorldNavigation
    {
        // The console hangs on the cockpit's left wall, facing the cockpit (its local +Z points into the wall, so the
        // map screen's plane faces the player standing in front of it). Positions are the interior's local ones.
        public static readonly Vector3 ConsolePosition = new Vector3(-1.15f, 0.6f, 1.2f);
        /// <summary>
        /// A yaw of -90° turns the console's local +Z to the interior's -X, toward the wall at x =
        /// -1.15, and its local +X to the interior's +Z. Every offset below is in this rotated
        /// frame, so local X runs along the wall and local Y is height.
        /// </summary>
        public static readonly Quaternion ConsoleRotation = Quaternion.Euler(0, -90, 0);
        /// <summary>
        /// Local height of the map screen's centre above the console origin. The screen's buttons
        /// at 1.2 and lamps at 1.28 sit below it.
        /// </summary>
        public const float ScreenHeight = 1.55f;
        /// <summary>
        /// The side of the square screen, used for both the collider's X and Y and the selector's
        /// screenSize, so the two always match.
        /// </summary>
        public const float ScreenSize = 0.5f;

        /// <summary>
        /// Order matters: the selector must exist before the feature stack names it as a drawer,
        /// and the map renderer must exist before the selector and MapControls are given it.
        /// </summary>
        private static void BuildConsole(Transform interior)
        {
            var console = Object("Navigation Console", interior, ConsolePosition);
            console.transform.localRotation = ConsoleRotation;
            var c = console.transform;

            // The navigation unit: power button, state lamp, signal booster lever and the datacard slot.
            var unit = Object("Navigation Unit", c);
            var powerButton = MakeButton("Nav Power Button", c, new Vector3(-0.45f, 1.35f, 0));
            var stateLamp = MakeLamp("Nav State Lamp", c, new Vector3(-0.45f, 1.5f, 0));
            // Three states, starting at state 0.
            var booster = MakeSteppedLever("Signal Booster", c, new Vector3(-0.45f, 0.85f, 0), 3, 0);
            // Set 5 cm toward local -Z, out from the wall toward the cockpit, so it stands proud
            // of the panel.
            var slotGo = Object("Datacard Slot", c, new Vector3(-0.45f, 1.1f, -0.05f));
            slotGo.layer = InteriorLayer;
            Add<BoxCollider>(slotGo, ("size", new Vector3(0.15f, 0.1f, 0.1f)), ("isTrigger", true));
            var slot = Add<ItemSlot>(slotGo, ("groundedPlacement", false));
            // Limits the slot to datacard items.
            slot.itemRestrictions.limitType = new NullableEnum<ItemType>(true, ItemType.Datacard);
            var navigation = Add<NavigationSystem>(unit,
                ("navigationSystemButton", powerButton), ("navigationStateLamp", stateLamp),
                ("addSgnlStrgthCntrl", booster), ("datacardSlot", slot));

            // The map screen: a quad the renderer draws into; the interactive route planner sits on it.
            var screen = Object("Map Screen", c, new Vector3(0, ScreenHeight, 0));
            screen.layer = InteriorLayer;
            // The collider is only 0.02 deep along local Z, a thin plate in the screen's plane.
            Add<BoxCollider>(screen, ("size", new Vector3(ScreenSize, ScreenSize, 0.02f)));
            Add<MeshFilter>(screen);
            var screenRenderer = Add<MeshRenderer>(screen);

            // The three route buttons sit in a row 0.15 apart. Each one's lamp is set 0.08 higher
            // further down.
            var lockButton = MakeButton("Route Lock Button", c, new Vector3(-0.15f, 1.2f, 0));
            var backButton = MakeButton("Route Back Button", c, new Vector3(0f, 1.2f, 0));
            var resetButton = MakeButton("Route Reset Button", c, new Vector3(0.15f, 1.2f, 0));
            var selector = screen.AddComponent<InteractiveMapPathSelector>();

            // The map centres on a sibling of the interior named "Vehicle" and starts at a 200 m
            // range. Nothing is drawn while the unit is off.
            var map = Add<WorldMapRenderer>(screen,
                ("renderSettings", renderSettings), ("resolution", 256), ("screenRenderer", (Renderer)screenRenderer),
                ("center", interior.parent.Find("Vehicle")), ("range", 200f), ("mapElementLayerMask", MapElementLayerMask.Everything),
                ("visibleLayersWhenOff", WorldMapRenderer.MapLayers.None));
            // Every feature is shown only when the map is on. Each has its own progress threshold:
            // range lines, north pointer and vehicle marker at 0.5, paths and the on-screen drawer
            // at 0.8, weather at 0.9, and text at 1.
            var features = new MapFeatureStack();
            Set(features, "stack", new System.Collections.Generic.List<MapFeature>
            {
                new WeatherMapFeature { visibility = MapFeature.VisibilityMode.WhenOn, showAfterProgress = 0.9f },
                new RangeLinesFeature { visibility = MapFeature.VisibilityMode.WhenOn, showAfterProgress = 0.5f },
                new NorthPointerFeature { visibility = MapFeature.VisibilityMode.WhenOn, showAfterProgress = 0.5f },
                new NavigationPathsFeature { visibility = MapFeature.VisibilityMode.WhenOn, showAfterProgress = 0.8f, mode = NavigationPathsFeature.Mode.LockedNavPath, showNextNodeDirection = true },
                new InteractiveMapDrawerFeature { visibility = MapFeature.VisibilityMode.WhenOn, showAfterProgress = 0.8f, drawer = selector },
                new VehicleMarkerFeature { visibility = MapFeature.VisibilityMode.WhenOn, showAfterProgress = 0.5f },
                new TextInfoFeature { visibility = MapFeature.VisibilityMode.WhenOn, showAfterProgress = 1f, showHeading = true, showPathInfo = true },
            });
            Set(map, "features", features);

            Set(selector, "lockPathButton", lockButton);
            Set(selector, "backButton", backButton);
            Set(selector, "resetButton", resetButton);
            Set(selector, "lockPathLamp", MakeLamp("Route Lock Lamp", c, new Vector3(-0.15f, 1.28f, 0)));
            Set(selector, "backLamp", MakeLamp("Route Back Lamp", c, new Vector3(0f, 1.28f, 0)));
            Set(selector, "resetLamp", MakeLamp("Route Reset Lamp", c, new Vector3(0.15f, 1.28f, 0)));
            Set(selector, "mapRenderer", map);
            Set(selector, "screenSize", ScreenSize);
            // Lets the on-screen selector remove route nodes through the screen as well as through
            // its buttons.
            Set(selector, "removeNodesViaScreen", true);
            Set(selector, "renderersToOutline", new Renderer[] { screenRenderer });

            // The map controls: range selector, terrain and orientation toggles with their lamps, start/stop sounds.
            var range = MakeSteppedLever("Map Range Selector", c, new Vector3(0.45f, 1.65f, 0), 3, 1);
            var terrain = MakeButton("Map Terrain Button", c, new Vector3(0.4f, 1.45f, 0));
            var orientation = MakeButton("Map Orientation Button", c, new Vector3(0.4f, 1.3f, 0));
            var controls = Object("Map Controls", c);
            Add<MapControls>(controls,
                ("map", map), ("selector", (ValueProvider)range),
                ("toggleEnvironment", terrain), ("toggleEnvironmentLamp", MakeLamp("Map Terrain Lamp", c, new Vector3(0.52f, 1.45f, 0))),
                ("toggleMapOrientation", orientation), ("toggleMapOrientationLamp", MakeLamp("Map Orientation Lamp", c, new Vector3(0.52f, 1.3f, 0))),
                ("configurations", new[]
                {
                    new MapControls.RangeLineConfiguration { range = 100, rangeLineSpacing = 25 },
                    new MapControls.RangeLineConfiguration { range = 200, rangeLineSpacing = 50 },
                    new MapControls.RangeLineConfiguration { range = 400, rangeLineSpacing = 100 },
                }),
                ("soundEmitter", Add<AudioEmitter>(controls)),
                ("startupSound", EventReference.Find("event:/Vehicle/NavStartup")),
                ("shutdownSound", EventReference.Find("event:/Vehicle/NavShutdown")));

            // The button route planner: forward adds the highlighted node, back removes one, left/right pick, lock.
            var planner = Object("Route Buttons", c);
            // The buttons form a cross below the screen: forward at 0.95, remove at 0.8, left and
            // right either side at 0.875, and lock-in further right on that row.
            Add<MapPathSelector>(planner,
                ("forwardButton", MakeButton("Route Forward Button", c, new Vector3(0f, 0.95f, 0))),
                ("backButton", MakeButton("Route Remove Button", c, new Vector3(0f, 0.8f, 0))),
                ("leftButton", MakeButton("Route Left Button", c, new Vector3(-0.15f, 0.875f, 0))),
                ("rightButton", MakeButton("Route Right Button", c, new Vector3(0.15f, 0.875f, 0))),
                ("lockInButton", MakeButton("Route Lock In Button", c, new Vector3(0.3f, 0.875f, 0))),
                ("mapRenderer", (WorldMapRenderer)null));
        }

        /// <summary>
        /// Builds a lever with a "Handle" child and count states, starting at state. It is dragged
        /// along +Y and turns its handle about X, with no camera axis allowed while it is used. The
        /// name doubles as its description.
        /// </summary>
        private static SteppedLever MakeSteppedLever(string name, Transform parent, Vector3 position, int count, int state)
        {
            var go = ControlObject(name, parent, position, new Vector3(0.08f, 0.12f, 0.08f));
            return Add<SteppedLever>(go, ("handle", Object("Handle", go.transform).transform), ("stateCount", count), ("state", state),
                ("dragDirection", AxisDirection.Positive_Y), ("allowedCameraAxes", Control.AllowedCameraAxes.None),
                ("handleAxis", Axis.X), ("description", name));
        }
    }
}
