/*
 * Extends the Input System's PlayerInput with per-player getters that read live InputActions,
 * manually set serialized values, or nothing, as chosen by source. Axis getters go through
 * ReadInputValue and button getters through ReadButton. In UserInput mode each read also copies
 * the live value into the matching serialized field, so switching to Manual starts from the last
 * read state. Button getters return a ButtonInputState snapshot of the held state plus this-frame
 * edges. LateUpdate first advances the manual buttons' edge tracking and then clears jump and look
 * delta, so those manual inputs last one frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEssentials.Collections;
using UnityEssentials;

namespace MiraRo.Players
{
    public class PlayerInputController : PlayerInput
    {
        /// <summary>
        /// This is a bool value with edge detection. Update compares value with the value seen at
        /// the previous Update, so the edge flags change only when Update runs, once per
        /// LateUpdate.
        /// </summary>
        [Serializable]
        public class ButtonInput : BoolValue, IDrawInlined
        {
            public bool Pressed => value;
            public bool PerformedThisFrame { get; private set; }
            public bool ReleasedThisFrame { get; private set; }

            private bool lastValue;

            public void Update()
            {
                // If value was false at the last Update and is true now, PerformedThisFrame is
                // true. At the next Update, with value still true, it drops to false.
                PerformedThisFrame = value && !lastValue;
                ReleasedThisFrame = !value && lastValue;
                lastValue = value;
            }
        }
        /// <summary>
        /// A snapshot of one button, built from a ButtonInput, from two raw pressed flags, or from
        /// a live InputAction. The default value is all false.
        /// </summary>
        [Serializable]
        public struct ButtonInputState
        {
            public bool pressed, performedThisFrame, releasedThisFrame;

            public ButtonInputState(ButtonInput b)
            {
                pressed = b.Pressed;
                performedThisFrame = b.PerformedThisFrame;
                releasedThisFrame = b.ReleasedThisFrame;
            }
            /// <summary>
            /// For example, pressedNow true and pressedLastFrame false give performed true and
            /// released false.
            /// </summary>
            public ButtonInputState(bool pressedNow, bool pressedLastFrame)
            {
                pressed = pressedNow;
                performedThisFrame = pressedNow && !pressedLastFrame;
                releasedThisFrame = !pressedNow && pressedLastFrame;
            }
            /// <summary>
            /// The edges come from the Input System's own per-frame queries, not from ButtonInput
            /// tracking.
            /// </summary>
            public ButtonInputState(InputAction a)
            {
                pressed = a.IsPressed();
                performedThisFrame = a.WasPerformedThisFrame();
                releasedThisFrame = a.WasReleasedThisFrame();
            }
        }

        /// <summary>
        /// None makes every getter return zero or all-false. Manual returns the serialized fields
        /// below, and UserInput reads the actions.
        /// </summary>
        public InputSource source = InputSource.UserInput;

        public enum InputSource
        {
            None,
            UserInput,
            Manual
        }

        public enum CheckState
        {
            None,
            PerformedThisFrame,
            Pressed,
            ReleasedThisFrame
        }

        #region Fields
        #region Input Axis
        /// <summary>
        /// These are the Manual-mode axis values. In UserInput mode every read overwrites them with
        /// the latest live value.
        /// </summary>
        [SerializeField, EnabledIf(nameof(source), InputSource.Manual)] private Vector2 moveInput;
        [SerializeField, EnabledIf(nameof(source), InputSource.Manual)] private Vector2 lookInput;
        [SerializeField, EnabledIf(nameof(source), InputSource.Manual)] private Vector2 lookDeltaInput;
        #endregion

        #region Button Inputs
        /// <summary>
        /// Jump and look delta are cleared by ConsumeInputs on every LateUpdate. The other manual
        /// buttons stay held until something changes them.
        /// </summary>
        [SerializeField, EnabledIf(nameof(source), InputSource.Manual)] private ButtonInput jumpInput;
        [SerializeField, EnabledIf(nameof(source), InputSource.Manual)] private ButtonInput runInput, secondaryMoveStateInput, crouchInput;
        [SerializeField, EnabledIf(nameof(source), InputSource.Manual)] private ButtonInput interactInput;
        [SerializeField, EnabledIf(nameof(source), InputSource.Manual)] private ButtonInput dropInput, throwInput, scrollUpInput, scrollDownInput;
        [SerializeField, EnabledIf(nameof(source), InputSource.Manual)] private ButtonInput flashlightInput;
        #endregion
        #endregion

        [Serializable]
        public class InputActionReferenceDictionary : SerializedDictionary<string, InputActionReference> { }

        [Serializable]
        public class InputActionRefs
        {
            public InputActionReference move;
            public InputActionReference look;
            public InputActionReference lookDelta;
            public InputActionReference jump;
            public InputActionReference run;
            public InputActionReference secondaryMoveState;
            public InputActionReference crouch;
            public InputActionReference interact;
            public InputActionReference dropItem;
            public InputActionReference throwItem;
            public InputActionReference scrollUp;
            public InputActionReference scrollDown;
            public InputActionReference flashlight;

            /// <summary>
            /// Yields only the assigned references, in declaration order, so SetActive skips empty
            /// slots.
            /// </summary>
            public IEnumerable<InputActionReference> EnumerateActions()
            {
                if (move != null) yield return move;
                if (look != null) yield return look;
                if (lookDelta != null) yield return lookDelta;
                if (jump != null) yield return jump;
                if (run != null) yield return run;
                if (secondaryMoveState != null) yield return secondaryMoveState;
                if (crouch != null) yield return crouch;
                if (interact != null) yield return interact;
                if (dropItem != null) yield return dropItem;
                if (throwItem != null) yield return throwItem;
                if (scrollUp != null) yield return scrollUp;
                if (scrollDown != null) yield return scrollDown;
                if (flashlight != null) yield return flashlight;
            }

            public void SetActive(bool state)
            {
                foreach (var action in EnumerateActions())
                    if (state)
                        action.action.Enable();
                    else action.action.Disable();
            }
        }

        [SerializeField] private InputActionRefs playerActions = new();
        /// <summary>
        /// This is off by default, so disabling the component leaves the actions enabled, while
        /// OnEnable always enables them.
        /// </summary>
        [UnityEngine.Space(20)]
        public bool autoDisableInputActions = false;
        public InputActionRefs InputActions => playerActions;

        #region Methods
        //  Input Getters
        /// <summary>
        /// Returns the move input axis, no smoothing or curve evaluation.
        /// </summary>
        public Vector2 MoveInput => ReadInputValue(playerActions.move, ref moveInput);
        /// <summary>
        /// Returns the Look input axis, no smoothing or curve evaluation.
        /// </summary>
        public Vector2 LookInput => ReadInputValue(playerActions.look, ref lookInput);
        /// <summary>
        /// Returns the Look Delta input axis, no smoothing or curve evaluation.
        /// </summary>
        public Vector2 LookDeltaInput => ReadInputValue(playerActions.lookDelta, ref lookDeltaInput);
        /// <summary>
        /// Turns the look axis into a per-frame delta at 720 per second of unscaled time. A
        /// full-deflection axis of 1 at 60 fps adds 12 per frame, whatever the time scale.
        /// </summary>
        public Vector2 CombinedLookDeltaInput => LookDeltaInput + (LookInput * Time.unscaledDeltaTime * 720f);
        /// <summary>
        /// In UserInput mode each button getter also writes the pressed state into its ButtonInput
        /// field, which Manual mode then reads.
        /// </summary>
        public ButtonInputState JumpInput => ReadButton(playerActions.jump, ref jumpInput);
        public ButtonInputState RunInput => ReadButton(playerActions.run, ref runInput);
        public ButtonInputState SecondaryMoveStateInput => ReadButton(playerActions.secondaryMoveState, ref secondaryMoveStateInput);
        public ButtonInputState CrouchInput => ReadButton(playerActions.crouch, ref crouchInput);
        public ButtonInputState InteractInput => ReadButton(playerActions.interact, ref interactInput);
        public ButtonInputState DropItemInput => ReadButton(playerActions.dropItem, ref dropInput);
        public ButtonInputState ThrowItemInput => ReadButton(playerActions.throwItem, ref throwInput);
        public ButtonInputState ScrollUpInput => ReadButton(playerActions.scrollUp, ref scrollUpInput);
        public ButtonInputState ScrollDownInput => ReadButton(playerActions.scrollDown, ref scrollDownInput);
        public ButtonInputState FlashlightInput => ReadButton(playerActions.flashlight, ref flashlightInput);

        private void OnEnable()
        {
            playerActions.SetActive(true);
        }
        private void OnDisable()
        {
            if (autoDisableInputActions)
                playerActions.SetActive(false);
        }

        private void LateUpdate()
        {
            // The edge flags of the manual buttons, read from the next frame on.
            foreach (var button in new[] { jumpInput, runInput, secondaryMoveStateInput, crouchInput, interactInput, dropInput, throwInput, scrollUpInput, scrollDownInput, flashlightInput })
                button.Update();
            // Clearing runs after the edge update. A manual jump set during a frame reads as
            // pressed that frame, as performed but not pressed in the next frame, and as released
            // in the frame after.
            ConsumeInputs();
        }
        /// <summary>
        /// Resets the one-shot manual inputs. In UserInput mode the next read overwrites both
        /// fields anyway.
        /// </summary>
        public void ConsumeInputs()
        {
            jumpInput.value = false;
            lookDeltaInput = Vector2.zero;
        }
        /// <summary>
        /// new T() is the zero value, for example Vector2.zero. A null action gives zero in every
        /// mode, including Manual, so a manual axis needs an assigned action reference to be read.
        /// </summary>
        private T ReadInputValue<T>(InputActionReference inputAction, ref T backingField) where T : struct
        {
            if (inputAction == null)
                return new T();
            if (source == InputSource.None)
                return new T();
            else if (source == InputSource.UserInput)
            {
                var value = inputAction.action.ReadValue<T>();
                backingField = value;
                return value;
            }
            else
            {
                // Manual mode returns the serialized value unchanged, and only ConsumeInputs or
                // outside code alters it.
                return backingField;
            }
        }
        /// <summary>
        /// In Manual mode the edge flags come from the ButtonInput, updated in LateUpdate.
        /// </summary>
        private ButtonInputState ReadButton(InputActionReference inputAction, ref ButtonInput backingField)
        {
            // None reports released with no edges.
            if (source == InputSource.None)
                return new ButtonInputState(false, false);
            else if (source == InputSource.UserInput)
            {
                if (inputAction != null)
                {
                    bool pressed = inputAction.action.IsPressed();
                    // This mirrors the live state into the serialized button so a later switch to
                    // Manual keeps it held. The returned edges still come from the action itself.
                    backingField.value = pressed;
                    return new(inputAction.action);
                }
                else
                    return default;
            }
            else
            {
                // Unlike the axes, Manual returns the serialized button even when no action is
                // assigned.
                return new(backingField);
            }
        }
        #endregion
    }
}
