/*
 * Finds what the player is aiming at, handles hovering and interacting with it, and manages the
 * prop held in the right hand. HandleInteractions runs from OnPostMove: it raycasts from the aim
 * transform and caches the nearest usable target, its hit and its interaction type.
 * ExecuteInteraction runs from OnUpdate and acts on that cache. It switches hover, starts or ends
 * interactions, and passes on interact, scroll, drop and throw input. LateUpdate then poses the
 * hold point and the hand IK. The held prop gets first say over interact press and release, and a
 * consumed flag keeps drop and throw from firing on the same frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEssentials;

namespace MiraRo.Players
{
    [AddComponentMenu("Players/Player Modules/Player Interaction")]
    public class PlayerInteractionModule : PlayerModule
    {
        // ******************************
        // Fields & Properties
        // ******************************
        #region Fields & Properties

        public bool allowInteraction = true;

        public RaycastSettings interactionSettings = new();
        public ItemHandling itemHandling = new();
        public HandIK handIK = new();

        /// <summary>
        /// Uses the non-short-circuit &amp;, so all three conditions are evaluated on every read.
        /// Interaction needs the module switch, the player's Interact flag and a modifier that
        /// falls back to allowed when it has no value.
        /// </summary>
        public bool CanInteract =>
            allowInteraction &
            player.InteractionFlags.Check(PlayerInteractionFlags.Interact) &
            player.FinalModifier.canInteract.GetOrFallback(true);

        [ShowInInspector(editableAtRuntime = false)]
        public IInteractionBase AvailableTarget { get; private set; }

        [ShowInInspector(editableAtRuntime = false)]
        public IInteractive CurrentInteractingTarget { get; private set; }

        /// <summary>
        /// Hit point in the target's local space, stored when an interaction starts, so the
        /// break-distance check follows the target as it moves.
        /// </summary>
        [ShowInInspector(editableAtRuntime = false)]
        private Vector3 LocalInteractionHitPoint { get; set; }

        [SerializeField]
        private PropertyView debug;

        public Prop HeldProp => itemHandling.HeldProp;
        public Ray InteractionRay => new(player.AimDirectionTransform.position, player.AimDirectionTransform.forward);
        /// <summary>
        /// World point of the last hit examined by GetClosestAvailableTarget; it is left as it was
        /// on frames where the ray hits nothing.
        /// </summary>
        public Vector3? InteractionRaycastHit { get; private set; }
        public event Action<IInteractionBase> AvailableTargetChanged;
        public event Action<IInteractive> Interacted;
        public event Action<int> SelectedInventorySlotChanged;

        /// <summary>
        /// HandleInteractions writes these three fields and the next ExecuteInteraction reads them,
        /// which links the two halves of the frame.
        /// </summary>
        private RaycastHit availableInteractionRaycastHit;
        /// <summary>
        /// Fixed buffer for RaycastNonAlloc, reused by every cast, so at most eight hits are seen
        /// per cast.
        /// </summary>
        private RaycastHit[] raycastHits = new RaycastHit[8];
        private InteractionType availableInteractionType;
        private IInteractionBase availableInteractionTarget;

        #region Input Handling

        /// <summary>
        /// Set when the held prop or a new interaction takes the interact input, which then blocks
        /// the drop and throw inputs for the rest of ExecuteInteraction.
        /// </summary>
        private bool actionConsumedThisFrame;

        /// <summary>
        /// Only the press is gated by CanInteract; the release is not, so an interaction can still
        /// end after interaction has been disabled.
        /// </summary>
        private bool InteractPerformedNow => player.InputComponent.InteractInput.performedThisFrame && CanInteract;
        private bool InteractReleasedNow => player.InputComponent.InteractInput.releasedThisFrame;

        #endregion
        #region UI

        private InputHintSet interactInputHints;

        #endregion

        #endregion
        // ******************************
        // Player Module Implementation
        // ******************************
        #region Player Module Implementation

        public override void OnInit()
        {
            // ItemHandling.Init records the hold parent's rest pose, which ItemHandling.Update
            // restores, so it has to run before that Update is used.
            itemHandling.Init(this);
            // A single hint; its text is replaced with the target's own description while an
            // IInteractive target is available.
            interactInputHints = new InputHintSet("interactions",
                new InputHint()
                {
                    action = player.InputComponent.InputActions.interact,
                    text = "Interact"
                }
            );
        }

        public override void GetMovementFlags(ref PlayerInteractionFlags flags)
        {
            if (CurrentInteractingTarget != null)
            {
                var interactable = CurrentInteractingTarget;
                if (interactable != null)
                {
                    // During an interaction the player's flags are ANDed with the target's, so any
                    // flag the target leaves out is cleared.
                    flags &= interactable.HoldInteractionFlags;
                }
            }
        }

        #endregion
        // ******************************
        // Monobehaviour Messages
        // ******************************
        #region Monobehaviour Messages

        public override void OnUpdate()
        {
            // Acts on the target cached by the last HandleInteractions instead of raycasting here.
            ExecuteInteraction(availableInteractionTarget, availableInteractionRaycastHit, availableInteractionType);
        }

        public override void OnPostMove(float delta)
        {
            HandleInteractions();
        }

        private void LateUpdate()
        {
            // Runs before HandleHandIK, so the hold parent is already posed when hand placements
            // are read.
            itemHandling.Update();
            HandleHandIK();
        }

        #endregion
        #region 

        private void HandleInteractions()
        {
            // The cast to UnityEngine.Object uses Unity's null check, which is false for a
            // destroyed object, so a destroyed target falls to the else branch.
            if (CurrentInteractingTarget != null && (CurrentInteractingTarget as UnityEngine.Object))
            {
                var targetWorldPoint = CurrentInteractingTarget.transform.TransformPoint(LocalInteractionHitPoint);
                var distance = Vector3.Distance(player.Camera.transform.position, targetWorldPoint);
                // Break distance is measured from the camera to the stored hit point. With range
                // 1, extension 0.5 and holdExtraRange 0.5 it is (1 + 0.5) × 1.5 = 2.25, more than
                // the longest reach (1.5) that can start an interaction.
                var breakDistance = (interactionSettings.range + interactionSettings.rangeDownwardsExtenstion) * (1 + interactionSettings.holdExtraRange);
                if (distance > breakDistance)
                {
                    EndInteraction(CurrentInteractingTarget);
                }
            }
            else if (CurrentInteractingTarget != null)
            {
                // A target destroyed during the interaction (eaten food) is let go without its end
                // call, which it can no longer take.
                CurrentInteractingTarget = null;
                // The right-hand rig stays on while a prop is held.
                if (HeldProp == null)
                    handIK.SetRigWeight(HandIK.Target.RightHand, 0);
            }

            // The query is lazy over the shared hit buffer, so it is used up below before any
            // later cast overwrites it.
            IEnumerable<RaycastHit> interactionOptions = GetInteractionOptions(interactionSettings.debugHits);

            // Keeping the previous target lets the hint set be shown or hidden only when the
            // target changes.
            var previousAvailableTarget = availableInteractionTarget;
            availableInteractionTarget = GetClosestAvailableTarget(interactionOptions, out availableInteractionRaycastHit, out availableInteractionType);

            if (availableInteractionTarget is IInteractive interactive)
            {
                // The hint is copied out, edited and stored back, which updates the array even if
                // InputHint is a value type. This repeats every frame, so a description that
                // changes shows at once.
                InputHint hint = interactInputHints.hints[0];
                hint.text = interactive.InteractionDescription;
                interactInputHints.hints[0] = hint;
            }

            if (availableInteractionTarget != previousAvailableTarget)
            {
                if (availableInteractionTarget != null)
                {
                    // Skipped when no UserInterface instance exists.
                    UserInterface.Instance?.Hints.Show(interactInputHints);
                }
                else
                {
                    UserInterface.Instance?.Hints.Hide(interactInputHints);
                }
            }
        }

        void HandleHandIK()
        {
            if (!handIK.Enabled)
                return;

            // An ongoing interaction takes precedence. If its target gives no placement, the held
            // prop is not asked either, and the IK target keeps its last pose.
            if (CurrentInteractingTarget != null)
            {
                if
                (
                    CurrentInteractingTarget.GetHandPlacement(out Vector3 position, out Quaternion rotation)
                )
                {
                    handIK.UpdateHandPosition(HandIK.Target.RightHand, position, rotation);
                    return;
                }
            }
            else if (HeldProp != null)
            {
                if (HeldProp.GetHandPlacement(out Vector3 position, out Quaternion rotation))
                {
                    handIK.UpdateHandPosition(HandIK.Target.RightHand, position, rotation);
                }
            }
        }

        #endregion

        public override void OnPreMove(PlayerPreMoveEventArgs args) { }

        #region

        IEnumerable<RaycastHit> GetInteractionOptions(bool debug)
        {
            Ray ray = InteractionRay;

            // The ray grows longer as the aim tilts down. Mathf.Lerp clamps -direction.y to 0..1,
            // so looking level or up adds nothing. With range 1 and extension 0.5, a ray pointing
            // 30° down (y = -0.5) reaches 1.25.
            float distance = interactionSettings.range + Mathf.Lerp(0, interactionSettings.rangeDownwardsExtenstion, -ray.direction.y);

            // Hits come back unordered and are sorted below; any hits past the eight buffer slots
            // are lost.
            var hitCount = Physics.RaycastNonAlloc(ray,
                raycastHits, distance, interactionSettings.layerMask,
                interactionSettings.queryTriggers);

            if (debug)
            {
                // The debug draw and log always show buffer slot zero.
                DebugUtility.DrawRaycast(ray, raycastHits[0], distance, 0.05f, Color.cyan, 1f);
                Debug.Log("Hit: " + (raycastHits[0].collider ? raycastHits[0].collider.name : "(null)"));
            }

            // Take keeps only this cast's hits, so stale entries left in the buffer by earlier
            // casts are ignored.
            return raycastHits.Take(hitCount).Where(hit => hit.collider).OrderBy(hit => hit.distance);
        }

        /// <summary>
        /// Looks for T on obj and its ancestors, checking at most maxDepth transforms counting obj
        /// itself; with 4 it reaches the great-grandparent. Returns null when it passes the root or
        /// runs out of depth, and at once when maxDepth is zero or less.
        /// </summary>
        T GetComponentInParentLimited<T>(Transform obj, int maxDepth)
            where T : class
        {
            while (maxDepth > 0)
            {
                if (obj.TryGetComponent(out T interactionComponent))
                {
                    return interactionComponent;
                }
                else if (obj.parent == false)
                {
                    return null;
                }
                else
                {
                    obj = obj.parent;
                }

                --maxDepth;
            }

            return null;
        }

        /// <summary>
        /// Walks the hits nearest first and returns the first object that offers an interaction
        /// other than None. An object that offers None is skipped and the farther hits are tried.
        /// </summary>
        private IInteractionBase GetClosestAvailableTarget(IEnumerable<RaycastHit> hits, out RaycastHit availableTargetHit, out InteractionType interactionType)
        {
            foreach (var hit in hits)
            {
                // Updated for each hit examined, so it ends on the returned hit or on the farthest
                // hit checked.
                InteractionRaycastHit = hit.collider ? hit.point : null;

                IInteractionBase interaction = null;

                if (hit.collider.TryGetComponent(out IInteractionBase hoverable))
                {
                    interaction = hoverable;
                }
                else
                {
                    // The parent walk starts at the collider's own transform, so that object is
                    // checked again before its ancestors, up to three of them.
                    interaction = GetComponentInParentLimited<IInteractionBase>(hit.collider.transform, 4);
                }

                if (interaction != null)
                {
                    var interactionData = CanInteractCheckEventArgs.Get(this);
                    interactionType = interaction.GetAvailableInteraction(interactionData);

                    if (interactionType == InteractionType.None)
                    {
                        continue;
                    }

                    availableTargetHit = hit;
                    return interaction;
                }
                else if (interactionSettings.xRay)
                {
                    continue;
                }
                else
                {
                    interactionType = InteractionType.None;
                    availableTargetHit = default;
                    return null;
                }
            }

            availableTargetHit = default;
            interactionType = InteractionType.None;
            return null;
        }

        private void ExecuteInteraction(IInteractionBase target, RaycastHit raycastHit, InteractionType interactionType)
        {
            // The old target's hover is ended before the event fires and before the new target's
            // hover begins, so listeners already see the new target.
            if (target != AvailableTarget)
            {
                (AvailableTarget as IHover)?.EndHover(player);
                AvailableTarget = target;
                AvailableTargetChanged?.Invoke(AvailableTarget);
                if (AvailableTarget is IHover hover)
                {
                    var data = PlayerEventArgsCache.Get<PlayerInteractEventArgs>()
                        .Initialize(this, raycastHit.collider, raycastHit.point, InteractionType.Hover);
                    hover.BeginHover(data);
                }
            }

            // Equals(null) catches a target that Unity has destroyed while a C# reference still
            // points to it.
            bool hasTarget = target != null && !target.Equals(null);
            actionConsumedThisFrame = false;

            if (hasTarget && InteractPerformedNow)
            {
                // The held prop gets the press first, and an interaction starts only if the prop
                // declines. StartInteraction then marks the input consumed, so the prop is offered
                // the press at most once per frame.
                if (target is IInteractive interactive)
                {
                    if (HeldProp && HeldProp.OnInteractInputPressed())
                    {
                        actionConsumedThisFrame = true;
                    }
                    else
                    {
                        StartInteraction(interactive, raycastHit, interactionType);
                    }
                }
            }

            // Covers a press with no interactive target, so the held prop can still use it.
            if (!actionConsumedThisFrame && InteractPerformedNow && HeldProp && HeldProp.OnInteractInputPressed())
            {
                actionConsumedThisFrame = true;
            }

            // During an interaction the prop may take the release and keep the interaction going;
            // otherwise the release ends it.
            if (InteractReleasedNow && CurrentInteractingTarget != null)
            {
                if (HeldProp && HeldProp.OnInteractInputReleased())
                {
                    actionConsumedThisFrame = true;
                }
                else
                {
                    EndInteraction(CurrentInteractingTarget);
                }
            }
            // With no interaction going on, the held prop alone is offered the release, once.
            else if (InteractReleasedNow && HeldProp && HeldProp.OnInteractInputReleased())
            {
                actionConsumedThisFrame = true;
            }

            // Scrolling is passed to the available target whether or not the action was consumed.
            if (player.InputComponent.ScrollUpInput.performedThisFrame)
            {
                ScrollUp();
            }

            if (player.InputComponent.ScrollDownInput.performedThisFrame)
            {
                ScrollDown();
            }

            // At most one item action runs per frame, in this order: drop, throw press, throw
            // release, throw hold. On the press frame the hold step is never reached.
            if (!actionConsumedThisFrame)
            {
                if (player.InputComponent.DropItemInput.performedThisFrame)
                {
                    DropHeldItem();
                    return;
                }

                if (player.InputComponent.ThrowItemInput.performedThisFrame)
                {
                    itemHandling.OnThrowPressed();
                    return;
                }

                if (player.InputComponent.ThrowItemInput.releasedThisFrame)
                {
                    itemHandling.OnThrowRelease();
                    return;
                }

                if (player.InputComponent.ThrowItemInput.pressed)
                {
                    itemHandling.OnThrowHold();
                    return;
                }
            }
        }

        private void StartInteraction(IInteractive target, RaycastHit raycastHit, InteractionType interactionType)
        {
            CurrentInteractingTarget = target;
            // Stored in the target's local space for the break-distance check in
            // HandleInteractions.
            LocalInteractionHitPoint = target.transform.InverseTransformPoint(raycastHit.point);

            var interactData = PlayerInteractEventArgs.Get(this, raycastHit.collider, raycastHit.point, interactionType);
            target.InteractStart(interactData);
            // Poses the right hand for the interaction; EndInteraction turns the rig off again
            // unless a prop is held.
            handIK.SetRigWeight(HandIK.Target.RightHand, 1);
            actionConsumedThisFrame = true;
            Interacted?.Invoke(target);
        }

        private void EndInteraction(IInteractive interactive)
        {
            // The target is cleared before InteractEnd is called, so the module no longer reports
            // it while it handles its end.
            CurrentInteractingTarget = null;
            interactive.InteractEnd(player);

            if (HeldProp == null)
                handIK.SetRigWeight(HandIK.Target.RightHand, 0);
        }

        /// <summary>
        /// Does nothing unless the available target implements IScrollable.
        /// </summary>
        public void ScrollUp()
        {
            (AvailableTarget as IScrollable)?.ScrollUp(player);
        }

        public void ScrollDown()
        {
            (AvailableTarget as IScrollable)?.ScrollDown(player);
        }

        #endregion
        // ******************************
        // Item Handling
        // ******************************
        #region Item Handling

        public void GrabItem(Prop prop)
        {
            // SetHeldItem drops any prop already held before taking the new one.
            itemHandling.SetHeldItem(prop);
            Audio.PlayOneShot("event:/Shots/PLPropGrab");
        }

        public Prop DropHeldItem()
        {
            // Returns the prop that was held, or null; the rig reset and the sound happen in both
            // cases.
            var prop = itemHandling.HeldProp;
            itemHandling.SetHeldItem(null);
            handIK.SetRigWeight(HandIK.Target.RightHand, 0);
            Audio.PlayOneShot("event:/Shots/PLPropDrop");
            return prop;
        }

        public Prop ThrowHeldItem(float? forceFactor = null)
        {
            // The reference is taken before the throw clears HeldProp, so the caller gets the
            // thrown prop.
            var prop = itemHandling.HeldProp;
            itemHandling.ThrowHeldItem(forceFactor);
            return prop;
        }

        public void SpawnItemInHand(Item item, bool destroyCurrentItem = false)
        {
            // The current prop is destroyed or dropped first, so only the spawned prop ends up in
            // hand.
            if (HeldProp)
            {
                if (destroyCurrentItem)
                {
                    HeldProp.DestroySelf(true);
                }
                else
                {
                    DropHeldItem();
                }
            }

            // The new prop is spawned and then handed to SetHeldItem, which passes it the hold
            // parent.
            var prop = Prop.Spawn(item, new Vector3(0, -100, 0), Quaternion.identity, false);
            itemHandling.SetHeldItem(prop);
        }

        public void SpawnItemInHand(ItemDefinition itemDef, bool destroyCurrentItem = false)
        {
            SpawnItemInHand(new Item(itemDef), destroyCurrentItem);
        }

        public void DestroyHeldItem()
        {
            if (itemHandling.HeldProp)
            {
                itemHandling.HeldProp.DestroySelf(true);
                itemHandling.SetHeldItem(null);
            }
            else
            {
                UnityEngine.Debug.LogWarning("No held item to destroy");
            }
        }

        #endregion

        private void OnGUI()
        {
            if (interactionSettings.debugHits)
            {
                // Debug crosshair: a 2-pixel square at the screen centre, green while a target is
                // available, with the target's ToString text beside it.
                GUI.color = AvailableTarget != null ? Color.green : Color.white;
                GUI.DrawTexture(new Rect(Screen.width / 2 - 1, Screen.height / 2 - 1, 2, 2), Texture2D.whiteTexture);

                if (AvailableTarget != null)
                {
                    GUI.Label(new Rect(Screen.width / 2 + 10, Screen.height / 2 - 10, 200, 20), AvailableTarget.ToString());
                }
            }
        }

        #region Nested

        #region RaycastSettings

        /// <summary>
        /// Raycast tuning used both for the reach of the cast and for the break distance of an
        /// ongoing interaction.
        /// </summary>
        [Serializable]
        public class RaycastSettings
        {
            public QueryTriggerInteraction queryTriggers;
            public bool xRay;

            [Tooltip("Log raycast hit information to the console.")]
            public bool debugHits;

            public float range = 1;

            [Tooltip("Gradually increase the ray's length when looking down to help interact with ground objects.")]
            public float rangeDownwardsExtenstion = 0.5f;

            /// <summary>
            /// Fraction added on top of the full reach (range plus the whole downward extension) to
            /// get the break distance; 0.5 makes it 1.5 times that reach.
            /// </summary>
            [ProgressBar(0, 1, decimals = 0)]
            public float holdExtraRange = 0.5f;

            public LayerMask layerMask = Physics.DefaultRaycastLayers;
        }

        #endregion
        #region ItemHandling

        [Serializable]
        public class ItemHandling
        {
            [Header("Carrying Settings")]
            [SerializeField] private Transform holdParent;

            [Header("Throw Settings")]
            [SerializeField] private FloatRange throwForce = new(5f, 15f);
            [SerializeField] private float throwChargeBackPull = 0.5f;
            [SerializeField, Min(0.1f)] private float throwChargeDuration = 0.5f;

            public Prop HeldProp { get; private set; }

            /// <summary>
            /// Rest pose of holdParent captured in Init; Update restores it every frame and only
            /// adds the charge pull-back.
            /// </summary>
            private Vector3 normalHoldPosition;
            private Vector3 normalHoldRotation;

            /// <summary>
            /// Null when no throw is charging; from 0 to 1 while the throw button is held.
            /// </summary>
            [SerializeField]
            private float? throwForceFactor;

            private PlayerInteractionModule parent;

            public void Init(PlayerInteractionModule parent)
            {
                this.parent = parent;

                normalHoldPosition = holdParent.localPosition;
                normalHoldRotation = holdParent.localEulerAngles;
            }

            public void Update()
            {
                var position = normalHoldPosition;
                var rotation = normalHoldRotation;

                if (throwForceFactor.HasValue)
                {
                    // The pull-back eases with the charge. At half charge SmoothStep gives 0.5, so
                    // with throwChargeBackPull 0.5 the hold point moves 0.25 back along local z.
                    position.z -= Mathf.SmoothStep(0, 1, Mathf.Clamp01(throwForceFactor.Value)) * throwChargeBackPull;
                }

                holdParent.localPosition = position;
                holdParent.localEulerAngles = rotation;
            }

            /// <summary>
            /// Drops the current prop before replacing it; passing null just empties the hand.
            /// </summary>
            public void SetHeldItem(Prop prop)
            {
                if (HeldProp)
                {
                    HeldProp.Drop(true);
                }

                HeldProp = prop;

                if (HeldProp)
                {
                    HeldProp.Pickup(holdParent, parent);
                }
            }

            public void ThrowHeldItem(float? customForceFactor = null)
            {
                if (!HeldProp)
                    return;

                var thrownItem = HeldProp;
                // The hand is emptied before the force is applied.
                SetHeldItem(null);
                parent.handIK.SetRigWeight(HandIK.Target.RightHand, 0);

                if (thrownItem.TryGetComponent(out Rigidbody rigidbody))
                {
                    // A custom factor wins; without one the charge is used, and with no charge the
                    // factor is 0. The factor is passed unclamped to throwForce. VelocityChange
                    // adds the result directly as velocity, ignoring the body's mass.
                    float forceFactor = customForceFactor ?? throwForceFactor.GetValueOrDefault();
                    rigidbody.AddForce(parent.player.Camera.transform.forward * throwForce.LerpUnclamped(forceFactor), ForceMode.VelocityChange);
                }

                Audio.PlayOneShot("event:/Shots/PLPropDrop");
            }

            public void OnThrowPressed()
            {
                // Starting at 0 instead of null marks a charge in progress, which OnThrowHold and
                // OnThrowRelease both require.
                throwForceFactor = 0;
            }

            public void OnThrowHold()
            {
                if (throwForceFactor.HasValue)
                {
                    // Rises by 1/throwChargeDuration per second and stops at 1, so with the
                    // default 0.5 s the charge is full after half a second. The Min(0.1) attribute
                    // keeps the divisor above zero in the inspector.
                    throwForceFactor = Mathf.MoveTowards(throwForceFactor.Value, 1, Time.deltaTime / throwChargeDuration);
                }
            }

            public void OnThrowRelease()
            {
                // ThrowHeldItem reads the charge, so it must run before the factor is reset.
                if (throwForceFactor.HasValue)
                {
                    ThrowHeldItem();
                }

                throwForceFactor = null;
            }
        }

        #endregion
        #region Inventory

        /// <summary>
        /// Three item slots with a selected index; selecting a slot puts that slot's item in hand,
        /// or empties the hand when the slot is empty.
        /// </summary>
        [Serializable]
        public class Inventory
        {
            [SerializeField] private bool drawDebugGUI = true;

            public bool cKeyOpensItemMenu = true;

            public int SelectedIndex => selectedIndex;

            private int selectedIndex;
            private Item[] slots = new Item[3];
            private PlayerInteractionModule parent;

            public void Init(PlayerInteractionModule parent)
            {
                this.parent = parent;
            }

            public void SelectPrevious()
            {
                // Wraps around, so going back from slot 0 selects the last slot.
                int previous = selectedIndex - 1;

                if (previous < 0)
                {
                    previous = slots.Length - 1;
                }

                Select(previous);
            }

            public void SelectNext()
            {
                int next = selectedIndex + 1;

                if (next >= slots.Length)
                {
                    next = 0;
                }

                Select(next);
            }

            public void Select(int i)
            {
                if (i < 0 || i >= slots.Length)
                {
                    Debug.LogWarning("Inventory slot index is out of range: " + i, parent);
                    return;
                }

                // Reselecting the current slot does nothing, and that includes slot 0 at start,
                // since selectedIndex begins at 0.
                if (i == selectedIndex)
                    return;

                selectedIndex = i;
                var heldItem = slots[selectedIndex];

                if (heldItem)
                {
                    // Passing true destroys the prop in hand instead of dropping it.
                    parent.SpawnItemInHand(heldItem, true);
                }
                else
                {
                    if (parent.HeldProp)
                    {
                        parent.DestroyHeldItem();
                    }
                }

                parent.SelectedInventorySlotChanged?.Invoke(selectedIndex);
            }

            public void DrawDebugGUI()
            {
                if (!drawDebugGUI)
                    return;

                StringBuilder sb = new();
                sb.AppendLine("Inventory");
                sb.AppendLine();

                for (int i = 0; i < slots.Length; i++)
                {
                    if (i == selectedIndex)
                    {
                        // The selected slot is marked with a pointer; the other slots are indented
                        // to line up with it.
                        sb.Append("> ");
                    }
                    else
                    {
                        sb.Append("   ");
                    }

                    string text = slots[i] != null && !slots[i].IsNull ? slots[i]?.definition.DisplayName : "";
                    sb.AppendLine($"{i + 1}: {text}");
                }

                if (parent.HeldProp)
                {
                    var heldItem = parent.HeldProp.Item;
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.AppendLine(heldItem.definition.DisplayName);

                    if (heldItem.HasProperties)
                    {
                        foreach (var property in heldItem.properties.Enumerate())
                            sb.AppendLine(property.Key + ": " + property.Value?.ToString());
                    }
                    else
                    {
                        sb.AppendLine("(No properties)");
                    }
                }

                UnityEngine.GUI.Label(new Rect(20, 20, 200, 500), sb.ToString());
            }

            /// <summary>
            /// Writes the item of the new prop in hand into the selected slot, or clears the slot
            /// when the hand is empty.
            /// </summary>
            public void SyncHandItem(Prop previous, Prop current)
            {
                slots[selectedIndex] = current ? current.Item : null;
            }
        }

        #endregion
        #region HandIK

        /// <summary>
        /// Sets arm rig weights and hand IK targets for each side; each call does nothing while the
        /// feature is disabled or the needed reference is unassigned.
        /// </summary>
        [Serializable]
        public class HandIK : ToggleableFeature
        {
            public Transform handIKTargetR, handIKTargetL;
            public Rig armRigR, armRigL;

            public enum Target
            {
                LeftHand,
                RightHand
            }

            public void SetRigWeight(Target t, float weight)
            {
                if (!Enabled)
                    return;

                // A weight of 1 makes the arm follow its IK target and 0 releases it.
                var rig = t == Target.LeftHand ? armRigL : armRigR;
                if (!rig)
                    return;

                rig.weight = weight;
            }

            public void UpdateHandPosition(Target t, Vector3 targetPosition, Quaternion targetRotation)
            {
                if (!Enabled)
                    return;

                var handIK = t == Target.LeftHand ? handIKTargetL : handIKTargetR;
                if (!handIK)
                    return;

                handIK.position = targetPosition;
                handIK.rotation = targetRotation;
            }
        }

        #endregion

        #endregion
    }
}
