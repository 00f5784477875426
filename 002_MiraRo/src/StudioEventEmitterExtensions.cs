/*
 * Extension methods that point a StudioEventEmitter at a new event, by path or by reference, and
 * play it. They can optionally stop current playback first, and one also sets a parameter after
 * playing.
 */
using FMODUnity;

namespace MiraRo
{
    public static class StudioEventEmitterExtensions
    {
        public static void Play(this StudioEventEmitter emitter, string eventName, bool stop = false)
        {
            if (stop) emitter.Stop();
            // The path is resolved to a GUID through the runtime manager, and only that GUID is
            // stored on the reference.
            emitter.EventReference = new EventReference { Guid = RuntimeManager.PathToGUID(eventName) };
            emitter.Play();
        }
        
        public static void Play(this StudioEventEmitter emitter, EventReference eventReference, bool stop = false)
        {
            if (stop) emitter.Stop();
            emitter.EventReference = eventReference;
            emitter.Play();
        }

        public static void PlayWithParameter(this StudioEventEmitter emitter, EventReference eventReference,
            string parameterName, float parameterValue, bool stop = false)
        {
            if (stop) emitter.Stop();
            emitter.EventReference = eventReference;
            emitter.Play();
            
            // The parameter is set after Play, once the emitter has switched to the new event.
            emitter.SetParameter(parameterName, parameterValue);
        }
    }
}
