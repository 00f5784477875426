/*
 * Drives a door's open state and animator through one of four control modes: direct player
 * interaction, a value provider whose value is the state, separate open and close triggers, or
 * manual calls. Every path ends in SetState, which applies the power and lock rules, updates the
 * animator and plays a sound on real changes. OnEnable hooks up the configured providers and snaps
 * the door to its current state without sound or animation, and OnDisable unhooks them. Save and
 * Load persist only the animator.
 */
using MiraRo.Players;
using MiraRo.Serialization;
using UnityEngine;
using UnityEngine.Serialization;
using static UnityEssentials.ExposeProperties;
using ISerializable = MiraRo.Serialization.ISerializable;

namespace MiraRo
{
    public class Door : MonoBehaviour, IInteractive, IPowerConsumer, ISerializable, IVariableProvider
    {
        public enum ControlMode
        {
            DirectInteraction,
            StateProvider,
            SeparateTriggers,
            Manual
        }

        [FormerlySerializedAs("needsEnergyToWork"), SerializeField] private bool needsPower = false;
        [SerializeField] private ControlMode controlMode = ControlMode.StateProvider;
        [SerializeField, Persistent] private bool locked;
        
        [SerializeField, UnityEssentials.ShowIf(nameof(controlMode), ControlMode.StateProvider)] private ValueProvider stateController;
        [SerializeField, UnityEssentials.ShowIf(nameof(controlMode), ControlMode.SeparateTriggers)] private ValueProvider openTrigger;
        [SerializeField, UnityEssentials.ShowIf(nameof(controlMode), ControlMode.SeparateTriggers)] private ValueProvider closeTrigger;
        [SerializeField, UnityEssentials.HideIf(nameof(controlMode), ControlMode.StateProvider), Persistent] public bool open;

        [SerializeField] private float animationTimeScale = 1f;
        [SerializeField] private Animator animator;

        [Header("Sound")]
        [SerializeField] private DoorSoundType soundType;
        [SerializeField] private AudioEmitter soundEmitter;

        [HideInInspector] public float openAmount;

        /// <summary>
        /// True only when the stored open flag is set and the door is unlocked.
        /// </summary>
        public bool Open => open && !Locked;
        public bool HasPower { get; set; }

        public bool Locked
        {
            get { return locked; }
            // Reapplies the current open flag after the lock changes, so locking an open door
            // closes it through SetState.
            set
            {
                locked = value;
                SetState(open);
            }
        }

        public string InteractionDescription => Locked ? null : open ? "Close" : "Open";

        private void OnStateControllerChange(ControlValue v) => SetState(v);

        public void SetState(bool newOpenState, bool ignoreLockedState = false, bool silent = false, bool skipAnimation = false, bool setLockedState = false)
        {
            // On a door that needs power and has none, every request is dropped, including lock
            // changes through setLockedState.
            if (needsPower && !HasPower)
                return;

            var oldState = open;

            // In this mode the argument sets the lock instead of the state: true unlocks, false
            // locks, and the open flag and animator stay as they are.
            if (setLockedState)
            {
                locked = !newOpenState;
                return;
            }

            // A locked door can only become open when ignoreLockedState is set, while closing
            // always goes through.
            open = newOpenState && (Locked == false || ignoreLockedState);
            animator.SetBool("open", open);
            animator.SetFloat("speed", animationTimeScale);

            if (skipAnimation)
            {
                // Advances the animator ten seconds in one step, so the transition plays out at
                // once instead of over time.
                animator.Update(10);
            }

            // Sound plays only on an actual change and never in the first second after a level
            // loads, so doors set up at load stay quiet.
            if (open != oldState && !silent && Time.timeSinceLevelLoad > 1f)
            {
                var soundEvent = soundType.GetSoundEvent(open);
                if (soundEvent != null)
                    PlaySound(soundEvent);
            }
        }

        private void OnOpenTrigger(ControlValue state)
        {
            // The triggers act only on a true value, and a return to false does nothing.
            if (state)
                SetState(true);
        }

        private void OnCloseTrigger(ControlValue state)
        {
            if (state)
                SetState(false);
        }

        public InteractionType GetAvailableInteraction(CanInteractCheckEventArgs args)
        {
            // Only the DirectInteraction mode offers the player an interaction.
            return controlMode == ControlMode.DirectInteraction ? InteractionType.Interact : InteractionType.None;
        }

        public PlayerInteractionFlags HoldInteractionFlags => PlayerInteractionFlags.All;

        public bool GetHandPlacement(out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            return false;
        }

        public void InteractStart(PlayerInteractEventArgs e)
        {
            if (Locked) return;
            
            SetState(!open);
        }

        void OnEnable()
        {
            if (animator == null)
                animator = GetComponentInChildren<Animator>();

            animator.SetFloat("speed", animationTimeScale);

            if (controlMode == ControlMode.StateProvider)
            {
                if (stateController)
                {
                    stateController.ValueChanged += OnStateControllerChange;
                    // Takes the provider's current value so the door starts in the state its
                    // controller already reports.
                    open = stateController.ReadValue();
                }
            }
            else if (controlMode == ControlMode.SeparateTriggers)
            {
                if (openTrigger)
                    openTrigger.ValueChanged += OnOpenTrigger;

                if (closeTrigger)
                    closeTrigger.ValueChanged += OnCloseTrigger;
            }

            // Applies the state silently with the animation skipped, so enabling shows the correct
            // pose with no sound.
            SetState(open, silent: true, skipAnimation: true);
        }

        private void OnDisable()
        {
            if (stateController)
            {
                stateController.ValueChanged -= OnStateControllerChange;
            }

            if (openTrigger)
                openTrigger.ValueChanged -= OnOpenTrigger;

            if (closeTrigger)
                closeTrigger.ValueChanged -= OnCloseTrigger;
        }

        public void Save(DataContainer data)
        {
            SerializationUtility.SaveAnimator(data, animator);
        }

        public void Load(DataContainer data)
        {
            SerializationUtility.LoadAnimator(data, animator);
        }

        public void GetConsumption(out int powerUnits, out PowerGridType gridType)
        {
            powerUnits = 0;
            gridType = PowerGridType.Master;
        }

        private void PlaySound(string sound)
        {
            if (soundEmitter && sound != null)
                soundEmitter.Play(sound);
        }

        public void GetExposedVariable(int index, ref ControlValue value, ref string id)
        {
            // Index 0 reports the stored open flag under the name Open, 1 the lock and 2
            // openAmount. Any other index leaves value and id unchanged.
            switch (index)
            {
                case 0: value = open ? 1 : 0; id = nameof(Open); break;
                case 1: value = locked ? 1 : 0; id = nameof(Locked); break;
                case 2: value = openAmount; id = "OpenAmount"; break;
            }
        }
    }
}
