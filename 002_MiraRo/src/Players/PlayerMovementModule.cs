/*
 * Builds a player's movement behaviour from a set of switchable sub-features: run and secondary
 * speed states, crouching, stamina, slope sliding, ledge climbing, following a moving reference
 * frame, pushing rigidbodies and location-based speed multipliers. OnInit hands every feature a
 * back-reference to this module, and the features then read and write its private fields directly:
 * the input booleans, the shared raycast buffer and the last collision point. Each frame OnUpdate
 * drives crouch height and climbing, and OnFixedUpdate drains and refills stamina. OnPreMove reads
 * input, checks the slope and writes the chosen speed into the move args. OnApplyMovement steers
 * toward the slide direction and cancels movement during a climb, while jump, left-ground and
 * collision events are routed to the features that react to them.
 */
using System.Collections.Generic;
using MiraRo.Serialization;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEssentials;

using Object = UnityEngine.Object;

namespace MiraRo.Players
{
    /// <summary>
    /// Each feature is a serialized field, so its settings are edited in the inspector and it acts
    /// only while enabled. The nested feature classes reach into this module's private members,
    /// which is why they are declared inside it.
    /// </summary>
    [AddComponentMenu("Players/Player Modules/Player Movement")]
    public class PlayerMovementModule : PlayerModule, ISerializable
    {
        #region Sub-types

        #region I generally hate sub-types but this is kind of neat
        /// <summary>
        /// Shared base for every movement feature, giving each one access to both the player and
        /// this module.
        /// </summary>
        public class MovementFeature : ToggleableFeature
        {
            protected Player player;
            protected PlayerMovementModule host;

            /// <summary>
            /// Features start switched off, so none of them acts until it is enabled.
            /// </summary>
            public MovementFeature()
            {
                enabled = false;
            }

            /// <summary>
            /// Must run before any other feature method, because player and host stay null until
            /// then. It copies host.player, so the module's player has to be assigned by the time
            /// OnInit calls this.
            /// </summary>
            public virtual void Init(PlayerMovementModule host)
            {
                this.player = host.player;
                this.host = host;
            }
        }
        #endregion

        /// <summary>
        /// Used twice, once for running and once for the secondary state. While the state is
        /// enabled, force makes it active without any input, and enableInput controls whether its
        /// input is read at all.
        /// </summary>
        [System.Serializable]
        public class MovementState : MovementFeature
        {
            [Persistent]
            public bool force;
            public override string CustomName => customStateName;

            [Persistent]
            public bool enableInput = true;
            public string customStateName = "";

            /// <summary>
            /// The attribute lets data serialized under the name runMovementSpeed load into this
            /// field.
            /// </summary>
            [FormerlySerializedAs("runMovementSpeed")]
            public MovementSpeed movementSpeed = new MovementSpeed(3.0f, 2.0f, 2.0f);
        }

        /// <summary>
        /// Moves the capsule height and the camera between standing and crouched poses, and holds
        /// the player down when there is no headroom to stand.
        /// </summary>
        [System.Serializable]
        public class Crouching : MovementFeature
        {
            #region Settings
            [Persistent]
            public bool forceCrouch;

            /// <summary>
            /// Replaces the movement speed entirely while IsCrouching is true, and takes priority
            /// over both running and the secondary state in GetMovementSpeed.
            /// </summary>
            public MovementSpeed crouchMovementSpeed = new MovementSpeed(1.0f, 1.0f, 1.0f);
            
            
            /// <summary>
            /// Used as a lerp rate per second for both the capsule height and the camera position;
            /// values large enough that delta times this reach 1 make the change instant.
            /// </summary>
            [Tooltip("How fast the player transitions between the standing and crouched state.")]
            public float crouchStanceChangeSpeed = 1.0f;

            [Range(0.0f, 1.0f)]
            [Tooltip("How much height should the player gain when crouching in mid-air? Allows for crouch-jumping to reach higher platforms.")]
            public float airborneCrouchYOffset = 0.5f;

            /// <summary>
            /// Fraction of DefaultHeight used as the crouched height, and also the factor that
            /// scales the camera's default local position while crouched.
            /// </summary>
            [Tooltip("Height ratio between standing and crouching.")]
            public float crouchHeightRatio = 0.5f;
            #endregion

            #region Values
            /// <summary>
            /// These values are recomputed on every HandleCrouching call and are only meaningful
            /// after the first one.
            /// </summary>
            [Persistent]
            public bool CanCrouch { get; private set; }
            [Persistent]
            public bool CanStand { get; private set; }
            [Persistent]
            public bool IsCrouching { get; private set; }

            /// <summary>
            /// 0 at the default height and 1 at the full crouched height. Stamina reads it to scale
            /// regeneration.
            /// </summary>
            [Persistent]
            public float CrouchState { get; private set; }

            /// <summary>
            /// The camera's local position when Init runs, taken as the standing camera pose.
            /// </summary>
            private Vector3 defaultCameraPos;
            #endregion

