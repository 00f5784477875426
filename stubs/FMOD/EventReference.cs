// Stand-in for FMODUnity's EventReference and ParamRef (serialized references to events and parameter values).
using System;
using FMOD;
using FMOD.Studio;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public GUID Guid;
        public string Path;

        public bool IsNull => Guid.IsNull;

        /// <summary>A reference to the event at that path (how the host fills serialized references).</summary>
        public static EventReference Find(string path) => new EventReference { Guid = RuntimeManager.PathToGUID(path), Path = path };

        public override string ToString() => string.IsNullOrEmpty(Path) ? Guid.ToString() : $"{Guid} {Path}";
    }

    [Serializable]
    public class ParamRef
    {
        public string Name;
        public float Value;
        public PARAMETER_ID ID;
    }
}
