/*
 * Drives a first-person player through a KinematicCharacterMotor, which calls back into this class
 * as its character controller. Update reads input and builds the final modifier each frame. During
 * each motor step, UpdateVelocity runs UpdateMovement, which picks ApplyMovement or
 * ApplyNoClipMovement, and AfterCharacterUpdate then handles landing, leaving the ground and
 * alignment to gravity. Player modules hook in at pre-move, apply-movement, jump, land,
 * left-ground, collision and teleport events and can change or cancel them. State such as moveDir,
 * inputJump, airTime, jumping and customInputVelocity carries from one step to the next, so the
 * order of these callbacks matters.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

using KinematicCharacterController;

using MiraRo.Serialization;
using UnityEssentials;

namespace MiraRo.Players
{
	/// <summary>
	/// Controls the main player.
	/// </summary>
	[AddComponentMenu("Players/KCC Player")]
	[RequireComponent(typeof(KinematicCharacterMotor))]
	public class KCCPlayer : Player, ISerializable, ICharacterController
	{
		/// <summary>
		/// The speed for walking.
		/// </summary>
		[Persistent]
		[FormerlySerializedAs("m_WalkSpeed")]
		public MovementSpeed walkSpeed;

		/// <summary>
		/// The main camera attached to this player.
		/// </summary>
		public Camera mainCamera;

		/// <summary>
		/// How much to shift the local aiming direction depending on the camera's FOV in degrees per FOV degree.
		/// </summary>
		/// <remarks>
		/// Useful to reduce some jarring when using a FOV-shift for sprinting.
		/// </remarks>
		[Range(-1, 1)]
		public float aimDirectionShift;

		/// <summary>
		/// Settings for looking around.
		/// </summary>
		[Header("Looking")]
		[Persistent]
		[FormerlySerializedAs("m_MouseLook")]
		public MouseLook mouseLook = new();

		/// <summary>
		/// Whether jumping is currently enabled.
		/// </summary>
		[Header("Jumping")]
		[Persistent]
		public bool canJump = true;

		/// <summary>
		/// The jump speed.
		/// </summary>
		[FormerlySerializedAs("m_JumpSpeed")]
		[Persistent]
		public float jumpSpeed;

		/// <summary>
		/// The minimum vertical jump speed required to successfully jump.
		/// </summary>
		public float minJumpSpeed = .5f;

		/// <summary>
		/// How much control this player has in mid-air.
		/// </summary>
		[SerializeField]
		private float airControl = 0.25f;

		/// <summary>
		/// How quickly the player changes between being
		/// accelered/decelerated by ground control or not.
		/// </summary>
		[SerializeField, Min(0.1f)]
		private float groundControlChangeSpeed = 3.5f;

		/// <summary>
		/// How fast this player should fall.
		/// </summary>
		[SerializeField, Persistent]
		private float gravityMultiplier = 1;


		/// <summary>
		/// How fast the player accelerates to new movement speeds.
		/// </summary>
		/// <remarks>
		/// Set to 0 to disable.
		/// </remarks>
		[Min(0)]
		public float accelerationRate = 6;

		/// <summary>
		/// How fast the player decelerates from movement speeds.
		/// </summary>
		/// <remarks>
		/// Set to 0 to disable.
		/// </remarks>
		[Min(0)]
		public float decelerationRate = 6;

		/// <summary>
		/// Still allow jumping even if the user has pressed the jump button a
		/// few frames too early.
		/// </summary>
		[SerializeField, Range(0, .5f)]
		[Tooltip("Still allow jumping even if the user has pressed the jump button a few frames too early.")]
		private float jumpInputMaxDelay = 0.1f;

		/// <summary>
		/// Allow jumping after having just fallen off a platform if the user's
		/// input was too late.
		/// </summary>
		[SerializeField, Range(0, .5f)]
		[Tooltip("Allow jumping after having just fallen off a platform if the user's input was too late.")]
		private float coyoteTime = 0.1f;

		/// <summary>
		/// Automatically destroys this player instance when another player is
		/// already present.
		/// </summary>
		[Header("Miscellaneous")]
		[Persistent]
		[Tooltip("Automatically destroys this player instance when another player is already present.")]
		public bool autoDestroyDuplicate;

		/// <summary>
		/// Input fields are written once per frame in Update and read later by the fixed-step motor
		/// callbacks.
		/// </summary>
		private Vector2 inputMovement;
		/// <summary>
		/// Jump buffer timer. A press sets it to jumpInputMaxDelay, and ApplyMovement subtracts
		/// delta each step and tries a jump while it is positive. With 0.1 and 0.02-second steps,
		/// the jump is tried about five times.
		/// </summary>
		private float inputJump;
		private Vector2 inputLookDelta;
		private float defaultStepOffset;
		private Transform aimDirectionTransform;
		private PlayerGroundedStatus previousGroundedState;
		private Vector3 gravityVector;
		/// <summary>
		/// lastLocalVelocity2 lags one step behind lastLocalVelocity, so the land event gets the
		/// velocity from before the step that touched down.
		/// </summary>
		private Vector3 lastLocalVelocity, lastLocalVelocity2;
		private float defaultPlayerHeight;
		/// <summary>
		/// When set, this replaces the motor's velocity in Velocity. ApplyMovement clears it, while
		/// no-clip movement and teleports set it.
		/// </summary>
		private Vector3? customInputVelocity;
		/// <summary>
		/// Each movement step copies the pre-move event's cameraSmoothingRate into this modifier's
		/// lookSmoothing.
		/// </summary>
		private readonly PlayerModifier preMoveModifier = new("OnPreMove");
		private Vector3 lastVelocity;
		private Vector3 lastExternalMove;
		/// <summary>
		/// Velocity built up across steps. Jumps add to its y, and landing or walking off a ledge
		/// resets y to zero.
		/// </summary>
		private Vector3 moveDir = Vector3.zero;

		/// <summary>
		/// The last velocity needed to successfully apply a no-clip movement.
		/// </summary>
		private Vector3? lastNoClipVelocity;

		/// <summary>
		/// True from a successful jump until the next landing. It blocks another jump and
		/// suppresses the walk-off left-ground event.
		/// </summary>
		[Persistent]
		private bool jumping;

		/// <summary>
		/// Adds up time spent without ground. It is compared with coyoteTime, reported to OnLand,
		/// and reset on landing.
		/// </summary>
		[Persistent]
		private float airTime;

		/// <summary>
		/// Cooldown before the player can jump again to avoid double jumps.
		/// </summary>
		private float jumpCooldown;

		/// <summary>
		/// Moves toward 1 on ground and toward 0 in the air at groundControlChangeSpeed per second,
		/// and scales the ground acceleration lerp.
		/// </summary>
		[Persistent]
		private float groundedControl = 1;


		/// <summary>
		/// How many ticks the player should not exert sending inputs to the
		/// game loop when moving.
		/// </summary>
		private byte teleportationTicksLeft;

		private KinematicCharacterMotor kccMotor;
		private float currentCameraSmoothingRate;

		#region Properties
		public override bool UsesFixedUpdate => true;

		public override Camera Camera => mainCamera;
		public override MouseLook MouseLook => mouseLook;
		public override Transform MouseLookTransform => mouseLook.lookTransform;
		public override Transform AimDirectionTransform => aimDirectionTransform;

		public override MovementSpeed DefaultMovementSpeed => walkSpeed;

		/// <summary>
		/// Maps the motor's report to three states: no ground found, ground found but unstable, or
		/// stable ground.
		/// </summary>
		public override PlayerGroundedStatus GroundedState
		{
			get
			{
				CharacterGroundingReport groundingReport = kccMotor.GroundingStatus;
				if (groundingReport.FoundAnyGround)
				{
					if (!groundingReport.IsStableOnGround)
						return PlayerGroundedStatus.UnstableGrounded;
					return PlayerGroundedStatus.Grounded;
				}
				return PlayerGroundedStatus.NotGrounded;
			}
		}
		/// <summary>
		/// ApplyMovement resets MaxStepHeight every step to defaultStepOffset clamped to Height, so
		/// a value set here lasts only until the next movement step.
		/// </summary>
		public override float StepOffset
		{
			get => kccMotor.MaxStepHeight;
			set => kccMotor.MaxStepHeight = value;
		}
		public override float Radius => kccMotor.Capsule.radius;
		public override float DefaultHeight => defaultPlayerHeight;

		[Persistent]
		public override float Height
		{
			get => kccMotor.Capsule.height;
			// Keeps the radius and puts the capsule centre at half the height, so the bottom stays
			// at the local origin. For example, height 2 gives centre y 1 and bottom y 0.
			set => kccMotor.SetCapsuleDimensions(Radius, value, value * 0.5f);
		}

		/// <summary>
		/// Capsule centre lowered by half its height. For example, centre y 1 and height 2 give
		/// bottom y 0.
		/// </summary>
		public override Vector3 LocalBottomPointOffset
		{
			get
			{
				Vector3 bottomCenter = kccMotor.Capsule.center;
				bottomCenter.y -= kccMotor.Capsule.height / 2;
				return bottomCenter;
			}
		}

		/// <summary>
		/// Turning no-clip on also disables the capsule, and IsColliderValidForCollisions rejects
		/// every collider while it is on.
		/// </summary>
		public override bool NoClip
		{
			get => base.NoClip;
			set
			{
				base.NoClip = value;
				kccMotor.Capsule.enabled = !value;
			}
		}

		/// <summary>
		/// Precedence is customInputVelocity first, then the motor's velocity if the motor is
		/// enabled, else zero.
		/// </summary>
		public override Vector3 Velocity => customInputVelocity ?? (kccMotor.enabled ? kccMotor.Velocity : Vector3.zero);
		public override Vector3 LocalVelocity => kccMotor.BaseVelocity;
		public override Vector3 ExternalMovementVelocity => kccMotor.AttachedRigidbodyVelocity;

		public override float GroundedControl
		{
			get => groundedControl;
			set => groundedControl = value;
		}

		/// <summary>
		/// Setting this to true arms two ticks, and ApplyMovement counts one down per step. While
		/// any remain, lastVelocity is not overwritten.
		/// </summary>
		private bool HasTeleported
		{
			get => teleportationTicksLeft > 0;
			set => teleportationTicksLeft = (byte)(value ? 2 : 0);
		}

		public override bool AllowAutoDestructionOnLoad => autoDestroyDuplicate;
		#endregion

		#region Methods
		/// <summary>
		/// Registers this object as the motor's controller so the motor's callbacks reach it. It
		/// records the default step height and capsule height before anything changes them.
		/// </summary>
		protected override void OnAwake()
		{
			kccMotor = GetComponent<KinematicCharacterMotor>();
			kccMotor.CharacterController = this;

			mouseLook.Init();

			defaultStepOffset = kccMotor.MaxStepHeight;
			defaultPlayerHeight = kccMotor.Capsule.height;

			// Camera returns mainCamera, so this fallback must run before the aim transform is
			// parented to Camera.transform.
			if (!mainCamera)
				mainCamera = MouseLookTransform.GetComponentInChildren<Camera>();

			// A child of the camera whose pitch LateUpdate adjusts with the field of view.
			aimDirectionTransform = new GameObject("aim_dir_transform").transform;
			aimDirectionTransform.parent = Camera.transform;
			aimDirectionTransform.localPosition = Vector3.zero;
			aimDirectionTransform.localRotation = Quaternion.identity;

			AddModifier(preMoveModifier);
		}

		private static readonly RaycastHit[] raycastHitCache = new RaycastHit[8];

		/// <summary>
		/// A zero deltaTime, for example while paused, skips the whole frame, so no input is read
		/// and no modules update.
		/// </summary>
		private void Update()
		{
			if (Time.deltaTime == 0)
				return;

			InteractionFlags = GetMovementFlags();
			CalculateFinalModifier();

			MouseLook.Modifier = finalModifier;

			GetInput(out inputMovement, out bool jumpPressed, out inputLookDelta);
			if (jumpPressed)
				inputJump = Mathf.Max(jumpInputMaxDelay, float.Epsilon);

			foreach (PlayerModule module in activeModules)
			{
				try { module.OnUpdate(); }
				catch (System.Exception e)
				{ UnityEssentials.Extensions.LogException(e, $"Exception thrown during OnUpdate in module {module.GetType()}.", module); }
			}

			// Modules above still update for a dead player, but look input and camera rotation do
			// not.
			if (!IsAlive)
				return;

			if (InteractionFlags.Check(PlayerInteractionFlags.Look))
				MouseLook.AccumulateInput(inputLookDelta);

			// Horizontal rotation is left out here. UpdateRotation applies character rotation
			// through the motor during its step.
			MouseLook.ApplyCameraRotation(applyHorizontalRotation: false, MouseLookTransform, Time.deltaTime);
		}

		protected override void LateUpdate()
		{
			// Pitch equals shift × FOV × -0.5. With a shift of 0.2 and an FOV of 90, the aim
			// transform is pitched by -9 degrees.
			aimDirectionTransform.localEulerAngles = new Vector3(aimDirectionShift * mainCamera.fieldOfView * -0.5f, 0, 0);

			foreach (PlayerModule module in activeModules)
			{
				try { module.OnLateUpdate(); }
				catch (System.Exception e)
				{ UnityEssentials.Extensions.LogException(e, $"Exception thrown during OnLateUpdate in module {module.GetType()}.", module); }
			}
		}

		protected override void OnFixedUpdate()
		{
			foreach (PlayerModule module in activeModules)
			{
				try { module.OnFixedUpdate(); }
				catch (System.Exception e)
				{ UnityEssentials.Extensions.LogException(e, $"Exception thrown during OnFixedUpdate in module {module.GetType()}.", module); }
			}
		}

		/// <summary>
		/// Called once per motor step through UpdateVelocity. It returns the displacement for this
		/// step, not a velocity. Timers, velocity history, grounded control and gravity are updated
		/// before modules see the pre-move event.
		/// </summary>
		private Vector3 UpdateMovement(float delta)
		{
			if (!HasAnyGround)
				airTime += delta;
			if (jumpCooldown > 0)
				jumpCooldown -= delta;

			lastLocalVelocity2 = lastLocalVelocity;
			lastLocalVelocity = LocalVelocity;

			MovementSpeed moveSpeed = walkSpeed;
			groundedControl = Mathf.MoveTowards(groundedControl, HasAnyGround ? 1 : 0, delta * groundControlChangeSpeed);
			
			// A custom provider is evaluated at the current position. Without one, the physics
			// gravity is used.
			gravityVector = customGravityProvider?.Invoke(transform.position) ?? Physics.gravity;

			PlayerPreMoveEventArgs preMove = PlayerEventArgs.GetInstance<PlayerPreMoveEventArgs>().Initialize(moveSpeed, groundedControl, 0, delta);
			InvokeModulesWithEventArgs(preMove, InvokeOnPreMove, nameof(PlayerModule.OnPreMove));
			Vector3 airVelocity = preMove.airVelocity;

			// Cancelling only zeroes the movement speed. Gravity and the event's airVelocity are
			// still applied later.
			if (!preMove.Cancelled)
			{
				moveSpeed = preMove.movementSpeed;
				groundedControl = preMove.groundedControl;
			}
			else moveSpeed = MovementSpeed.zero;

			moveSpeed *= finalModifier.movementSpeedMult.GetOrFallback(1f);
			preMoveModifier.lookSmoothing.Value = preMove.cameraSmoothingRate;

			// The last no-clip velocity is shown through Velocity for one step. ApplyMovement
			// clears it again, so it outlasts the step only while no-clip stays on or the player
			// is dead.
			if (lastNoClipVelocity.HasValue)
			{
				customInputVelocity = lastNoClipVelocity.Value;
				lastNoClipVelocity = null;
			}
			if (!IsAlive)
				return Vector3.zero;

			// No-clip speed is five times the forward speed of the chosen MovementSpeed.
			return !NoClip ? ApplyMovement(moveSpeed, gravityVector, airVelocity, delta)
						   : ApplyNoClipMovement(moveSpeed.forward * 5, airVelocity, delta);
		}

		private PlayerInteractionFlags GetMovementFlags()
		{
			// Either every flag or none is set. Modules may narrow the flags only while control is
			// active.
			bool active = canControl && UserInterface.Instance?.BlockGameInputs != true;
			PlayerInteractionFlags flags = active ? PlayerInteractionFlags.All : PlayerInteractionFlags.None;
			if (active)
				foreach (PlayerModule module in activeModules)
					module.GetMovementFlags(ref flags);
			return flags;
		}

		private Vector3 ApplyMovement(MovementSpeed movementSpeed, Vector3 gravityVector, Vector3 airVelocity, float delta)
		{
			// On the ground, the desired velocity is turned along the surface and keeps its
			// length. In the air, the pre-move event's airVelocity is added instead.
			Vector3 desiredDir = movementSpeed.GetVelocityFromInput(inputMovement, transform);

			if (HasAnyGround)
			{
				Vector3 groundNormal = kccMotor.GroundingStatus.GroundNormal;
				desiredDir = kccMotor.GetDirectionTangentToSurface(desiredDir, groundNormal) * desiredDir.magnitude;
			}
			else desiredDir += airVelocity;

			Vector3 currDir = LocalVelocity;
			customInputVelocity = null;

			moveDir = currDir;

			float accelRate = accelerationRate * finalModifier.accelerationRateMult.GetOrFallback(1f);
			float decelRate = decelerationRate * finalModifier.decelerationRateMult.GetOrFallback(1f);
			// Each horizontal axis uses the acceleration rate if it is speeding up and the
			// deceleration rate otherwise. For example, going from x=2 toward x=5 accelerates, and
			// going toward 0 decelerates. A rate of 0 snaps straight to the target.
			float rateX = Mathf.Abs(desiredDir.x) > Mathf.Abs(moveDir.x) ? accelRate : decelRate;
			float rateZ = Mathf.Abs(desiredDir.z) > Mathf.Abs(moveDir.z) ? accelRate : decelRate;

			Vector3 unmodifiedMoveDir = moveDir;

			Vector3 usedGravityVector = gravityVector * gravityMultiplier;

			// Ground control applies only if gravity points against the player's up. Otherwise the
			// air branch runs, with gravity added. With delta 0.02 and rate 6, the ground lerp
			// closes 12% of the gap per step at full groundedControl. With the default airControl
			// of 0.25, the air lerp closes 3%.
			if (HasAnyGround && Vector3.Dot(transform.up, usedGravityVector) < 0)
			{
				moveDir.x = rateX > 0 ? Mathf.Lerp(moveDir.x, desiredDir.x, delta * rateX * groundedControl) : desiredDir.x;
				moveDir.z = rateZ > 0 ? Mathf.Lerp(moveDir.z, desiredDir.z, delta * rateZ * groundedControl) : desiredDir.z;

				// Reduce Y moveDir to what our main velocity direction actually is. Account for the ground slope.
				moveDir.y = Vector3.ProjectOnPlane(moveDir, kccMotor.GroundingStatus.GroundNormal).y;
			}
			else
			{
				moveDir.x = rateX > 0 ? Mathf.Lerp(moveDir.x, desiredDir.x, delta * rateX * airControl) : desiredDir.x;
				moveDir.z = rateZ > 0 ? Mathf.Lerp(moveDir.z, desiredDir.z, delta * rateZ * airControl) : desiredDir.z;

				// Apply gravity
				moveDir += usedGravityVector * delta;
			}

			kccMotor.MaxStepHeight = Mathf.Clamp(defaultStepOffset, 0, Height);

			// A jump is tried on every step while the buffer is positive. A successful or
			// cancelled attempt clears the buffer.
			if (inputJump > 0)
			{
				inputJump -= delta;
				TryPerformJump();
			}

			// Starts at zero. Modules may supply externalMoveDelta as an extra displacement for
			// this step.
			var baseVelocity = Vector3.zero;
			var args = PlayerEventArgs.GetInstance<PlayerApplyMovementEventArgs>().Initialize(
				moveDir, baseVelocity, delta, unmodifiedMoveDir,
				inputMovement, movementSpeed, usedGravityVector);
			InvokeModulesWithEventArgs(args, InvokeOnApplyMovement, nameof(PlayerModule.OnApplyMovement));
			if (args.Cancelled)
				return Vector3.zero;

			moveDir = args.moveDir;
			baseVelocity = args.externalMoveDelta;
			delta = args.deltaTime;

			// During the two ticks after a teleport, the pre-teleport lastVelocity is kept.
			lastVelocity = !HasTeleported ? Velocity : lastVelocity;

			// moveDir is per second, so it is scaled to this step and the external delta is added
			// as is. lastExternalMove converts that delta back to a per-second rate.
			Vector3 finalVelocity = (moveDir * delta) + baseVelocity;
			lastExternalMove = baseVelocity / delta;
			if (HasTeleported)
				teleportationTicksLeft--;
			return finalVelocity;
		}

		/// <summary>
		/// Tries to perform a jump, but skips it if jumping is disabled, the
		/// player is not grounded, <see cref="jumpCooldown"/> is still running
		/// or the resulting jump would be too weak.
		/// </summary>
		/// <returns>Whether the jump was performed.</returns>
		private bool TryPerformJump()
		{
			if (!canJump)
				return false;

			// Coyote time lets a jump count as grounded shortly after leaving ground. For example,
			// an airTime of 0.05 is below the default of 0.1.
			bool actuallyGrounded = HasAnyGround || airTime < coyoteTime;
			// Modules can overrule the default answer either way through canJump.
			var testEvent = PlayerEventArgs.GetInstance<PlayerCanJumpTestEventArgs>().Initialize(actuallyGrounded && !jumping && jumpCooldown <= 0f);
			InvokeModulesWithEventArgs(testEvent, InvokeOnCanJumpTest, nameof(PlayerModule.OnCanJumpTest));

			if (!testEvent.canJump)
				return false;

			var jumpEvent = PlayerEventArgs.GetInstance<PlayerJumpEventArgs>().Initialize(Vector3.up, jumpSpeed);
			jumpEvent.jumpMultiplier = 1;

			InvokeModulesWithEventArgs(jumpEvent, InvokeOnBeforeJump, nameof(PlayerModule.OnBeforeJump));
			// The buffered press is used up once modules allow the jump, even if it is then
			// cancelled or too weak.
			inputJump = 0f;

			if (jumpEvent.Cancelled)
				return false;

			float force = jumpEvent.jumpForce * jumpEvent.jumpMultiplier * finalModifier.jumpHeightMult.GetOrFallback(1f);
			if (force <= 0f)
				return false; // below zero means there is no jump.

			// After jumping, apply the specified jump speed
			Vector3 jumpVel = jumpEvent.jumpDirection * force;
			// For example, a jumpSpeed of 0.4 straight up is below the default minimum of 0.5, so
			// no jump happens.
			if (jumpVel.y < minJumpSpeed) return false;

			// Vertical speed is cleared first so a fall in progress does not weaken the jump.
			moveDir.y = 0f;
			moveDir += jumpVel;

			// Briefly stops the motor from snapping back to the ground that the jump starts from.
			kccMotor.ForceUnground(.1f);

			PlayerLeftGroundEventArgs leftGround = PlayerEventArgs.GetInstance<PlayerLeftGroundEventArgs>().Initialize(true, jumpVel);
			InvokeModulesWithEventArgs(leftGround, InvokeOnLeftGround, nameof(PlayerModule.OnLeftGround));

			jumping = true;
			// A 0.25-second cooldown on top of the jumping flag.
			jumpCooldown = 0.25f;

			return true;
		}

		#region No clipping
		/// <summary>
		/// Sets the velocity for the current frame.
		/// </summary>
		private Vector3 ApplyNoClipMovement(float speed, Vector3 airVelocity, float delta)
		{
			// Holding Ctrl moves at a quarter of the speed.
			if (Keyboard.current.ctrlKey.isPressed)
				speed *= 1 / 4f;

			// Forward follows the look direction, including pitch, so the player can fly up or
			// down. Strafing uses the body's right vector.
			moveDir = MouseLookTransform.forward * inputMovement.y + transform.right * inputMovement.x;
			moveDir *= speed;
			moveDir += airVelocity;
			Vector3 moveVelocity = moveDir * delta;

			// The velocity is written to the motor and kept in lastNoClipVelocity so the next
			// UpdateMovement shows it through Velocity.
			customInputVelocity = moveDir;
			kccMotor.BaseVelocity = moveDir;
			lastVelocity = moveDir;
			lastNoClipVelocity = moveDir;

			if (HasAnyGround)
				kccMotor.ForceUnground(0.1f);

			return moveVelocity;
		}
		#endregion

		public override void TeleportTo(Vector3 position, Vector3 rotation, bool seamless = false)
		{
			var offset = position - transform.position;
			// Rotation offset as the difference of Euler angles between the target and current
			// rotation.
			var rotationOffset = Quaternion.Euler(rotation - transform.eulerAngles);

			// The turn is made about the player's own position, so the player lands on the given position.
			var transformationMat = Matrix4x4.Translate(transform.position) * Matrix4x4.TRS(offset, rotationOffset, Vector3.one) * Matrix4x4.Translate(-transform.position);
			ApplyTransformationOffset(transformationMat, seamless);
			// Pitch goes to the look transform, since the motor rotation takes only the matrix
			// rotation.
			MouseLookTransform.localEulerAngles = MouseLookTransform.localEulerAngles.WithX(rotation.x);
		}

		public override void ApplyTransformationOffset(Matrix4x4 offsetMatrix, bool seamless)
		{
			var oldPos = transform.position;
			var oldRot = transform.rotation;

			kccMotor.SetPosition(offsetMatrix.MultiplyPoint(transform.position));
			kccMotor.SetRotation(transform.rotation * offsetMatrix.rotation);
			// A seamless teleport rotates every stored velocity into the new frame. Otherwise all
			// motion is zeroed.
			if (seamless)
			{
				kccMotor.BaseVelocity = offsetMatrix.MultiplyVector(kccMotor.BaseVelocity);
				lastVelocity = offsetMatrix.MultiplyVector(lastVelocity);
				customInputVelocity = offsetMatrix.MultiplyVector(Velocity);
				moveDir = offsetMatrix.MultiplyVector(moveDir);
			}
			else
			{
				kccMotor.BaseVelocity = Vector3.zero;
				lastExternalMove = Vector3.zero;
				moveDir = Vector3.zero;
				customInputVelocity = Vector3.zero;
			}
			// Arms the two-tick window that keeps lastVelocity unchanged.
			HasTeleported = true;

			var evtArgs = PlayerEventArgs.GetInstance<PlayerTeleportEventArgs>();
			evtArgs.Initialize(oldPos, oldRot, transform.position, transform.rotation, seamless);
			InvokeModulesWithEventArgs(evtArgs, InvokeOnTeleport, nameof(PlayerModule.OnTeleport));

			// Physics queries right after the teleport then see the new pose.
			Physics.SyncTransforms();
		}
		#endregion

		#region KCC Methods
		/// <summary>
		/// The motor passes its velocity by reference. The step's displacement divided by deltaTime
		/// gives a velocity, for example 0.1 over 0.02 gives 5 units per second.
		/// </summary>
		public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
		{
			// We must do this here
			currentVelocity = UpdateMovement(deltaTime) / deltaTime;
		}

		/// <summary>
		/// currentRotation is ignored. MouseLook sets the rotation through the motor.
		/// </summary>
		public void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
		{
			MouseLook.ApplyCharacterRotation(kccMotor, deltaTime);
		}

		public void BeforeCharacterUpdate(float deltaTime)
		{
			// Fixes the list of active modules before each motor step.
			CacheActiveModules();
		}

		public void PostGroundingUpdate(float deltaTime)
		{
		}

		/// <summary>
		/// Runs after the motor moved. It does the module post-move, aligns up to gravity, and
		/// detects landing and leaving the ground by comparing with the state stored at the end of
		/// the last call.
		/// </summary>
		public void AfterCharacterUpdate(float deltaTime)
		{
			foreach (PlayerModule module in activeModules)
			{
				try { module.OnPostMove(deltaTime); }
				catch (System.Exception e)
				{ UnityEssentials.Extensions.LogException(e, $"Exception thrown during OnPostMove in module {module.GetType()}.", module); }
			}

			// Near-zero gravity is skipped so it never normalizes a vector of length zero.
			if (gravityVector.sqrMagnitude > .001f)
			{
				var normGravity = Vector3.Normalize(-gravityVector);
				Quaternion targetRotation = Quaternion.LookRotation(
					Vector3.ProjectOnPlane(transform.forward, normGravity),
					normGravity);
				// Lerp factor is deltaTime × 8, about 0.16 with 0.02-second steps.
				if (Quaternion.Angle(transform.rotation, targetRotation) > float.Epsilon)
					transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, deltaTime * 8);
			}

			// Fires only when coming from NotGrounded, not from UnstableGrounded. Within the first
			// 0.5 seconds of life, no land event is sent, but the state is still reset.
			if (previousGroundedState == PlayerGroundedStatus.NotGrounded && HasAnyGround)
			{
				if (LifeTime > .5f)
				{ // notify modules of the landing with the air time
					var onLand = PlayerEventArgs.GetInstance<PlayerLandEventArgs>().Initialize(airTime, lastLocalVelocity2);
					InvokeModulesWithEventArgs(onLand, InvokeOnLand, nameof(PlayerModule.OnLand));
				}
				airTime = 0;
				jumping = false;
				moveDir.y = 0;
			}

			// Walking off an edge without jumping zeroes vertical speed and reports a left-ground
			// event with no jump velocity.
			if (!HasAnyGround && !jumping && previousGroundedState != PlayerGroundedStatus.NotGrounded)
			{
				moveDir.y = 0;
				var onLeftGround = PlayerEventArgs.GetInstance<PlayerLeftGroundEventArgs>().Initialize(false, Vector3.zero);
				InvokeModulesWithEventArgs(onLeftGround, InvokeOnLeftGround, nameof(PlayerModule.OnLeftGround));
			}

			// Stored last so the next call compares against the state after this step.
			previousGroundedState = GroundedState;
		}

		public bool IsColliderValidForCollisions(Collider coll)
		{
			if (NoClip)
				return false;

			// Colliders on the player's own children are never hit.
			if (coll.transform.IsChildOf(transform))
				return false;

			return true;
		}

		/// <summary>
		/// Ground hits and side hits reach modules as the same collision event and differ only by
		/// CollisionSide.
		/// </summary>
		public void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
		{
			PlayerCollisionEventArgs args = PlayerEventArgs.GetInstance<PlayerCollisionEventArgs>()
				.Initialize(hitPoint, hitCollider, CollisionSide.Ground);
			InvokeModulesWithEventArgs(args, InvokeOnCollision, nameof(PlayerModule.OnCollision));
		}

		public void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
		{
			PlayerCollisionEventArgs args = PlayerEventArgs.GetInstance<PlayerCollisionEventArgs>()
				.Initialize(hitPoint, hitCollider, CollisionSide.Side);
			InvokeModulesWithEventArgs(args, InvokeOnCollision, nameof(PlayerModule.OnCollision));
		}

		public void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport)
		{
		}


		public void OnDiscreteCollisionDetected(Collider hitCollider)
		{
		}
		#endregion

		#region Gizmos
		private void OnDrawGizmos()
		{
			// OnAwake may not have run in the editor, so the motor is fetched here.
			if (!kccMotor)
				kccMotor = GetComponent<KinematicCharacterMotor>();

			Gizmos.color = Color.green;
			ExtraGizmos.DrawCollider(kccMotor.Capsule, .25f);
		}
		#endregion

		/// <summary>
		/// The look angles are saved under a key that Load reads back.
		/// </summary>
		public void Save(DataContainer data)
		{
			SerializationUtility.SaveTransform(data, transform);
			data.Add("look_rotation", MouseLookTransform.localEulerAngles);
		}

		/// <summary>
		/// Restores the saved transform and look angles written by Save.
		/// </summary>
		public void Load(DataContainer data)
		{
			SerializationUtility.LoadTransform(data, transform);
			TeleportTo(transform);
			MouseLookTransform.localEulerAngles = data.Get<Vector3>("look_rotation");
		}

		/// <summary>
		/// A custom gravity provider, if defined.
		/// </summary>
		public System.Func<Vector3, Vector3> customGravityProvider;
	}
}
