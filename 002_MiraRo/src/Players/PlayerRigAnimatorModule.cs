/*
 * Drives the player's visible character rig from player state. Each update it picks the first
 * enabled, active CharacterAnimationController among its children and feeds it ground speed,
 * running blend, direction, and airborne, sliding and crouch states. It also forwards head-bob
 * parameters to the head module and shifts foot IK targets by external movement. The characters
 * call back through events subscribed in OnInit: SyncCamera moves headSyncTransform toward the
 * eyes, HandsIKSet composes hand IK with an optional blended override, and FootStepped is raised
 * again. SetActiveCharacter shows one character and hides the rest.
 */
using MiraRo.Animation;
using MiraRo.Animation.Characters;
using UnityEssentials;
using UnityEngine;
using HideInInspector = UnityEngine.HideInInspector;

namespace MiraRo.Players
{
    [AddComponentMenu("Players/Player Modules/Player Rig Animator")]
    public class PlayerRigAnimatorModule : PlayerModule
    {
        #region Parameters

        /// <summary>
        /// Maps scaled ground speed to a 0–1 running blend: 0 at 2.5 or below, 1 at 3 or above, and
        /// 0.5 at 2.75.
        /// </summary>
        public AnimationCurve runningStateCurve = new(
                new(2.5f, 0),
                new(3.0f, 1)
            );
        public float speedScale = 1f;

        [Range(0f, 1f)]
        public float eyesPositionConstraintWeight = 1f;
        /// <summary>
        /// Sets the rate of the per-frame lerp of the head toward the eye position. A value of 0 or
        /// below snaps straight to it.
        /// </summary>
        public float eyesPositionLerpSmoothness = 8.0f;
        /// <summary>
        /// This is the largest gap the head may trail the eyes before it is pulled in to this
        /// distance. A value of 0 turns the limit off.
        /// </summary>
        [UnityEngine.Min(0f)]
        public float eyesPositionLerpDistanceLimit = 0.1f;
        [Range(0f, 1f)]
        public float eyesRotationConstraintWeight = 0f;

        private PlayerMovementModule moveMod;
        #endregion

        #region Runtime
        public IKTargets ikTargets;
        public LayerMask footIKRaycastLayerMask;
        private CharacterAnimationController[] characterIKControllers; // characters need to be placed as siblings to this component, DEACTIVATED by default! unless the GameObject is manually enabled, three isn't supposed to be any other behaviour toggling visibility for the body parts.
        private CharacterAnimationController activeCharacter;
        #endregion

        #region Events
        /// <summary>
        /// Invoked when the active character is changed.
        /// </summary>
        public event System.Action<CharacterAnimationController, CharacterAnimationController> ActiveCharacterChanged;
        public bool allowCameraChange = false;
        #endregion

        public override void OnInit()
        {
            moveMod = player.GetModule<PlayerMovementModule>();
            // Inactive children are included, so hidden characters are found and subscribed too.
            // The array order sets the indices used by SetActiveCharacter.
            characterIKControllers = GetComponentsInChildren<CharacterAnimationController>(true);

            // Subscribe to events
            foreach (var c in characterIKControllers)
            {
                c.SyncCamera += OnSyncCamera;
                c.HandsIKSet += OnHandIK;
                c.FootStepped += OnStep;
            }
        }

        public override void OnUpdate()
        {
            // The active character is found again every frame, so character GameObjects toggled
            // elsewhere also change which rig is driven.
            activeCharacter = GetActiveCharacter();

            if (!activeCharacter) return;

            // update override IK weight
            if (ikOverrideBlendSpeed.HasValue)
            {
                // A negative speed, set when an override is released with blending, fades the
                // weight toward 0, and the clamp keeps it within 0..1. For example, speed 5 at 60
                // fps adds about 0.083 per frame and goes from 0 to 1 in 0.2 s.
                ikOverrideWeight += Time.deltaTime * ikOverrideBlendSpeed.Value;
                ikOverrideWeight = Mathf.Clamp01(ikOverrideWeight);
            }

            // The vertical part is removed, so only horizontal speed drives the animation.
            Vector3 worldVel = player.LocalVelocity;
            worldVel.y = 0;

            SetAnimatorParameters(worldVel);

            SyncHeadBob();

            // The foot IK targets are shifted by the same external movement the player gets, so
            // they travel with the player.
            Vector3 movement = player.ExternalMovementVelocity;

            // move foot targets
            if (activeCharacter.footIK.leftFootTarget)
                activeCharacter.footIK.leftFootTarget.position += movement;

            if (activeCharacter.footIK.rightFootTarget)
                activeCharacter.footIK.rightFootTarget.position += movement;
        }
        private void SyncHeadBob()
        {
            // Head-bob sync is skipped when the player has no head animator module.
            if (player.TryGetModule<PlayerHeadAnimatorModule>(out var headModule))
            {
                // Both the current and the next state of layer 0 are passed on with the parameters
                // to copy.
                AnimatorStateInfo state = activeCharacter.animator.GetCurrentAnimatorStateInfo(0);
                AnimatorStateInfo nextState = activeCharacter.animator.GetNextAnimatorStateInfo(0);
                headModule.SyncAnimations(activeCharacter.animator,
                    headbobParametersToSync,
                    state, nextState);
            }
        }

