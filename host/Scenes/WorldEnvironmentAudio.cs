using FMODUnity;
using UnityEngine;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    /// <summary>
    /// The world's audio: the global audio object with the ambience and freezing loops, the snapshot controller with
    /// its three snapshots, and the weather station's radio, a sound emitter that plays on awake.
    /// </summary>
    public static class WorldEnvironmentAudio
    {
        public const string Ambience = "event:/Loops/Ambience";
        public const string Freezing = "event:/Loops/PLFreezing";
        public const string RadioNoise = "event:/Loops/VHRadioNoise";

        public static void Build(Transform root)
        {
            var audio = Object("Audio", root, new Vector3(-10, 0, -7));
            audio.AddComponent<GlobalAudioController>();

            var ambience = Object("Ambience", audio.transform);
            Emitter(ambience, Ambience);
            ambience.AddComponent<AmbientAudioController>();

            var freezing = Object("Freezing", audio.transform);
            Emitter(freezing, Freezing);
            freezing.AddComponent<FreezingAudioController>();

            var snapshots = Object("Snapshots", audio.transform);
            // Each snapshot has its own child object and emitter, passed straight into the
            // controller; their paths take the snapshot: prefix rather than event:.
            Add<SnapshotController>(snapshots,
                ("insideSnapshotEmitter", Emitter(Object("Inside", snapshots.transform), "snapshot:/Inside")),
                ("outsideSnapshotEmitter", Emitter(Object("Outside", snapshots.transform), "snapshot:/Outside")),
                ("checkpointSnapshotEmitter", Emitter(Object("Checkpoint", snapshots.transform), "snapshot:/Checkpoint")));

            var radio = Object("Station Radio", root, new Vector3(-4.5f, 1.2f, -6.2f));
            Add<AudioEmitter>(radio, ("eventReference", EventReference.Find(RadioNoise)), ("playOnAwake", true));
        }

        /// <summary>
        /// Every loop and snapshot here goes through this helper; the radio uses a different
        /// emitter component and sets its event itself.
        /// </summary>
        private static StudioEventEmitter Emitter(GameObject go, string path) =>
            Add<StudioEventEmitter>(go, ("EventReference", EventReference.Find(path)));
    }
}
