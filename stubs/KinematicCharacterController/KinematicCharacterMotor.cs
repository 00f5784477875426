// Stand-in for the Kinematic Character Controller library's KinematicCharacterMotor (a capsule moved by collide-and-slide, with ground probing and snapping, steps and riding on movers).
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// Moves a character's capsule once per fixed step (driven by KinematicCharacterSystem). The
    /// character's ICharacterController is asked, in this order, for BeforeCharacterUpdate,
    /// UpdateRotation and UpdateVelocity; the motor then sweeps the capsule along the velocity,
    /// sliding along what it hits and stepping up onto steps (OnMovementHit), probes for ground
    /// under it and snaps onto stable ground (OnGroundHit), then calls PostGroundingUpdate and
    /// AfterCharacterUpdate. Standing on a PhysicsMover or another rigidbody carries the character
    /// with it.
    /// </summary>
    public class KinematicCharacterMotor : MonoBehaviour
    {
        /// <summary>
        /// The gap kept between the capsule and whatever it rests against, so that moving along a
        /// surface never counts as hitting it.
        /// </summary>
        public const float CollisionOffset = 0.01f;
        /// <summary>
        /// How far under the capsule ground is looked for while the character is not standing on
        /// stable ground.
        /// </summary>
        public const float MinimumGroundProbingDistance = 0.005f;

        // The surfaces beside a hit point are looked for with short rays from this high above it,
        // this far to either side of it.
        private const float SurfaceProbeHeight = 0.05f;
        private const float SurfaceProbeOffset = 0.01f;
        // How far past a blocking hit the top of a step is looked for.
        private const float StepProbeDepth = 0.02f;

        [Header("Components")]
        [SerializeField] private CapsuleCollider capsule;

        [Header("Capsule Settings")]
        public float CapsuleRadius = 0.5f;
        public float CapsuleHeight = 2f;
        public float CapsuleYOffset = 1f;

        [Header("Grounding settings")]
        public float GroundDetectionExtraDistance = 0f;
        [Range(0f, 89f)]
        public float MaxStableSlopeAngle = 60f;

        [Header("Step settings")]
        public StepHandlingMethod StepHandling = StepHandlingMethod.Standard;
        [Min(0f)]
        public float MaxStepHeight = 0.5f;

        /// <summary>
        /// Standing on a non-kinematic rigidbody carries the character with it (movers always do).
        /// </summary>
        [Header("Rigidbody interaction settings")]
        public bool InteractiveRigidbodyHandling = true;
        /// <summary>
        /// Leaving a moving body keeps its velocity in BaseVelocity, and landing on one takes it off.
        /// </summary>
        public bool PreserveAttachedRigidbodyMomentum = true;

        [Header("Other settings")]
        [Min(1)]
        public int MaxMovementIterations = 5;
        [Min(1)]
        public int MaxDecollisionIterations = 1;

        /// <summary>
        /// When set, the character rides on this body instead of the one under it.
        /// </summary>
        [System.NonSerialized]
        public Rigidbody AttachedRigidbodyOverride;

        private Vector3 transientPosition;
        private Quaternion transientRotation = Quaternion.identity;
        private Vector3 baseVelocity;
        private CharacterGroundingReport groundingStatus;

        private bool mustUnground;
        private float mustUngroundTimeCounter;

        private Vector3 attachedPositionDelta;
        private Quaternion attachedRotationDelta = Quaternion.identity;

        private readonly RaycastHit[] hitsBuffer = new RaycastHit[32];
        private readonly Collider[] overlapsBuffer = new Collider[32];

        /// <summary>
        /// The character's game code; it must be set before the first step.
        /// </summary>
        public ICharacterController CharacterController { get; set; }

        public CapsuleCollider Capsule => EnsureCapsule();

        /// <summary>
        /// The ground found at the end of the last step, and the one found the step before.
        /// </summary>
        public CharacterGroundingReport GroundingStatus => groundingStatus;
        public CharacterGroundingReport LastGroundingStatus { get; private set; }
        /// <summary>
        /// The last movement hit stable ground (a landing or a slope).
        /// </summary>
        public bool LastMovementIterationFoundAnyGround { get; private set; }

        /// <summary>
        /// The character's own velocity, set by UpdateVelocity; what the motor's hits leave of it.
        /// </summary>
        public Vector3 BaseVelocity
        {
            get => baseVelocity;
            set => baseVelocity = value;
        }
        /// <summary>
        /// The character's velocity in the world: its own plus that of the body it rides on.
        /// </summary>
        public Vector3 Velocity => baseVelocity + AttachedRigidbodyVelocity;

        /// <summary>
        /// The body the character rides on, and the velocity it gives the character.
        /// </summary>
        public Rigidbody AttachedRigidbody { get; private set; }
        public Vector3 AttachedRigidbodyVelocity { get; private set; }

        /// <summary>
        /// The pose the motor is working with during a step; the same as the transform's between steps.
        /// </summary>
        public Vector3 TransientPosition => transientPosition;
        public Quaternion TransientRotation => transientRotation;

        public Vector3 CharacterUp => transientRotation * Vector3.up;
        public Vector3 CharacterForward => transientRotation * Vector3.forward;
        public Vector3 CharacterRight => transientRotation * Vector3.right;

        /// <summary>
        /// The layers the character's layer collides with in the physics settings.
        /// </summary>
        public LayerMask CollidableLayers { get; private set; }

        private void Awake()
        {
            EnsureCapsule();
            transientPosition = transform.position;
            transientRotation = transform.rotation;
            groundingStatus.GroundNormal = groundingStatus.InnerGroundNormal = groundingStatus.OuterGroundNormal = CharacterUp;
            UpdateCollidableLayers();
        }

        private void OnEnable()
        {
            transientPosition = transform.position;
            transientRotation = transform.rotation;
            KinematicCharacterSystem.RegisterCharacterMotor(this);
        }

        private void OnDisable() => KinematicCharacterSystem.UnregisterCharacterMotor(this);

        /// <summary>
        /// The capsule on this object; an existing one gives its dimensions to the motor, otherwise
        /// one is added with the motor's.
        /// </summary>
        private CapsuleCollider EnsureCapsule()
        {
            if (capsule)
                return capsule;

            capsule = GetComponent<CapsuleCollider>();
            if (capsule)
            {
                CapsuleRadius = capsule.radius;
                CapsuleHeight = capsule.height;
                CapsuleYOffset = capsule.center.y;
            }
            else
            {
                capsule = gameObject.AddComponent<CapsuleCollider>();
                ApplyCapsuleDimensions();
            }
            capsule.direction = 1;
            return capsule;
        }

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            CapsuleRadius = radius;
            CapsuleHeight = height;
            CapsuleYOffset = yOffset;
            EnsureCapsule();
            ApplyCapsuleDimensions();
        }

        private void ApplyCapsuleDimensions()
        {
            capsule.radius = CapsuleRadius;
            capsule.height = CapsuleHeight;
            capsule.center = new Vector3(0f, CapsuleYOffset, 0f);
        }

        /// <summary>
        /// Moves the character at once, without sweeping.
        /// </summary>
        public void SetPosition(Vector3 position, bool bypassInterpolation = true)
        {
            transform.position = position;
            transientPosition = position;
        }

        /// <summary>
        /// Turns the character at once; inside UpdateRotation this is the rotation the step keeps.
        /// </summary>
        public void SetRotation(Quaternion rotation, bool bypassInterpolation = true)
        {
            transform.rotation = rotation;
            transientRotation = rotation;
        }

        /// <summary>
        /// Keeps the motor from finding and snapping to ground for the given time (and for the
        /// current step), e.g. so that a jump can leave the ground.
        /// </summary>
        public void ForceUnground(float time = 0.1f)
        {
            mustUnground = true;
            mustUngroundTimeCounter = time;
        }

        public bool MustUnground() => mustUnground || mustUngroundTimeCounter > 0f;

        /// <summary>
        /// The unit direction along the surface that goes the way of direction seen from above, e.g.
        /// up a slope for a level direction pointing into it.
        /// </summary>
        public Vector3 GetDirectionTangentToSurface(Vector3 direction, Vector3 surfaceNormal)
        {
            Vector3 directionRight = Vector3.Cross(direction, CharacterUp);
            return Vector3.Cross(surfaceNormal, directionRight).normalized;
        }

        public bool IsStableOnNormal(Vector3 normal) => Vector3.Angle(CharacterUp, normal) <= MaxStableSlopeAngle;

        #region Update
        /// <summary>
        /// First half of a step, before the movers move: takes the transform's pose (moves made to
        /// it from outside are kept), BeforeCharacterUpdate, and how the body the character rides
        /// on moves it during this step.
        /// </summary>
        public void UpdatePhase1(float deltaTime)
        {
            transientPosition = transform.position;
            transientRotation = transform.rotation;
            UpdateCollidableLayers();

            CharacterController?.BeforeCharacterUpdate(deltaTime);

            if (AttachedRigidbodyOverride && AttachedRigidbody != AttachedRigidbodyOverride)
                SetAttachedRigidbody(AttachedRigidbodyOverride);

            attachedPositionDelta = Vector3.zero;
            attachedRotationDelta = Quaternion.identity;
            if (AttachedRigidbody)
            {
                if (AttachedRigidbody.TryGetComponent(out PhysicsMover mover))
                {
                    // The character keeps its place relative to the mover across the mover's move.
                    attachedRotationDelta = mover.TransientRotation * Quaternion.Inverse(mover.InitialSimulationRotation);
                    Vector3 carried = mover.TransientPosition + attachedRotationDelta * (transientPosition - mover.InitialSimulationPosition);
                    attachedPositionDelta = carried - transientPosition;
                }
                else
                {
                    // Another body has already moved in this step's physics; the character follows it
                    // at its velocity.
                    attachedPositionDelta = AttachedRigidbody.GetPointVelocity(transientPosition) * deltaTime;
                    Vector3 angular = AttachedRigidbody.angularVelocity;
                    if (angular.sqrMagnitude > 0f)
                        attachedRotationDelta = Quaternion.AngleAxis(angular.magnitude * deltaTime * Mathf.Rad2Deg, angular.normalized);
                }
                AttachedRigidbodyVelocity = attachedPositionDelta / deltaTime;
            }
            else AttachedRigidbodyVelocity = Vector3.zero;
        }

        /// <summary>
        /// Second half of a step, after the movers moved: rides along, UpdateRotation,
        /// UpdateVelocity, the move, the ground probe, PostGroundingUpdate, the transform, then
        /// AfterCharacterUpdate.
        /// </summary>
        public void UpdatePhase2(float deltaTime)
        {
            if (AttachedRigidbody)
            {
                transientPosition += attachedPositionDelta;
                // Only the body's turn about the character's up is taken, so the character stays
                // upright.
                Vector3 up = CharacterUp;
                Vector3 forward = Vector3.ProjectOnPlane(CharacterForward, up);
                Vector3 turned = Vector3.ProjectOnPlane(attachedRotationDelta * CharacterForward, up);
                float yaw = Vector3.SignedAngle(forward, turned, up);
                if (Mathf.Abs(yaw) > 0f)
                    transientRotation = Quaternion.AngleAxis(yaw, up) * transientRotation;
            }

            // SetRotation writes transientRotation, so a call made in here is kept.
            CharacterController?.UpdateRotation(ref transientRotation, deltaTime);

            ResolveOverlaps();

            CharacterController?.UpdateVelocity(ref baseVelocity, deltaTime);

            LastMovementIterationFoundAnyGround = false;
            if (baseVelocity.sqrMagnitude > 0f)
                InternalCharacterMove(ref baseVelocity, deltaTime);

            LastGroundingStatus = groundingStatus;
            ProbeGround();

            Rigidbody ground = AttachedRigidbodyOverride ? AttachedRigidbodyOverride
                : groundingStatus.IsStableOnGround ? GetInteractiveRigidbody(groundingStatus.GroundCollider) : null;
            if (ground != AttachedRigidbody)
                SetAttachedRigidbody(ground);

            CharacterController?.PostGroundingUpdate(deltaTime);

            transform.SetPositionAndRotation(transientPosition, transientRotation);

            CharacterController?.AfterCharacterUpdate(deltaTime);

            // AfterCharacterUpdate may set the transform itself; that pose is the one kept.
            transientPosition = transform.position;
            transientRotation = transform.rotation;

            mustUnground = false;
            mustUngroundTimeCounter -= deltaTime;
        }
        #endregion

        #region Movement
        /// <summary>
        /// Sweeps the capsule along velocity × deltaTime. A hit stops the capsule short of it and
        /// the rest of the move (and the velocity) goes along the surface: along stable ground it is
        /// turned to follow the slope, against anything else it loses the part that goes into it
        /// (level, while standing, so a wall never lifts the character). A blocking step no higher
        /// than MaxStepHeight is stepped onto.
        /// </summary>
        private void InternalCharacterMove(ref Vector3 velocity, float deltaTime)
        {
            bool grounded = groundingStatus.IsStableOnGround && !MustUnground();
            Vector3 up = CharacterUp;
            Vector3 position = transientPosition;
            Vector3 remaining = velocity * deltaTime;
            Vector3 previousNormal = Vector3.zero;
            int iterations = 0;

            while (remaining.sqrMagnitude > 1e-10f)
            {
                if (iterations++ >= MaxMovementIterations)
                {
                    // Stuck between too many surfaces: the move and the velocity end here.
                    velocity = Vector3.zero;
                    break;
                }

                float distance = remaining.magnitude;
                Vector3 direction = remaining / distance;
                if (!SweepClosest(position, transientRotation, direction, distance + CollisionOffset, out RaycastHit hit))
                {
                    position += remaining;
                    break;
                }

                float travel = Mathf.Clamp(hit.distance - CollisionOffset, 0f, distance);
                position += direction * travel;
                // Ending the move (all but a hair of it) next to something is not running into it.
                if (travel >= distance - 1e-3f)
                    break;
                remaining = direction * (distance - travel);

                var stability = new HitStabilityReport();
                EvaluateHitStability(hit.collider, hit.normal, hit.point, position, transientRotation, FootPoint(position, transientRotation), ref stability, out _);

                bool stepped = false;
                if (grounded && !IsStableOnNormal(hit.normal) && StepHandling != StepHandlingMethod.None && MaxStepHeight > 0f
                    && TryStepUp(ref position, remaining, hit, out Vector3 leftover))
                {
                    stability.ValidStepDetected = true;
                    stability.SteppedCollider = hit.collider;
                    remaining = leftover;
                    stepped = true;
                }

                CharacterController?.ProcessHitStabilityReport(hit.collider, hit.normal, hit.point, position, transientRotation, ref stability);
                if (stability.IsStable)
                    LastMovementIterationFoundAnyGround = true;
                CharacterController?.OnMovementHit(hit.collider, hit.normal, hit.point, ref stability);

                if (stepped)
                {
                    previousNormal = Vector3.zero;
                    continue;
                }

                Vector3 normal = hit.normal;
                if (stability.IsStable)
                {
                    if (grounded && !stability.LedgeDetected)
                    {
                        remaining = GetDirectionTangentToSurface(remaining, normal) * remaining.magnitude;
                        velocity = GetDirectionTangentToSurface(velocity, normal) * velocity.magnitude;
                    }
                    else
                    {
                        // Landing (or touching an edge): the part of the velocity that went into it is lost.
                        remaining = Vector3.ProjectOnPlane(remaining, normal);
                        velocity = RemoveInto(velocity, normal);
                    }
                }
                else
                {
                    if (grounded)
                    {
                        Vector3 level = Vector3.ProjectOnPlane(normal, up);
                        if (level.sqrMagnitude > 1e-6f)
                            normal = level.normalized;
                        CharacterController?.OnDiscreteCollisionDetected(hit.collider);
                    }
                    remaining = Vector3.ProjectOnPlane(remaining, normal);
                    velocity = RemoveInto(velocity, normal);
                }

                // In a crease between this surface and the last one, only the way along both is left.
                if (previousNormal != Vector3.zero && Vector3.Dot(remaining, previousNormal) < 0f)
                {
                    Vector3 crease = Vector3.Cross(previousNormal, normal);
                    if (crease.sqrMagnitude > 1e-8f)
                    {
                        crease.Normalize();
                        remaining = crease * Vector3.Dot(remaining, crease);
                        velocity = crease * Vector3.Dot(velocity, crease);
                    }
                    else
                    {
                        remaining = Vector3.zero;
                        velocity = RemoveInto(velocity, previousNormal);
                    }
                }
                previousNormal = normal;
            }

            transientPosition = position;
        }

        private static Vector3 RemoveInto(Vector3 velocity, Vector3 normal)
        {
            float into = Vector3.Dot(velocity, normal);
            return into < 0f ? velocity - normal * into : velocity;
        }

        /// <summary>
        /// Steps onto what blocked the move: finds the stable top just past the hit, no higher than
        /// MaxStepHeight above the feet, rises to it if nothing is above, and goes on with the level
        /// part of the move at that height. leftover is what is left of the move.
        /// </summary>
        private bool TryStepUp(ref Vector3 position, Vector3 remaining, RaycastHit obstruction, out Vector3 leftover)
        {
            leftover = remaining;
            Vector3 up = CharacterUp;
            Vector3 level = Vector3.ProjectOnPlane(remaining, up);
            float levelDistance = level.magnitude;
            if (levelDistance < 1e-5f)
                return false;
            Vector3 levelDirection = level / levelDistance;

            Vector3 foot = FootPoint(position, transientRotation);
            float probeHeight = MaxStepHeight + CollisionOffset;
            Vector3 probeOrigin = obstruction.point + levelDirection * StepProbeDepth;
            probeOrigin += up * (probeHeight - Vector3.Dot(probeOrigin - foot, up));
            if (!RaycastValid(probeOrigin, -up, probeHeight, out RaycastHit top) || !IsStableOnNormal(top.normal))
                return false;

            float stepHeight = Vector3.Dot(top.point - foot, up);
            if (stepHeight <= 0f || stepHeight > MaxStepHeight)
                return false;

            // Rise so the feet end CollisionOffset above the top, as they were above the floor.
            float rise = stepHeight + CollisionOffset;
            if (SweepClosest(position, transientRotation, up, rise + CollisionOffset, out RaycastHit ceiling) && ceiling.distance - CollisionOffset < rise)
                return false;
            Vector3 raised = position + up * rise;

            float forward = levelDistance;
            if (SweepClosest(raised, transientRotation, levelDirection, levelDistance + CollisionOffset, out RaycastHit ahead))
            {
                forward = Mathf.Clamp(ahead.distance - CollisionOffset, 0f, levelDistance);
                // Still blocked at the top: it is a wall, not a step.
                if (forward < 1e-4f)
                    return false;
            }

            position = raised + levelDirection * forward;
            leftover = levelDirection * (levelDistance - forward);
            return true;
        }
        #endregion

        #region Ground
        /// <summary>
        /// Looks for ground under the capsule: after standing on stable ground (or landing during the
        /// move) as far as the larger of the radius and MaxStepHeight, so the character follows slopes
        /// and steps down; otherwise only just under it. Stable ground is snapped onto. Nothing is
        /// found while MustUnground.
        /// </summary>
        private void ProbeGround()
        {
            Vector3 up = CharacterUp;
            var report = new CharacterGroundingReport
            {
                GroundNormal = up,
                InnerGroundNormal = up,
                OuterGroundNormal = up,
            };

            if (!MustUnground())
            {
                float probingDistance = MinimumGroundProbingDistance;
                if (LastGroundingStatus.IsStableOnGround || LastMovementIterationFoundAnyGround)
                    probingDistance = Mathf.Max(Capsule.radius, StepHandling != StepHandlingMethod.None ? MaxStepHeight : 0f, probingDistance);
                probingDistance += GroundDetectionExtraDistance;

                if (SweepClosest(transientPosition, transientRotation, -up, probingDistance + CollisionOffset, out RaycastHit hit))
                {
                    // Where the capsule rests on the hit, CollisionOffset above it.
                    Vector3 atPosition = transientPosition - up * (hit.distance - CollisionOffset);
                    var stability = new HitStabilityReport();
                    EvaluateHitStability(hit.collider, hit.normal, hit.point, atPosition, transientRotation, FootPoint(transientPosition, transientRotation), ref stability, out RaycastHit ledgeSurface);
                    CharacterController?.ProcessHitStabilityReport(hit.collider, hit.normal, hit.point, atPosition, transientRotation, ref stability);

                    report.FoundAnyGround = true;
                    report.IsStableOnGround = stability.IsStable;
                    report.GroundCollider = hit.collider;
                    report.GroundPoint = hit.point;
                    report.GroundNormal = hit.normal;
                    report.InnerGroundNormal = stability.FoundInnerNormal ? stability.InnerNormal : hit.normal;
                    report.OuterGroundNormal = stability.FoundOuterNormal ? stability.OuterNormal : hit.normal;

                    if (stability.IsStable)
                    {
                        if (stability.LedgeDetected && ledgeSurface.collider)
                        {
                            // On the edge of a surface: the character stands at that surface's height.
                            report.GroundNormal = ledgeSurface.normal;
                            float toSurface = Vector3.Dot(ledgeSurface.point - FootPoint(transientPosition, transientRotation), up) + CollisionOffset;
                            transientPosition += up * Mathf.Max(toSurface, -(probingDistance + CollisionOffset));
                        }
                        else transientPosition = atPosition;
                    }

                    CharacterController?.OnGroundHit(hit.collider, hit.normal, hit.point, ref stability);
                }
            }

            groundingStatus = report;
        }

        /// <summary>
        /// A hit is stable when its normal is within MaxStableSlopeAngle of the character's up. It
        /// may also be the edge of a stable surface (a ledge or a step the character stands on):
        /// the surfaces just beside the hit point are looked at, and one that is stable, is not the
        /// hit's own surface and is not above the feet (standingFoot) makes the hit a stable ledge.
        /// That surface is returned.
        /// </summary>
        private void EvaluateHitStability(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, Vector3 standingFoot, ref HitStabilityReport stability, out RaycastHit ledgeSurface)
        {
            ledgeSurface = default;
            Vector3 up = atCharacterRotation * Vector3.up;
            stability.IsStable = Vector3.Angle(up, hitNormal) <= MaxStableSlopeAngle;

            Vector3 outward = Vector3.ProjectOnPlane(hitPoint - FootPoint(atCharacterPosition, atCharacterRotation), up);
            if (outward.sqrMagnitude < 1e-8f)
                return;
            outward.Normalize();

            stability.FoundInnerNormal = SurfaceBeside(hitPoint - outward * SurfaceProbeOffset, up, out RaycastHit inner);
            stability.InnerNormal = inner.normal;
            stability.FoundOuterNormal = SurfaceBeside(hitPoint + outward * SurfaceProbeOffset, up, out RaycastHit outer);
            stability.OuterNormal = outer.normal;

            bool Supports(RaycastHit surface) =>
                Vector3.Angle(up, surface.normal) <= MaxStableSlopeAngle
                && Vector3.Angle(surface.normal, hitNormal) > 1f
                && Vector3.Dot(surface.point - standingFoot, up) <= CollisionOffset;

            if (stability.FoundOuterNormal && Supports(outer))
                ledgeSurface = outer;
            else if (stability.FoundInnerNormal && Supports(inner))
                ledgeSurface = inner;
            else return;

            stability.IsStable = true;
            stability.LedgeDetected = true;
        }

        private bool SurfaceBeside(Vector3 point, Vector3 up, out RaycastHit surface) =>
            RaycastValid(point + up * SurfaceProbeHeight, -up, SurfaceProbeHeight * 2f, out surface);

        /// <summary>
        /// Movers always carry the character; other bodies only when they are not kinematic and
        /// InteractiveRigidbodyHandling is on.
        /// </summary>
        private Rigidbody GetInteractiveRigidbody(Collider collider)
        {
            Rigidbody body = collider ? collider.attachedRigidbody : null;
            if (!body)
                return null;
            if (body.GetComponent<PhysicsMover>())
                return body;
            return InteractiveRigidbodyHandling && !body.isKinematic ? body : null;
        }

        private void SetAttachedRigidbody(Rigidbody body)
        {
            Vector3 bodyVelocity = Vector3.zero;
            if (body)
                bodyVelocity = body.TryGetComponent(out PhysicsMover mover) ? mover.GetVelocityAtPoint(transientPosition) : body.GetPointVelocity(transientPosition);

            if (PreserveAttachedRigidbodyMomentum)
                baseVelocity += AttachedRigidbodyVelocity - bodyVelocity;

            AttachedRigidbody = body;
            AttachedRigidbodyVelocity = bodyVelocity;
        }
        #endregion

        #region Collision queries
        private void UpdateCollidableLayers()
        {
            int layer = gameObject.layer;
            int mask = 0;
            for (int i = 0; i < 32; i++)
                if (!Physics.GetIgnoreLayerCollision(layer, i))
                    mask |= 1 << i;
            CollidableLayers = mask;
        }

        private bool IsColliderValidForCollisions(Collider collider)
        {
            if (!collider || collider == capsule)
                return false;
            return CharacterController == null || CharacterController.IsColliderValidForCollisions(collider);
        }

        private void GetCapsulePoints(Vector3 position, Quaternion rotation, out Vector3 bottom, out Vector3 top)
        {
            CapsuleCollider c = Capsule;
            Vector3 center = position + rotation * c.center;
            Vector3 axis = rotation * Vector3.up * Mathf.Max(c.height * 0.5f - c.radius, 0f);
            bottom = center - axis;
            top = center + axis;
        }

        private Vector3 FootPoint(Vector3 position, Quaternion rotation)
        {
            CapsuleCollider c = Capsule;
            return position + rotation * (c.center - Vector3.up * Mathf.Max(c.height * 0.5f, c.radius));
        }

        /// <summary>
        /// The nearest valid collider the capsule meets when swept from position along direction,
        /// leaving out surfaces it only slides along and colliders it already overlaps (those are
        /// pushed out of by ResolveOverlaps).
        /// </summary>
        private bool SweepClosest(Vector3 position, Quaternion rotation, Vector3 direction, float distance, out RaycastHit closest)
        {
            closest = default;
            GetCapsulePoints(position, rotation, out Vector3 bottom, out Vector3 top);
            int count = Physics.CapsuleCastNonAlloc(bottom, top, Capsule.radius, direction, hitsBuffer, distance, CollidableLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = hitsBuffer[i];
                if (!IsColliderValidForCollisions(hit.collider))
                    continue;
                if (Vector3.Dot(hit.normal, direction) >= -1e-4f)
                    continue;
                if (hit.distance <= 0f && Physics.ComputePenetration(capsule, position, rotation, hit.collider, hit.collider.transform.position, hit.collider.transform.rotation, out _, out _))
                    continue;
                closest = hit;
                return true;
            }
            return false;
        }

        private bool RaycastValid(Vector3 origin, Vector3 direction, float distance, out RaycastHit closest)
        {
            closest = default;
            int count = Physics.RaycastNonAlloc(origin, direction, hitsBuffer, distance, CollidableLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                if (!IsColliderValidForCollisions(hitsBuffer[i].collider))
                    continue;
                closest = hitsBuffer[i];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pushes the capsule out of the valid colliders it overlaps, to CollisionOffset from them.
        /// </summary>
        private void ResolveOverlaps()
        {
            CapsuleCollider c = Capsule;
            for (int iteration = 0; iteration < MaxDecollisionIterations; iteration++)
            {
                GetCapsulePoints(transientPosition, transientRotation, out Vector3 bottom, out Vector3 top);
                int count = Physics.OverlapCapsuleNonAlloc(bottom, top, c.radius, overlapsBuffer, CollidableLayers, QueryTriggerInteraction.Ignore);
                bool pushed = false;
                for (int i = 0; i < count; i++)
                {
                    Collider other = overlapsBuffer[i];
                    if (!IsColliderValidForCollisions(other))
                        continue;
                    if (Physics.ComputePenetration(c, transientPosition, transientRotation, other, other.transform.position, other.transform.rotation, out Vector3 direction, out float distance))
                    {
                        transientPosition += direction * (distance + CollisionOffset);
                        pushed = true;
                    }
                }
                if (!pushed)
                    break;
            }
        }
        #endregion
    }
}