            #region Logic
            public override void Init(PlayerMovementModule host)
            {
                base.Init(host);

                this.defaultCameraPos = host.player.MouseLookTransform.localPosition;
            }
            /// <summary>
            /// Gamepad input toggles crouch on each press, while other schemes crouch only while
            /// the button is held. If the Crouch interaction flag is cleared, inputCrouch keeps its
            /// previous value.
            /// </summary>
            public void HandleCrouching(float delta)
            {
                if(player.InteractionFlags.Check(PlayerInteractionFlags.Crouch))
                {
                    if(host.InputIsGamepad)
                    {
                        if (player.InputComponent.CrouchInput.performedThisFrame)
                        {
                            host.inputCrouch = !host.inputCrouch;
                        }
                    }
                    else
                    {
                        host.inputCrouch = player.InputComponent.CrouchInput.pressed;
                    }
                }

                // Headroom and permission are both evaluated before deciding the stance, because
                // the decision below needs both.
                CanStand = CheckCanStand();
                CanCrouch = CheckCanCrouch();

                // A blocked ceiling keeps the player crouched even with no input, but only while
                // CanCrouch holds; forceCrouch overrides everything.
                IsCrouching = forceCrouch || (CanCrouch && (host.inputCrouch || !CanStand));

                // Example: DefaultHeight 2 and ratio 0.5 give a target of 1 while crouching, and 2
                // otherwise.
                float
                    targetHeight = IsCrouching ? host.player.DefaultHeight * crouchHeightRatio : host.player.DefaultHeight,
                    lastHeight = host.player.Height;

                // Exponential approach: with delta 0.02 and speed 1, each call closes 2% of the
                // remaining gap, so the height never jumps.
                host.player.Height = Mathf.Lerp(host.player.Height, targetHeight, delta * crouchStanceChangeSpeed);

                // Example: a height of 1.5 between 2 and 1 gives 0.5. If the ratio is 1, both ends
                // are equal and the result is 0.
                CrouchState = Mathf.InverseLerp(host.player.DefaultHeight, host.player.DefaultHeight * crouchHeightRatio, host.player.Height);

                host.playerHeightChange = host.player.Height - lastHeight;

                // The camera is only moved while the player is alive, so its pose is left alone
                // otherwise.
                if (host.player.IsAlive)
                {
                    host.player.MouseLookTransform.transform.localPosition = Vector3.Lerp
                        (
                            host.player.MouseLookTransform.transform.localPosition,
                            IsCrouching ? defaultCameraPos * crouchHeightRatio : defaultCameraPos,
                            delta * crouchStanceChangeSpeed
                        );
                }
            }
            #endregion

            #region Collision Check
            /// <summary>
            /// Sphere-casts upward from the centre of the capsule's top sphere, over the height
            /// still missing to reach DefaultHeight. Any real hit within that span means standing
            /// would push into geometry. When already at full height the cast distance is 0.
            /// </summary>
            public bool CheckCanStand()
            {
                float templateHeightUpDif = host.player.DefaultHeight - host.player.Height;

                Ray ray = new Ray(host.player.BottomPoint + (Vector3.up * (host.player.Height - host.player.Radius)), Vector3.up);
                LayerMask mask = host.gameObject.layer.GetCollisionLayerMask();

                // The hit buffer holds 8 entries, so at most 8 hits are examined.
                int count = Physics.SphereCastNonAlloc(ray, host.player.Radius, host.raycastHitBuffer, templateHeightUpDif, mask, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < count; i++)
                {
                    if (IsObstruction(host.raycastHitBuffer[i])) return false;
                }

                return true;
            }

            /// <summary>
            /// Crouching is allowed whenever the final modifier permits movement, and defaults to
            /// allowed when that value is unset.
            /// </summary>
            public bool CheckCanCrouch()
            {
                return player.FinalModifier.canMove.GetOrFallback(true);
            }

            /// <summary>
            /// Zero-distance hits and colliders belonging to the player's own hierarchy are
            /// ignored, so the player cannot block itself.
            /// </summary>
            private bool IsObstruction(RaycastHit hit)
            {
                return (hit.distance > 0.0f) && !hit.transform.IsChildOf(host.player.transform);
            }
            #endregion
        }

        /// <summary>
        /// Tracks stamina points that jumping and running spend. After spending, regeneration waits
        /// out a cooldown and then refills at a rate shaped by a curve, by movement and by
        /// crouching.
        /// </summary>
        [System.Serializable]
        public class Stamina : MovementFeature
        {
            #region Settings
            [Persistent]
            public float maxStaminaAmount = 100.0f;
            /// <summary>
            /// The curve's horizontal axis is in stamina points rather than a fraction, because it
            /// is evaluated at StaminaAmount; its default keys span 0 to 100 to match the default
            /// maximum.
            /// </summary>
            [Tooltip("Multiplier for the regen rate value based on the player's current stamina.\n1 = 100%, 0 = No regen")]
            public AnimationCurve staminaRegenRateMultiplierCurve = new AnimationCurve(new Keyframe(0.0f,1.0f), new Keyframe(100.0f,1.0f));
            /// <summary>
            /// Defaults to 0, which means stamina never regenerates until this is set.
            /// </summary>
            [Tooltip("The amount of stamina points per seconds (multiplied with the multiplier curve) the player regenerates, up to Max Stamina.")]
            public float staminaRegenRate = 0.0f;

            [Tooltip("How much stamina does a jump cost?")]
            public float jumpCost = 10.0f;
            [Tooltip("The amount of stamina (per second) it takes to run.")]
            public float runCostRate = 5.0f;

            [Tooltip("Disable jumping if stamina is lower than this value.")]
            public float jumpAbilityThreshold = 0.0f;
            [Tooltip("Disable running (and automatically stop) if stamina is lower than this value.")]
            public float runAbilityThreshold = 0.1f;

            [Tooltip("The length of the cooldown period after stamina has been used where it does not regenerate.")]
            public float staminaRegenCooldown = 2.0f;
            /// <summary>
            /// Seconds left before regeneration may resume. Every jump and every running step sets
            /// it back to staminaRegenCooldown.
            /// </summary>
            [Persistent, HideInInspector]
            public float cooldown;

            [Space(10.0f)]
            [Tooltip("Multiplier for regeneration when the player is moving.")]
            public float regenMultiplierMoving = 0.5f;
            [Tooltip("Multiplier for regeneration when the player is crouching.")]
            public float regenMultiplierCrouching = 2.0f;

            [Tooltip("Displays a stamina bar at the top of the screen (for development purposes only).")]
            public bool staminaMeter;
            #endregion

