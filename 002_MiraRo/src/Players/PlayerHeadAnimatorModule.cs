/*
 * Drives first-person head and camera motion for a player: animator parameters for bob,
 * locomotion, jump and land, a roll tilt from strafing and turning, and camera offsets from noise,
 * shake, kick and named custom motions. OnInit finds the Animator under the mouse-look transform,
 * seeds the tilt yaw, builds the custom-motion lookup and hooks the rig animator's active
 * character, so custom-motion offsets also feed head IK. OnUpdate writes animator parameters and
 * the tilt onto the mouse-look transform. OnLateUpdate then samples the feature classes and adds
 * their offsets onto the camera's current local pose. Those classes keep their own smoothing state
 * between frames, so each expects one call per frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiraRo.Animation;
using UnityEssentials;
using UnityEngine.Serialization;
using MiraRo.Animation.Characters;

namespace MiraRo.Players
{
    [AddComponentMenu("Players/Player Modules/Player Head Animator")]
    public class PlayerHeadAnimatorModule : PlayerModule
    {
        public float headBobMultiplier = 1;
        /// <summary>
        /// Jumps slower than min are ignored in OnLeftGround; otherwise the jump speed is mapped
        /// through this range's InverseLerp and clamped to 0..1 as the jump strength.
        /// </summary>
        public FloatRange jumpMagnitudeMultiplier = new FloatRange(1, 5);
        [SerializeField] Animation animation = new Animation();
        [SerializeField] AnimationParameters animationParameters = new AnimationParameters();
        [SerializeField] HeadTilt headTilt = new HeadTilt();
        [SerializeField] Noise noise = new Noise();
        [SerializeField] Shake shake = new Shake();
        [SerializeField] Kick kick = new Kick();
        [SerializeField] CustomMotion customMotion = new CustomMotion();
        [SerializeField, Range(0, 1)] float headBobIntensity;

        /// <summary>
        /// The product is clamped, so an intensity of 0.6 with a multiplier of 2 gives 1.2, which
        /// becomes 1.
        /// </summary>
        public float TotalHeadBobIntensity => Mathf.Clamp01(headBobIntensity * headBobMultiplier);

        /// <summary>
        /// Assigned in OnInit by a child search, so it is null before OnInit runs.
        /// </summary>
        Animator animator;
        public bool AnimatorEnabled { get => animator.enabled; set => animator.enabled = value; }

        /// <summary>
        /// With an empty parameter name the getter returns 0 and the setter does nothing; see
        /// GetParameter and SetParameter.
        /// </summary>
        public float FatigueLevel { get => GetParameter(animationParameters.fatigueLevelFloat); set => SetParameter(animationParameters.fatigueLevelFloat, value); }
        public float HurtLevel { get => GetParameter(animationParameters.hurtLevelFloat); set => SetParameter(animationParameters.hurtLevelFloat, value); }

        public float NoiseIntensity { get => noise.noiseIntensity; set => noise.noiseIntensity = value; }

        public override void OnInit()
        {
            // GetComponentInChildren checks the mouse-look transform itself first and then its
            // children.
            animator = player.MouseLookTransform.GetComponentInChildren<Animator>();
            // Seeding the last yaw with the current yaw keeps the first ApplyTilt call from
            // reading the whole starting yaw as one turn.
            headTilt.lastPlayerYaw = player.transform.eulerAngles.y;
            // Must run before ApplyHeadIKOffsets or GetCustomMotionController, because both read
            // the dictionary that Init builds.
            customMotion.Init();

            // Subscribing to the current character and to later changes keeps ApplyHeadIKOffsets
            // attached to whichever character is active.
            if (player.TryGetModule(out PlayerRigAnimatorModule rigAnimator))
            {
                var activeCharacter = rigAnimator.GetActiveCharacter();
                if (activeCharacter != null)
                    activeCharacter.HeadIKApplyOffsets += ApplyHeadIKOffsets;

                rigAnimator.ActiveCharacterChanged += OnActiveCharacterChanged;
            }
        }

        /// <summary>
        /// Moves the IK handler from the old character to the new one; either side may be null, for
        /// example on the first assignment.
        /// </summary>
        void OnActiveCharacterChanged(CharacterAnimationController last, CharacterAnimationController current)
        {
            if (last)
                last.HeadIKApplyOffsets -= ApplyHeadIKOffsets;

            if (current)
                current.HeadIKApplyOffsets += ApplyHeadIKOffsets;
        }

        /// <summary>
        /// Adds the final offsets that each custom motion stored during its last SampleMotion call.
        /// Unlike the camera path, weight and affectAimDirection are not applied here.
        /// </summary>
        void ApplyHeadIKOffsets(ref Vector3 positionOffset, ref Vector3 rotationOffset)
        {
            if (customMotion.Enabled)
            {
                foreach (var motion in customMotion.customMotions)
                {
                    motion.Value.GetFinalOffsets(out var posOffset, out var rotOffset);
                    positionOffset += posOffset;
                    rotationOffset += rotOffset;
                }
            }
        }

        public override void OnUpdate()
        {
            if (!player.IsAlive)
                return;

            if (player.MouseLook == null)
                return;

            // The fallback locomotion parameters are only driven when no rig animator module is
            // active.
            if (!player.HasModuleActive<PlayerRigAnimatorModule>())
                animation.ApplyAnimationParameters(player, animator, animationParameters);

            float bobIntensity;
            // In no-clip the bob is zero and the tilt gets zero velocity, yaw and intensity, so
            // the roll eases back toward zero.
            if (!player.NoClip)
            {
                bobIntensity = TotalHeadBobIntensity;
                // InverseTransformVector turns the velocity into the player's local axes, so its x
                // component is sideways speed.
                headTilt.ApplyTilt(player.MouseLookTransform, player.transform.InverseTransformVector(player.LocalVelocity), player.transform.eulerAngles.y.ClampAngle(), TotalHeadBobIntensity);
            }
            else
            {
                bobIntensity = 0;
                headTilt.ApplyTilt(player.MouseLookTransform, Vector3.zero, 0, 0);
            }

            if (!string.IsNullOrEmpty(animationParameters.bobStrengthFloat))
                animator.SetFloat(animationParameters.bobStrengthFloat, bobIntensity);
        }

        /// <summary>
        /// Ignored when dead or when a rig animator module is active; otherwise forwards to the
        /// two-argument overload with ignoreConditions false.
        /// </summary>
        public void OnStep(bool running)
        {
            if (!player.IsAlive)
                return;

            if (player.HasModuleActive<PlayerRigAnimatorModule>())
                return;

            OnStep(running, false);
        }

        /// <summary>
        /// Order matters: kick writes the camera rotation directly, then the noise, shake and
        /// custom-motion offsets are added on top of that rotated pose.
        /// </summary>
        public override void OnLateUpdate()
        {
            if (!player.IsAlive)
                return;

            noise.ApplyNoise(out var rotationNoise);
            // Passes a rumble level of 1, so controller rumble follows the shake intensity at this
            // camera's position.
            shake.ApplyShake(player.Camera.transform.position, 1, out var positionShake, out var rotationShake);
            kick.ApplyKick(animator.enabled, player.Camera.transform);

            var storedPos = player.Camera.transform.localPosition;
            var storedRot = player.Camera.transform.localRotation;

            customMotion.SampleMotion(out var camPosOffset, out var camRotOffset, out var aimPosOffset, out var aimRotOffset);

            player.Camera.transform.localPosition = storedPos;
            player.Camera.transform.localRotation = storedRot;
            // Translate and Rotate with Space.Self apply the offsets along the camera's own axes,
            // and Rotate treats the vector as Euler degrees.
            player.Camera.transform.Translate(camPosOffset + positionShake, Space.Self);
            player.Camera.transform.Rotate(camRotOffset + rotationShake + rotationNoise, Space.Self);
        }

        public void OnStep(bool running, bool ignoreConditions)
        {

        }

        public override void OnLeftGround(PlayerLeftGroundEventArgs args)
        {
            // Only real jumps at or above the range minimum trigger the animation; later jumps are
            // filtered the same way.
            if (!args.Jumped) return;
            if (args.JumpVelocity.magnitude < jumpMagnitudeMultiplier.min) return;
            if (!player.IsAlive)
                return;

            // Speeds above the range maximum are clamped to full strength.
            float jumpStrength = Mathf.Clamp01(jumpMagnitudeMultiplier.InverseLerp(args.JumpVelocity.magnitude));
            if (!string.IsNullOrEmpty(animationParameters.jumpStrengthFloat))
                animator.SetFloat(animationParameters.jumpStrengthFloat, jumpStrength);
            if (!string.IsNullOrEmpty(animationParameters.jumpTrigger))
                animator.SetTrigger(animationParameters.jumpTrigger);
        }

        public override void OnLand(PlayerLandEventArgs args)
        {
            if (!player.IsAlive)
                return;

            // Fires the land trigger only after more than 0.1 s in the air, more than 0.5 s of
            // game time, and a downward impact faster than 0.5. This filters out tiny hops and
            // landings in the first half second.
            if (args.AirTime > 0.1f && Time.time > 0.5f && args.ImpactVelocity.y < -0.5f && !string.IsNullOrEmpty(animationParameters.landTrigger))
                animator.SetTrigger(animationParameters.landTrigger);
        }

        public override void OnTeleport(PlayerTeleportEventArgs args)
        {
            if (args.Seamless)
            {
                // Shifting lastPlayerYaw by the teleport's yaw change keeps the next ApplyTilt
                // call from reading the teleport turn as a head turn.
                var rotDif = (args.TargetRotation.eulerAngles.y - args.LastRotation.eulerAngles.y).ClampAngle();
                headTilt.lastPlayerYaw += rotDif;
            }
        }

        public void AddKick(Vector3 v) => kick.AddKick(v);

        /// <summary>
        /// Builds a random kick from one strength. For v = 2, x lies between -4 and -2, y between
        /// -2 and 2, and z between -1 and 1.
        /// </summary>
        public void AddKick(float v) => kick.AddKick(new Vector3(UnityEngine.Random.Range(-v, -v * 2f), UnityEngine.Random.Range(-v, v), UnityEngine.Random.Range(-v, v) * 0.5f));

        public Vector3 GetCurrentKickOffset() => kick.GetCurrentKickOffset();

        /// <summary>
        /// Returns null for unknown names; the lookup depends on CustomMotion.Init having run in
        /// OnInit.
        /// </summary>
        public CustomMotion.CustomMotionController GetCustomMotionController(string motionName)
        {
            if (customMotion.customMotions.TryGetValue(motionName, out var motionController))
                return motionController;

            return null;
        }

        /// <summary>
        /// Zeroes the camera's local position and rotation, dropping any offsets left on it;
        /// skipped when there is no player.
        /// </summary>
        void OnDisable()
        {
            if (!player)
                return;

            player.Camera.transform.localPosition = Vector3.zero;
            player.Camera.transform.localEulerAngles = Vector3.zero;
        }

        void SetParameter(string name, float value)
        {
            if (!string.IsNullOrEmpty(name))
                animator.SetFloat(name, value);
        }

        float GetParameter(string name)
        {
            if (!string.IsNullOrEmpty(name))
                return animator.GetFloat(name);

            return 0;
        }

        /// <summary>
        /// Copies the listed parameters from the source animator, then sets walkBool. toMovement is
        /// true when the next state is the movement state, or when there is no next state (hash 0)
        /// and the current state is the movement state.
        /// </summary>
        public void SyncAnimations(Animator source, AnimatorParameterSync[] headbobParametersToSync, AnimatorStateInfo currentState, AnimatorStateInfo nextState)
        {
            bool fromMovement = currentState.IsName(animationParameters.movementStateName);
            bool toMovement = nextState.IsName(animationParameters.movementStateName) || (fromMovement && nextState.shortNameHash == 0);

            foreach (AnimatorParameterSync parameter in headbobParametersToSync)
                parameter.Apply(source, animator);

            animator.SetBool(animationParameters.walkBool, toMovement);
        }

        public Animator GetAnimator() => animator;

        [Serializable]
        public class Animation
        {
            [HelpBox("These settings will only be applied if there is no animated character model on this player.", HelpBoxType.Warning)]
            public float speedMultiplier = 1;
            public float walkSpeedThreshold = 0.1f;
            [FormerlySerializedAs("runSpeedTreshold")] public float runSpeedThreshold = 3;
            public float maxAnimationSpeed = 3;

            /// <summary>
            /// Moves by 4 per second toward 1 while running and toward 0 otherwise, so a full
            /// walk-to-run blend takes 0.25 s.
            /// </summary>
            float walkToRunBlend;

            public void ApplyAnimationParameters(Player player, Animator anim, AnimationParameters animationParameters)
            {
                float speed = player.HorizontalVelocity.magnitude;

                // Idle / Walk / Run Blend
                if (!string.IsNullOrEmpty(animationParameters.speedFloat))
                    anim.SetFloat(animationParameters.speedFloat, Mathf.Clamp(player.HasAnyGround ? speed * speedMultiplier : 0, 0, maxAnimationSpeed));

                // Walk Run Blend
                bool runMode = speed > runSpeedThreshold;
                walkToRunBlend = Mathf.Clamp01(walkToRunBlend + Time.deltaTime * (runMode ? 4 : -4));

                if (!string.IsNullOrEmpty(animationParameters.movingStateFloat))
                    anim.SetFloat(animationParameters.movingStateFloat, walkToRunBlend);

                // Should Walk Boolean
                if (!string.IsNullOrEmpty(animationParameters.walkBool))
                    anim.SetBool(animationParameters.walkBool, speed > walkSpeedThreshold);
            }
        }

        [Serializable]
        public class AnimationParameters
        {
            /// <summary>
            /// Animator parameter and state names; an empty string disables each use that checks
            /// with IsNullOrEmpty.
            /// </summary>
            public string
                bobStrengthFloat = "bob_strength",
                speedFloat = "speed",
                movingStateFloat = "moving_state",
                walkBool = "walk",
                jumpStrengthFloat = "jump_strength",
                jumpTrigger = "jump",
                hitTrigger = "hit",
                landTrigger = "land",
                hurtLevelFloat = "hurt_level",
                fatigueLevelFloat = "fatigue_level",
                movementStateName = "Movement";
        }

        [Serializable]
        public class HeadTilt : ToggleableFeature
        {
            public float
                headTiltAmountMove = 1,
                headTiltAmountRotate = 1;

            [Range(0, 90)]
            public float headTiltLimit = 20;
            public float headTiltSmoothing = 6;

            /// <summary>
            /// Serialized but hidden; updated by ApplyTilt each frame and adjusted by OnTeleport.
            /// </summary>
            [HideInInspector] public float lastPlayerYaw;

            float rotationTilt;
            float finalHeadTilt;

            public void ApplyTilt(Transform targetTransform, Vector3 localPlayerVelocity, float currentPlayerYaw, float intensity)
            {
                if (!Enabled)
                    return;

                // Each frame a tenth of the yaw change is added as roll, then decayed toward zero
                // by deltaTime times 10. A 5° turn with an amount of 1 adds 0.5°.
                float yawDif = (currentPlayerYaw - lastPlayerYaw).ClampAngle();
                lastPlayerYaw = currentPlayerYaw;

                rotationTilt += yawDif * headTiltAmountRotate * 0.1f;
                rotationTilt = Mathf.Lerp(rotationTilt, 0, Time.deltaTime * 10);

                // Moving right gives a negative target. At 3 m/s sideways with an amount of 1, the
                // target is -3 before intensity.
                var trg = -localPlayerVelocity.x * headTiltAmountMove;
                finalHeadTilt = Mathf.LerpAngle(finalHeadTilt, (trg + rotationTilt) * intensity, Time.deltaTime * headTiltSmoothing);
                // The clamp applies after smoothing, so the stored tilt never leaves
                // ±headTiltLimit; the NaN check below resets a corrupted value.
                finalHeadTilt = Mathf.Clamp(finalHeadTilt, -headTiltLimit, headTiltLimit);

                if (float.IsNaN(finalHeadTilt))
                    finalHeadTilt = 0;

                // Scales the roll by a 0..1 factor taken from the transform's forward vector.
                // Because finalHeadTilt itself is scaled, the reduction also becomes the next
                // frame's lerp start.
                float strafingFactor = Mathf.Clamp01(VectorExtensions.Abs(targetTransform.forward.XZ()).Sum() * 1.5f);
                finalHeadTilt *= strafingFactor;

                // Keeps the local pitch and yaw and overwrites only the roll.
                var rot = new Vector3(targetTransform.localEulerAngles.x, targetTransform.localEulerAngles.y, finalHeadTilt);
                targetTransform.localEulerAngles = rot;
            }
        }

        [Serializable]
        public class Noise : ToggleableFeature
        {
            public float noiseIntensity = 1;
            [SerializeField] float frequency = 1, amplitude = 0.02f;

            [SerializeField] Vector3 perAxisScale = Vector3.one;

            float noiseTime;

            public void ApplyNoise(out Vector3 rotationNoise)
            {
                if (!Enabled)
                {
                    rotationNoise = Vector3.zero;
                    return;
                }

                // Time advances by frequency per second. Band base 9 samples Perlin rows 9 to 11,
                // apart from shake's rows 0 to 5.
                noiseTime += frequency * Time.deltaTime;
                Vector3 noise = GetThreeAxisNoise(9, noiseTime, 1, noiseIntensity * amplitude);
                rotationNoise = Vector3.Scale(noise, perAxisScale);
            }
        }

        [Serializable]
        public class Shake : ToggleableFeature
        {
            [SerializeField] float shakeFrequency = 20;
            [SerializeField] float shakeScale = 0.02f;

            [SerializeField] Vector3 shakePositionScale = Vector3.one;
            [SerializeField] Vector3 shakeRotationScale = Vector3.one;

            float noiseTime;

            public void ApplyShake(Vector3 sourcePos, float controllerRumbleLevel, out Vector3 positionShake, out Vector3 rotationShake)
            {
                if (!Enabled)
                {
                    positionShake = Vector3.zero;
                    rotationShake = Vector3.zero;
                    return;
                }

                // Rumble uses 0.2 and 0.6 of the shake intensity for the two motors. When
                // timeScale is near zero the level becomes 0, so the motors are set to zero.
                float pingFactor = CameraShakeController.GetIntensityAtPoint(sourcePos);
                if (Time.timeScale < 0.010f)
                    controllerRumbleLevel = 0;

                if (UnityEngine.InputSystem.Gamepad.current != null)
                    UnityEngine.InputSystem.Gamepad.current.SetMotorSpeeds(pingFactor * 0.2f * controllerRumbleLevel, pingFactor * 0.6f * controllerRumbleLevel);

                // The scaled intensity is the amplitude for both position and rotation noise, and
                // position gets a further 0.01 below.
                pingFactor *= shakeScale;

                noiseTime += shakeFrequency * Time.deltaTime;

                Vector3 shakeNoise = GetThreeAxisNoise(0, noiseTime, 1, pingFactor);
                Vector3 rotNoise = GetThreeAxisNoise(3, noiseTime, 1, pingFactor);

                positionShake = Vector3.Scale(shakeNoise, shakePositionScale * 0.01f);
                rotationShake = Vector3.Scale(rotNoise, shakeRotationScale);
            }
        }

        [Serializable]
        public class Kick : ToggleableFeature
        {
            Vector3 currentRotationKick, lastRotationKick, smoothRotationKick;

            [Range(10, 100)] public float rotationKickIncrSmoothing = 40;
            [Range(1, 10)] public float rotationKickDecrSmoothing = 3;
            [Range(0, 45)] public float rotationKickLimit = 30;

            public void ApplyKick(bool isAnimatorEnabled, Transform transform)
            {
                if (!Enabled)
                    return;

                // With the animator off, last frame's kick is subtracted first so kicks don't
                // stack on the transform. With it on, no subtraction happens here.
                if (!isAnimatorEnabled)
                    transform.localEulerAngles -= lastRotationKick;

                // The raw kick is limited to ±rotationKickLimit, then decays toward zero. The
                // smoothed kick chases it at the faster increase rate.
                currentRotationKick = currentRotationKick.Clamp(-rotationKickLimit, rotationKickLimit);
                currentRotationKick = Vector3.Lerp(currentRotationKick, Vector3.zero, Time.deltaTime * rotationKickDecrSmoothing);

                if (rotationKickIncrSmoothing > 0)
                    smoothRotationKick = Vector3.Lerp(smoothRotationKick, currentRotationKick, Time.deltaTime * rotationKickIncrSmoothing);
                else
                    smoothRotationKick = currentRotationKick;

                transform.localEulerAngles += smoothRotationKick;
                lastRotationKick = smoothRotationKick;
            }

            public void AddKick(Vector3 v)
            {
                if (!Enabled)
                    return;

                currentRotationKick += v;
            }

            public Vector3 GetCurrentKickOffset() => smoothRotationKick;
        }

        [Serializable]
        public class CustomMotion : ToggleableFeature
        {
            /// <summary>
            /// Serialized list; Init copies it into the dictionary by name. A duplicate or null
            /// name makes Dictionary.Add throw.
            /// </summary>
            [SerializeField] CustomMotionController[] customMotionsArray = new CustomMotionController[] { };
            public Dictionary<string, CustomMotionController> customMotions;

            [Serializable]
            public class CustomMotionController
            {
                public string name;
                public bool affectAimDirection = false;
                public Vector3 targetPositionOffset;
                public Vector3 targetRotationOffset;
                public bool resetEveryFrame = false;
                [Range(0, 20)]
                public float smoothing = 0;
                [Range(0, 1)]
                public float weight = 1;

                Vector3 finalPositionOffset;
                Vector3 finalRotationOffset;

                /// <summary>
                /// Lerp clamps its factor to 1, so once deltaTime × smoothing reaches 1 the offset
                /// snaps to the target. With smoothing 10 at 60 fps, about a sixth of the gap
                /// closes per frame.
                /// </summary>
                public void CalcOffsets(out Vector3 positionOffset, out Vector3 rotationOffset)
                {
                    if (smoothing > 0)
                    {
                        positionOffset = Vector3.Lerp(finalPositionOffset, targetPositionOffset, Time.deltaTime * smoothing);
                        rotationOffset = Vector3.Lerp(finalRotationOffset, targetRotationOffset, Time.deltaTime * smoothing);
                    }
                    else
                    {
                        positionOffset = targetPositionOffset;
                        rotationOffset = targetRotationOffset;
                    }
                }

                public void GetFinalOffsets(out Vector3 positionOffset, out Vector3 rotationOffset)
                {
                    positionOffset = finalPositionOffset;
                    rotationOffset = finalRotationOffset;
                }

                /// <summary>
                /// Stores the new final offsets, which ApplyHeadIKOffsets also reads, and adds them
                /// weighted to the camera sums. The aim sums change only when affectAimDirection is
                /// set.
                /// </summary>
                public void SampleMotion(ref Vector3 cameraPositionOffset, ref Vector3 cameraRotationOffset, ref Vector3 aimPositionOffset, ref Vector3 aimRotationOffset)
                {
                    CalcOffsets(out finalPositionOffset, out finalRotationOffset);
                    cameraPositionOffset += finalPositionOffset * weight;
                    cameraRotationOffset += finalRotationOffset * weight;
                    if (affectAimDirection)
                    {
                        aimPositionOffset += finalPositionOffset * weight;
                        aimRotationOffset += finalRotationOffset * weight;
                    }

                    // Zeroing the targets means a caller must set them every frame to hold the
                    // motion; with smoothing the offset then eases back to zero.
                    if (resetEveryFrame)
                    {
                        targetPositionOffset = Vector3.zero;
                        targetRotationOffset = Vector3.zero;
                    }
                }
            }

            public void Init()
            {
                customMotions = new Dictionary<string, CustomMotionController>();
                foreach (CustomMotionController entry in customMotionsArray)
                    customMotions.Add(entry.name, entry);
            }

            public void SampleMotion(out Vector3 cameraPositionOffset, out Vector3 cameraRotationOffset, out Vector3 aimPositionOffset, out Vector3 aimRotationOffset)
            {
                cameraPositionOffset = cameraRotationOffset = aimPositionOffset = aimRotationOffset = Vector3.zero;
                if (!Enabled)
                    return;

                // Iterates the array; ApplyHeadIKOffsets uses the dictionary, which holds the same
                // controller objects after Init.
                foreach (var customMotion in customMotionsArray)
                    customMotion.SampleMotion(ref cameraPositionOffset, ref cameraRotationOffset, ref aimPositionOffset, ref aimRotationOffset);
            }
        }

        static float GetNoise(int band, float time, float frequency, float scale)
        {
            // PerlinNoise returns about 0..1, remapped here to about -1..1 before scaling. Each
            // band reads its own row at y = band × 5.
            float noise = Mathf.PerlinNoise(time * frequency, band * 5) * 2 - 1;
            return noise * scale;
        }

        static Vector3 GetThreeAxisNoise(int bandBase, float time, float frequency, float scale)
        {
            float noise_X = GetNoise(bandBase, time, frequency, scale);
            float noise_Y = GetNoise(bandBase + 1, time, frequency, scale);
            float noise_Z = GetNoise(bandBase + 2, time, frequency, scale);
            return new Vector3(noise_X, noise_Y, noise_Z);
        }
    }
}
