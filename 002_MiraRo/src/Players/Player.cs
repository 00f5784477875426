/*
 * Defines an abstract player component that keeps one static local player, finds its PlayerModule
 * components and runs them through hook calls, and merges weighted PlayerModifiers into one final
 * modifier. Awake requires a PlayerInputController, runs the subclass OnAwake hook, then claims or
 * replaces the static local instance and initializes the modules found on the GameObject.
 * Subclasses supply the body through abstract properties. They must call CacheActiveModules before
 * InvokeModules reaches any module, and CalculateFinalModifier before GetInput sees modifier
 * changes. Event arguments are pooled as one reused instance per type, reset on each fetch, which
 * modules may edit or cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

using UnityEssentials;

namespace MiraRo.Players
{
    public abstract class Player : MonoBehaviour
    {
        /// <summary>
        /// Raised with the previous instance first and the new one second; either may be null.
        /// </summary>
        public static event Action<Player, Player> LocalInstanceChanged;

        private static Player localInstance;
        public static Player LocalInstance
        {
            get => localInstance;
            set
            {
                // Assigning the current instance again raises no event.
                if (value == localInstance)
                    return;

                var lastInstance = localInstance;
                localInstance = value;
                LocalInstanceChanged?.Invoke(lastInstance, value);
            }
        }
        /// <summary>
        /// When true, a second player created while one is already registered destroys itself
        /// instead of taking over LocalInstance.
        /// </summary>
        public virtual bool AllowAutoDestructionOnLoad => false;

        public bool canControl = false;

        /// <summary>
        /// Optional override for IsAlive; while null, IsAlive reports true.
        /// </summary>
        public Func<bool> aliveStateProvider = null;

        public PlayerInputController InputComponent { get; private set; }

        public virtual PlayerInteractionFlags InteractionFlags { get; protected set; } = PlayerInteractionFlags.All;

        /// <summary>
        /// Every PlayerModule found at initialization; activeModules is the subset that was enabled
        /// at the last CacheActiveModules call.
        /// </summary>
        protected List<PlayerModule> modules = new();
        protected List<PlayerModule> activeModules = new();
        /// <summary>
        /// Keyed by each module's exact runtime type, so lookups by a base type do not find derived
        /// modules.
        /// </summary>
        protected Dictionary<Type, PlayerModule> moduleDictionary = new();
        protected List<PlayerModifier> modifiers = new();

        /// <summary>
        /// Rebuilt from modifiers by CalculateFinalModifier; GetInput reads canMove from it.
        /// </summary>
        protected readonly PlayerModifier finalModifier = new("Final");
        public PlayerModifier FinalModifier => finalModifier;

        #region Getters/Abstracts

        public virtual Transform AimDirectionTransform => Camera.transform;

        public abstract bool UsesFixedUpdate { get; }
        public abstract Camera Camera { get; }
        public abstract MovementSpeed DefaultMovementSpeed { get; }

        public abstract MouseLook MouseLook { get; }
        public abstract Transform MouseLookTransform { get; }

        public abstract PlayerGroundedStatus GroundedState { get; }
        public bool HasAnyGround => GroundedState != PlayerGroundedStatus.NotGrounded;
        public bool IsFullyGrounded => GroundedState == PlayerGroundedStatus.Grounded;

        public abstract float StepOffset { get; set; }

        public abstract float DefaultHeight { get; }
        public abstract float Height { get; set; }
        public Vector3 BottomPoint => transform.TransformPoint(LocalBottomPointOffset);
        /// <summary>
        /// Offsets are combined in local space before TransformPoint, so the transform's scale and
        /// rotation also apply to Height; with Height 2 the center sits 1 local unit above the
        /// bottom point.
        /// </summary>
        public Vector3 CenterPoint => transform.TransformPoint(LocalBottomPointOffset + (Vector3.up * Height / 2));
        public Vector3 TopPoint => transform.TransformPoint(LocalBottomPointOffset + (Vector3.up * Height));

        public abstract float Radius { get; }
        /// <summary>
        /// Assumes a capsule whose lower hemisphere center lies one Radius above the bottom point.
        /// </summary>
        public virtual Vector3 BottomCapsuleDomeCenter => BottomPoint + Vector3.up * Radius;

        public abstract float GroundedControl { get; set; }

        public abstract Vector3 LocalBottomPointOffset { get; }
        public abstract Vector3 Velocity { get; }

        /// <summary>
        /// Drops the vertical component, so (3, -9, 4) becomes (3, 0, 4).
        /// </summary>
        public Vector3 HorizontalVelocity => Vector3.Scale(Velocity, new Vector3(1, 0, 1));

        public virtual Vector3 LocalVelocity => Velocity;
        public Vector3 HorizontalLocalVelocity => Vector3.Scale(LocalVelocity, new Vector3(1, 0, 1));

        public virtual Vector3 ExternalMovementVelocity => Vector3.zero;

        public virtual bool IsAlive => aliveStateProvider?.Invoke() ?? true;

        public float LifeTime { get; set; }

        public virtual bool NoClip { get => noClipEnabled; set => noClipEnabled = value; }
        private bool noClipEnabled = false;

        #endregion

        #region Awake/OnDestroy

        /// <summary>
        /// Input is checked before OnAwake, so subclass setup can rely on InputComponent being set.
        /// </summary>
        protected void Awake()
        {
            InputComponent = GetComponent<PlayerInputController>();
            if (!InputComponent)
                throw new MissingComponentException($"A {nameof(PlayerInputController)} component is required.");

            OnAwake();

            // Runs after OnAwake, so subclass state exists before modules receive Init.
            InitializeLocalPlayer();
        }

        protected virtual void OnAwake() { }

        #endregion

        #region Initialization

        protected virtual void InitializeLocalPlayer()
        {
            if (LocalInstance == null)
                LocalInstance = this;
            else
            {
                if (AllowAutoDestructionOnLoad)
                {
                    // Destroy takes effect later in the frame; SetActive(false) stops the object
                    // at once. Returning here skips module initialization for the discarded
                    // player.
                    Destroy(gameObject);
                    gameObject.SetActive(false);
                    Debug.LogWarning($"Destroying new player instance, a player is already present.");
                    return;
                }

                // Overwrite to this
                Debug.LogWarning($"A player instance ({LocalInstance.name}) is already assigned. The instance reference has been replaced with '{name}'.");
                // The newer player takes over, and LocalInstanceChanged fires with the old and new
                // instances.
                LocalInstance = this;
            }

            InputComponent = GetComponent<PlayerInputController>();
            if (!InputComponent)
                throw new MissingComponentException($"A {nameof(PlayerInputController)} component is required.");

            InitializeModules();
        }

        /// <summary>
        /// Rebuilds both collections from scratch. Two components of the same concrete type make
        /// Dictionary.Add throw, which escapes Awake.
        /// </summary>
        private void InitializeModules()
        {
            modules = new();
            moduleDictionary = new();

            var comp = GetComponents<PlayerModule>();
            foreach (var c in comp)
            {
                modules.Add(c);
                moduleDictionary.Add(c.GetType(), c);
            }

            // Each Init failure is logged and the loop continues, so one faulty module does not
            // block the others.
            foreach (var module in moduleDictionary.Values)
            {
                try
                {
                    module.Init(this);
                }
                catch (Exception ex)
                {
                    UnityEssentials.Extensions.LogException(
                        ex,
                        $"Failed to initialize PlayerModule '{module.GetType().Name}'",
                        null);
                }
            }
        }

        #endregion

        #region Processing

        private void FixedUpdate()
        {
            OnFixedUpdate();

            // Incremented after OnFixedUpdate, so subclass code in that hook sees the time before
            // this step.
            LifeTime += Time.fixedDeltaTime;
        }

        protected virtual void OnFixedUpdate() { }
        protected virtual void LateUpdate() { }

        /// <summary>
        /// Move and jump require both their interaction flag and the merged canMove, which counts
        /// as true when no modifier sets it. Look is gated only by the horizontal and vertical
        /// flags.
        /// </summary>
        protected virtual void GetInput(out Vector2 inputMove, out bool inputJump, out Vector2 lookDelta)
        {
            var canMove = finalModifier.canMove.GetOrFallback(true);
            inputMove = (InteractionFlags.Check(PlayerInteractionFlags.Move) && canMove) ? InputComponent.MoveInput : Vector2.zero;
            inputJump = InteractionFlags.Check(PlayerInteractionFlags.Jump) && canMove && InputComponent.JumpInput.performedThisFrame;
            lookDelta = Vector2.zero;
            if (InteractionFlags.Check(PlayerInteractionFlags.LookHorizontal))
                lookDelta.x = InputComponent.CombinedLookDeltaInput.x;
            if (InteractionFlags.Check(PlayerInteractionFlags.LookVertical))
                lookDelta.y = InputComponent.CombinedLookDeltaInput.y;
            // Diagonal input is clamped to length 1: (1, 1) has sqrMagnitude 2 and becomes about
            // (0.707, 0.707). Shorter analog input is left as is.
            if (inputMove.sqrMagnitude > 1)
                inputMove.Normalize();
        }

        /// <summary>
        /// Must be called before InvokeModules or InvokeModulesWithEventArgs can reach any module.
        /// Null or disabled modules are skipped until the next call.
        /// </summary>
        protected void CacheActiveModules()
        {
            activeModules.Clear();
            for (int i = 0; i < modules.Count; i++)
            {
                var m = modules[i];
                if (m != null && m.enabled)
                    activeModules.Add(m);
            }
        }

        protected virtual Vector3 CalcTargetWorldVelocity(Vector2 input, MovementSpeed maxVelocity)
        {
            // Negative y uses the backwards speed. For input (0.5, -1) with forward 5, backwards 3
            // and sideways 4, the result is -3 along forward plus 2 along right.
            Vector3 forwardDir = transform.forward * input.y * (input.y >= 0 ? maxVelocity.forward : maxVelocity.backwards);
            Vector3 sideDir = transform.right * input.x * maxVelocity.sideways;
            return forwardDir + sideDir;
        }

        #endregion

        #region PublicMethods

        public void TeleportTo(Transform target, bool seamless = false)
            => TeleportTo(target.position, target.eulerAngles, seamless);

        public abstract void TeleportTo(Vector3 position, Vector3 rotation, bool seamless = false);

        public virtual void ApplyTransformationOffset(Matrix4x4 offsetMatrix, bool seamless = false) { }

        /// <summary>
        /// Linear extrapolation from the current Velocity; gravity and collisions are ignored.
        /// </summary>
        public Vector3 GetPredictedPosition(float time)
            => transform.position + (time * Velocity);

        public virtual void TransferToScene(Scene scene)
        {
            var lastScene = gameObject.scene;

            // Equal scenes only log a warning; the move and the module notification still run.
            if (lastScene == scene)
                Debug.LogWarning("Source and destination scene are equal.", this);

            SceneManager.MoveGameObjectToScene(gameObject, scene);

            // Only modules in the cached active list receive OnSceneTransfer, and each receives
            // the scene the player left and the scene it entered.
            InvokeModules(m => m.OnSceneTransfer(lastScene, scene), nameof(PlayerModule.OnSceneTransfer));
        }

        public void AddModifier(PlayerModifier modifier)
        {
            // Ids must be unique among added modifiers. A change has no effect until
            // CalculateFinalModifier rebuilds the final modifier.
            if (modifiers.Any(m => m.Id == modifier.Id))
                throw new InvalidOperationException("Duplicate modifier: " + modifier.Id);

            modifiers.Add(modifier);
        }

        public void RemoveModifier(PlayerModifier modifier)
            => modifiers.Remove(modifier);

        /// <summary>
        /// Removes every modifier with this id; an unknown id does nothing.
        /// </summary>
        public void RemoveModifier(string modifierId)
            => modifiers.RemoveAll(m => m.Id == modifierId);

        /// <summary>
        /// Clears the final modifier, then merges in insertion order. Order matters only for
        /// lookAtTarget, where the last modifier that sets it wins.
        /// </summary>
        protected void CalculateFinalModifier()
        {
            finalModifier.Clear();

            foreach (var modifier in modifiers)
                finalModifier.Merge(modifier);
        }

        #endregion

        #region Modules

        public bool HasModule(Type moduleType)
            => moduleDictionary.ContainsKey(moduleType);

        /// <summary>
        /// False both when the module type is absent and when it is present but disabled.
        /// </summary>
        public bool HasModuleActive<T>() where T : PlayerModule
            => moduleDictionary.TryGetValue(typeof(T), out var m) && m.enabled;

        public T GetModule<T>() where T : PlayerModule
            => moduleDictionary.TryGetValue(typeof(T), out var m) ? (T)m : null;

        /// <summary>
        /// On a miss, mod is set to null.
        /// </summary>
        public bool TryGetModule<T>(out T mod) where T : PlayerModule
        {
            if (moduleDictionary.TryGetValue(typeof(T), out var m))
            {
                mod = (T)m;
                return true;
            }

            mod = default;
            return false;
        }

        /// <summary>
        /// The count is read once before the loop, so the loop expects activeModules not to shrink
        /// while invocations run. Each exception is logged with the hook name and the module's
        /// type, and the loop goes on to the next module.
        /// </summary>
        protected void InvokeModules(Action<PlayerModule> invocation, string invocationName)
        {
            int count = activeModules.Count;
            for (int i = 0; i < count; i++)
            {
                try
                {
                    invocation(activeModules[i]);
                }
                catch (Exception ex)
                {
                    UnityEssentials.Extensions.LogException(
                        ex,
                        $"{invocationName} on '{activeModules[i].GetType().Name}' threw an exception",
                        null);
                }
            }
        }

        /// <summary>
        /// Passes the same eventArgs instance to every active module in list order, so later
        /// modules see what earlier ones changed, including a cancel. Errors are logged per module
        /// as in InvokeModules.
        /// </summary>
        protected void InvokeModulesWithEventArgs<A>(A eventArgs, Action<PlayerModule, A> invocation, string invocationName) where A : EventArgs
        {
            int count = activeModules.Count;
            for (int i = 0; i < count; i++)
            {
                try
                {
                    invocation(activeModules[i], eventArgs);
                }
                catch (Exception ex)
                {
                    UnityEssentials.Extensions.LogException(
                        ex,
                        $"{invocationName} on '{activeModules[i].GetType().Name}' threw an exception",
                        null);
                }
            }
        }

        /// <summary>
        /// Shared delegate instances to pass to InvokeModulesWithEventArgs, one for each module
        /// hook.
        /// </summary>
        public static readonly Action<PlayerModule, PlayerPreMoveEventArgs> InvokeOnPreMove = (m, a) => m.OnPreMove(a);
        public static readonly Action<PlayerModule, PlayerLandEventArgs> InvokeOnLand = (m, a) => m.OnLand(a);
        public static readonly Action<PlayerModule, PlayerLeftGroundEventArgs> InvokeOnLeftGround = (m, a) => m.OnLeftGround(a);
        public static readonly Action<PlayerModule, PlayerApplyMovementEventArgs> InvokeOnApplyMovement = (m, a) => m.OnApplyMovement(a);
        public static readonly Action<PlayerModule, PlayerCanJumpTestEventArgs> InvokeOnCanJumpTest = (m, a) => m.OnCanJumpTest(a);
        public static readonly Action<PlayerModule, PlayerJumpEventArgs> InvokeOnBeforeJump = (m, a) => m.OnBeforeJump(a);
        public static readonly Action<PlayerModule, PlayerCollisionEventArgs> InvokeOnCollision = (m, a) => m.OnCollision(a);
        public static readonly Action<PlayerModule, PlayerTeleportEventArgs> InvokeOnTeleport = (m, a) => m.OnTeleport(a);

        #endregion
    }

    public abstract class PlayerEventArgs : EventArgs
    {
        protected abstract void ResetValues();

        /// <summary>
        /// CancellablePlayerEventArgs overrides this to clear Cancelled before the type-specific
        /// reset.
        /// </summary>
        public virtual void Reset() => ResetValues();

        /// <summary>
        /// Returns the single cached instance for T. A reference kept from an earlier call is reset
        /// and shared by the next call for the same type.
        /// </summary>
        public static T GetInstance<T>() where T : PlayerEventArgs, new()
            => PlayerEventArgsCache.Get<T>();
    }

    public abstract class CancellablePlayerEventArgs : PlayerEventArgs
    {
        public bool Cancelled { get; private set; }

        public void Cancel() => Cancelled = true;
        public void SetCancelled(bool cancelled) => Cancelled = cancelled;

        public override void Reset()
        {
            Cancelled = false;
            base.Reset();
        }
    }

    /// <summary>
    /// Modules edit the public fields during OnPreMove; DeltaTime is fixed once Initialize has run.
    /// </summary>
    public class PlayerPreMoveEventArgs : CancellablePlayerEventArgs
    {
        public float DeltaTime { get; private set; }

        public MovementSpeed movementSpeed;
        public float groundedControl;
        public float stickToGroundForce;

        public Vector3 airVelocity;
        public float cameraSmoothingRate;

        protected override void ResetValues()
        {
            movementSpeed = MovementSpeed.zero;
            groundedControl = 0.0f;
            stickToGroundForce = 0.0f;
            airVelocity = Vector3.zero;
            cameraSmoothingRate = 0.0f;
        }

        public PlayerPreMoveEventArgs Initialize(MovementSpeed movementSpeed, float groundedControl, float stickToGroundForce, float deltaTime)
        {
            this.movementSpeed = movementSpeed;
            this.groundedControl = groundedControl;
            this.stickToGroundForce = stickToGroundForce;
            DeltaTime = deltaTime;
            return this;
        }
    }

    public class PlayerCanJumpTestEventArgs : PlayerEventArgs
    {
        public bool canJump;

        /// <summary>
        /// Reset sets canJump to true, and Initialize then replaces it with the value passed in.
        /// </summary>
        public PlayerCanJumpTestEventArgs Initialize(bool canJump)
        {
            this.canJump = canJump;
            return this;
        }

        protected override void ResetValues()
        {
            canJump = true;
        }
    }

    public class PlayerJumpEventArgs : CancellablePlayerEventArgs
    {
        public Vector3 jumpDirection;
        public float jumpForce;
        public float jumpMultiplier = 1.0f;

        public Func<PlayerJumpEventArgs, Vector3> customJumpHandler;

        /// <summary>
        /// Also resets the multiplier to 1 and clears customJumpHandler, so values set by an
        /// earlier use of the pooled instance do not carry over.
        /// </summary>
        public PlayerJumpEventArgs Initialize(Vector3 jumpDirection, float jumpForce)
        {
            this.jumpDirection = jumpDirection;
            this.jumpForce = jumpForce;
            jumpMultiplier = 1.0f;
            customJumpHandler = null;
            return this;
        }

        protected override void ResetValues()
        {
            jumpDirection = Vector3.up;
            jumpForce = 0.0f;
            jumpMultiplier = 1.0f;
            customJumpHandler = null;
        }
    }

    /// <summary>
    /// UnmodifiedMoveDir keeps the value passed in, while moveDir stays writable for modules to
    /// change.
    /// </summary>
    public class PlayerApplyMovementEventArgs : CancellablePlayerEventArgs
    {
        public Vector3 UnmodifiedMoveDir { get; private set; }

        public Vector3 moveDir;
        public Vector3 externalMoveDelta;
        public float deltaTime;

        public Vector2 MoveInput { get; private set; }
        public MovementSpeed Speed { get; private set; }

        public Vector3 GravityForce { get; private set; }

        public PlayerApplyMovementEventArgs Initialize(Vector3 moveDir, Vector3 externalMoveDelta, float deltaTime, Vector3 unmodifiedMoveDir, Vector2 input, MovementSpeed speed, Vector3 gravityForce)
        {
            this.moveDir = moveDir;
            this.externalMoveDelta = externalMoveDelta;
            this.deltaTime = deltaTime;
            UnmodifiedMoveDir = unmodifiedMoveDir;
            MoveInput = input;
            Speed = speed;
            GravityForce = gravityForce;
            return this;
        }

        protected override void ResetValues()
        {
            moveDir = Vector3.zero;
            externalMoveDelta = Vector3.zero;
            deltaTime = 0.0f;
            UnmodifiedMoveDir = Vector3.zero;
            MoveInput = Vector2.zero;
            Speed = MovementSpeed.zero;
            GravityForce = Vector3.zero;
        }
    }

    public class PlayerLeftGroundEventArgs : PlayerEventArgs
    {
        public bool Jumped { get; private set; }
        public Vector3 JumpVelocity { get; private set; }

        public PlayerLeftGroundEventArgs Initialize(bool jumped, Vector3 jumpVelocity)
        {
            Jumped = jumped;
            JumpVelocity = jumpVelocity;
            return this;
        }

        protected override void ResetValues()
        {
            Jumped = false;
            JumpVelocity = Vector3.zero;
        }
    }

    public class PlayerLandEventArgs : PlayerEventArgs
    {
        public float AirTime { get; private set; }
        public Vector3 ImpactVelocity { get; private set; }

        public PlayerLandEventArgs Initialize(float airTime, Vector3 impactVelocity)
        {
            AirTime = airTime;
            ImpactVelocity = impactVelocity;
            return this;
        }

        protected override void ResetValues()
        {
            AirTime = 0f;
            ImpactVelocity = Vector3.zero;
        }
    }

    public class PlayerCollisionEventArgs : PlayerEventArgs
    {
        public Vector3 Point { get; private set; }
        public Collider Collider { get; private set; }
        public CollisionSide Side { get; private set; }

        protected override void ResetValues()
        {
            Point = Vector3.zero;
            Collider = null;
            Side = CollisionSide.None;
        }

        public PlayerCollisionEventArgs Initialize(Vector3 point, Collider collider, CollisionSide side)
        {
            Point = point;
            Collider = collider;
            Side = side;
            return this;
        }
    }

    public class PlayerTeleportEventArgs : PlayerEventArgs
    {
        public Vector3 LastPosition { get; private set; }
        public Quaternion LastRotation { get; private set; }

        public Vector3 TargetPosition { get; private set; }
        public Quaternion TargetRotation { get; private set; }

        public bool Seamless { get; private set; }

        protected override void ResetValues()
        {
            LastPosition = Vector3.zero;
            LastRotation = Quaternion.identity;

            TargetPosition = Vector3.zero;
            TargetRotation = Quaternion.identity;

            Seamless = false;
        }

        public PlayerTeleportEventArgs Initialize(Vector3 lastPosition, Quaternion lastRotation, Vector3 targetPosition, Quaternion targetRotation, bool seamless)
        {
            LastPosition = lastPosition;
            LastRotation = lastRotation;
            TargetPosition = targetPosition;
            TargetRotation = targetRotation;
            Seamless = seamless;
            return this;
        }
    }

    public static class PlayerEventArgsCache
    {
        /// <summary>
        /// Holds one instance per event-args type for the whole process; Get uses no locking.
        /// </summary>
        private static readonly Dictionary<Type, PlayerEventArgs> cache = new();

        public static T Get<T>() where T : PlayerEventArgs, new()
        {
            T instance;
            if (cache.TryGetValue(typeof(T), out var @base))
            {
                instance = (T)@base;
            }
            else
            {
                instance = new T();
                cache.Add(typeof(T), instance);
            }
            // The instance is reset on every fetch, whether new or reused, so callers start from
            // the type's default values before Initialize.
            instance.Reset();
            return instance;
        }
    }

    /// <summary>
    /// This class is a modifier that can be applied to a player to change its behavior.
    /// </summary>
    [System.Serializable]
    public class PlayerModifier
    {
        /// <summary>
        /// Stored through a serialized field so the id set in the inspector survives serialization;
        /// there is no setter.
        /// </summary>
        [SerializeField]
        private string id;

        public string Id => id;

        /// <summary>
        /// Merge skips a modifier whose weight is 0 or less. Between 0 and 1, the weight blends
        /// each multiplier toward 1 and scales lookSmoothing, but not the boolean fields or
        /// lookAtTarget.
        /// </summary>
        [Range(0f, 1f)]
        public float weight = 1;

        public NullableBool canMove = new(false, true);

        public NullableFloat movementSpeedMult = new(false, 1f);
        public NullableFloat jumpHeightMult = new(false, 1f);
        public NullableFloat accelerationRateMult = new(false, 1f);
        public NullableFloat decelerationRateMult = new(false, 1f);

        public NullableBool canLook = new(false, true);

        public NullableFloat lookSensitivityMult = new(false, 1f);

        public NullableFloat lookSmoothing = new(false, 0f);
        public NullableVector3 lookAtTarget = new(false, Vector3.zero);

        public NullableBool canInteract = new(false, true);

        public PlayerModifier(string id)
        {
            this.id = id;
        }

        #region Merging

        /// <summary>
        /// Returns every field to its neutral backing value with HasValue cleared, so the next
        /// round of merging starts from a neutral state.
        /// </summary>
        public void Clear()
        {
            canMove.backingValue = true;
            canMove.HasValue = false;

            movementSpeedMult.backingValue = 1f;
            movementSpeedMult.HasValue = false;
            jumpHeightMult.backingValue = 1f;
            jumpHeightMult.HasValue = false;
            accelerationRateMult.backingValue = 1f;
            accelerationRateMult.HasValue = false;
            decelerationRateMult.backingValue = 1f;
            decelerationRateMult.HasValue = false;

            canLook.backingValue = true;
            canLook.HasValue = false;

            lookSensitivityMult.backingValue = 1f;
            lookSensitivityMult.HasValue = false;

            lookSmoothing.backingValue = 0f;
            lookSmoothing.HasValue = false;
            lookAtTarget.backingValue = Vector3.zero;
            lookAtTarget.HasValue = false;

            canInteract.backingValue = true;
            canInteract.HasValue = false;
        }

        public void Merge(PlayerModifier other)
        {
            if (other.weight <= 0)
                return;

            // Boolean fields are combined with AND, so any merged modifier that sets canMove to
            // false disables movement, whatever its weight.
            if (other.canMove.HasValue) canMove.Value = And(canMove, other.canMove);

            // For example, starting at 1 and merging 0.5 at weight 0.5 gives 1 × Lerp(1, 0.5, 0.5)
            // = 0.75. A second modifier at 0.5 with weight 1 then gives 0.375.
            if (other.movementSpeedMult.HasValue)
                movementSpeedMult.Value = MultiplyWeighted(movementSpeedMult, other.movementSpeedMult, 1f, other.weight);

            if (other.jumpHeightMult.HasValue)
                jumpHeightMult.Value = MultiplyWeighted(jumpHeightMult, other.jumpHeightMult, 1f, other.weight);

            if (other.accelerationRateMult.HasValue)
                accelerationRateMult.Value = MultiplyWeighted(accelerationRateMult, other.accelerationRateMult, 1f, other.weight);

            if (other.decelerationRateMult.HasValue)
                decelerationRateMult.Value = MultiplyWeighted(decelerationRateMult, other.decelerationRateMult, 1f, other.weight);

            if (other.canLook.HasValue)
                canLook.Value = And(canLook, other.canLook);

            if (other.lookSensitivityMult.HasValue)
                lookSensitivityMult.Value = MultiplyWeighted(lookSensitivityMult, other.lookSensitivityMult, 1f, other.weight);

            // Smoothing adds up across modifiers instead of multiplying: merging 0.2 at weight 0.5
            // onto 0 gives 0.1.
            if (other.lookSmoothing.HasValue)
                lookSmoothing.Value = Mathf.Max(lookSmoothing.GetOrFallback(0) + (other.lookSmoothing.Value * other.weight));

            // Not blended; the last merged modifier that sets a target replaces any earlier one.
            if (other.lookAtTarget.HasValue)
                lookAtTarget.Value = other.lookAtTarget.Value;

            if (other.canInteract.HasValue)
                canInteract.Value = And(canInteract, other.canInteract);
        }

        #endregion

        #region Helper Functions

        private bool And(NullableBool a, NullableBool b)
            => a.GetOrFallback(true) && b.GetOrFallback(true);

        private float MultiplyWeighted(NullableFloat baseValue, NullableFloat mult, float neutral, float weight)
            => baseValue.GetOrFallback(neutral) * GetWeightedValue(mult, neutral, weight);

        /// <summary>
        /// Lerp clamps weight to 0 to 1, so a weight of 1 returns the full multiplier and 0 returns
        /// the neutral value.
        /// </summary>
        private float GetWeightedValue(NullableFloat v, float neutral, float weight)
            => Mathf.Lerp(neutral, v.GetOrFallback(neutral), weight);

        #endregion
    }

    public static class Extensions
    {
        /// <summary>
        /// Takes the enum by ref, so it changes the caller's variable or field in place.
        /// </summary>
        public static void AddFlag(this ref PlayerInteractionFlags self, PlayerInteractionFlags flag)
            => self |= flag;

        public static void RemoveFlag(this ref PlayerInteractionFlags self, PlayerInteractionFlags flag)
            => self = (PlayerInteractionFlags)((ushort)self & ~(ushort)flag);

        /// <summary>
        /// True when any bit of flag is set, so a combined flag passes if even one of its bits is
        /// present.
        /// </summary>
        public static bool Check(this PlayerInteractionFlags self, PlayerInteractionFlags flag)
            => (self & flag) != 0;
    }
}