            #region Values
            [Persistent]
            private float staminaAmount = 100.0f;
            /// <summary>
            /// Writes are clamped to between 0 and maxStaminaAmount, so costs can never drive the
            /// value negative.
            /// </summary>
            public float StaminaAmount
            {
                get => staminaAmount;
                set => staminaAmount = Mathf.Clamp(value, 0.0f, maxStaminaAmount);
            }

            /// <summary>
            /// A threshold of 0 or less means always allowed, even at zero stamina. With the
            /// defaults, jumping is never blocked, and running stops once stamina falls below 0.1.
            /// </summary>
            public bool AllowJumping => jumpAbilityThreshold <= 0.0f || staminaAmount >= jumpAbilityThreshold;
            public bool AllowRunning => runAbilityThreshold <= 0.0f || staminaAmount >= runAbilityThreshold;
            public bool AllowRegen => cooldown <= 0.0f;

            /// <summary>
            /// Reports a full bar while the feature is disabled, so readers see no fatigue.
            /// </summary>
            public float RelativeStaminaLevel
            {
                get
                {
                    if (!Enabled) return 1.0f;
                    return StaminaAmount / maxStaminaAmount;
                }
            }
            #endregion

            #region Logic
            /// <summary>
            /// Stamina starts each session full.
            /// </summary>
            public override void Init(PlayerMovementModule host)
            {
                base.Init(host);

                this.StaminaAmount = maxStaminaAmount;
            }

            /// <summary>
            /// Charges a flat jumpCost and restarts the regeneration cooldown.
            /// </summary>
            public void OnJump(Vector3 jumpVelocity)
            {
                StaminaAmount -= jumpCost;
                cooldown = staminaRegenCooldown;
            }

            /// <summary>
            /// Runs on the fixed step. Example: runCostRate 5 at full run speed with delta 0.02
            /// drains 0.1 per step, or 5 per second. A run rate of 0.05 or less, or noclip, costs
            /// nothing.
            /// </summary>
            public void Update(float delta)
            {
                float runRate = CalcRunRate();
                if (host.HasRunInput && runRate > 0.05f && !host.player.NoClip)
                {
                    StaminaAmount -= runCostRate * runRate * delta;
                    cooldown = staminaRegenCooldown;
                }

                // Fatigue is 0 at full stamina and 1 when empty, and is pushed to the head
                // animator every step when that module exists.
                float fatigue = Mathf.Clamp01(1.0f - (StaminaAmount / maxStaminaAmount));

                if (host.player.TryGetModule(out PlayerHeadAnimatorModule head))
                {
                    head.FatigueLevel = fatigue;
                }

                // The cooldown counts down first, and regeneration only starts on a step where it
                // has already reached zero.
                if (cooldown <= 0.0f)
                {
                    if (StaminaAmount < maxStaminaAmount)
                    {
                        float staminaRegenRateMultiplier = Mathf.Clamp01(staminaRegenRateMultiplierCurve.Evaluate(StaminaAmount));

                        // The movement factor runs from 1 when standing still to
                        // regenMultiplierMoving at default speed or faster, because Lerp clamps
                        // the relative rate to 1.
                        staminaRegenRateMultiplier *= Mathf.Clamp01(Mathf.Lerp(1.0f, regenMultiplierMoving, host.GetMovementRateRelativeTo(host.player.DefaultMovementSpeed)));
                        // Fully crouched applies regenMultiplierCrouching (2 by default). Example:
                        // staminaRegenRate 10, standing still and crouched, with a curve value of
                        // 1, gives 10 × 2 × 0.02 = 0.4 per step.
                        staminaRegenRateMultiplier *= Mathf.Lerp(1.0f, regenMultiplierCrouching, host.crouching.CrouchState);

                        staminaRegenRateMultiplier = Mathf.Clamp(staminaRegenRateMultiplier, 0.0f, 10.0f);

                        StaminaAmount += staminaRegenRate * staminaRegenRateMultiplier * delta;
                    }
                }
                else
                {
                    cooldown -= delta;
                }
            }
            #endregion

            #region Utility
            /// <summary>
            /// Scores how close the current speed is to running speed. On each axis in the player's
            /// frame, 0 means default speed or less and 1 means running speed or more, and the
            /// larger score wins. Example: default forward 2, run forward 3 and moving forward at
            /// 2.5 gives 0.5. When default and run speeds are equal on an axis, that axis scores 0.
            /// </summary>
            private float CalcRunRate()
            {
                // With running disabled, no movement counts as running, so no stamina is spent.
                if (!host.running.Enabled) return 0.0f;

                Vector3 localVel = player.transform.InverseTransformVector(player.HorizontalLocalVelocity);

                // calculate how close the player's moving on the sideways axis
                float sideways = Mathf.Clamp01(Mathf.InverseLerp(player.DefaultMovementSpeed.sideways, host.running.movementSpeed.sideways, Mathf.Abs(localVel.x)));
                float forwards;

                if (localVel.z > 0.0f)
                    forwards = Mathf.Clamp01(Mathf.InverseLerp(player.DefaultMovementSpeed.forward, host.running.movementSpeed.forward, localVel.z));
                else
                    forwards = Mathf.Clamp01(Mathf.InverseLerp(player.DefaultMovementSpeed.backwards, host.running.movementSpeed.backwards, -localVel.z));

                return Mathf.Max(sideways, forwards);
            }
            #endregion
        }

        /// <summary>
        /// Makes the player slide down slopes steeper than a threshold, lowering their control and
        /// bending jumps away from the slope.
        /// </summary>
        [System.Serializable]
        public class Sliding : MovementFeature
        {
            #region Settings
            [Range(30.0f, 90.0f)]
            public float defaultSlideThreshold = 45.0f;

            [System.Serializable]
            public struct PhysicMaterialOverride
            {
                public PhysicsMaterial material;
                [Range(5.0f, 90.0f)]
                public float angle;
            }
            public PhysicMaterialOverride[] physicMaterialThresholds;