        private void SetAnimatorParameters(Vector3 vel)
        {
            if (!activeCharacter) return;

            // Speed counts as 0 while airborne, so the speed and running blend drop in the air.
            // Ground speed 2.5 with speedScale 1.2 gives 3, which is full running.
            float runSpeed = player.HasAnyGround ? vel.magnitude * speedScale : 0;
            activeCharacter.input.rawLocalVelocityMagnitude = runSpeed;
            activeCharacter.input.rawRunningState = runningStateCurve.Evaluate(runSpeed);
            // The velocity is moved into this transform's local space with y removed, then
            // normalized before XZ is applied. A zero velocity stays zero.
            activeCharacter.input.rawLocalMovementDirection = transform.InverseTransformDirection(Vector3.Scale(vel, new Vector3(1, 0, 1))).normalized.XZ();
            activeCharacter.input.airborneState = !player.HasAnyGround;
            // Without a movement module, sliding is false and crouchState keeps its last value.
            activeCharacter.input.slidingState = moveMod ? moveMod.sliding.IsSliding : false;

            if (moveMod)
                activeCharacter.input.crouchState = moveMod.crouching.CrouchState;
        }
        public int GetActiveCharacterIndex()
        {
            // Returns the first controller that is both enabled and active in the hierarchy, or -1
            // when there is none.
            for (int i = 0; i < characterIKControllers.Length; i++)
                if (characterIKControllers[i].enabled && characterIKControllers[i].gameObject.activeInHierarchy)
                    return i;

            return -1;
        }
        public CharacterAnimationController GetActiveCharacter()
        {
            int index = GetActiveCharacterIndex();

            return index >= 0 ? characterIKControllers[index] : null;
        }
        /// <summary>
        /// Set the visibility of the target character body, disabling the rest.
        /// </summary>
        /// <param name="index"></param>
        public void SetActiveCharacter(int index)
        {
            var oldCharacter = GetActiveCharacter();

            // An index at or beyond the count returns with no change. A negative index hides every
            // character, so the event gets null as the new character.
            if (index >= characterIKControllers.Length)
                return;

            // Enable on, hide others
            for (int i = 0; i < characterIKControllers.Length; i++)
                characterIKControllers[i].gameObject.SetActive(i == index);

            ActiveCharacterChanged?.Invoke(oldCharacter, GetActiveCharacter());
        }
        public int GetAvailableCharacterCount() => characterIKControllers.Length;
        public void SetCustomAnimationClips(AnimationClip idleState, AnimationClip motionState)
        {
            // Acts on the character cached by the last OnUpdate.
            activeCharacter.SetCustomAnimationOverrides(motionState, idleState);
        }
        public void SetCustomAnimationWeight(float weight)
        {
            activeCharacter.input.customMotionWeight = weight;
        }
        /// <summary>
        /// A null argument leaves the matching input untouched.
        /// </summary>
        public void SetCustomAnimationParameters(float? speed = null, bool? state = null, bool? noTransitions = null)
        {
            if (speed.HasValue)
                activeCharacter.input.customMotionSpeed = speed.Value;

            if (state.HasValue)
                activeCharacter.input.customMotionState = state.Value;

            if (noTransitions.HasValue)
                activeCharacter.input.customMotionNoTransitions = noTransitions.Value;
        }
        /// <summary>
        /// Restores the defaults: no clips, speed 1, state and no-transitions off, weight 0.
        /// </summary>
        public void ClearCustomAnimation()
        {
            activeCharacter.SetCustomAnimationOverrides(null, null);
            SetCustomAnimationParameters(1f, false, false);
            SetCustomAnimationWeight(0f);
        }
        /// <summary>
        /// Sets how strongly the override source blends in UpdateIK. OnUpdate moves it by
        /// ikOverrideBlendSpeed.
        /// </summary>
        private float ikOverrideWeight = 1f;
        [Header("HeadBob Sync")]
        public AnimatorParameterSync[] headbobParametersToSync = { };
        public Transform headSyncTransform;
        private IIKSource ikOverrideSource = null;
        /// <summary>
        /// Holds a signed rate per second, and null means the weight is not animated.
        /// </summary>
        private float? ikOverrideBlendSpeed;
        private void UpdateIK()
        {
            // Starts from IKData.nullIK and is replaced by the current hand target's data when one
            // is set.
            IKData ikData = IKData.nullIK;

            // external arm targets
            if (ikTargets.CurrentHandTarget != null)
                ikData = ikTargets.CurrentHandTarget.GetIKData();

            // IK override source
            if (ikOverrideSource != null)
            {
                float weight = ikOverrideWeight;
                // Both blend weights given to LerpAdditive are the same ikOverrideWeight.
                ikData = IKData.LerpAdditive(ikData, ikOverrideSource.GetIKData(), weight, weight);
            }

            activeCharacter.input.IKData = ikData;
        }
        /// <summary>
        /// Runs on the character's HandsIKSet event and is ignored when OnUpdate found no
        /// character.
        /// </summary>
        private void OnHandIK()
        {
            if (activeCharacter)
                UpdateIK();
        }
        private void OnSyncCamera()
        {
            if (activeCharacter && activeCharacter.syncCameraIK.eyePosition)
            {
                ApplyHeadTransformPosition();

                // The local Euler angles are read back, passed through ClampAngle and written
                // again.
                Vector3 angles = headSyncTransform.localEulerAngles;
                angles = angles.ClampAngle();
                headSyncTransform.localEulerAngles = angles;
            }
        }

