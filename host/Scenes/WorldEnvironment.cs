using System.Linq;
using MiraRo.Graphics2D;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Timeline;
using UnityEngine.VFX;
using UnityEssentials;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    /// <summary>
    /// The world's weather (one global zone and the panel that edits it), its warm areas and interiors, the vehicle's
    /// temperature screen, the render effects, the audio controllers and a cutscene. Objects stand in
    /// x -14..-4, z -14..-4; the weather station's panel faces +Z at z = -6, reached by walking back from the spawn.
    /// </summary>
    public static class WorldEnvironment
    {
        // The weather the world starts with: cold, but above what the player's insulation (20 °C) keeps out.
        public const float StartTemperature = -15f;
        public const float ShelterTemperature = 5f;

        // The panel: its levers stand in a row at eye height, 0.3 m apart, facing +Z.
        public static readonly Vector3 PanelPosition = new Vector3(-5.5f, 0, -6f);
        public const float PanelHeight = 1.6f;

        public static void Build(Transform world, GameObject vehicle)
        {
            var root = Object("Environment", world);
            BuildWeather(root.transform);
            BuildAreas(root.transform, vehicle);
            BuildTemperatureScreen(root.transform, vehicle);
            BuildEffects(root.transform);
            BuildPostProcessing(root.transform);
            BuildLighting(root.transform, world);
            WorldEnvironmentAudio.Build(root.transform);
            BuildCutscene(root.transform);
        }

        /// <summary>
        /// The global weather zone and the weather station's control panel that edits it.
        /// </summary>
        private static void BuildWeather(Transform root)
        {
            var profile = ScriptableObject.CreateInstance<WeatherProfile>();
            profile.name = "Default Weather";
            profile.temperature = StartTemperature;
            profile.snowDensity = 1f;
            profile.fogDensityFactor = 1f;
            profile.windStrength = 0.25f;
            profile.signalReduction = 0.1f;
            profile.environmentDamageFactor = 1f;

            var zone = Add<EnvironmentZone>(Object("Weather Zone", root, new Vector3(-9, 0, -9)),
                ("weatherProfile", profile), ("isGlobal", true));

            var panel = Object("Weather Control Panel", root, PanelPosition);
            var board = Object("Board", panel.transform, new Vector3(0, PanelHeight, -0.15f));
            Add<BoxCollider>(board, ("size", new Vector3(2.4f, 1f, 0.1f)));
            var text = Object("Readout", panel.transform, new Vector3(0, PanelHeight + 0.4f, -0.05f));
            var readout = text.AddComponent<TextMeshPro>();

            var sign = Object("Station Sign", panel.transform, new Vector3(0, PanelHeight + 0.75f, -0.1f));
            sign.AddComponent<MeshFilter>();
            sign.AddComponent<MeshRenderer>();
            Add<ApplyText>(sign, ("text", "WEATHER STATION"), ("charsPerLine", 16));

            Add<EnvironmentZoneControlPanel>(panel,
                ("zone", zone),
                ("temperatureControl", Lever(panel.transform, "Temperature Lever", LeverX(0))),
                ("fogControl", Lever(panel.transform, "Fog Lever", LeverX(1))),
                ("activationSwitch", Switch(panel.transform, "Zone Switch", LeverX(2))),
                ("snowControl", Lever(panel.transform, "Snow Lever", LeverX(3))),
                ("windStrengthControl", Lever(panel.transform, "Wind Lever", LeverX(4))),
                ("signalReductionControl", Lever(panel.transform, "Signal Lever", LeverX(5))),
                ("damageControl", Lever(panel.transform, "Damage Lever", LeverX(6))),
                ("outputText", readout));
        }

        /// <summary>
        /// The local x of a control on the panel, from the end nearest the spawn (index 0) outwards.
        /// </summary>
        public static float LeverX(int index) => 1.05f - index * 0.3f;

        private static GameObject Control(Transform panel, string name, float x, out Transform handle)
        {
            var control = Object(name, panel, new Vector3(x, PanelHeight, 0));
            Add<BoxCollider>(control, ("size", new Vector3(0.2f, 0.3f, 0.2f)));
            control.AddComponent<MeshFilter>();
            control.AddComponent<MeshRenderer>();
            handle = Object("Handle", control.transform).transform;
            return control;
        }

        private static Switch Switch(Transform panel, string name, float x)
        {
            var go = Control(panel, name, x, out var handle);
            return Add<Switch>(go, ("state", true), ("lever", handle), ("leverRotationAxis", Axis.X),
                ("leverRotationRange", new FloatRange(-30, 30)));
        }

        // Dragged by moving the mouse up and down while holding the interact key.
        private static Lever Lever(Transform panel, string name, float x)
        {
            var go = Control(panel, name, x, out var handle);
            var detents = new Lever.Detents();
            detents.Enabled = false;
            return Add<Lever>(go, ("handle", handle), ("detents", detents), ("maxMoveSpeed", new NullableFloat(false, 2)), ("handleAxis", Axis.X), ("dragDirection", AxisDirection.Positive_Y),
                ("allowedCameraAxes", MiraRo.Control.AllowedCameraAxes.None));
        }

        /// <summary>
        /// The interiors and warm areas: the vehicle's interior (on its "Interior" child) and a shelter by the station.
        /// </summary>
        private static void BuildAreas(Transform root, GameObject vehicle)
        {
            var shelter = Object("Shelter", root, new Vector3(-11, 1.5f, -11));
            Add<AreaBox>(shelter, ("size", new Vector3(5, 3, 5)));
            Add<InteriorArea>(shelter, ("type", InteriorArea.InteriorType.Checkpoint));
            var warm = Add<TemperatureArea>(shelter);
            warm.temperature = ShelterTemperature;
            Add<AmbientOcclusionVolume>(shelter, ("size", new Vector3(5, 3, 5)), ("ambientMultiplier", 0.25f));

            // The box the snow is cut out of: the vehicle's interior area.
            var area = vehicle.transform.Find("Interior").GetComponentInChildren<InteriorArea>(true).gameObject;
            Add<VisualEffectSDFProvider>(area, ("size", area.GetComponent<AreaBox>().size));
        }

        /// <summary>
        /// The vehicle's temperature screen, standing by the station (it reads the vehicle, so it needs one with a radiator).
        /// </summary>
        private static void BuildTemperatureScreen(Transform root, GameObject vehicle)
        {
            var screen = Object("Temperature Screen", root, new Vector3(-8.5f, PanelHeight, -6.1f));
            screen.AddComponent<MeshFilter>();
            var renderer = screen.AddComponent<MeshRenderer>();
            var atlas = ScriptableObject.CreateInstance<TextGridAtlas>();
            atlas.name = "Screen Font";
            atlas.atlasTexture = new Texture2D(256, 128);
            var text = Add<TextScreenRenderer>(screen, ("characterAtlas", atlas), ("screenRenderer", renderer), ("characterCounts", new Vector2Int(20, 8)));
            Add<TemperatureScreen>(screen, ("temperatureScreen", text), ("criticalInteriorTemp", 0f),
                ("screenFormat", "OUT  {0}\nIN   {1}\nTREND{2}\nRAD  {3}\nWIND {4}\nVIS  {5}"));
        }

        /// <summary>
        /// Fog, the snow around the player and a frosted window.
        /// </summary>
        private static void BuildEffects(Transform root)
        {
            var fog = Object("Fog", root, new Vector3(-9, 0, -12));
            Add<Volume>(fog, ("priority", 1f));
            Add<EnvironmentController>(fog);

            var snow = Object("Snow", root, new Vector3(-9, 1, -12));
            snow.AddComponent<VisualEffect>();
            Add<FollowPlayer>(snow, ("localOffset", new Vector3(0, 1, 0)));
            snow.AddComponent<SnowEffect>();

            var window = Object("Frosted Window", root, new Vector3(-7, PanelHeight, -6.1f));
            window.AddComponent<MeshFilter>();
            var glass = window.AddComponent<MeshRenderer>();
            Add<FrostMaterialParameterController>(window, ("renderers", new[] { glass }), ("temperatureRange", new FloatRange(0, -50)));
        }

        /// <summary>
        /// The post-effect volumes: the global one, and one per effect type whose weight the player's stats set.
        /// </summary>
        private static void BuildPostProcessing(Transform root)
        {
            var post = Object("Post Processing", root, new Vector3(-12, 0, -5));

            var global = Profile("Global Post");
            Effect<ClampBrightness>(global).maxBrightness.Override(20f);
            Add<Volume>(Object("Global Volume", post.transform), ("sharedProfile", global));

            var frost = Profile("Frost");
            Effect<FrostOverlay>(frost).blend.Override(1f);
            TypedVolume(post.transform, "Freeze Effect", frost, VolumeSingleton.Type.FreezeEffect);

            var lowHealth = Profile("Low Health");
            Effect<ColorFilter>(lowHealth).color.Override(new Color(1f, 0.6f, 0.6f));
            Effect<EdgeBleed>(lowHealth).intensity.Override(0.5f);
            TypedVolume(post.transform, "Low Health Effect", lowHealth, VolumeSingleton.Type.LowHealthEffect);

            var sleep = Profile("Sleep");
            Effect<ColorOverlay>(sleep).color.Override(Color.black);
            TypedVolume(post.transform, "Sleep Effect", sleep, VolumeSingleton.Type.SleepEffect);

            var photo = Profile("Photo Filter");
            Effect<ColorFilter>(photo).color.Override(new Color(1f, 0.9f, 0.75f));
            TypedVolume(post.transform, "Photo Filter", photo, VolumeSingleton.Type.PhotoFilter);
        }

        private static VolumeProfile Profile(string name)
        {
            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.name = name;
            return profile;
        }

        private static T Effect<T>(VolumeProfile profile) where T : VolumeComponent => (T)profile.Add(typeof(T));

        private static void TypedVolume(Transform parent, string name, VolumeProfile profile, VolumeSingleton.Type type)
        {
            var go = Object(name, parent);
            Add<Volume>(go, ("sharedProfile", profile), ("weight", 0f));
            Add<VolumeSingleton>(go, ("type", type));
        }

        /// <summary>
        /// The shelter's lamp (an ambient light source), a reflection probe and a camera portal.
        /// </summary>
        private static void BuildLighting(Transform root, Transform world)
        {
            Add<AmbientLightSource>(Object("Shelter Lamp", root, new Vector3(-11, 2.5f, -11)), ("range", 4f), ("minRangeRatio", 0.5f));

            var probe = Object("Reflection Probe", root, new Vector3(-9, 1.5f, -9));
            probe.AddComponent<ReflectionProbe>();
            probe.AddComponent<HDAdditionalReflectionData>();
            probe.AddComponent<ReflectionProbeUpdater>();

            // A window on the shelter's back wall showing the view from its front door.
            var playerCamera = world.GetComponentsInChildren<Camera>(true).FirstOrDefault(c => c.CompareTag("MainCamera"));
            if (!playerCamera) return;
            var portal = Object("Camera Portal", root, new Vector3(-13.5f, 1.5f, -11));
            var entrance = Object("Portal Entrance", portal.transform, new Vector3(0, 0, 0));
            var exit = Object("Portal Exit", root, new Vector3(-8.5f, 1.5f, -13.5f));
            exit.transform.localRotation = Quaternion.Euler(0, 90, 0);
            var camera = Add<Camera>(Object("Portal Camera", exit.transform), ("fieldOfView", 60f));
            portal.AddComponent<MeshFilter>();
            var screen = portal.AddComponent<MeshRenderer>();
            screen.sharedMaterial = new Material(Shader.Find("HDRP/Unlit"));
            Add<CameraPortal>(portal, ("interiorCamera", playerCamera), ("exteriorCamera", camera),
                ("interior", entrance.transform), ("exterior", exit.transform), ("exteriorRenderer", screen));
        }

        /// <summary>
        /// A cutscene: a timeline whose player-lock clip holds the player still while it plays. No game code starts a
        /// director; only the engine's play-on-awake would, and at boot that would hold the player for the clip's length,
        /// which the player tests (walking from the first frame) do not allow for. So it waits, set to play on Play().
        /// </summary>
        private static void BuildCutscene(Transform root)
        {
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.name = "Cutscene";
            var track = timeline.CreateTrack<PlayerLockTimelineTrack>("Player Lock");
            var clip = track.CreateClip<PlayerLockTimelineClip>();
            clip.duration = CutsceneSeconds;

            var cutscene = Object("Cutscene", root, new Vector3(-13, 0, -13));
            Add<PlayableDirector>(cutscene, ("playableAsset", timeline));
            cutscene.AddComponent<SerializedPlayableDirector>();
        }

        public const float CutsceneSeconds = 0.25f;
    }
}