            [NullableRange(30.0f, 90.0f)]
            public NullableFloat defaultTerrainThreshold = new NullableFloat(false, 45.0f);

            /// <summary>
            /// Surfaces on these layers never cause sliding.
            /// </summary>
            public LayerMask ignoreSlidingLayers = Physics.IgnoreRaycastLayer;

            /// <summary>
            /// The first value applies at the threshold slope and the second is approached toward
            /// vertical.
            /// </summary>
            public FloatRange slideSpeed = new FloatRange(2.0f, 5.0f);
            /// <summary>
            /// Replaces the grounded control value while sliding, so 0.2 leaves the player a fifth
            /// of their normal authority.
            /// </summary>
            [Range(0.0f, 1.0f)]
            public float slideControl = 0.2f;

            [Range(0.0f, 1.0f)]
            public float sidewaysJumpAmount = 0.5f;
            #endregion

            #region Values
            /// <summary>
            /// These values are cleared and recomputed on every PreCheckSliding call, so they only
            /// describe the current pre-move.
            /// </summary>
            private Vector3 slideVector;
            private Vector3 slidingSlopeNormal;
            private float slideGroundSlope = 0.0f;

            public bool IsSliding { get; private set; }
            #endregion

            #region Logic
            /// <summary>
            /// Casts from the bottom dome centre toward the last collision point, 1.1 radii long so
            /// a contact on the dome surface is reached with some margin. The last hit in the
            /// buffer that is not part of the player is used.
            /// </summary>
            public void PreCheckSliding(ref float movementAuthority)
            {
                slidingSlopeNormal = Vector3.zero;
                slideVector = Vector3.zero;
                slideGroundSlope = 0.0f;
                IsSliding = false;

                if (!Enabled) return;

                if (!player.HasAnyGround) return;

                Vector3 point = (host.lastGroundCollisionPoint - player.BottomCapsuleDomeCenter),
                        origin = player.BottomCapsuleDomeCenter;

                Ray ray = new Ray(origin, point.normalized);

                int count = Physics.RaycastNonAlloc(ray, host.raycastHitBuffer, player.Radius * 1.1f, host.gameObject.layer.GetCollisionLayerMask(), QueryTriggerInteraction.Ignore);

                int hitIndex = -1;
                for (int i = 0; i < count; i++)
                {
                    if (!host.raycastHitBuffer[i].collider.transform.IsChildOf(player.transform))
                        hitIndex = i;
                }

                if (hitIndex < 0) return;

                RaycastHit hit = host.raycastHitBuffer[hitIndex];

                if (ignoreSlidingLayers.ContainsLayer(hit.collider.gameObject.layer)) return;

                // A threshold of 90 or more turns sliding off entirely.
                float slidingThreshold = defaultSlideThreshold;

                if (slidingThreshold >= 90.0f) return;

                Vector3 slidingNormal = hit.normal;
                float angle = slidingNormal.GetSlopeAngle();
                // Sliding needs a slope at least 1% above the threshold and must exclude
                // near-vertical walls. Example: a threshold of 45 requires more than 45.45.
                if (angle > slidingThreshold * 1.01f && angle < 89.9f)
                {
                    this.slidingSlopeNormal = slidingNormal;
                    // Flattening the normal gives the horizontal downhill direction, and
                    // projecting that onto the slope plane makes it run along the surface.
                    this.slideVector = Vector3.ProjectOnPlane(Vector3.ProjectOnPlane(slidingNormal, Vector3.up), slidingNormal).normalized;

                    movementAuthority = slideControl;

                    IsSliding = true;
                }

                // The slope is recorded even when it is too shallow to slide.
                this.slideGroundSlope = angle;
            }

            /// <summary>
            /// The slide speed grows with steepness: the factor is 0 at the threshold and 1 at 90.
            /// Example: a threshold of 45 and a 60-degree slope give about 0.33. The move vector is
            /// then blended toward the slide velocity at delta × 8 per call, which is 16% per step
            /// at a delta of 0.02.
            /// </summary>
            public void HandleSliding(ref Vector3 moveVector, float delta)
            {
                if (Enabled && slideVector != Vector3.zero)
                {
                    float factor = Mathf.InverseLerp(defaultSlideThreshold, 90.0f, slideGroundSlope);
                    float speed = slideSpeed.Lerp(factor);

                    Vector3 targetVelocity = slideVector * speed;

                    moveVector = Vector3.Lerp(moveVector, targetVelocity, delta * 8.0f);
                }
            }

            /// <summary>
            /// Tilts the jump toward the slope normal by sidewaysJumpAmount and normalizes the
            /// result, so only the direction changes. This has no effect when the player is not
            /// sliding.
            /// </summary>
            public void OnBeforeJump(PlayerJumpEventArgs args)
            {
                if (slideVector != Vector3.zero)
                {
                    args.jumpDirection = Vector3.Lerp(args.jumpDirection, slidingSlopeNormal, sidewaysJumpAmount).normalized;
                }
            }
            #endregion
        }

        /// <summary>
        /// Adds the velocity of a moving surface or volume, such as a platform, to the player's air
        /// velocity, scaled by the weights.
        /// </summary>
        [System.Serializable]
        public class ReferenceFrame : MovementFeature
        {
            #region Settings
            public enum Mode
            {
                Fixed, Dynamic
            }
            /// <summary>
            /// Fixed always uses fixedReferenceObject; Dynamic searches all registered reference
            /// frames for one that contains the player.
            /// </summary>
            public Mode mode;

            [Range(0,1)]
            public float positionWeight = 1.0f, rotationWeight = 1.0f;

            [Required(typeof(IMovementReferenceFrame), errorIfNull =false)]
            public MonoBehaviour fixedReferenceObject;
            #endregion

