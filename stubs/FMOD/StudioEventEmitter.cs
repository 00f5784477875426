// Stand-in for FMODUnity's StudioEventEmitter: a component that plays its EventReference as one instance attached to its object.
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;

        private EventInstance instance;
        private string instancePath;

        public EventInstance EventInstance => instance;

        /// <summary>Starts the event; a playing instance of the same event restarts, another event replaces it.</summary>
        public void Play()
        {
            if (EventReference.IsNull) return;
            var description = RuntimeManager.GetEventDescription(EventReference);
            if (!description.isValid())
            {
                Debug.LogWarning("[FMOD] Event not found: " + EventReference, this);
                return;
            }

            string path = FmodDevice.PathOf(EventReference.Guid) ?? EventReference.Path;
            if (instance.isValid() && instancePath != path) Stop();
            if (!instance.isValid())
            {
                description.createInstance(out instance);
                instancePath = path;
            }
            RuntimeManager.AttachInstanceToGameObject(instance, gameObject);
            instance.start();
        }

        public void Stop()
        {
            if (!instance.isValid()) return;
            // This stub always asks for a fadeout, while FMODUnity's emitter chooses the stop mode
            // from its AllowFadeout setting.
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
            instance.clearHandle();
        }

        public bool IsPlaying()
        {
            if (!instance.isValid()) return false;
            instance.getPlaybackState(out PLAYBACK_STATE state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            if (instance.isValid()) instance.setParameterByName(name, value, ignoreseekspeed);
        }

        private void OnDestroy() => Stop();
    }
}
