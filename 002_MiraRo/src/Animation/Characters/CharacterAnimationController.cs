/*
 * Drives a Unity Animator for a humanoid character from values that other code writes into the
 * public input object. Update smooths those values by frame time and copies them into animator
 * parameters and layer weights. It also reads animator curves to plant and release feet, and moves
 * the transform by offsets that the animator drives. OnAnimatorIK then runs each enabled IK pass
 * whose layer index matches the layer being solved. Those passes call back into this component's
 * private Apply methods, which raise events so listeners can add offsets or act inside the IK
 * step. FixedUpdate samples ragdoll body positions so that EnableRagdoll can hand their motion to
 * physics.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEssentials;

namespace MiraRo.Animation.Characters
{
    public class CharacterAnimationController : MonoBehaviour
    {
        public event ApplyLookAtOffsetsDelegate HeadIKApplyOffsets;
        public event System.Action HeadIKSet;

        public event System.Action SyncCamera;

        public event System.Action HandsIKSet;

        /// <summary>
        /// Raised from PlantFoot each time a foot's animator curve crosses the plant threshold
        /// upward. If the ground ray missed, the hit is a default value.
        /// </summary>
        public event System.Action<RaycastHit, Vector3, Stance> FootStepped;

        public event System.Action<string> AnimationEventTriggered;

        /// <summary>
        /// Handlers receive both offsets starting at zero and edit them by ref. With several
        /// handlers, each one sees the previous handler's result. ApplyLookAtIK reads
        /// positionOffset in directionTransform's local space, and reads rotationOffset as Euler
        /// angles that turn that transform's forward axis.
        /// </summary>
        public delegate void ApplyLookAtOffsetsDelegate(ref Vector3 positionOffset, ref Vector3 rotationOffset);

        /// <summary>
        /// PlantFoot picks the stance by comparing the smoothed running state with the crouch
        /// state.
        /// </summary>
        public enum Stance { Walk, Run, Crouch }

        /// <summary>
        /// Wraps one named animator layer whose weight is set from code. LayerIndex stays -1 until
        /// Init finds the layer, and it stays -1 for a blank or absent name, in which case
        /// SetWeight does nothing.
        /// </summary>
        [System.Serializable]
        public class LayerFeature : ToggleableFeature
        {
            public string layerName;
            public int LayerIndex { get; protected set; } = -1;

            private Animator animator;

            public LayerFeature(string layerName)
            {
                this.layerName = layerName;
            }

            public virtual void Init(Animator animator)
            {
                this.animator = animator;
                // A blank name skips the lookup, so clearing the name turns the layer off. Unlike
                // GetAnimatorLayer, this logs nothing when the layer is missing.
                if (!string.IsNullOrWhiteSpace(layerName))
                {
                    LayerIndex = animator.GetLayerIndex(layerName);
                }
            }

            public void SetWeight(float weight)
            {
                if (LayerIndex >= 0)
                {
                    animator.SetLayerWeight(LayerIndex, weight);
                }
            }
        }

        /// <summary>
        /// Swaps the clips used by the custom idle and motion states through an
        /// AnimatorOverrideController. Passing two nulls undoes the swap by putting the wrapped
        /// base controller back on the animator. The clips are assigned even when the layer feature
        /// is disabled; only a warning is logged, because Update then never writes that layer's
        /// weight.
        /// </summary>
        public void SetCustomAnimationOverrides(AnimationClip state, AnimationClip idle)
        {
            if (customMotionLayer.Enabled == false)
                Debug.LogWarning("Custom Motion Layer is disabled, animations will not play.");

            if (state == null && idle == null)
            {
                if (this.animator.runtimeAnimatorController is AnimatorOverrideController overrideController)
                {
                    this.animator.runtimeAnimatorController = overrideController.runtimeAnimatorController;
                }
                return;
            }

            AnimatorOverrideController overrider;
            // An existing override controller is reused, so repeated calls edit one wrapper
            // instead of wrapping wrappers.
            if (this.animator.runtimeAnimatorController is AnimatorOverrideController)
            {
                overrider = this.animator.runtimeAnimatorController as AnimatorOverrideController;
            }
            else
            {
                overrider = new AnimatorOverrideController();
                overrider.runtimeAnimatorController = this.animator.runtimeAnimatorController;
            }

            // The override indexer looks up the base controller's clips by name, so these two
            // strings must equal the names of the original clips in those states.
            overrider[customMotionLayer.idleStateName] = idle;
            overrider[customMotionLayer.motionStateName] = state;
            this.animator.runtimeAnimatorController = overrider;
        }

        /// <summary>
        /// Zeroing the weight takes effect on the next Update, which writes customMotionWeight into
        /// the layer while the feature is enabled.
        /// </summary>
        public void ClearCustomAnimatorOverrides()
        {
            SetCustomAnimationOverrides(null, null);
            input.customMotionWeight = 0;
        }

        /// <summary>
        /// Base for IK steps run from OnAnimatorIK. Each pass names the animator layer whose IK
        /// callback it belongs to. Passes can therefore be spread across layers, and passes that
        /// share a layer run in the order of allIKPasses.
        /// </summary>
        public abstract class IKPass : ToggleableFeature
        {
            [FormerlySerializedAs("layerName")]
            public string IKLayerName;
            public int IKLayerIndex { get; protected set; }

            public void Init(Animator animator)
            {
                IKLayerIndex = GetAnimatorLayer(animator, IKLayerName);
                // A blank or unknown layer name gives -1 and switches the pass off. OnInit still
                // runs either way, so helper objects are set up.
                Enabled &= IKLayerIndex >= 0;
                OnInit(animator);
            }

            protected virtual void OnInit(Animator anim) { }

            public abstract void ApplyIK(CharacterAnimationController controller);
        }

        /// <summary>
        /// Settings for ApplyLookAtIK. The look point sits 100 units along directionTransform's
        /// forward, moved by the handler offsets, then blended by targetBlend toward a point
        /// zOffset units in front of target.
        /// </summary>
        [System.Serializable]
        public class HeadLookIKPass : IKPass
        {
            public Transform directionTransform;
            [Range(0, 1)]
            public float targetBlend;
            public Transform target;
            public LookAtWeights weights;
            public float zOffset = 100;
            public override void ApplyIK(CharacterAnimationController controller)
            {
                controller.ApplyLookAtIK();
            }
        }

        /// <summary>
        /// Only raises SyncCamera, inside the IK callback of its layer, where that frame's animated
        /// pose is available.
        /// </summary>
        [System.Serializable]
        public class SyncCameraIKPass : IKPass
        {
            public Transform eyePosition;
            public override void ApplyIK(CharacterAnimationController controller)
            {
                controller.ApplySyncCameraIK();
            }
        }

        /// <summary>
        /// Settings for ApplyTorsoTwistIK. The default crouch curve gives a multiplier of 1 at
        /// crouch layer weight 0 and falls to 0 at weight 0.5, so the twist fades out as the
        /// character crouches.
        /// </summary>
        [System.Serializable]
        public class TorsoTwistIKPass : IKPass
        {
            public HumanBodyBones targetBone = HumanBodyBones.Spine;
            public Vector3 boneRotationOffset;
            public AnimationCurve crouchStateMultiplier = AnimationCurve.EaseInOut(0, 1, 0.5f, 0);
            public Transform desiredRotationHelperTransform;
            /// <summary>
            /// The helper is parented to the twisted bone's parent, so its localRotation is in the
            /// same space as the bone's localRotation. That lets SetBoneRotation slerp between the
            /// two directly. A helper is created when none is assigned.
            /// </summary>
            protected override void OnInit(Animator anim)
            {
                if (!desiredRotationHelperTransform)
                    desiredRotationHelperTransform = new GameObject("TwistIKHelper").transform;
                desiredRotationHelperTransform.parent = anim.GetBoneTransform(targetBone).parent;
            }
            public override void ApplyIK(CharacterAnimationController controller)
            {
                controller.ApplyTorsoTwistIK();
            }
        }

        /// <summary>
        /// Hand goals come from the hand entries of input.IKData and are applied in this pass's
        /// layer IK callback.
        /// </summary>
        [System.Serializable]
        public class HandIKPass : IKPass
        {
            public override void ApplyIK(CharacterAnimationController controller)
            {
                controller.ApplyHandIK();
            }
        }

        /// <summary>
        /// Drives two hand pose layers and their stretch and point parameters from optional
        /// per-hand settings.
        /// </summary>
        [System.Serializable]
        public class HandPose : ToggleableFeature
        {
            public int LeftHandLayerIndex { get; private set; } = -1;
            public int RightHandLayerIndex { get; private set; } = -1;
            public string leftHandLayerName = "Left Hand Pose";
            public string rightHandLayerName = "Right Hand Pose";

            [Space(10)]
            public string leftHandStretchParameterName = "hand_left_stretch";
            public string leftHandPointParameterName = "hand_left_point";

            public string rightHandStretchParameterName = "hand_right_stretch";
            public string rightHandPointParameterName = "hand_right_point";

            private Animator animator;

            public void Init(Animator animator)
            {
                this.animator = animator;
                LeftHandLayerIndex = GetAnimatorLayer(animator, leftHandLayerName);
                RightHandLayerIndex = GetAnimatorLayer(animator, rightHandLayerName);
            }

            /// <summary>
            /// A null side leaves that hand's layer weight and parameters at their last values. The
            /// layer indices come from GetAnimatorLayer, which returns -1 for a blank or missing
            /// name.
            /// </summary>
            public void Apply(HandPoseSettings? left, HandPoseSettings? right)
            {
                if (left.HasValue)
                {
                    animator.SetLayerWeight(LeftHandLayerIndex, left.Value.poseWeight);
                    SetFloat(animator, leftHandPointParameterName, left.Value.pointWeight);
                    SetFloat(animator, leftHandStretchParameterName, left.Value.stretchWeight);
                }

                if (right.HasValue)
                {
                    animator.SetLayerWeight(RightHandLayerIndex, right.Value.poseWeight);
                    SetFloat(animator, rightHandPointParameterName, right.Value.pointWeight);
                    SetFloat(animator, rightHandStretchParameterName, right.Value.stretchWeight);
                }
            }
        }

        /// <summary>
        /// Settings for foot planting. Update watches the LeftFootIK and RightFootIK animator
        /// curves. When a curve crosses plantThreshold upward, a ray is cast and the foot is
        /// pinned; when it crosses releaseThreshold downward, the foot is let go.
        /// </summary>
        [System.Serializable]
        public class FootIKPass : IKPass
        {
            [Range(0, 1)]
            public float plantThreshold = 0.5f;
            [Range(0, 1)]
            public float releaseThreshold = 0.5f;
            [Range(-0.2f, 0.2f)]
            public float hitYOffset = 0;
            /// <summary>
            /// Extra reach below the foot bone. PlantFoot starts its ray 0.25 above the bone and
            /// casts this value plus 0.25, so the default 0.3 finds ground up to 0.3 below the
            /// bone.
            /// </summary>
            [Range(0, 1)]
            public float raycastDistanceThreshold = 0.3f;
            public LayerMask raycastLayerMask;
            public Transform leftFootTarget;
            public Transform rightFootTarget;
            public Transform leftFootIKDebug;
            public Transform rightFootIKDebug;

            /// <summary>
            /// Index 0 is the left foot and index 1 the right; Update and ApplyFootIK rely on that
            /// order.
            /// </summary>
            [System.NonSerialized] public FootIK[] footIKs = { new(AvatarIKGoal.LeftFoot), new(AvatarIKGoal.RightFoot)};

            public override void ApplyIK(CharacterAnimationController controller)
            {
                controller.ApplyFootIK();
            }

            protected override void OnInit(Animator anim)
            {
                // These weights are replaced every Update by the animator curve values.
                footIKs[0].ik.target = leftFootTarget;
                footIKs[0].ik.weight = 1;
                footIKs[1].ik.target = rightFootTarget;
                footIKs[1].ik.weight = 1;
                // Unparenting keeps a planted target fixed in world space while the character
                // moves, instead of being carried along with the body.
                if (leftFootTarget)
                {
                    leftFootTarget.parent = null;
                }
                if (rightFootTarget)
                {
                    rightFootTarget.parent = null;
                }
            }
        }

        /// <summary>
        /// Per-foot plant state. lastWeight holds the previous frame's curve value so that Update
        /// can detect threshold crossings.
        /// </summary>
        public class FootIK
        {
            public readonly AvatarIKGoal goal;
            public BodyPartIK ik;
            public float lastWeight;
            public bool planted;

            public FootIK(AvatarIKGoal goal)
            {
                this.goal = goal;
            }
        }

        /// <summary>
        /// Animator parameter names. A blank name makes SetFloat or SetBool skip that parameter,
        /// and a blank offset name leaves that axis at zero.
        /// </summary>
        [System.Serializable]
        public class CommonParameters
        {
            public string speedName = "speed";
            public string smoothedSpeedName = "speed_smoothed";
            public string runningStateName = "running_state";
            public string movementDirectionXName = "direction_x";
            public string movementDirectionZName = "direction_z";

            [Space(10)]
            public string airborneName = "jumping";
            public string slidingName = "sliding";

            [Space(10)]
            public string positionOffsetXName = "offset_x";
            public string positionOffsetYame = "offset_y";
            public string positionOffsetZName = "offset_z";
        }


        /// <summary>
        /// The custom motion layer plus its parameters, fed from InputValues on each Update while
        /// the feature is enabled.
        /// </summary>
        [System.Serializable]
        public class CustomMotionLayer : LayerFeature
        {
            public string stateParameterName = "custom_motion_state";
            public string speedParameterName = "custom_motion_speed";
            public string noTransitionParameterName = "custom_motion_no_transition";

            [Space(10)]
            public string idleStateName = "Custom Idle";
            public string motionStateName = "Custom Motion";

            public CustomMotionLayer(string layerName) : base(layerName)
            {
            }

            public void Apply(Animator animator, InputValues input)
            {
                SetWeight(input.customMotionWeight);
                SetBool(animator, stateParameterName, input.customMotionState);
                SetFloat(animator, speedParameterName, input.customMotionSpeed);
                SetBool(animator, noTransitionParameterName, input.customMotionNoTransitions);
            }
        }

        /// <summary>
        /// Values written by other code and read by this component. The Smooth properties are
        /// derived from the raw fields only by ApplySmoothing.
        /// </summary>
        [System.Serializable]
        public class InputValues
        {
            public float rawLocalVelocityMagnitude;
            public Vector2 rawLocalMovementDirection;
            [Range(0, 1)]
            public float rawRunningState;
            [Range(0, 1)]
            public float crouchState;
            public bool airborneState;
            public bool slidingState;
            public IKData IKData;
            [Range(0, 1)]
            public float customMotionWeight;
            public bool customMotionState;
            public float customMotionSpeed = 1;
            public bool customMotionNoTransitions;

            public float SmoothLocalVelocityMagnitude { get; private set; }
            public Vector2 SmoothLocalMovementDirection { get; private set; }
            public float SmoothRunningState { get; private set; }

            /// <summary>
            /// Each smoothed value moves toward its raw value by deltaTime times the rate, and
            /// Mathf.Lerp clamps that factor to 1. With rate 5 at 60 fps, the value closes about 8%
            /// of the gap each frame. A rate of 0 copies the raw value directly.
            /// </summary>
            public void ApplySmoothing(float velocityMagnitudeSmoothing, float runStateSmoothing, float moveDirectionSmoothing)
            {
                if (velocityMagnitudeSmoothing > 0)
                    SmoothLocalVelocityMagnitude = Mathf.Lerp(SmoothLocalVelocityMagnitude, rawLocalVelocityMagnitude, Time.deltaTime * velocityMagnitudeSmoothing);
                else
                    SmoothLocalVelocityMagnitude = rawLocalVelocityMagnitude;

                if (runStateSmoothing > 0)
                    SmoothRunningState = Mathf.Lerp(SmoothRunningState, rawRunningState, Time.deltaTime * runStateSmoothing);
                else
                    SmoothRunningState = rawRunningState;

                if (moveDirectionSmoothing > 0)
                    SmoothLocalMovementDirection = Vector2.Lerp(SmoothLocalMovementDirection, rawLocalMovementDirection, Time.deltaTime * moveDirectionSmoothing);
                else
                    SmoothLocalMovementDirection = rawLocalMovementDirection;
            }
        }

        /// <summary>
        /// Passed unchanged to Animator.SetLookAtWeight in ApplyLookAtIK.
        /// </summary>
        [System.Serializable]
        public struct LookAtWeights
        {
            [Range(0, 1)] public float totalWeight;
            [Range(0, 1)] public float bodyWeight;
            [Range(0, 1)] public float headWeight;
            [Range(0, 1)] public float eyesWeight;
            [Range(0, 1)] public float clampWeight;
        }

        /// <summary>
        /// When set, Awake collects every Rigidbody under hipsTransform for velocity tracking and
        /// for EnableRagdoll.
        /// </summary>
        [Header("Ragdoll Handling")]
        public bool getRagdollRigidbodies;
        public Transform hipsTransform;

        public CommonParameters parameters = new();
        public bool applyPositionOffsets = true;

        public LayerFeature crouchLayer = new("Crouch");
        public CustomMotionLayer customMotionLayer = new("Custom Motion");

        [Space(10), Min(0)]
        public float speedStateSmoothing = 5;
        [Min(0)]
        public float runningStateSmoothing = 5;
        [Min(0)]
        public float movementDirectionSmoothing = 5;

        [Header("IK Passes")]
        public HeadLookIKPass headLookIK = new();
        public SyncCameraIKPass syncCameraIK = new();
        public TorsoTwistIKPass torsoTwistIK = new();
        public HandIKPass handIK = new();
        public FootIKPass footIK = new();

        [Space(10)]
        public HandPose handPose = new();

        public float ragdollVelocityMultiplier = 1;

        /// <summary>
        /// Public so other components can fill it before Update reads it.
        /// </summary>
        public InputValues input = new();

        [HideInInspector]
        public Animator animator;

        // Ragdoll handling
        private Rigidbody[] ragdollRigidbodies;
        /// <summary>
        /// Indexed like ragdollRigidbodies; both arrays stay null unless Awake collected bodies.
        /// </summary>
        private Vector3[] rigidbodyVelocities;
        private Vector3[] rigidbodyLastPositions;

        /// <summary>
        /// Fixed order: head look, camera sync, torso twist, hands, feet. Passes that share a layer
        /// run in this order.
        /// </summary>
        private IKPass[] allIKPasses;

        private void Awake()
        {
            // Built before any Init call so that OnAnimatorIK can iterate it. The Animator must be
            // on this same GameObject.
            allIKPasses = new IKPass[] { headLookIK, syncCameraIK, torsoTwistIK, handIK, footIK };
            animator = GetComponent<Animator>();
            crouchLayer.Init(animator);
            customMotionLayer.Init(animator);
            handPose.Init(animator);
            foreach (var ikPass in allIKPasses)
            {
                ikPass.Init(animator);
            }
            if (getRagdollRigidbodies && hipsTransform)
            {
                ragdollRigidbodies = hipsTransform.GetComponentsInChildren<Rigidbody>();
                rigidbodyVelocities = new Vector3[ragdollRigidbodies.Length];
                rigidbodyLastPositions = new Vector3[ragdollRigidbodies.Length];
                var joints = hipsTransform.GetComponentsInChildren<CharacterJoint>();
                // Each joint's collider ignores its connected body's collider, so neighbouring
                // limbs do not push each other apart once physics takes over.
                foreach (var joint in joints)
                {
                    if (joint.connectedBody)
                    {
                        var colliderA = joint.GetComponent<Collider>();
                        var colliderB = joint.connectedBody.GetComponent<Collider>();
                        if (colliderA && colliderB)
                        {
                            Physics.IgnoreCollision(colliderA, colliderB);
                        }
                    }
                }
            }
        }

        private void Update()
        {
            if (animator)
            {
                // The offset curves replace the transform's local position instead of adding to
                // it, scaled by local scale. For example, offset_y 0.1 with scale 2 puts the
                // transform at local y 0.2.
                if (applyPositionOffsets)
                {
                    var localPositionOffset = Vector3.zero;
                    if (!string.IsNullOrWhiteSpace(parameters.positionOffsetXName))
                        localPositionOffset.x = animator.GetFloat(parameters.positionOffsetXName);
                    if (!string.IsNullOrWhiteSpace(parameters.positionOffsetYame))
                        localPositionOffset.y = animator.GetFloat(parameters.positionOffsetYame);
                    if (!string.IsNullOrWhiteSpace(parameters.positionOffsetZName))
                        localPositionOffset.z = animator.GetFloat(parameters.positionOffsetZName);
                    transform.localPosition = Vector3.Scale(localPositionOffset, transform.localScale);
                }


                // Foot weights are read from fixed curve names, not from CommonParameters, so the
                // animator controller must define these floats.
                var rawWeights = new float[] { animator.GetFloat("LeftFootIK"), animator.GetFloat("RightFootIK") };
                for (int i = 0; i < 2; i++)
                {
                    footIK.footIKs[i].ik.weight = rawWeights[i];
                    // Edge detection: with plantThreshold 0.5, going from 0.4 last frame to 0.6
                    // now plants once, and staying above the threshold does not plant again.
                    if (rawWeights[i] >= footIK.plantThreshold && footIK.footIKs[i].lastWeight < footIK.plantThreshold)
                    {
                        PlantFoot(footIK.footIKs[i]);
                    }
                    // Release fires only on the downward crossing, so while the weight stays
                    // between the two thresholds the foot keeps its state.
                    if (rawWeights[i] <= footIK.releaseThreshold && footIK.footIKs[i].lastWeight > footIK.releaseThreshold)
                    {
                        ReleaseFoot(footIK.footIKs[i]);
                    }
                    footIK.footIKs[i].lastWeight = rawWeights[i];
                }

                ApplyAnimatorParameters();

                // The IKData hand poses are nullable, so a side without a value keeps its previous
                // pose.
                if (handPose.Enabled)
                    handPose.Apply(input.IKData.leftHandPose, input.IKData.rightHandPose);

                if (customMotionLayer.Enabled)
                    customMotionLayer.Apply(animator, input);
            }
        }

        /// <summary>
        /// Public so callers can push parameters outside Update. Each call also advances smoothing
        /// by one frame's deltaTime, so calling it twice in a frame smooths faster.
        /// </summary>
        public void ApplyAnimatorParameters()
        {
            // Fetches the animator when this runs before Awake has set it.
            if (!animator) TryGetComponent(out animator);
            input.ApplySmoothing(speedStateSmoothing, runningStateSmoothing, movementDirectionSmoothing);
            // The speed parameter gets the raw magnitude and the smoothed parameter gets the
            // filtered value, so the animator controller can use either.
            SetFloat(animator, parameters.speedName, input.rawLocalVelocityMagnitude);
            SetFloat(animator, parameters.smoothedSpeedName, input.SmoothLocalVelocityMagnitude);
            SetFloat(animator, parameters.runningStateName, input.SmoothRunningState);
            SetFloat(animator, parameters.movementDirectionXName, input.SmoothLocalMovementDirection.x);
            // The y component of the 2D direction feeds the Z direction parameter.
            SetFloat(animator, parameters.movementDirectionZName, input.SmoothLocalMovementDirection.y);
            SetBool(animator, parameters.airborneName, input.airborneState);
            SetBool(animator, parameters.slidingName, input.slidingState);
            if (crouchLayer.Enabled)
            {
                crouchLayer.SetWeight(input.crouchState);
            }
        }

        private void FixedUpdate()
        {
            UpdateRagdollVelocity(Time.fixedDeltaTime);
        }

        /// <summary>
        /// Estimates each body's velocity from its position change over the fixed step. For
        /// example, 0.02 units moved in a 0.02 s step gives 1 unit per second. The first step
        /// measures from the zero vector, because the last positions start at zero.
        /// </summary>
        private void UpdateRagdollVelocity(float delta)
        {
            if (ragdollRigidbodies != null)
            {
                for (int i = 0; i < ragdollRigidbodies.Length; i++)
                {
                    var pos = ragdollRigidbodies[i].position;
                    rigidbodyVelocities[i] = (pos - rigidbodyLastPositions[i]) / delta;
                    rigidbodyLastPositions[i] = pos;
                }
            }
        }

        /// <summary>
        /// Pins a foot target to the ground under the animated foot bone and raises FootStepped.
        /// </summary>
        private void PlantFoot(FootIK foot)
        {
            Transform bone = animator.GetBoneTransform(foot.goal == AvatarIKGoal.LeftFoot ? HumanBodyBones.LeftFoot : HumanBodyBones.RightFoot);
            var rayOrigin = bone.position + Vector3.up * 0.25f;
            if (Physics.Raycast(rayOrigin, Vector3.down, out var hit, footIK.raycastDistanceThreshold + 0.25f, footIK.raycastLayerMask))
            {

                if (foot.ik.target)
                {
                    // Rotates world up onto the surface normal about their cross product, so the
                    // target tilts to match slopes. On flat ground the angle is 0 and the rotation
                    // is identity.
                    var cross = Vector3.Cross(Vector3.up, hit.normal);
                    var rot = Quaternion.AngleAxis(Vector3.Angle(Vector3.up, hit.normal), cross);
                    foot.ik.target.SetPositionAndRotation(hit.point + Vector3.up * footIK.hitYOffset, rot);
                    // planted is set only when a target exists, so a planted foot always has a
                    // target for ApplyFootIK to read.
                    foot.planted = true;
                }
            }
            else if (foot.ik.target)
            {
                // A miss moves the target to the origin, which SetIK treats as unset. planted
                // keeps its previous value.
                foot.ik.target.position = Vector3.zero;
            }
            // Walk when both states are 0. Otherwise the larger state wins, and a tie goes to
            // Crouch: running 0.3 with crouch 0.3 gives Crouch.
            Stance stance = Stance.Walk;
            if (Mathf.Max(input.SmoothRunningState, input.crouchState) > 0)
            {
                if (input.SmoothRunningState > input.crouchState)
                    stance = Stance.Run;
                else
                    stance = Stance.Crouch;
            }
            // Also raised on a miss, in which case hit is the default value with a null collider.
            FootStepped?.Invoke(hit, bone.position, stance);
        }

        /// <summary>
        /// Returns false without touching the animator when the name is blank, so clearing a name
        /// field switches that parameter off.
        /// </summary>
        private static bool SetFloat(Animator animator, string parameterName, float value)
        {
            if (!string.IsNullOrWhiteSpace(parameterName))
            {
                animator.SetFloat(parameterName, value);
                return true;
            }
            return false;
        }

        private static bool SetBool(Animator animator, string parameterName, bool value)
        {
            if (!string.IsNullOrWhiteSpace(parameterName))
            {
                animator.SetBool(parameterName, value);
                return true;
            }
            return false;
        }

        private void ReleaseFoot(FootIK foot)
        {
            // Only clears the flag; the target stays where it was planted.
            foot.planted = false;
        }

        /// <summary>
        /// Unity calls this once for each animator layer that has IK Pass enabled, and only the
        /// passes bound to that layer run.
        /// </summary>
        private void OnAnimatorIK(int layerIndex)
        {
            if (!enabled)
                return;

            foreach (var ikPass in allIKPasses)
            {
                if (ikPass.Enabled && ikPass.IKLayerIndex == layerIndex)
                {
                    ikPass.ApplyIK(this);
                }
            }
        }

        /// <summary>
        /// Explicit foot targets in IKData take priority. A foot with no target, or with zero
        /// weight, falls back to its planted target.
        /// </summary>
        private void ApplyFootIK()
        {
            bool[] useIK = new bool[2];
            if (input.IKData.leftFoot.HasTarget)
            {
                var ik = input.IKData.leftFoot;
                if (ik.ActualWeight > 0)
                {
                    useIK[0] = true;
                    SetIK(AvatarIKGoal.LeftFoot, ik.TargetPos, ik.TargetRot, ik.ActualWeight, ik.HintPos, ik.ActualHintWeight);
                }
            }
            if (input.IKData.rightFoot.HasTarget)
            {
                var ik = input.IKData.rightFoot;
                if (ik.ActualWeight > 0)
                {
                    useIK[1] = true;
                    SetIK(AvatarIKGoal.RightFoot, ik.TargetPos, ik.TargetRot, ik.ActualWeight, ik.HintPos, ik.ActualHintWeight);
                }
            }
            for (int i = 0; i < 2; i++)
            {
                FootIK fik = footIK.footIKs[i];
                if (!useIK[i] && fik.planted)
                {
                    var pos = fik.ik.target.position;
                    // The slope rotation is applied on top of the animated IK rotation, so the
                    // foot keeps its animated orientation relative to the tilted ground.
                    var rot = fik.ik.target.rotation * animator.GetIKRotation(fik.goal);
                    // Maps the curve weight from the plant threshold to 1 onto the range 0 to 1.
                    // With threshold 0.5, weight 0.75 gives 0.5, so the pin fades in from the
                    // moment the foot plants.
                    var remappedWeight = (fik.ik.weight - footIK.plantThreshold) / (1 - footIK.plantThreshold);
                    SetIK(fik.goal, pos, rot, remappedWeight, Vector3.zero, 0);
                }
            }
        }

        private void ApplyTorsoTwistIK()
        {
            // The twist input is scaled to degrees of yaw; for example, 0.5 gives 30 degrees.
            var eulerAngles = new Vector3(0, input.IKData.torsoTwistAngle * 60f, 0);
            var weight = input.IKData.torsoTwistWeight;
            if (crouchLayer.Enabled && crouchLayer.LayerIndex >= 0)
            {
                // Scales the twist by the crouch curve, evaluated at the crouch layer's current
                // weight.
                weight *= torsoTwistIK.crouchStateMultiplier.Evaluate(animator.GetLayerWeight(crouchLayer.LayerIndex));
            }
            Quaternion offset = SetBoneRotation(torsoTwistIK.targetBone, eulerAngles, weight, false);

            // Applies the inverse of the torso offset to the head's animated local rotation, so the
            // head does not follow the twist.
            animator.SetBoneLocalRotation(HumanBodyBones.Head, Quaternion.Inverse(offset) * animator.GetBoneTransform(HumanBodyBones.Head).localRotation);
        }

        /// <summary>
        /// Builds the look point from directionTransform and the handler offsets, optionally blends
        /// it toward the target, then hands it to the animator.
        /// </summary>
        private void ApplyLookAtIK()
        {
            Vector3 positionOffset = Vector3.zero;
            Vector3 rotationOffset = Vector3.zero;
            HeadIKApplyOffsets?.Invoke(ref positionOffset, ref rotationOffset);
            var newRotDir = Quaternion.Euler(rotationOffset) * Vector3.forward;
            // The rotated forward is carried 100 units out, so the head aims at a distant point
            // along that direction.
            var lookAtPos = headLookIK.directionTransform.TransformPoint(positionOffset) + headLookIK.directionTransform.TransformVector(newRotDir) * 100;
            if (headLookIK.target)
            {
                lookAtPos = Vector3.Lerp(lookAtPos, headLookIK.target.position + headLookIK.target.forward * headLookIK.zOffset, headLookIK.targetBlend);
            }
            animator.SetLookAtWeight(headLookIK.weights.totalWeight, headLookIK.weights.bodyWeight, headLookIK.weights.headWeight, headLookIK.weights.eyesWeight, headLookIK.weights.clampWeight);
            animator.SetLookAtPosition(lookAtPos);
            // Raised after the look-at values are set, inside the same IK callback.
            HeadIKSet?.Invoke();
        }

        private void ApplySyncCameraIK()
        {
            SyncCamera?.Invoke();
        }

        private void ApplyHandIK()
        {
            // Raised before the targets are read, so handlers can write this frame's hand targets
            // into input.IKData.
            HandsIKSet?.Invoke();
            if (input.IKData.leftHand.HasTarget)
            {
                SetIK(AvatarIKGoal.LeftHand, input.IKData.leftHand.TargetPos, input.IKData.leftHand.TargetRot, input.IKData.leftHand.ActualWeight,
                    input.IKData.leftHand.HintPos, input.IKData.leftHand.ActualHintWeight);
            }
            if (input.IKData.rightHand.HasTarget)
            {
                SetIK(AvatarIKGoal.RightHand, input.IKData.rightHand.TargetPos, input.IKData.rightHand.TargetRot, input.IKData.rightHand.ActualWeight,
                    input.IKData.rightHand.HintPos, input.IKData.rightHand.ActualHintWeight);
            }
        }

        /// <summary>
        /// Applies one limb goal. A zero position or hint counts as unset and gets weight 0, so a
        /// target exactly at the world origin is never reached. Rotation uses the same weight as
        /// position.
        /// </summary>
        private void SetIK(AvatarIKGoal goal, Vector3 pos, Quaternion rot, float weight, Vector3 hintPos, float hintWeight)
        {
            float toSetWeight = pos == Vector3.zero ? 0 : weight;
            float toSetHintWeight = hintPos == Vector3.zero ? 0 : hintWeight;

            animator.SetIKPositionWeight(goal, toSetWeight);
            animator.SetIKRotationWeight(goal, toSetWeight);
            if (toSetWeight > 0)
            {
                animator.SetIKPosition(goal, pos);
                animator.SetIKRotation(goal, rot);
            }

            var hint = GetHint(goal);
            animator.SetIKHintPositionWeight(hint, toSetHintWeight);
            if (toSetHintWeight > 0)
            {
                animator.SetIKHintPosition(hint, hintPos);
            }
        }

        /// <summary>
        /// Forwards the string to listeners. Animation events call methods by name on the
        /// Animator's GameObject, so this can be wired to clip events.
        /// </summary>
        public void OnAnimationEvent(string eventType)
        {
            AnimationEventTriggered?.Invoke(eventType);
        }

        /// <summary>
        /// Sets a bone's local rotation during the IK callback and returns the change applied, as a
        /// local-space delta. Additive mode multiplies the animated rotation by the Euler angles
        /// scaled by blend. Otherwise the helper is placed at the bone with the character's root
        /// rotation, turned by the angles and then by boneRotationOffset, and the bone is slerped
        /// toward it by blend. That path always uses torsoTwistIK's helper, whatever bone is
        /// passed.
        /// </summary>
        public Quaternion SetBoneRotation(HumanBodyBones bone, Vector3 localEuler, float blend, bool additive)
        {
            Quaternion result, offset;
            if (additive)
            {
                result = animator.GetBoneTransform(bone).localRotation;
                offset = Quaternion.Euler(localEuler * blend);
                result *= offset;
            }
            else
            {
                var sourceBone = animator.GetBoneTransform(bone);
                torsoTwistIK.desiredRotationHelperTransform.SetPositionAndRotation(sourceBone.position, transform.rotation);
                torsoTwistIK.desiredRotationHelperTransform.Rotate(localEuler, Space.Self);
                torsoTwistIK.desiredRotationHelperTransform.Rotate(torsoTwistIK.boneRotationOffset, Space.Self);
                result = Quaternion.Slerp(sourceBone.localRotation, torsoTwistIK.desiredRotationHelperTransform.localRotation, blend);
                // The offset is the rotation that carries the animated local rotation to the
                // result; ApplyTorsoTwistIK inverts it on the head.
                offset = result * Quaternion.Inverse(sourceBone.localRotation);
            }
            animator.SetBoneLocalRotation(bone, result);
            return offset;
        }

        /// <summary>
        /// Maps each IK goal to its matching knee or elbow hint; any other value gives the left
        /// elbow.
        /// </summary>
        private AvatarIKHint GetHint(AvatarIKGoal goal)
        {
            switch (goal)
            {
                case AvatarIKGoal.LeftFoot:
                    return AvatarIKHint.LeftKnee;
                case AvatarIKGoal.RightFoot:
                    return AvatarIKHint.RightKnee;
                case AvatarIKGoal.LeftHand:
                    return AvatarIKHint.LeftElbow;
                case AvatarIKGoal.RightHand:
                    return AvatarIKHint.RightElbow;
            }
            return AvatarIKHint.LeftElbow;
        }

        /// <summary>
        /// Enabling makes every collected body non-kinematic and gives it the velocity last
        /// measured in FixedUpdate, times ragdollVelocityMultiplier, so the body carries on moving.
        /// Disabling only makes the bodies kinematic. Does nothing when no bodies were collected.
        /// </summary>
        public void EnableRagdoll(bool enable)
        {
            if (ragdollRigidbodies != null)
            {
                for (int i = 0; i < ragdollRigidbodies.Length; i++)
                {
                    var ragdollJoint = ragdollRigidbodies[i];
                    ragdollJoint.isKinematic = !enable;
                    if (enable)
                    {
                        ragdollJoint.linearVelocity = rigidbodyVelocities[i] * ragdollVelocityMultiplier;
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 for a blank name without logging. When a named layer is missing,
        /// GetLayerIndex returns -1 and an error is logged with the animator as context.
        /// </summary>
        static int GetAnimatorLayer(Animator anim, string layerName)
        {
            if (!string.IsNullOrWhiteSpace(layerName))
            {
                var index = anim.GetLayerIndex(layerName);
                if (index < 0)
                    Debug.LogError($"Animator layer '{layerName}' not found.", anim);
                return index;
            }
            return -1;
        }
    }
}