            #region Logic
            /// <summary>
            /// Null lookups are cached too, so an object without the interface is only searched
            /// once.
            /// </summary>
            private Dictionary<MonoBehaviour, IMovementReferenceFrame> fixedRefCache = new Dictionary<MonoBehaviour, IMovementReferenceFrame>();
            private IMovementReferenceFrame GetCurrentReferenceFrame()
            {
                if (mode == Mode.Fixed)
                {
                    if (fixedReferenceObject)
                    {
                        if (!fixedRefCache.TryGetValue(fixedReferenceObject, out var cached))
                        {
                            cached = fixedReferenceObject.GetComponent<IMovementReferenceFrame>();
                            fixedRefCache[fixedReferenceObject] = cached;
                        }

                        return cached;
                    }
                    return null;
                }

                Vector3 pointOnPlayer = player.CenterPoint;
                // The first instance that affects the player's centre wins, so the order of
                // Instances decides between overlapping frames.
                foreach (var instance in IMovementReferenceFrame.Instances)
                {
                    if (instance == null) continue;

                    if (instance.IsAffectedByReferenceFrame(pointOnPlayer))
                        return instance;
                }

                return null;
            }
            
            /// <summary>
            /// Outputs zero vectors when no frame applies, so callers can add the result
            /// unconditionally.
            /// </summary>
            public void GetReferenceFrameDeltas(out Vector3 velocity, out Vector3 angularVelocity)
            {
                var refFrame = GetCurrentReferenceFrame();

                if (refFrame != null)
                {
                    refFrame.GetReferenceFrameVelocity(player.CenterPoint, out velocity, out angularVelocity);

                    // apply weighting (as a percentage)
                    velocity *= positionWeight;
                    angularVelocity *= rotationWeight;
                }
                else
                {
                    velocity = Vector3.zero;
                    angularVelocity = Vector3.zero;
                }
            }
            #endregion
        }

        /// <summary>
        /// Lets the player climb onto a ledge when jumping while nearly stationary in front of one.
        /// The jump is replaced by a timed interpolation and a custom rig animation.
        /// </summary>
        [System.Serializable]
        public class Climbing : MovementFeature
        {
            #region Settings
            /// <summary>
            /// How far beyond the capsule radius the forward wall probe reaches.
            /// </summary>
            public float collisionCheckOffset = 0.2f;

            /// <summary>
            /// How far beyond the radius, in front of the player, the standing spot on the ledge is
            /// searched.
            /// </summary>
            public float climbForwardOffset = 0.25f;
            /// <summary>
            /// Lowest and highest ledge heights above the feet that can be climbed.
            /// </summary>
            public FloatRange climbLimits = new FloatRange(0.5f, 1.2f);
            [Min(0.01f)]
            public float climbCheckStep = 0.1f;
            public LayerMask checkLayers = Physics.DefaultRaycastLayers;
            public bool staticOnly = true;

            [Min(0.01f)]
            public float climbDuration = 1.0f;
            [CurveUsage(0,0,1,1,CurveColor.Red)]
            public AnimationCurve verticalPositionLerp = AnimationCurve.Linear(0,0,1,1);
            [CurveUsage(0,0,1,1,CurveColor.Green)]
            public AnimationCurve horizontalPositionLerp = AnimationCurve.Linear(0, 0, 1, 1);

            public AnimationClip climbAnimation;
            #endregion

            #region Values
            public bool IsClimbing { get; private set; }

            /// <summary>
            /// Shared by every instance; only the overlap count is used.
            /// </summary>
            private static readonly Collider[] overlapBuffer = new Collider[16];

            [Persistent]
            private Vector3 climbStartPos, climbDestinationPos;
            [Persistent]
            private float climbProgress;

            [Persistent]
            private float animationWeight;
            #endregion

            #region Logic
            /// <summary>
            /// Only triggers when the jump is not already cancelled and horizontal speed is below
            /// 0.5. A forward ray at 75% of the minimum height must hit a wall, and that wall must
            /// be static when staticOnly is set. The player's own layer is masked out of every
            /// query.
            /// </summary>
            public void OnBeforeJump(PlayerJumpEventArgs args)
            {
                if (args.Cancelled) return;
                if (host.player.HorizontalLocalVelocity.magnitude >= 0.5f) return;

                Ray ray = new Ray(host.player.BottomPoint + Vector3.up * climbLimits.min * 0.75f, host.player.transform.forward);
                int layerMask = checkLayers.value & ~(1 << host.gameObject.layer);
                if (Physics.Raycast(ray, out var forwardHit, host.player.Radius + collisionCheckOffset, layerMask, QueryTriggerInteraction.Ignore))
                {
                    if (!staticOnly || forwardHit.collider.gameObject.isStatic)
                    {
                        float offsetY = climbLimits.min;

                        Vector3 climbDestPos = host.transform.position + host.transform.forward * (host.player.Radius + climbForwardOffset);

                        // Example: with limits 0.5 to 1.2 and a step of 0.1, it tests offsets 0.5,
                        // 0.6 and so on while they stay below 1.2. At each offset it fits a
                        // full-height capsule at the destination.
                        while (offsetY < climbLimits.max)
                        {
                            float y = host.player.BottomPoint.y + offsetY;
                            Vector3 p1 = climbDestPos.WithY(y + host.player.Radius);
                            Vector3 p2 = climbDestPos.WithY(y + host.player.Height - host.player.Radius);

                            int overlaps = Physics.OverlapCapsuleNonAlloc(p1, p2, host.player.Radius, overlapBuffer, layerMask, QueryTriggerInteraction.Ignore);
                            // At the first free spot, a short downward ray from the capsule's base
                            // must find the ledge top within about one step. That hit becomes the
                            // destination, and the jump is cancelled in favour of the climb.
                            if (overlaps == 0)
                            {
                                Vector3 rayPos = p1 + (Vector3.down * host.player.Radius);
                                if (Physics.Raycast(new Ray(rayPos, Vector3.down), out var hit, climbCheckStep * 1.1f, layerMask, QueryTriggerInteraction.Ignore))
                                {
                                    host.StartCoroutine(ClimbCoroutine(hit.point));
                                    args.SetCancelled(true);

                                    break;
                                }
                            }

                            offsetY += climbCheckStep;
                        }
                    }
                }
            }

