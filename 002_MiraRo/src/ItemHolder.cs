/*
 * Shared base for scene objects that hold item props. It stores the designer settings for what may
 * be placed (item restrictions, allowed player actions, physics contacts), how a placed prop is
 * positioned (offsets, grounded alignment) and how the prop animates in. Subclasses supply the
 * actual storage through PlaceProp and ContainsProp, and they also supply the interaction
 * callbacks. Each LateUpdate checks the local player's distance and held prop, draws a placement
 * ghost, and draws an outline while hovered, through virtual hooks. Physics contacts go through
 * TryGetProp and TryPlaceRigidbodyProp into PlaceProp, and PlacePropAnimate eases a parented prop
 * to the pose that AlignTransformWithSlot computes.
 */
using System;
using MiraRo.Players;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEssentials;
using UnityEssentials.Collections;

namespace MiraRo
{
    /// <summary>
    /// Base class for holding items.
    /// </summary>
    public abstract class ItemHolder : MonoBehaviour, IInteractive, IHover
    {
        /// <summary>
        /// Designer-set filter on what a holder accepts; at most one of its three limits is in
        /// effect, chosen by RestrictionLevel.
        /// </summary>
        [Serializable]
        public class Restrictions
        {
            /// <summary>
            /// Each limit is hidden in the inspector while another limit is the active one, so only
            /// the active limit, or all three when none is set, can be edited.
            /// </summary>
            [HideIf(nameof(RestrictionLevel), 2, 3)]
            public NullableEnum<ItemCategory> limitCategory;
          
            [HideIf(nameof(RestrictionLevel), 1, 3)]
            public NullableEnum<ItemType> limitType;

            [HideIf(nameof(RestrictionLevel), 1, 2)]
            public ItemDefinition limitItem;

            /// <summary>
            /// Level 1 to 3 is the first of category, type and item whose bool conversion is true,
            /// checked in that order; 0 means no limit. With both a category and an item set, only
            /// the category counts.
            /// </summary>
            private int RestrictionLevel =>
                (bool)limitCategory ? 1 :
                (bool)limitType ? 2 :
                limitItem ? 3 :
                0;

            public bool IsAllowed(ItemDefinition item)
            {
                // A null definition passes every restriction.
                if (item == null) return true;

                return RestrictionLevel switch
                {
                    1 => item.Category == limitCategory.Value,
                    2 => item.type == limitType.Value,
                    3 => item == limitItem,
                    _ => true
                };
            }
        }

        /// <summary>
        /// Flags for what a player may do here; the default allows both placing and removing.
        /// </summary>
        [SerializeField]
        [EnumButtonGroup]
        protected ValidInteractions validPlayerInteractions = ValidInteractions.Place | ValidInteractions.Remove;

        [Expand(true)]
        public Restrictions itemRestrictions = new();

        [SerializeField]
        [FormerlySerializedAs("placeOnGround")]
        [Tooltip("If true, the position of this item slot will act like a ground plane, placing items on top of it with their bounding boxes aligned to the ground.")]
        protected bool groundedPlacement = true;

        [SerializeField]
        protected Vector3 positionOffset = Vector3.zero;

        [SerializeField]
        protected Vector3 rotationOffset = Vector3.zero;

        /// <summary>
        /// Selects whether trigger contacts, collision contacts, both or neither let a loose prop
        /// place itself here.
        /// </summary>
        [SerializeField]
        [EnumButtonGroup]
        protected PropInteractions rigidbodyPropInteraction;

        [SerializeField]
        [Tooltip("If true, the collider used for player interaction and/or collision triggers will not be disabled when a prop is placed.")]
        protected bool keepSlotCollider = false;

        [SerializeField]
        [Tooltip("If true, the rigidbody of the placed prop will be destroyed, if it has one. Useful for items that should not be picked up again.")]
        protected bool deleteRigidbodyOnPlace = false;

        [SerializeField]
        [Tooltip("If true, the slot will be filled by the prop definde.")]
        protected bool initializeWithProp;

        [SerializeField, ShowIf(nameof(initializeWithProp), true)]
        protected ItemDefinition initializedItem;

