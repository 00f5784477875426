// Stand-in for the FMOD audio device: records the event instances, global parameters and one-shots the game asks for, so the host and tests can read them.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;

namespace FMODUnity
{
    /// <summary>What the device holds for one event instance.</summary>
    public sealed class FmodInstance
    {
        public int Handle { get; internal set; }
        public string Path { get; internal set; }
        public Dictionary<string, float> Parameters { get; } = new Dictionary<string, float>();
        public bool Playing { get; internal set; }
        public bool Paused { get; internal set; }
        public float Volume { get; internal set; } = 1f;
        public int TimelinePosition { get; internal set; }
        public int StartCount { get; internal set; }
        public Vector3 Position { get; internal set; }
        public GameObject AttachedTo { get; internal set; }
        public bool Released { get; internal set; }
        /// <summary>False once the instance is released and stopped (its handle no longer works).</summary>
        public bool Valid { get; internal set; } = true;

        public override string ToString() => $"{Path} #{Handle} {(Playing ? "playing" : "stopped")}{(Paused ? " paused" : "")} vol={Volume}";
    }

    /// <summary>One fire-and-forget event played through RuntimeManager.PlayOneShot(Attached).</summary>
    public sealed class FmodOneShot
    {
        public string Path { get; internal set; }
        public Vector3 Position { get; internal set; }
        public GameObject AttachedTo { get; internal set; }
        public int Frame { get; internal set; }
        public float Time { get; internal set; }

        public override string ToString() => $"{Path} at {Position} (frame {Frame})";
    }

    public static class FmodDevice
    {
        private static readonly List<FmodInstance> instances = new List<FmodInstance>();
        private static readonly Dictionary<int, FmodInstance> live = new Dictionary<int, FmodInstance>();
        private static readonly Dictionary<string, float> globalParameters = new Dictionary<string, float>();
        private static readonly List<FmodOneShot> oneShots = new List<FmodOneShot>();
        // Like the banks' content: paths and parameter names by id. Kept across boots (ids are derived from the names).
        private static readonly Dictionary<FMOD.GUID, string> pathsByGuid = new Dictionary<FMOD.GUID, string>();
        private static readonly Dictionary<FMOD.Studio.PARAMETER_ID, string> parameterNames = new Dictionary<FMOD.Studio.PARAMETER_ID, string>();
        // Never reset, so a handle kept from an earlier boot does not reach a new instance.
        private static int nextHandle = 1;

        /// <summary>Every instance created since boot, in creation order (released ones too).</summary>
        public static IReadOnlyList<FmodInstance> Instances => instances;
        public static IReadOnlyDictionary<string, float> GlobalParameters => globalParameters;
        /// <summary>Every one-shot played since boot, in order.</summary>
        public static IReadOnlyList<FmodOneShot> OneShots => oneShots;

        public static IEnumerable<FmodInstance> PlayingInstances
        {
            get { foreach (var i in instances) if (i.Valid && i.Playing) yield return i; }
        }

        public static bool IsPlaying(string path)
        {
            foreach (var i in instances) if (i.Valid && i.Playing && i.Path == path) return true;
            return false;
        }

        /// <summary>The most recently created instance of that event, or null.</summary>
        public static FmodInstance LastInstance(string path)
        {
            for (int n = instances.Count - 1; n >= 0; n--) if (instances[n].Path == path) return instances[n];
            return null;
        }

        public static float? GetGlobalParameter(string name) => globalParameters.TryGetValue(name, out float v) ? v : null;

        public static void Clear()
        {
            instances.Clear();
            live.Clear();
            globalParameters.Clear();
            oneShots.Clear();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void OnBoot()
        {
            Clear();
            Settings.ResetInstance();
            EngineRuntime.AfterLateUpdate += FollowAttachedObjects;
        }

        // Attached instances take the position of their object each frame; a destroyed object detaches them.
        private static void FollowAttachedObjects()
        {
            foreach (var i in live.Values)
            {
                if (ReferenceEquals(i.AttachedTo, null)) continue;
                if (i.AttachedTo == null) i.AttachedTo = null;
                else i.Position = i.AttachedTo.transform.position;
            }
        }

        internal static bool IsEventPath(string path) =>
            !string.IsNullOrEmpty(path) && (path.StartsWith("event:/", StringComparison.Ordinal) || path.StartsWith("snapshot:/", StringComparison.Ordinal));

        internal static FMOD.GUID GuidOf(string path)
        {
            var guid = new FMOD.GUID(new Guid(MD5.HashData(Encoding.UTF8.GetBytes(path))));
            pathsByGuid[guid] = path;
            return guid;
        }

        internal static string PathOf(FMOD.GUID guid) => pathsByGuid.TryGetValue(guid, out string path) ? path : null;

        internal static FMOD.Studio.PARAMETER_ID ParameterIdOf(string name)
        {
            byte[] h = MD5.HashData(Encoding.UTF8.GetBytes(name));
            var id = new FMOD.Studio.PARAMETER_ID { data1 = BitConverter.ToUInt32(h, 0), data2 = BitConverter.ToUInt32(h, 4) };
            parameterNames[id] = name;
            return id;
        }

        internal static string ParameterName(FMOD.Studio.PARAMETER_ID id) => parameterNames.TryGetValue(id, out string name) ? name : null;

        internal static FmodInstance Create(string path)
        {
            var inst = new FmodInstance { Handle = nextHandle++, Path = path };
            instances.Add(inst);
            live.Add(inst.Handle, inst);
            return inst;
        }

        internal static FmodInstance Get(int handle) => live.TryGetValue(handle, out var inst) ? inst : null;

        internal static void Destroy(FmodInstance inst)
        {
            inst.Valid = false;
            inst.Playing = false;
            live.Remove(inst.Handle);
        }

        internal static void SetGlobal(string name, float value) => globalParameters[name] = value;

        internal static void AddOneShot(string path, Vector3 position, GameObject attachedTo)
        {
            oneShots.Add(new FmodOneShot { Path = path, Position = position, AttachedTo = attachedTo, Frame = Time.frameCount, Time = Time.time });
        }
    }
}
