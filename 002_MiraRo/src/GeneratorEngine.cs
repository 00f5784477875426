/*
 * Runs a generator that is started by cranking a lever to build up starter charge and then
 * pressing a button. Upward lever moves add charge and FixedUpdate bleeds it away. Once the charge
 * reaches the required level the button ignites the engine, and pressing it again stops the engine
 * only when canStop is set. Ignition and stopping drive the animator, the sound emitter, the
 * status lamps, an optional door and an optional lamp, and raise the Ignited and Stopped events.
 * Start subscribes to the lever and button without null checks, so both must be assigned.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using static UnityEssentials.ExposeProperties;

namespace MiraRo
{
    public class GeneratorEngine : MonoBehaviour, IVariableProvider
    {
        [SerializeField] private Lever starterLever;
        [SerializeField] private Button starterButton;
        [FormerlySerializedAs("statusLamps"), SerializeField] private Lamp[] lamps;
        [SerializeField] private Lamp statusLamp;
        [SerializeField] private Animator animator;

        [Header("Sound Parameters")]
        public float rpm = 0.3f;
        public float gear = 2f;
        public float engineLoad = 0.5f;
        public float speed, boostAmount;

        [SerializeField] private bool canStop;
        [SerializeField] private float requiredStarterCharge = 3f;
        [SerializeField, UnityEssentials.CurveUsage(0, 0, 1, 1, UnityEssentials.CurveColor.Green)]
        private AnimationCurve starterIncreaseRateCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] private float maxStarterCharge = 3f;
        [SerializeField] private float starterIncreaseRate = 5f;
        [SerializeField] private float starterDecreaseRate = 0.2f;
        [SerializeField] private AudioEmitter soundEmitter;
        [Header("Ignition Effects")]
        [SerializeField] private Door doorToOpen;
        [SerializeField] private Lamp lampToTurnOn;

        private float starterCharge;
        private float lastStarterCrankState;

        /// <summary>
        /// Charge as a fraction of maxStarterCharge: a charge of 1.5 out of 3 gives 0.5.
        /// </summary>
        public float NormalizedStarterCharge => starterCharge / maxStarterCharge;
        public bool CanIgnite => IsIgnited == false && starterCharge >= requiredStarterCharge;
        public bool IsIgnited { get; private set; }
        public event Action Ignited, Stopped;

        void Start()
        {
            starterLever.ValueChanged += OnStarterCrankChange;
            starterButton.ValueChanged += OnStarterButton;
        }

        void Update()
        {
            // Each lamp shows On while the engine runs, Blinking once it can be ignited, and Off
            // otherwise.
            if (statusLamp)
            {
                statusLamp.SetState(IsIgnited ? Lamp.State.On : CanIgnite ? Lamp.State.Blinking : Lamp.State.Off);
            }

            if (lamps.Length > 0)
            {
                foreach (var lamp in lamps)
                {
                    if (IsIgnited)
                        lamp.SetState(Lamp.State.On);
                    else if (CanIgnite)
                        lamp.SetState(Lamp.State.Blinking);
                    else
                        lamp.SetState(Lamp.State.Off);
                }
            }
        }

        private void OnStarterCrankChange(ControlValue v)
        {
            // Only upward lever movement charges the starter. With starterIncreaseRate 5, a move
            // from 0.2 to 0.6 adds 5 × 0.4 × curve(0.6), which is 1.2 with the default linear
            // curve. A downward move only records the new position.
            if (v > lastStarterCrankState)
            {
                var increaseAmount = starterIncreaseRate * ((float)v - lastStarterCrankState);
                this.starterCharge += increaseAmount * starterIncreaseRateCurve.Evaluate((float)v);
            }

            lastStarterCrankState = v;
        }

        private void OnStarterButton(ControlValue v)
        {
            if (v)
            {
                if (CanIgnite)
                {
                    Ignite();
                }
                else
                {
                    if (IsIgnited && canStop)
                        Stop();
                }
            }
        }

        private void Ignite()
        {
            IsIgnited = true;
            animator.SetBool("engineIgnited", true);
            Ignited?.Invoke();
            SetOutputs(IsIgnited);
            
            soundEmitter.SetParameter("IgnitionState", 1f);
        }

        private void Stop()
        {
            IsIgnited = false;
            animator.SetBool("engineIgnited", false);
            Stopped?.Invoke();
            SetOutputs(IsIgnited);
            
            soundEmitter.SetParameter("IgnitionState", 0f);
        }

        private void SetOutputs(bool state)
        {
            if (doorToOpen)
            {
                // Unlocking before SetState keeps the lock from blocking the door when it opens on
                // ignition. On stop the door is locked first and then closed.
                doorToOpen.Locked = !state;
                doorToOpen.SetState(state);
            }

            if (lampToTurnOn)
            {
                lampToTurnOn.SetState(state);
            }
        }

        void FixedUpdate()
        {
            // A running engine clears the charge, so after a stop the lever has to be cranked up
            // again before the next start.
            if (IsIgnited)
                starterCharge = 0;

            if (starterCharge > 0)
            {
                // At starterDecreaseRate 0.2, a charge of 3 drains in 15 seconds.
                starterCharge -= starterDecreaseRate * Time.fixedDeltaTime;
            }
        }

        public void GetExposedVariable(int index, ref ControlValue value, ref string id)
        {
            switch (index)
            {
                case 0:
                    value = IsIgnited; id = nameof(IsIgnited); break;
                case 1:
                    value = CanIgnite; id = nameof(CanIgnite); break;
                case 2:
                    value = NormalizedStarterCharge; id = nameof(NormalizedStarterCharge); break;
            }
        }
    }
}