        [SerializeField, ShowIf(nameof(initializeWithProp), true)]
        protected Item.PropertyCollection initializedItemProperties;

        [Header("Ghost Item")]
        [SerializeField]
        protected bool showGhostOnHover = true;

        [SerializeField]
        protected bool showProximityGhost = true;

        [SerializeField]
        protected NullableFloat proximityGhostDistanceOverride = new(false, 2);

        [Header("Gizmos")]
        [SerializeField]
        protected GizmoColor gizmoColor = GizmoColor.Primary;

        [SerializeField, Min(0.01f)]
        protected float gizmoScale = 1.0f;

        [SerializeField]
        protected ItemDefinition gizmoItem;

        [Header("Placement Animation")]
        [SerializeField]
        protected float animationDuration = 0.25f;

        /// <summary>
        /// Offset length for GlobalDown, SlotLocalDown and Custom without a start position; for
        /// Custom with a start position it is used as a lerp fraction instead.
        /// </summary>
        [SerializeField]
        protected float animationDistance = 0.1f;
        [SerializeField]
        protected PlacementAnimationType slotAnimationType;

        private IInteractive interactiveImplementation;
        /// <summary>
        /// Collider on this same object, cached in OnEnable; subclasses toggle it, and it can be
        /// null.
        /// </summary>
        protected Collider collider;
        protected bool isHovering;
        /// <summary>
        /// Time.time before which trigger contacts are ignored; 0 means no cooldown.
        /// </summary>
        protected float rigidbodyPickupLimitTime = 0;
        /// <summary>
        /// Handle of the last started placement coroutine.
        /// </summary>
        protected UnityEngine.Coroutine propAnimate;

        /// <summary>
        /// The explicit interface members forward to the MonoBehaviour's own enabled flag,
        /// transform and game object.
        /// </summary>
        bool IInteractionBase.enabled => enabled;
        Transform IInteractionBase.transform => transform;
        GameObject IInteractionBase.gameObject => gameObject;

        public enum PlacementAnimationType { None = -1, GlobalDown, SlotLocalDown, FromPlayer, FromProp, Custom = 5 }
        public enum GizmoColor { None, Primary, Secondary, Tertiary }

        [Flags]
        public enum ValidInteractions { Place = 1, Remove = 2 }
        [Flags]
        public enum PropInteractions { Trigger = 1, Collision = 2 }

        public abstract InteractionType GetAvailableInteraction(CanInteractCheckEventArgs args);
        public abstract void InteractStart(PlayerInteractEventArgs e);
        public abstract void InteractEnd(Player player);
        public abstract void BeginHover(PlayerInteractEventArgs e);
        public abstract void EndHover(Player player);

        public abstract void PlaceProp(Prop prop, PlacementAnimationType animationType = PlacementAnimationType.GlobalDown);
        public abstract bool ContainsProp(Prop p);

        /// <summary>
        /// Always reports no hand placement: the outputs are zero and identity, and the result is
        /// false.
        /// </summary>
        public bool GetHandPlacement(out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            return false;
        }

        public virtual string InteractionDescription => "Pick Up / Place";

