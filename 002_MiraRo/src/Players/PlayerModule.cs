/*
 * Base class for player components. Init stores the owning Player, runs OnInit and only then sets
 * Initialized, so OnInit can already use player but still sees Initialized as false. Every virtual
 * hook has an empty body, so a module overrides only the events it handles.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MiraRo.Players
{
    public abstract class PlayerModule : MonoBehaviour
    {
        [HideInInspector]
        public Player player;

        protected bool Initialized { get; private set; }

        public void Init(Player player)
        {
            this.player = player;
            this.OnInit();
            this.Initialized = true;
        }

        public virtual void OnInit() { }
        /// <summary>
        /// Modules can narrow the flags passed by reference; the interaction module ANDs in its
        /// target's hold flags.
        /// </summary>
        public virtual void GetMovementFlags(ref PlayerInteractionFlags flags) { }
        public virtual void OnPreMove(PlayerPreMoveEventArgs args) { }
        public virtual void OnApplyMovement(PlayerApplyMovementEventArgs movement) { }
        public virtual void OnPostMove(float delta) { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnCanJumpTest(PlayerCanJumpTestEventArgs args) { }
        public virtual void OnBeforeJump(PlayerJumpEventArgs args) { }
        public virtual void OnLeftGround(PlayerLeftGroundEventArgs args) { }
        public virtual void OnProcessGroundedState(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref PlayerGroundedStatus groundedStatus) { }
        public virtual void OnLand(PlayerLandEventArgs args) { }
        public virtual void OnCollision(PlayerCollisionEventArgs args) { }
        public virtual void OnTeleport(PlayerTeleportEventArgs args) { }
        public virtual void OnSceneTransfer(Scene lastScene, Scene newScene) { }
    }
}
