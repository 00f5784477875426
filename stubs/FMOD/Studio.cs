// Stand-in for FMOD Studio's API (System, EventDescription, EventInstance and their value types), backed by the FmodDevice registry.
using FMODUnity;
using UnityEngine;

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING,
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public struct PARAMETER_ID
    {
        public uint data1;
        public uint data2;
    }

    public struct PARAMETER_DESCRIPTION
    {
        public string name;
        public PARAMETER_ID id;
    }

    /// <summary>The Studio system: holds the global parameters.</summary>
    public struct System
    {
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            FmodDevice.SetGlobal(name, value);
            return RESULT.OK;
        }
    }

    public struct EventDescription
    {
        private readonly string path;

        internal EventDescription(string path) { this.path = path; }

        public bool isValid() => path != null;

        public RESULT createInstance(out EventInstance instance)
        {
            instance = default;
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            instance = new EventInstance(FmodDevice.Create(path).Handle);
            return RESULT.OK;
        }

        // Instances of this device play until stopped, so no event ends by itself.
        public RESULT isOneshot(out bool oneshot)
        {
            oneshot = false;
            return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default;
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            parameter = new PARAMETER_DESCRIPTION { name = name, id = FmodDevice.ParameterIdOf(name) };
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        private int handle;

        internal EventInstance(int handle) { this.handle = handle; }

        internal FmodInstance State => handle == 0 ? null : FmodDevice.Get(handle);

        public bool isValid() => State != null;

        public void clearHandle() => handle = 0;

        /// <summary>Starts the event, or restarts it from the beginning when it is already playing.</summary>
        public RESULT start()
        {
            var s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Playing = true;
            s.TimelinePosition = 0;
            s.StartCount++;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            var s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            // The mode is ignored, so ALLOWFADEOUT ends the event at once in this stub, while FMOD
            // lets it fade out through the STOPPING state.
            s.Playing = false;
            if (s.Released) FmodDevice.Destroy(s);
            return RESULT.OK;
        }

        /// <summary>The instance goes away once it is stopped (at once when it is not playing).</summary>
        public RESULT release()
        {
            var s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Released = true;
            if (!s.Playing) FmodDevice.Destroy(s);
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            var s = State;
            // This stub reports only PLAYING or STOPPED, while FMOD also reports STARTING,
            // STOPPING and SUSTAINING.
            state = s != null && s.Playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            var s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            // This stub stores any name and ignores ignoreseekspeed, while FMOD returns
            // ERR_EVENT_NOTFOUND for a parameter the event lacks.
            s.Parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            var s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            string name = FmodDevice.ParameterName(id);
            if (name == null) return RESULT.ERR_INVALID_PARAM;
            s.Parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            var s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Paused = paused;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            var s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Volume = volume;
            return RESULT.OK;
        }

        public RESULT setTimelinePosition(int position)
        {
            var s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.TimelinePosition = position;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            var s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            // This stub keeps only the position and drops the velocity, forward and up that FMOD
            // keeps.
            s.Position = new Vector3(attributes.position.x, attributes.position.y, attributes.position.z);
            return RESULT.OK;
        }
    }
}
