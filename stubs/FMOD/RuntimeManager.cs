// Stand-in for FMODUnity's RuntimeManager, RuntimeUtils and EventNotFoundException (events are looked up by path; any event:/ or snapshot:/ path exists).
using System;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public class EventNotFoundException : Exception
    {
        public string Path;

        public EventNotFoundException(string path) : base("[FMOD] Event not found: " + path)
        {
            Path = path;
        }
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec) => new VECTOR { x = vec.x, y = vec.y, z = vec.z };

        public static ATTRIBUTES_3D To3DAttributes(Vector3 pos) => new ATTRIBUTES_3D
        {
            position = pos.ToFMODVector(),
            forward = new VECTOR { z = 1 },
            up = new VECTOR { y = 1 },
        };
    }

    public static class RuntimeManager
    {
        /// <summary>
        /// This stub returns a default struct, whereas FMOD gives the live Studio system.
        /// </summary>
        public static FMOD.Studio.System StudioSystem => default;

        public static GUID PathToGUID(string path)
        {
            // Any event:/ or snapshot:/ path resolves here, to an id hashed from the path; FMOD
            // looks the path up in the loaded banks instead.
            if (!FmodDevice.IsEventPath(path)) throw new EventNotFoundException(path);
            return FmodDevice.GuidOf(path);
        }

        public static EventReference PathToEventReference(string path) => new EventReference { Guid = PathToGUID(path), Path = path };

        /// <summary>An invalid description when the reference names no event.</summary>
        public static EventDescription GetEventDescription(EventReference eventReference)
        {
            string path = FmodDevice.PathOf(eventReference.Guid) ?? eventReference.Path;
            return FmodDevice.IsEventPath(path) ? new EventDescription(path) : default;
        }

        public static EventInstance CreateInstance(EventReference eventReference) => CreateInstance(GetEventDescription(eventReference), eventReference.ToString());

        public static EventInstance CreateInstance(string path) => CreateInstance(FmodDevice.IsEventPath(path) ? new EventDescription(path) : default, path);

        private static EventInstance CreateInstance(EventDescription description, string name)
        {
            // An unknown event logs a warning and yields a default instance here, where FMOD
            // throws EventNotFoundException.
            if (!description.isValid())
            {
                UnityEngine.Debug.LogWarning("[FMOD] Event not found: " + name);
                return default;
            }
            description.createInstance(out EventInstance instance);
            return instance;
        }

        public static void PlayOneShot(string path, Vector3 position = default) => PlayOneShot(path, position, null);

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default) =>
            PlayOneShot(FmodDevice.PathOf(eventReference.Guid) ?? eventReference.Path, position, null);

        public static void PlayOneShotAttached(string path, GameObject gameObject) => PlayOneShot(path, gameObject.transform.position, gameObject);

        public static void PlayOneShotAttached(EventReference eventReference, GameObject gameObject) =>
            PlayOneShot(FmodDevice.PathOf(eventReference.Guid) ?? eventReference.Path, gameObject.transform.position, gameObject);

        private static void PlayOneShot(string path, Vector3 position, GameObject attachedTo)
        {
            if (!FmodDevice.IsEventPath(path))
            {
                UnityEngine.Debug.LogWarning("[FMOD] Event not found: " + path);
                return;
            }
            // This stub only records the one-shot; FMOD creates, starts and releases an instance.
            FmodDevice.AddOneShot(path, position, attachedTo);
        }

        /// <summary>The instance follows the object's position each frame until the object is destroyed.</summary>
        public static void AttachInstanceToGameObject(EventInstance instance, GameObject gameObject, Rigidbody rigidBody = null)
        {
            // This stub ignores rigidBody, which FMOD uses for the instance's velocity.
            var state = instance.State;
            if (state == null) return;
            state.AttachedTo = gameObject;
            state.Position = gameObject.transform.position;
        }
    }
}