        private Vector3 lastHeadSyncTransformLocalPos;
        private void ApplyHeadTransformPosition()
        {
            Vector3 position = transform.InverseTransformPoint(activeCharacter.syncCameraIK.eyePosition.position);

            if (eyesPositionLerpSmoothness > 0)
            {
                // A zero vector means nothing is stored yet, so the first call starts from the
                // transform's current local position. Restoring the stored value first undoes any
                // change made to the transform since the last call.
                if (lastHeadSyncTransformLocalPos != Vector3.zero)
                    headSyncTransform.localPosition = lastHeadSyncTransformLocalPos;

                Vector3 dif = position - headSyncTransform.localPosition;
                // When the head trails by more than the limit, it is first set exactly at the
                // limit distance from the eyes and then lerped. With a limit of 0.1 and a gap of
                // 0.4, it ends up 0.1 away along the same direction.
                if (dif.magnitude > eyesPositionLerpDistanceLimit && eyesPositionLerpDistanceLimit > 0)
                {
                    headSyncTransform.localPosition = position;
                    Vector3 final = position - dif.normalized * eyesPositionLerpDistanceLimit;
                    headSyncTransform.localPosition = final;
                }

                // The lerp factor is deltaTime times smoothness, so 1/60 s × 8 moves about 0.13 of
                // the remaining gap each frame.
                headSyncTransform.localPosition = Vector3.Lerp(headSyncTransform.localPosition, position, Time.deltaTime * eyesPositionLerpSmoothness);
            }
            else
                headSyncTransform.localPosition = position;

            lastHeadSyncTransformLocalPos = headSyncTransform.localPosition;
        }

        public override void OnLateUpdate()
        {
            if (!activeCharacter) return;

            // When the player is dead or the animator is missing or disabled, the head is snapped
            // to the eye transform in world space with no smoothing.
            if (!player.IsAlive || !activeCharacter.animator || !activeCharacter.animator.enabled)
                headSyncTransform.SetPositionAndRotation(activeCharacter.syncCameraIK.eyePosition.position, activeCharacter.syncCameraIK.eyePosition.rotation);
        }
        public event System.Action<RaycastHit, Vector3, CharacterAnimationController.Stance> FootStepped;
        /// <summary>
        /// Raises each character's footstep again on this module's own event, so listeners need not
        /// track which character is active.
        /// </summary>
        public void OnStep(RaycastHit hit, Vector3 position, CharacterAnimationController.Stance stance)
        {
            FootStepped?.Invoke(hit, position, stance);
        }
        public override void OnTeleport(PlayerTeleportEventArgs args)
        {
            // Only seamless teleports carry the foot targets by the teleport offset.
            if (activeCharacter && args.Seamless)
            {
                var movement = args.TargetPosition - args.LastPosition;

                if (activeCharacter.footIK.leftFootTarget)
                    activeCharacter.footIK.leftFootTarget.position += movement;
                if (activeCharacter.footIK.rightFootTarget)
                    activeCharacter.footIK.rightFootTarget.position += movement;
            }
        }
        /// <summary>
        /// A non-null source replaces any current one, starts at startWeight and rises at
        /// blendSpeed per second, or stays fixed when blendSpeed is 0 or less. A null source with a
        /// positive blendSpeed fades the current override out at that rate but keeps it assigned.
        /// With blendSpeed 0 or less, it is dropped at once.
        /// </summary>
        public void SetIKDataOverride(IIKSource source, float startWeight = 0, float blendSpeed = 5f)
        {
            if (source != null)
            {
                ikOverrideSource = source;
                ikOverrideWeight = startWeight;

                if (blendSpeed > 0)
                    ikOverrideBlendSpeed = blendSpeed;
                else
                    ikOverrideBlendSpeed = null;
            }
            else
            {
                if (blendSpeed <= 0)
                {
                    ikOverrideSource = null;
                    ikOverrideWeight = 0;
                    ikOverrideBlendSpeed = null;
                }
                else
                {
                    ikOverrideBlendSpeed = -blendSpeed;
                }
            }
        }

        public override void OnSceneTransfer(UnityEngine.SceneManagement.Scene lastScene, UnityEngine.SceneManagement.Scene newScene)
        {

        }
    }
}