            /// <summary>
            /// Called every frame from OnUpdate, even when not climbing, so the animation weight
            /// can fade out. Progress grows by deltaTime divided by climbDuration, and the position
            /// snaps exactly to the destination at the end.
            /// </summary>
            public void Update()
            {
                if (IsClimbing)
                {
                    climbProgress += Time.deltaTime / climbDuration;
                    if (climbProgress >= 1.0f)
                    {
                        IsClimbing = false;
                        host.transform.position = climbDestinationPos;
                    }
                    else
                    {
                        // Separate curves for vertical and horizontal motion let the climb rise
                        // before it moves forward.
                        float t_y = verticalPositionLerp.Evaluate(climbProgress),
                                t_xz = horizontalPositionLerp.Evaluate(climbProgress);

                        Vector3 pos = Vector3.Lerp(climbStartPos, climbDestinationPos, t_xz);
                        pos.y = Mathf.Lerp(climbStartPos.y, climbDestinationPos.y, t_y);

                        host.transform.position = pos;
                    }
                }

                var prevAnimWeight = animationWeight;

                // The weight rises at 1 per second while climbing and falls at 3 per second
                // afterward.
                animationWeight = Mathf.MoveTowards(animationWeight, IsClimbing ? 1 : 0, Time.deltaTime * (IsClimbing ? 1.0f : 3.0f));

                if (host.player.TryGetModule(out PlayerRigAnimatorModule rigAnim))
                {
                    // Idle frames with zero weight leave the rig untouched, and the custom
                    // animation is cleared once, when the weight first reaches zero.
                    if (animationWeight > 0.0f || prevAnimWeight > 0.0f)
                    {
                        rigAnim.SetCustomAnimationWeight(Mathf.SmoothStep(0.0f, 1.0f, animationWeight));
                    }

                    if (animationWeight <= 0.0f && prevAnimWeight > 0.0f)
                    {
                        rigAnim.ClearCustomAnimation();
                    }
                }
            }
            #endregion

            #region Utility
            /// <summary>
            /// Unity runs this synchronously up to its first yield, so IsClimbing is already true
            /// when OnBeforeJump returns. Without a rig module it finishes immediately.
            /// </summary>
            private System.Collections.IEnumerator ClimbCoroutine(Vector3 destination)
            {
                climbProgress = 0.0f;
                climbStartPos = host.transform.position;
                climbDestinationPos = destination;

                IsClimbing = true;

                if (host.player.TryGetModule(out PlayerRigAnimatorModule rigAnim))
                {
                    rigAnim.SetCustomAnimationClips(climbAnimation, null);
                    rigAnim.SetCustomAnimationParameters(speed: 0.2f, state: false);

                    var character = rigAnim.GetActiveCharacter();

                    // Restarts the custom state from time zero on the custom motion layer.
                    character.animator.Play("Custom Idle", character.customMotionLayer.LayerIndex, 0.0f);

                    // Waits one frame, then re-reads the start position so the interpolation
                    // begins from wherever the transform is after that frame.
                    yield return 0;

                    climbStartPos = host.transform.position;
                }
            }
            #endregion
        }

        /// <summary>
        /// Pushes non-kinematic rigidbodies the player touches; contacts with no rigidbody or a
        /// kinematic one are ignored.
        /// </summary>
        [System.Serializable]
        public class RigidbodyFeedback : MovementFeature
        {
            public float groundWeightMultiplier = 1.0f;
            public float sidewaysPushForceMultiplier = 1.0f;

            public void OnCollision(PlayerCollisionEventArgs args)
            {
                var otherBody = args.Collider.attachedRigidbody;

                if (otherBody && !otherBody.isKinematic)
                {
                    // A side contact applies the player's horizontal velocity as an impulse at the
                    // contact point.
                    if (args.Side.HasFlag(CollisionSide.Side))
                        otherBody.AddForceAtPosition(host.player.HorizontalVelocity * sidewaysPushForceMultiplier, args.Point, ForceMode.Impulse);

                    // A ground contact applies gravity as an impulse on every collision event, so
                    // standing on a body presses it down.
                    if (args.Side.HasFlag(CollisionSide.Ground))
                        otherBody.AddForceAtPosition(Physics.gravity * groundWeightMultiplier, args.Point, ForceMode.Impulse);
                }
            }
        }

        [System.Serializable]
        public class VariableMovementSpeed : MovementFeature
        {
            public float vehicleInteriorMultiplier = 1.0f;
            public float vehicleExteriorMultiplier = 1.0f;

            /// <summary>
            /// Uses the interior multiplier only while a vehicle exists and its interior contains
            /// the player's centre; in every other case, including when no vehicle exists, the
            /// exterior multiplier applies.
            /// </summary>
            public float GetMultiplier(Player p)
            {
                return Vehicle.Instance && Vehicle.Instance.Interior.IsInside(p.CenterPoint) ? vehicleInteriorMultiplier : vehicleExteriorMultiplier;
            }
        }
        #endregion

        #region Inspector
        /// <summary>
        /// Chooses the speed used when run input is present while the secondary state is active.
        /// None keeps the secondary speed, and RunSpeed applies only if running is enabled.
        /// </summary>
        public enum RunInputOnForcedSecondaryStateMode
        {
            None, DefaultSpeed, RunSpeed
        }

        [Header("Other settings")]
        public RunInputOnForcedSecondaryStateMode runKeyOnForcedSecondaryStateBehaviour;

