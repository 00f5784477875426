/*
 * Holder for at most one prop, stored in Prop. Player interaction chooses between placing the held
 * prop and picking up the stored one. Placing reparents the prop, can strip its rigidbody, and
 * animates it into the aligned pose, while EjectProp and DestroyPlacedProp empty the slot. Every
 * change of Prop toggles the slot collider and raises ContentChanged, and Start can fill the slot
 * from a configured definition.
 */
using System;
using MiraRo.Players;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class ItemSlot : ItemHolder
    {
        /// <summary>
        /// Raised with the previous prop and the new prop on every assignment to Prop, including an
        /// assignment of the same prop again.
        /// </summary>
        public event Action<Prop, Prop> ContentChanged;
        /// <summary>
        /// When true, a prop placed by a player or by a trigger is destroyed right away, and no
        /// placement animation starts.
        /// </summary>
        [SerializeField]
        private bool deleteWhenPlacing = false;

        public bool HasProp => Prop != null;

        private Prop prop;
        public Prop Prop
        {
            get => prop;
            set
            {
                var previousProp = prop;
                prop = value;
                // The collider is switched off while the slot is full, unless keepSlotCollider is
                // set; an empty slot turns it back on.
                if (collider && !keepSlotCollider)
                    collider.enabled = Prop == null;

                ContentChanged?.Invoke(previousProp, Prop);
            }
        }
        public Item Item => Prop ? Prop.Item : null;
        public ItemDefinition ItemDefinition => Item?.definition;

        public override bool ContainsProp(Prop p)
        {
            return Prop == p;
        }

        public override bool AcceptsItem(Item item)
        {
            if (item.definition.Category == ItemCategory.Debug)
                return false;

            return itemRestrictions?.IsAllowed(item.definition) ?? true;
        }

        /// <summary>
        /// Place needs an empty slot, a held prop, the Place flag and an accepted item. PickUp
        /// needs a full slot, empty hands and the Remove flag. Anything else gives None.
        /// </summary>
        public override InteractionType GetAvailableInteraction(CanInteractCheckEventArgs args)
        {
            if (!HasProp && (args.interactor.itemHandling.HeldProp != null) && validPlayerInteractions.HasFlag(ValidInteractions.Place) && AcceptsItem(args.interactor.itemHandling.HeldProp.Item))
                return InteractionType.Place;
            else if (HasProp && args.interactor.itemHandling.HeldProp == null && validPlayerInteractions.HasFlag(ValidInteractions.Remove))
                return InteractionType.PickUp;
            else
                return InteractionType.None;
        }

        public override void InteractStart(PlayerInteractEventArgs e)
        {
            if (e.type == InteractionType.Place && AcceptsItem(e.interactor.itemHandling.HeldProp.Item))
            {
                var p = e.interactor.itemHandling.HeldProp;

                e.interactor.DropHeldItem();
                PlaceProp(p);
                if (deleteWhenPlacing)
                {
                    DestroyPlacedProp();
                }
            }
            else if (e.type == InteractionType.PickUp)
            {
                // When rigidbodies are stripped on placement, a prop can only be picked up if it
                // still has one; otherwise pickup is always allowed.
                if (!deleteRigidbodyOnPlace || Prop.TryGetComponent<Rigidbody>(out var r))
                {
                    e.interactor.itemHandling.SetHeldItem(Prop);

                    if (Prop == null)
                        Debug.LogError("WHYYY");

                    // Remove hover before removing ghost.
                    EndHover(e.player);
                    // Clearing Prop last turns the slot collider back on and raises ContentChanged
                    // while the prop is already in the player's hands.
                    Prop = null;
                }
            }
        }

        /// <summary>
        /// Replaces the base handler instead of calling it, so a trigger places the prop only once
        /// and can then destroy it when deleteWhenPlacing is set.
        /// </summary>
        protected override void OnTriggerEnter(Collider other)
        {
            if (!enabled)
                return;
            if (Time.time < rigidbodyPickupLimitTime)
                return;
            if (rigidbodyPropInteraction.HasFlag(PropInteractions.Trigger) && TryGetProp(other, out var p) && TryPlaceRigidbodyProp(p))
            {
                if (deleteWhenPlacing)
                    DestroyPlacedProp();
            }
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame; clearing Prop now empties the slot
        /// straight away.
        /// </summary>
        private void DestroyPlacedProp()
        {
            Destroy(prop.gameObject);
            Prop = null;
        }

        public override void InteractEnd(Player player) { }
        public override void BeginHover(PlayerInteractEventArgs e)
        {
            isHovering = true;
        }
        public override void EndHover(Player player)
        {
            isHovering = false;
        }

        /// <summary>
        /// Nothing is drawn over an occupied slot. The matrix combines the slot's world transform
        /// with the same local pose that PlaceProp targets, so the ghost shows where the prop would
        /// end up.
        /// </summary>
        protected override void RenderGhost(Prop p, bool hover)
        {
            if (HasProp)
                return;

            var matrix = transform.localToWorldMatrix * AlignTransformWithSlot(p.transform, p.Bounds).ToMatrix();

            p.Item.definition.RenderGhost(matrix, hover);
        }
        protected override void RenderOutline()
        {
            if (prop)
                prop.RenderOutline();
        }

        /// <summary>
        /// Replaces any current prop by destroying it, then stores and parents the new one.
        /// Parenting through transform.parent keeps the world pose, so FromProp animates from where
        /// the prop was. A previous animation coroutine ends on its own once ContainsProp no longer
        /// matches its prop.
        /// </summary>
        public override void PlaceProp(Prop prop, PlacementAnimationType animationType = PlacementAnimationType.GlobalDown)
        {
            if (Prop)
                Destroy(Prop.gameObject);

            Prop = prop;

            if (prop)
            {
                prop.transform.parent = transform;

                if (deleteRigidbodyOnPlace && prop.TryGetComponent<Rigidbody>(out Rigidbody r))
                {
                    Destroy(r);
                }

                prop.transform.parent = transform;

                var propLocalTarget = AlignTransformWithSlot(prop.transform, prop.Bounds);

                prop.OnPlaced();

                if (!deleteWhenPlacing)
                    propAnimate = StartCoroutine(PlacePropAnimate(prop, propLocalTarget, animationType));
            }
        }

        /// <summary>
        /// Fills the slot from item data. Any current prop is destroyed, and a null item leaves the
        /// slot empty; otherwise a new prop is spawned at the slot's pose and placed with the
        /// default animation.
        /// </summary>
        public void PlaceItem(Item item)
        {
            if (Prop != null)
                Prop.DestroySelf();

            if (item == null)
                Prop = null;

            if (item != null)
            {
                var p = Prop.Spawn(item, transform.position, transform.rotation);

                PlaceProp(p);
            }
        }

        /// <summary>
        /// Releases the prop where it is: its colliders come back on and it is unparented at its
        /// current world pose. The slot then starts a one-second trigger cooldown so it does not
        /// catch the prop again at once.
        /// </summary>
        public void EjectProp()
        {
            if (prop)
            {
                prop.SetCollidersActive(true);
                prop.transform.parent = null;
                Prop = null;
                rigidbodyPickupLimitTime = Time.time + 1f;
            }
        }

        /// <summary>
        /// Runs only when a definition is set. The prefab must carry a Prop component, and the
        /// serialized properties are applied before the prop is placed.
        /// </summary>
        protected override void Start()
        {
            if (initializeWithProp && initializedItem != null)
            {
                var p = Instantiate(initializedItem.PropPrefab, transform.position, transform.rotation).GetComponent<Prop>();
                p.Item.properties.Apply(initializedItemProperties);
                PlaceProp(p);
            }
        }

        /// <summary>
        /// Checks None itself, so neither the base marker nor the item preview is drawn. With a
        /// gizmoItem, its prefab's bounds give an aligned preview at a quarter of the alpha (0.5
        /// becomes 0.125). Without one, cones mark the up direction, and non-grounded slots also
        /// mark forward.
        /// </summary>
        protected override void OnDrawGizmos()
        {
            if (gizmoColor == GizmoColor.None)
                return;

            base.OnDrawGizmos();

            // Ghost Item Gizmo
            if (gizmoItem)
            {
                // Make it slightly Transparent
                Gizmos.color = Gizmos.color.MultiplyAlpha(.25f);

                Prop p = gizmoItem.PropPrefab ? gizmoItem.PropPrefab.GetComponent<Prop>() : null;
                if (p)
                {
                    var matrix = AlignTransformWithSlot(p.transform, p.Bounds).ToMatrix();
                    gizmoItem.DrawPrefabGizmo(matrix);
                }
            }
            else
            {
                if (groundedPlacement)
                {
                    ExtraGizmos.DrawWireCone(Vector3.zero, AxisDirection.Y, .15f * gizmoScale, .15f * gizmoScale);

                    var tempColor = Gizmos.color;
                    // The solid cones are drawn with a clear color, and the previous color is
                    // restored afterwards.
                    Gizmos.color = Color.clear;
                    ExtraGizmos.DrawCone(Vector3.zero, AxisDirection.Y, .15f * gizmoScale, .15f * gizmoScale);
                    Gizmos.color = tempColor;
                }
                else
                {
                    // Display main direction
                    ExtraGizmos.DrawPoint(Vector3.zero, 0.25f * gizmoScale, false);
                    ExtraGizmos.DrawWireCone(Vector3.zero, AxisDirection.Y, .15f * gizmoScale, .15f * gizmoScale);

                    ExtraGizmos.DrawWireCone(Vector3.zero, AxisDirection.Z, .15f * gizmoScale, .15f * gizmoScale);


                    var tempColor = Gizmos.color;
                    Gizmos.color = Color.clear;
                    ExtraGizmos.DrawCone(Vector3.zero, AxisDirection.Y, .15f * gizmoScale, .15f * gizmoScale);
                    ExtraGizmos.DrawCone(Vector3.zero, AxisDirection.Z, .15f * gizmoScale, .15f * gizmoScale);
                    Gizmos.color = tempColor;
                }
            }
        }
    }
}
