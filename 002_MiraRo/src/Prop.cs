using System;
using System.Collections.Generic;
using MiraRo.Players;
using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// The physical object of an item in the world. It lies loose with physics, is carried by a
    /// player, or sits placed in an ItemHolder. While held, the holder's interact input is offered
    /// to the IPropInteractions on the same object first.
    /// </summary>
    public class Prop : MonoBehaviour, IInteractive, IHover
    {
        /// <summary>
        /// One mesh renderer of the prop with the mesh filter beside it. The placement ghost draws
        /// the filter's mesh; the outline draws the renderer.
        /// </summary>
        [Serializable]
        public class PropRenderer
        {
            public MeshRenderer renderer;
            public MeshFilter meshFilter;
        }

        /// <summary>
        /// On a prefab this is the item the prop stands for. Spawn replaces it with the spawned
        /// item, so prefab values only reach props instantiated directly.
        /// </summary>
        [SerializeField]
        private Item item;

        [SerializeField]
        [Tooltip("Where the player's right hand grips the prop. Without it, the hand is not posed while holding.")]
        private Transform handPlacement;

        /// <summary>
        /// Collected on first use from the prop's children, so it also works on a prefab that
        /// never ran Awake. Not serialized, so a clone collects its own.
        /// </summary>
        [NonSerialized] private PropRenderer[] renderers;
        [NonSerialized] private Collider[] colliders;

        private float pickupTime;

        /// <summary>
        /// Every enabled prop, so an item can be traced back to where its prop is.
        /// </summary>
        private static readonly List<Prop> activeProps = new();

        public Item Item => item;

        /// <summary>
        /// The player module carrying this prop, or null when it is not held.
        /// </summary>
        public PlayerInteractionModule Holder { get; private set; }
        public bool IsHeld => Holder != null;

        /// <summary>
        /// Seconds since the current pick-up; 0 while not held.
        /// </summary>
        public float HoldTime => IsHeld ? Time.time - pickupTime : 0f;

        public IEnumerable<PropRenderer> Renderers => renderers ??= CollectRenderers();

        /// <summary>
        /// Bounds of the prop's meshes in its own local space, without its own scale. Callers
        /// multiply by localScale where they need the scaled size. Empty at the origin when the
        /// prop has no mesh.
        /// </summary>
        public Bounds Bounds
        {
            get
            {
                bool any = false;
                Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
                Matrix4x4 worldToProp = transform.worldToLocalMatrix;

                foreach (var r in Renderers)
                {
                    if (!r.meshFilter || !r.meshFilter.sharedMesh)
                        continue;

                    Matrix4x4 meshToProp = worldToProp * r.meshFilter.transform.localToWorldMatrix;
                    Bounds meshBounds = r.meshFilter.sharedMesh.bounds;
                    Vector3 min = meshBounds.min;
                    Vector3 max = meshBounds.max;

                    // All eight corners, so a rotated child mesh is fully enclosed.
                    for (int i = 0; i < 8; i++)
                    {
                        Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                        Vector3 point = meshToProp.MultiplyPoint3x4(corner);

                        if (any)
                        {
                            bounds.Encapsulate(point);
                        }
                        else
                        {
                            bounds = new Bounds(point, Vector3.zero);
                            any = true;
                        }
                    }
                }

                return bounds;
            }
        }

        public event Action PickedUp;
        public event Action Destroyed;

        bool IInteractionBase.enabled => enabled;
        Transform IInteractionBase.transform => transform;
        GameObject IInteractionBase.gameObject => gameObject;

        /// <summary>
        /// Picking a prop up is instant, so nothing of the player is locked while the key is held.
        /// </summary>
        public PlayerInteractionFlags HoldInteractionFlags => PlayerInteractionFlags.All;

        public string InteractionDescription
        {
            get
            {
                var holder = PlacedIn;
                return holder ? holder.InteractionDescription : "Pick Up";
            }
        }

        /// <summary>
        /// The holder this prop is placed in. A placed prop covers its slot, whose collider is off
        /// while it is full, so aiming at the prop reaches the holder through it.
        /// </summary>
        private ItemHolder PlacedIn
        {
            get
            {
                var holder = transform.parent ? transform.parent.GetComponentInParent<ItemHolder>() : null;
                return holder && holder.ContainsProp(this) ? holder : null;
            }
        }

        /// <summary>
        /// Instantiates the item's prop prefab and gives it the item. Without physics the prop's
        /// colliders are off and its body kinematic, for a prop that is picked up or placed at once.
        /// </summary>
        public static Prop Spawn(Item item, Vector3 position, Quaternion rotation, bool enablePhysics = true)
        {
            var prop = Instantiate(item.definition.PropPrefab, position, rotation).GetComponent<Prop>();
            prop.item = item;
            prop.SetCollidersActive(enablePhysics);
            return prop;
        }

        /// <summary>
        /// Finds the enabled prop that carries this item.
        /// </summary>
        public static bool TryFind(Item item, out Prop prop)
        {
            foreach (var p in activeProps)
            {
                if (p.item == item)
                {
                    prop = p;
                    return true;
                }
            }

            prop = null;
            return false;
        }

        public InteractionType GetAvailableInteraction(CanInteractCheckEventArgs args)
        {
            if (IsHeld)
                return InteractionType.None;

            var holder = PlacedIn;
            if (holder)
                return holder.GetAvailableInteraction(args);

            return args.interactor.itemHandling.HeldProp == null ? InteractionType.PickUp : InteractionType.None;
        }

        public void InteractStart(PlayerInteractEventArgs e)
        {
            var holder = PlacedIn;
            if (holder)
                holder.InteractStart(e);
            else if (e.type == InteractionType.PickUp)
                e.interactor.GrabItem(this);
        }

        public void BeginHover(PlayerInteractEventArgs e)
        {
            var holder = PlacedIn;
            if (holder)
                holder.BeginHover(e);
        }

        public void EndHover(Player player)
        {
            var holder = PlacedIn;
            if (holder)
                holder.EndHover(player);
        }

        /// <summary>
        /// The world pose of the grip while held. False without a hand placement, and the outputs
        /// are then not meaningful.
        /// </summary>
        public bool GetHandPlacement(out Vector3 position, out Quaternion rotation)
        {
            if (handPlacement)
            {
                position = handPlacement.position;
                rotation = handPlacement.rotation;
                return true;
            }

            position = Vector3.zero;
            rotation = Quaternion.identity;
            return false;
        }

        /// <summary>
        /// Takes the prop into the hold point: parented there, colliders off and body kinematic so
        /// it neither falls nor blocks the player's aim.
        /// </summary>
        public void Pickup(Transform holdParent, PlayerInteractionModule parent)
        {
            Holder = parent;
            pickupTime = Time.time;

            SetCollidersActive(false);
            transform.SetParent(holdParent, false);
            GetHoldPose(out var localPosition, out var localRotation);
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;

            PickedUp?.Invoke();
        }

        /// <summary>
        /// Lets go of the prop where it is. With physics it falls and collides again; without, it
        /// stays kinematic with its colliders off.
        /// </summary>
        public void Drop(bool enablePhysics)
        {
            var holder = Holder;
            Holder = null;

            transform.SetParent(null, true);
            if (enablePhysics)
                SetCollidersActive(true);

            OnDrop(holder);
        }

        protected virtual void OnDrop(PlayerInteractionModule holder)
        {
        }

        /// <summary>
        /// Called by a holder once the prop is parented to it: it collides again, so it can be
        /// aimed at, but its body is kinematic so it stays in place.
        /// </summary>
        public void OnPlaced()
        {
            SetCollidersActive(true);
            if (TryGetComponent(out Rigidbody body))
                body.isKinematic = true;
        }

        /// <summary>
        /// Turns the prop's physical presence on or off: every collider, and the body, which is
        /// kinematic while the colliders are off so it cannot fall through the world.
        /// </summary>
        public void SetCollidersActive(bool active)
        {
            colliders ??= GetComponentsInChildren<Collider>(true);
            foreach (var c in colliders)
            {
                if (c)
                    c.enabled = active;
            }

            if (TryGetComponent(out Rigidbody body))
                body.isKinematic = !active;
        }

        /// <summary>
        /// Submits the prop's renderers to the outline pass for this frame.
        /// </summary>
        public void RenderOutline()
        {
            foreach (var r in Renderers)
                OutlineRenderer.Render(r.renderer);
        }

        /// <summary>
        /// A held prop is let go first, so its holder's drop handling runs. Immediate destruction
        /// makes the prop count as gone within the same frame.
        /// </summary>
        public void DestroySelf(bool immediate = false)
        {
            if (IsHeld)
                Drop(false);

            if (immediate)
                DestroyImmediate(gameObject);
            else
                Destroy(gameObject);
        }

        /// <summary>
        /// Offers the interact press to the prop's IPropInteractions. True when one consumed it.
        /// </summary>
        public bool OnInteractInputPressed()
        {
            foreach (var interactions in GetComponents<IPropInteractions>())
            {
                if (interactions.enabled && interactions.OnPrimaryInputPressed())
                    return true;
            }

            return false;
        }

        public bool OnInteractInputReleased()
        {
            foreach (var interactions in GetComponents<IPropInteractions>())
            {
                if (interactions.enabled && interactions.OnPrimaryInputReleased())
                    return true;
            }

            return false;
        }

        protected virtual void OnEnable()
        {
            activeProps.Add(this);
        }

        protected virtual void OnDisable()
        {
            activeProps.Remove(this);
        }

        /// <summary>
        /// LateUpdate rather than Update, so subclasses keep Update for themselves. The item's zone
        /// effects follow wherever the prop is.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (item)
                item.Update();
        }

        protected virtual void OnDestroy()
        {
            Destroyed?.Invoke();
        }

        /// <summary>
        /// Front holds the prop upright with its bounds' centre on the hold point. Wielded puts the
        /// grip on the hold point, turned as the hand placement is; without one it is held as Front.
        /// </summary>
        private void GetHoldPose(out Vector3 localPosition, out Quaternion localRotation)
        {
            bool wielded = item && item.definition.advancedAttributes.holdOrientation == ItemDefinition.PropHoldOrientation.Wielded;

            if (wielded && handPlacement)
            {
                localRotation = Quaternion.Inverse(Quaternion.Inverse(transform.rotation) * handPlacement.rotation);
                localPosition = -(localRotation * Vector3.Scale(transform.localScale, transform.InverseTransformPoint(handPlacement.position)));
            }
            else
            {
                localRotation = Quaternion.identity;
                localPosition = -Vector3.Scale(transform.localScale, Bounds.center);
            }
        }

        private PropRenderer[] CollectRenderers()
        {
            var meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
            var result = new PropRenderer[meshRenderers.Length];
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                result[i] = new PropRenderer
                {
                    renderer = meshRenderers[i],
                    meshFilter = meshRenderers[i].GetComponent<MeshFilter>()
                };
            }

            return result;
        }
    }
}