        /// <summary>
        /// Used as a per-second lerp rate in GetMovementSpeed.
        /// </summary>
        [Min(0.0f), Tooltip("How smooth should the transition between different movement speeds be? Set to 0 for an instant change.")]
        public float movementVelocityChangeSpeed;

        // Feature sub-types
        [Persistent]
        public MovementState running = new MovementState();
        [Persistent]
        public MovementState secondaryMovementState = new MovementState();
        public Crouching crouching = new Crouching();
        [Persistent]
        public Stamina stamina = new Stamina();
        [Persistent]
        public Sliding sliding = new Sliding();
        [Persistent]
        public Climbing climbing = new Climbing();
        [Persistent]
        public ReferenceFrame frameOfReference = new ReferenceFrame();
        [Persistent]
        public RigidbodyFeedback rigidbodyFeedback = new RigidbodyFeedback();
        [Persistent]
        public VariableMovementSpeed variableMovementSpeed = new VariableMovementSpeed();

        /// <summary>
        /// Caps every speed component at the default speed while the interaction module holds a
        /// prop.
        /// </summary>
        public bool limitSpeedWhenGrabbingProp = true;
        #endregion

        #region Values
        /// <summary>
        /// The smoothed speed carried from one pre-move to the next.
        /// </summary>
        private MovementSpeed currentMovementSpeed;
        private float playerHeightChange;
        /// <summary>
        /// Set on every collision, whatever its side, and used by sliding as the direction to probe
        /// for ground.
        /// </summary>
        private Vector3 lastGroundCollisionPoint;
        /// <summary>
        /// Shared by crouching and sliding, so their queries overwrite each other's results and
        /// each caps the hits considered at 8.
        /// </summary>
        private RaycastHit[] raycastHitBuffer = new RaycastHit[8];
        #endregion

        #region Input
        /// <summary>
        /// These values persist across frames, which makes gamepad toggles possible. Each one keeps
        /// its last value while its input is not being read.
        /// </summary>
        private bool inputRun, inputSecondary, inputCrouch;

        private bool InputIsGamepad => player.InputComponent.currentControlScheme == "Gamepad";

        public bool HasRunInput { get; private set; }
        public bool HasSecondaryStateInput { get; private set; }
        #endregion

        #region Serialization
        private const string TOGGLE_RUN_PREF = "run_toggle";
        private const string TOGGLE_CROUCH_PREF = "crouch_toggle";

        public bool SerializationEnabled => true;

        /// <summary>
        /// Only the player's height is saved and restored.
        /// </summary>
        public void Save(DataContainer container)
        {
            container.Add("player_height", player.Height);
        }

        public void Load(DataContainer data)
        {
            player.Height = data.Get<float>("player_height");
        }
        #endregion

        #region Logic
        /// <summary>
        /// Every feature needs its back-references before any hook uses it. Crouching also records
        /// the camera pose here.
        /// </summary>
        public override void OnInit()
        {
            // all sub-types should implement init whether they use it or not
            running.Init(this);
            secondaryMovementState.Init(this);
            crouching.Init(this);
            stamina.Init(this);
            sliding.Init(this);
            climbing.Init(this);
            frameOfReference.Init(this);
            rigidbodyFeedback.Init(this);
            variableMovementSpeed.Init(this);
        }

        /// <summary>
        /// Jumping is removed when stamina is below the jump threshold, and during a climb every
        /// flag is cleared so no other action can start.
        /// </summary>
        public override void GetMovementFlags(ref PlayerInteractionFlags flags)
        {
            if (stamina.Enabled && !stamina.AllowJumping)
                flags.RemoveFlag(PlayerInteractionFlags.Jump);

            if (climbing.IsClimbing)
            {
                flags = PlayerInteractionFlags.None;
            }
        }

        /// <summary>
        /// Crouching and climbing follow the frame rate, while stamina runs on the fixed step.
        /// </summary>
        public override void OnUpdate()
        {
            if (crouching.Enabled)
            {
                crouching.HandleCrouching(Time.deltaTime);
            }
            if (climbing.Enabled)
            {
                climbing.Update();
            }
        }

        public override void OnFixedUpdate()
        {
            if (stamina.Enabled)
            {
                stamina.Update(Time.fixedDeltaTime);
            }
        }

        public override void OnPreMove(PlayerPreMoveEventArgs args)
        {
            if (frameOfReference.Enabled)
            {
                // Only the linear velocity of the frame is used; its angular velocity is
                // discarded.
                frameOfReference.GetReferenceFrameDeltas(out var frameVelocity, out var _);

                args.airVelocity += frameVelocity;
            }

            // Set every pre-move before GetMovementSpeed reads it: the held input (where the state
            // takes input) or its force flag, while the state is enabled.
            if (secondaryMovementState.enableInput)
                inputSecondary = player.InputComponent.SecondaryMoveStateInput.pressed;
            // When enableInput is false, the previously stored input still counts.
            this.HasSecondaryStateInput = secondaryMovementState.Enabled && (secondaryMovementState.force || inputSecondary);

            HasRunInput = HandleRunning();

            // Sliding may lower groundedControl in place before the move is computed.
            if (sliding.Enabled)
            {
                sliding.PreCheckSliding(ref args.groundedControl);
            }

            // This runs last, because it reads HasSecondaryStateInput, HasRunInput and the crouch
            // state set above.
            args.movementSpeed = GetMovementSpeed(args.DeltaTime);
        }

        /// <summary>
        /// Noclip skips everything. The climb check comes after sliding so that a climb always
        /// cancels the move.
        /// </summary>
        public override void OnApplyMovement(PlayerApplyMovementEventArgs movement)
        {
            if (player.NoClip) return;

            HandleCrouchMovement(ref movement.externalMoveDelta, movement.deltaTime);

            if (sliding.Enabled)
            {
                sliding.HandleSliding(ref movement.moveDir, movement.deltaTime);
            }

            if (climbing.IsClimbing)
            {
                movement.SetCancelled(true);
                return;
            }
        }