        protected virtual void OnEnable()
        {
            // Re-read on every enable; GetComponent returns null when the object has no collider.
            collider = GetComponent<Collider>();
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void LateUpdate()
        {
            // Distance is checked first, so the player's held prop is only looked up when the
            // player is near.
            if (CheckProximityForGhost())
            {
                var heldProp = Player.LocalInstance.GetModule<PlayerInteractionModule>().HeldProp;
                // The ghost shows only for a held prop this slot would accept, if the hover or
                // proximity setting for the current state allows it. Hover changes how it is drawn.
                if (heldProp && AcceptsItem(heldProp.Item) && (isHovering ? showGhostOnHover : showProximityGhost)) // Is a held item present and can it be placed in this slot?
                {
                    RenderGhost(heldProp, isHovering);
                }
            }

            // The outline is drawn each frame while hovered, whether or not a ghost was drawn.
            if (isHovering)
            {
                RenderOutline();
            }
        }

        protected virtual void RenderGhost(Prop p, bool hover) { }
        protected virtual void RenderOutline() { }

        /// <summary>
        /// Debug-category items are refused before the restriction check; a null restriction object
        /// is treated as allowing everything.
        /// </summary>
        public virtual bool AcceptsItem(Item item)
        {
            if (item.definition.Category == ItemCategory.Debug)
                return false;

            return itemRestrictions?.IsAllowed(item.definition) ?? true;
        }

        public PlayerInteractionFlags HoldInteractionFlags => PlayerInteractionFlags.All;
        /// <summary>
        /// Coroutine that moves an already parented prop from a start offset to localEndLocation in
        /// the holder's local space over animationDuration seconds. The rotation snaps at once and
        /// only position is animated; the loop ends early once the holder no longer contains the
        /// prop.
        /// </summary>
        protected System.Collections.IEnumerator PlacePropAnimate(Prop prop, Location localEndLocation, PlacementAnimationType animationType = PlacementAnimationType.GlobalDown, Vector3? startPosCustom = null, Vector3? playerHeadPosition = null)
        {
            var doAnimate = true;
            var duration = animationDuration;
            var endPos = localEndLocation.position;
            prop.transform.localRotation = localEndLocation.rotation;
            var startPos = endPos;

            // FromPlayer has no case, so its start equals endPos and the prop stays still for the
            // duration before the final snap.
            switch (animationType)
            {
                case PlacementAnimationType.GlobalDown:
                    // World up is turned into a local direction, so the prop falls straight down
                    // in world space even if the slot is tilted.
                    startPos = endPos + transform.InverseTransformDirection(Vector3.up) * animationDistance;
                    break;
                case PlacementAnimationType.SlotLocalDown:
                    // The slot's own up axis is used, so on a tilted slot the prop drops along the
                    // tilt.
                    startPos = endPos + Vector3.up * animationDistance;
                    break;
                case PlacementAnimationType.Custom:
                    if (startPosCustom != null)
                    {
                        // animationDistance is the lerp fraction here: with the default 0.1 the
                        // prop starts 10% of the way from startPosCustom toward endPos.
                        startPos = Vector3.Lerp(startPosCustom.Value, endPos, animationDistance);
                    }
                    else
                    {
                        startPos = endPos + transform.InverseTransformDirection(Vector3.up) * animationDistance;
                    }

                    break;
                case PlacementAnimationType.FromProp:
                    // FromProp starts where the prop is, in the slot's local space (the prop is
                    // already parented to the slot).
                    startPos = prop.transform.localPosition;
                    break;
                case PlacementAnimationType.None:
                    doAnimate = false;
                    break;
            }

            // The timer is normalized so it reaches 1 after duration seconds; the default 0.25 s
            // adds 4 per second of deltaTime.
            var timeInverted = 1 / duration;
            var animationTimer = 0f;
            var evaluationValue = 0f;
            Vector3 currentPosition = startPos;
            // The condition is tested before the timer advances, so the last step can overshoot 1;
            // the snap after the loop fixes the end position.
            while (animationTimer <= 1 && ContainsProp(prop) && doAnimate)
            {
                animationTimer += Time.deltaTime * timeInverted;
                // Sine ease-out: a timer of 0.5 gives sin(π/4) ≈ 0.71, so most of the travel
                // happens early.
                evaluationValue = Mathf.Sin(animationTimer * Mathf.PI / 2);
                currentPosition = Vector3.Lerp(startPos, endPos, evaluationValue);

                prop.transform.localPosition = currentPosition;
                yield return null;
            }

            // Skipped when the prop was taken away during the animation, so a removed prop is not
            // pulled back.
            if (ContainsProp(prop))
                prop.transform.localPosition = endPos;
            yield return 0;
        }

        /// <summary>
        /// Returns the prop's target pose in the holder's local space: the configured offsets, plus
        /// a lift along local up when placement is grounded. Example: a bounds min.y of -0.5 with a
        /// local scale y of 2 raises the prop by 1.
        /// </summary>
        protected virtual Location AlignTransformWithSlot(Transform prop, Bounds propBounds)
        {
            var location = new Location(positionOffset, Quaternion.Euler(rotationOffset));

            if (groundedPlacement)
            {
                // Basically this seems to work by projecting the min extents of the bounds along the slot's up vector.
                Vector3 translatedGroundProjection = Vector3.up * (-propBounds.min.y * prop.localScale.y);

                location.position += translatedGroundProjection;
            }

            return location;
        }

        protected virtual void OnTriggerEnter(Collider other)
        {
            // Unity still sends physics messages to disabled components, so disabled holders have
            // to return here themselves.
            if (!enabled)
                return;
            // Cooldown after an ejection, so a prop that was just pushed out does not drop
            // straight back in.
            if (Time.time < rigidbodyPickupLimitTime)
                return;

            if (rigidbodyPropInteraction.HasFlag(PropInteractions.Trigger) && TryGetProp(other, out var p))
            {
                TryPlaceRigidbodyProp(p);
            }
        }

        protected virtual void OnCollisionEnter(Collision collision)
        {
            if (!enabled)
                return;

            if (rigidbodyPropInteraction.HasFlag(PropInteractions.Collision) && TryGetProp(collision.collider, out var p))
            {
                TryPlaceRigidbodyProp(p);
            }
        }

        /// <summary>
        /// Searches the collider's object and its parents, so a hit on any child collider of a prop
        /// finds the prop.
        /// </summary>
        protected bool TryGetProp(Collider other, out Prop prop)
        {
            prop = other.GetComponentInParent<Prop>();
            return prop != null;
        }

        /// <summary>
        /// Places a loose prop through PlaceProp with the default GlobalDown animation. Returns
        /// false when the prop is held, is already here, or placing is not allowed.
        /// </summary>
        protected virtual bool TryPlaceRigidbodyProp(Prop p)
        {
            // Ignore props that are currently held.
            if (p.Holder != null)
                return false;

            if (!ContainsProp(p) && validPlayerInteractions.HasFlag(ValidInteractions.Place))
            {
                PlaceProp(p);
                Debug.Log("Placing item from rigidbody interaction");
                return true;
            }

            return false;
        }

        private bool CheckProximityForGhost()
        {
            // Compares squared lengths to avoid a square root. Example: with a distance of 2 the
            // limit is 4, so a player 1.5 away (2.25) sees the ghost.
            var distSqr = (Player.LocalInstance.transform.position - transform.position).sqrMagnitude;
            var dist = proximityGhostDistanceOverride.GetOrFallback(ItemRegistry.DefaultProximityGhostDistance);
            return distSqr < dist * dist;
        }


        protected virtual void OnDrawGizmos()
        {
            if (gizmoColor == GizmoColor.None)
                return;

            // Drawing in local space makes every shape at Vector3.zero follow the holder's
            // position, rotation and scale.
            Gizmos.matrix = transform.localToWorldMatrix;

            // Magenta remains only for color values the switch does not list.
            var colorBase = Color.magenta;

            switch (gizmoColor)
            {
                case GizmoColor.Primary:
                    colorBase = Color.cyan;
                    break;
                case GizmoColor.Secondary:
                    colorBase = Colors.orange;
                    break;
                case GizmoColor.Tertiary:
                    colorBase = Colors.purple;
                    break;
            }

            Gizmos.color = colorBase.WithAlpha(.5f);

            // Single Point for Positional Gizmo
            if (groundedPlacement)
            {
                // Grounded holders get a circle and a cross lying in the local ground plane; other
                // holders get a single point.
                ExtraGizmos.DrawWireCircle(Vector3.zero, Vector3.up, .15f * gizmoScale);
                Gizmos.DrawLine(Vector3.left * 0.25f * gizmoScale, Vector3.right * 0.25f * gizmoScale);
                Gizmos.DrawLine(Vector3.forward * 0.25f * gizmoScale, Vector3.back * 0.25f * gizmoScale);
            }
            else
            {
                ExtraGizmos.DrawPoint(Vector3.zero, 0.25f * gizmoScale, false);
            }
        }
    }
}
