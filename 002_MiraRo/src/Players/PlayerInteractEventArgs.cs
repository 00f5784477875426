/*
 * Event arguments for one interaction attempt: the interaction module and its player, the collider
 * and point hit, and the interaction type. Get takes an instance from PlayerEventArgsCache and
 * fills it through Initialize.
 */
using UnityEngine;

namespace MiraRo.Players
{
    public class PlayerInteractEventArgs : PlayerEventArgs
    {
        public Player player;
        public PlayerInteractionModule interactor;
        public Collider hitCollider;
        public Vector3 hitPosition;
        public InteractionType type;

        public PlayerInteractEventArgs Initialize (PlayerInteractionModule interactor, Collider collider, Vector3 position, InteractionType type)
        {
            player = interactor.player;
            this.interactor = interactor; 
            hitCollider = collider; 
            hitPosition = position;
            this.type = type;

            // Returns itself so the call can be chained.
            return this;
        }

        /// <summary>
        /// Resets every field to empty, with position zero and type None, so a cached instance
        /// carries nothing over.
        /// </summary>
        protected override void ResetValues ()
        {
            player = null;
            interactor = null;
            hitCollider = null;
            hitPosition = Vector3.zero;
            type = InteractionType.None;
        }

        public static PlayerInteractEventArgs Get (PlayerInteractionModule playerInteractionModule, Collider raycastHitCollider, Vector3 raycastHitPoint, InteractionType interactionType)
        {
            var args = PlayerEventArgsCache.Get<PlayerInteractEventArgs>();
            args.Initialize(playerInteractionModule, raycastHitCollider, raycastHitPoint, interactionType);
            return args;
        }
    }
}