        public override void OnPostMove(float delta)
        {
            // noop
        }

        /// <summary>
        /// Climbing runs first and may cancel the jump. Sliding still adjusts the direction of the
        /// jump afterward.
        /// </summary>
        public override void OnBeforeJump(PlayerJumpEventArgs args)
        {
            if (climbing.Enabled) climbing.OnBeforeJump(args);
            if (sliding.Enabled) sliding.OnBeforeJump(args);
        }

        public override void OnLeftGround(PlayerLeftGroundEventArgs args)
        {
            // Stamina is charged only when leaving the ground came from an actual jump.
            if (args.Jumped && stamina.Enabled)
            {
                stamina.OnJump(args.JumpVelocity);
            }
        }

        public override void OnCollision(PlayerCollisionEventArgs args)
        {
            lastGroundCollisionPoint = args.Point;

            if (rigidbodyFeedback.Enabled)
            {
                rigidbodyFeedback.OnCollision(args);
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Priority is crouching, then the secondary state, then running, then the default speed.
        /// The prop cap and the location multiplier are applied next, then optional smoothing.
        /// Example of smoothing: a delta of 0.02 at a change speed of 5 closes 10% of the gap per
        /// step when speeding up, and 25% when slowing down.
        /// </summary>
        private MovementSpeed GetMovementSpeed(float delta)
        {
            MovementSpeed moveSpeed = player.DefaultMovementSpeed;

            // override move speed if in secondary state or crouching
            if (crouching.IsCrouching)
            {
                moveSpeed = crouching.crouchMovementSpeed;
            }
            else if (HasSecondaryStateInput)
            {
                moveSpeed = secondaryMovementState.movementSpeed;

                if (HasRunInput)
                {
                    if (runKeyOnForcedSecondaryStateBehaviour == RunInputOnForcedSecondaryStateMode.DefaultSpeed)
                        moveSpeed = player.DefaultMovementSpeed;
                    else if (runKeyOnForcedSecondaryStateBehaviour == RunInputOnForcedSecondaryStateMode.RunSpeed && running.Enabled)
                        moveSpeed = running.movementSpeed;
                }
            }
            else if (HasRunInput)
            {
                moveSpeed = running.movementSpeed;
            }

            if (player.TryGetModule(out PlayerInteractionModule interaction)
                && interaction.HeldProp && limitSpeedWhenGrabbingProp)
            {
                moveSpeed = MovementSpeed.Min(player.DefaultMovementSpeed, moveSpeed);
            }

            if (variableMovementSpeed.Enabled)
            {
                moveSpeed *= variableMovementSpeed.GetMultiplier(player);
            }

            if (movementVelocityChangeSpeed > 0.0f)
            {
                // interpolate movement speed (slows down faster than it speeds up for smoother transition)
                currentMovementSpeed = LerpMovementSpeed(this.currentMovementSpeed, moveSpeed, delta * movementVelocityChangeSpeed, 2.5f);
            }
            else
            {
                // set movement speed directly
                currentMovementSpeed = moveSpeed;
            }

            return currentMovementSpeed;
        }
        /// <summary>
        /// Returns the larger ratio of velocity to reference speed across the forward-or-backward
        /// and sideways axes, where 1 means moving at the reference speed. Example: a reference
        /// forward speed of 2 while moving forward at 1 gives 0.5.
        /// </summary>
        private float GetMovementRateRelativeTo(MovementSpeed referenceMoveVelocity)
        {
            Vector3 localVel = transform.InverseTransformVector(player.HorizontalLocalVelocity);

            float forwards;
            if (localVel.z > 0.0f)
            {
                forwards = localVel.z / referenceMoveVelocity.forward;
            }
            else
            {
                forwards = -localVel.z / referenceMoveVelocity.backwards;
            }

            // calculate how close the player's moving on the sideways axis
            float sideways = Mathf.Abs(localVel.x) / referenceMoveVelocity.sideways;

            return Mathf.Max(forwards, sideways);
        }

        private void HandleCrouchMovement(ref Vector3 externalMoveVector, float delta)
        {
            if (!player.HasAnyGround)
            {
            }
        }

        /// <summary>
        /// Gamepad input toggles running on each press, while other schemes run only while the
        /// button is held. Because a toggle stays on, running stops when stamina falls below the
        /// threshold and resumes once it recovers.
        /// </summary>
        private bool HandleRunning()
        {
            if (player.InteractionFlags.Check(PlayerInteractionFlags.Run) && running.enableInput)
            {
                // get input
                if (InputIsGamepad)
                {
                    if (player.InputComponent.RunInput.performedThisFrame)
                    {
                        inputRun = !inputRun;
                    }
                }
                else
                {
                    inputRun = player.InputComponent.RunInput.pressed;
                }
            }

            bool staminaCheck = !stamina.Enabled || stamina.AllowRunning;
            bool staminaCooldown = false;

            return running.Enabled && staminaCheck && !staminaCooldown && (running.force || inputRun);
        }

        /// <summary>
        /// Blends the three speed components separately, multiplying the rate by mulDown for
        /// components that are decreasing. Example: going from 3 to 2 with a delta of 0.1 and
        /// mulDown 2.5 uses a rate of 0.25, giving 2.75. Mathf.Lerp clamps the rate to 1.
        /// </summary>
        private MovementSpeed LerpMovementSpeed(MovementSpeed a, MovementSpeed b, float delta, float mulDown)
        {
            for (int i = 0; i < 3; i++)
            {
                float d = delta;
                if (b[i] < a[i]) d *= mulDown;

                a[i] = Mathf.Lerp(a[i], b[i], d);
            }
            return a;
        }
        #endregion
    }
}
