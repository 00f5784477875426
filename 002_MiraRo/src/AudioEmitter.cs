/*
 * Wraps a single FMOD event instance per component. The Play overloads choose the event, then stop
 * or release the previous instance, resolve the event description and start a new instance
 * attached to this GameObject. SetParameter writes to the live instance. While the emitter is
 * active and the StopEventsOutsideMaxDistance setting is on, it also records each value in
 * cachedParams, which PlayInstance reapplies after starting and Stop clears. OnEnable plays when
 * playOnAwake is set, and OnDisable stops with fadeout.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;


namespace MiraRo
{
    public class AudioEmitter : MonoBehaviour
    {
    
        [SerializeField] private bool playOnAwake;
        [SerializeField] private EventReference eventReference;

        /// <summary>
        /// This is the description last resolved by Play. Play's non-stopping branch asks it
        /// whether the event is a one-shot, and SetParameter looks parameter IDs up on it.
        /// </summary>
        private FMOD.Studio.EventDescription eventDescription;
        private FMOD.Studio.EventInstance instance;
        /// <summary>
        /// Holds one entry per parameter name, with its ID and last value, added only through
        /// SetParameter's caching branch.
        /// </summary>
        private List<ParamRef> cachedParams = new();

        /// <summary>
        /// Set to true when PlayInstance starts an instance and back to false in Stop, but only
        /// when Stop found a valid instance.
        /// </summary>
        private bool isActive;

        
        public void Play(bool stopPrevious = true)
        {
            // Stopping here fades out and releases the previous instance. Otherwise a
            // still-valid one-shot is released, and it finishes on its own; anything else would
            // never finish, so it is stopped as well.
            if (stopPrevious)
            {
                Stop(true);
            }
            else if (instance.isValid())
            {
                eventDescription.isOneshot(out bool isOneshot);
                
                if (isOneshot)
                {
                    instance.release();
                    instance.clearHandle();
                }
                else
                {
                    Stop(true);
                }
            }

            // By this point the previous instance is already stopped or released, so playing an
            // empty reference leaves the emitter silent.
            if (eventReference.IsNull)
            {
                Debug.LogWarning($"Attempted to play a null event reference.");
                return;
            }
            
            // The description is resolved again on every call, even when the reference is
            // unchanged.
            eventDescription = RuntimeManager.GetEventDescription(eventReference);

            if (!eventDescription.isValid())
            {
                Debug.LogWarning($"Attempted to play an invalid event reference: {eventReference}");
                return;
            }

            PlayInstance();
        }
        
        /// <summary>
        /// The parameter is applied after starting. If Play returned early, there is no valid
        /// instance, so only the caching branch of SetParameter can take effect.
        /// </summary>
        public void PlayWithParameter(string paramName, ControlValue paramValue, bool stopPrevious = true)
        {
            Play(stopPrevious);
            SetParameter(paramName, paramValue);
        }
        
        public void Play(EventReference @event, bool stopPrevious = true)
        {
            eventReference = @event;
            Play(stopPrevious);
        }
        
        public void PlayWithParameter(EventReference @event, string paramName, ControlValue paramValue, bool stopPrevious = true)
        {
            Play(@event, stopPrevious);
            SetParameter(paramName, paramValue);
        }
        
        /// <summary>
        /// The path is turned into a GUID, and an EventNotFoundException from the lookup is caught
        /// and logged. If the lookup throws, the stored reference keeps its previous value.
        /// </summary>
        public void Play(string eventName, bool stopPrevious = true)
        {
            try
            {
                FMOD.GUID guid = RuntimeManager.PathToGUID(eventName);
                eventReference = new EventReference()
                {
                    Guid = guid
                };
                eventDescription = RuntimeManager.GetEventDescription(eventReference);
                
                Play(stopPrevious);
            }
            catch (EventNotFoundException)
            {
                Debug.LogWarning($"Could not find event with name: {eventName}");
                return;
            }
        }
        
        public void PlayWithParameter(string eventName, string paramName, ControlValue paramValue,
            bool stopPrevious = true)
        {
            Play(eventName, stopPrevious);
            SetParameter(paramName, paramValue);
        }
        
        private void PlayInstance()
        {   
            // Play has already stopped or released any previous instance, so the handle is dropped
            // and createInstance below fills a fresh one.
            instance.clearHandle();

            if (!instance.isValid())
            {
                eventDescription.createInstance(out instance);
            }
            
            // Attaching lets FMOD update the instance's 3D position from this object's transform.
            RuntimeManager.AttachInstanceToGameObject(instance, gameObject);
            instance.start();

            isActive = true;

            // Reapplies the cached values so parameters recorded before a restart carry over to
            // the new instance.
            foreach (var param in cachedParams)
                instance.setParameterByID(param.ID, param.Value);
        }

        /// <summary>
        /// Release lets FMOD destroy the instance once it has stopped. With fadeout the handle is
        /// kept, so IsPlaying can still see the fading instance. An immediate stop clears the
        /// handle right away.
        /// </summary>
        public void Stop(bool allowFadeout = true)
        {
            if (instance.isValid())
            {
                var stopMode = allowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE;
                instance.stop(stopMode);
                instance.release();
                
                if (!allowFadeout)
                {
                    instance.clearHandle();
                }

                isActive = false;
                cachedParams.Clear();
            }
        }
        
        /// <summary>
        /// Any state other than STOPPED counts as playing, including a fade-out still in progress.
        /// </summary>
        public bool IsPlaying()
        {
            if (instance.isValid())
            {
                instance.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE state);
                return state != FMOD.Studio.PLAYBACK_STATE.STOPPED;
            }
            return false;
        }

        public void SetParameter(string name, ControlValue value, bool ignoreSeekSpeed = false)
        {
            if (Settings.Instance.StopEventsOutsideMaxDistance && isActive)
            {
                // The first call for a name adds an entry with the ID from the description, and
                // later calls for that name only overwrite its value.
                var paramRef = cachedParams.Find(x => x.Name == name);
                if (paramRef == null)
                {
                    eventDescription.getParameterDescriptionByName(name, out PARAMETER_DESCRIPTION desc);
                    paramRef = new ParamRef
                    {
                        ID = desc.id,
                        Name = desc.name,
                    };
                    cachedParams.Add(paramRef);
                }
                paramRef.Value = value;
            }
            if (instance.isValid())
            {
                // ignoreSeekSpeed is passed straight to FMOD, so a value can jump instead of
                // easing toward the target.
                instance.setParameterByName(name, value, ignoreSeekSpeed);
            }
        }

        private void OnEnable()
        {
            if (playOnAwake && !eventReference.IsNull)
            {
                Debug.Log("play " + name);
                Play();
            } 
        }

        private void OnDisable()
        {
            // Stopping on disable uses fadeout, so a disabled emitter can still be heard briefly
            // while the fade finishes.
            Stop();
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position, "AudioSource Gizmo", true, Color.yellow);
        }
    }
}
