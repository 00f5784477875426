/*
 * Radio module that plays tracks from a list of FMOD events through one event instance at a time.
 * Start wires the power, play/pause, next and previous buttons and the item slot; music discs
 * placed in the slot add their event to the list. Playback is paused whenever the radio is
 * switched off or the user has paused it. The radio turns itself off when grid power is lost, and
 * it reports consumption on the decorations grid only while switched on.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace MiraRo
{
    public class MusicPlayerModule : VehicleModule, IPowerConsumer
    {
        [Header("Controls")] [SerializeField] private Button btnPowerSwitch;
        [SerializeField] private Button btnPlayPause;
        [SerializeField] private Button btnPreviousSong;
        [SerializeField] private Button btnNextSong;
        [SerializeField] private ValueProvider volumeDial;
        [Header("ItemSlot")] [SerializeField] private ItemSlot itemSlot;

        private int powerConsumptionRate = 1;

        [Header("FMOD")] [SerializeField] private List<EventReference> musicLibrary = new();
        [Header("Power")] private bool hasPower;
        private bool radioPowered;
        private float soundVolume = 1;
        private bool userPaused;
        private FMOD.Studio.EventInstance currentInstance;
        /// <summary>
        /// True only while currentInstance holds a created instance; every method checks it before
        /// touching the handle.
        /// </summary>
        private bool hasInstance;
        /// <summary>
        /// -1 means no track is selected.
        /// </summary>
        private int currentTrackIndex = -1;

        private IPowerConsumer powerConsumerImplementation;

        private void TogglePower()
        {
            SetPower(!radioPowered);
        }

        /// <summary>
        /// With no instance this only flips the flag, which SetPower and AddMusicTrack check before
        /// starting playback.
        /// </summary>
        private void TogglePlayPause()
        {
            userPaused = !userPaused;
            CheckPauseState();
        }

        /// <summary>
        /// Selects the first track when none is selected, otherwise wraps (index 2 of 3 goes to 0).
        /// It plays the track only if the radio is on, and a user pause still applies through
        /// CheckPauseState.
        /// </summary>
        private void NextTrack()
        {
            if (musicLibrary.Count == 0)
            {
                return;
            }

            if (currentTrackIndex < 0)
                currentTrackIndex = 0;
            else
                currentTrackIndex = (currentTrackIndex + 1) % musicLibrary.Count;

            if (radioPowered)
                PlayCurrentTrackFromStart();
        }

        /// <summary>
        /// Wired to the previous button: restarts the current track instead of changing it.
        /// </summary>
        private void RestartTrack()
        {
            if (!hasInstance)
                return;

            currentInstance.setTimelinePosition(0);
        }

        /// <summary>
        /// Creates an instance only when none exists and the user has not paused; an existing
        /// instance is just paused or resumed.
        /// </summary>
        private void SetPower(bool radioActive)
        {
            radioPowered = radioActive;

            if (radioPowered && !hasInstance && !userPaused)
            {
                EnsureTrackSelected();

                if (currentTrackIndex >= 0)
                    PlayCurrentTrackFromStart();
            }

            CheckPauseState();
        }

        private void CheckPauseState()
        {
            if (!hasInstance)
                return;

            bool shouldPause = (!radioPowered) || userPaused;
            currentInstance.setPaused(shouldPause);
        }

        /// <summary>
        /// Ignores invalid selections, fades out the old instance, then creates one attached to
        /// this object and its Rigidbody at the current volume.
        /// </summary>
        private void PlayCurrentTrackFromStart()
        {
            if (musicLibrary.Count == 0 || currentTrackIndex < 0 || currentTrackIndex >= musicLibrary.Count || musicLibrary[currentTrackIndex].IsNull)
            {
                return;
            }

            StopAndReleaseCurrent(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            currentInstance = FMODUnity.RuntimeManager.CreateInstance(musicLibrary[currentTrackIndex]);

            RuntimeManager.AttachInstanceToGameObject(currentInstance, gameObject, GetComponent<Rigidbody>());

            currentInstance.setVolume(soundVolume);
            currentInstance.start();

            hasInstance = true;
            CheckPauseState();
        }

        /// <summary>
        /// Stops, releases and clears the handle, then marks that no instance exists so later calls
        /// skip it.
        /// </summary>
        private void StopAndReleaseCurrent(FMOD.Studio.STOP_MODE stopMode)
        {
            if (!hasInstance)
                return;

            currentInstance.stop(stopMode);
            currentInstance.release();
            currentInstance.clearHandle();
            hasInstance = false;
        }

        private void EnsureTrackSelected()
        {
            if (musicLibrary.Count == 0)
            {
                currentTrackIndex = -1;
                return;
            }

            if (currentTrackIndex < 0 || currentTrackIndex >= musicLibrary.Count)
                currentTrackIndex = 0;
        }

        /// <summary>
        /// Accepts only music discs with a non-null event. A repeated disc is added again, and
        /// removing a disc leaves its track in the list.
        /// </summary>
        private void AddMusicTrack(Prop prop)
        {
            if (prop?.Item?.definition == null)
                return;

            if (prop.Item.definition.type != ItemType.MusicDisc)
                return;

            EventReference track = prop.Item.definition.musicEvent;

            if (track.IsNull)
                return;

            musicLibrary.Add(track);

            if (radioPowered && !hasInstance && !userPaused)
            {
                EnsureTrackSelected();

                if (currentTrackIndex >= 0)
                    PlayCurrentTrackFromStart();
            }
        }

        #region Unity Methods

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        /// <summary>
        /// Stops immediately so the instance does not keep playing after the module is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            StopAndReleaseCurrent(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        protected override void Start()
        {
            base.Start();
            
            // The previous slot content is ignored; only the new prop is passed on.
            itemSlot.ContentChanged += (lastProp, prop) => AddMusicTrack(prop);
            
            btnPowerSwitch.Pressed += TogglePower;
            btnPlayPause.Pressed += TogglePlayPause;
            btnNextSong.Pressed += NextTrack;
            btnPreviousSong.Pressed += RestartTrack;
        }

        /// <summary>
        /// Runs only while switched on: turns the radio off when grid power is gone, otherwise
        /// applies the volume dial each tick.
        /// </summary>
        protected override void TickUpdate()
        {
            if (!radioPowered)
                return;

            if (!HasPower)
            {
                SetPower(false);
                return;
            }

            soundVolume = (float)volumeDial.ReadValue();

            if (hasInstance)
                currentInstance.setVolume(soundVolume);
        }

        #endregion

        #region IPowerConsumer implementation

        public bool HasPower
        {
            get => hasPower;
            // Losing power also writes the power button back to off, so the control matches the
            // radio.
            set
            {
                hasPower = value;
                if (!value)
                {
                    btnPowerSwitch.WriteValue(false);
                    SetPower(false);
                }
            }
        }

        public void GetConsumption(out int powerUnits, out PowerGridType gridType)
        {
            // Draws powerConsumptionRate units only while the radio is switched on.
            powerUnits = radioPowered ? powerConsumptionRate : 0;
            gridType = PowerGridType.Decorations;
        }

        #endregion
    }
}
