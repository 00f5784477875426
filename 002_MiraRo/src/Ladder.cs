/*
 * Moves a player between two local points on a ladder. An interaction teleports the player to the
 * top point if they stand below the midpoint height and to the bottom point otherwise, keeping
 * their facing. The interacting player is remembered until InteractEnd. While none is set, each
 * availability check draws outlines on the ladder's child renderers, which Awake gathers.
 */
using MiraRo.Players;
using UnityEngine;

namespace MiraRo
{
    public class Ladder : MonoBehaviour, IInteractive
    {
        [SerializeField] private Vector3 topPosition, bottomPosition;

        private Player interactingPlayer;
        private Renderer[] renderers;

        public InteractionType GetAvailableInteraction(CanInteractCheckEventArgs args)
        {
            // The outline is drawn only while no player is interacting.
            if (interactingPlayer == null)
            {
                RenderOutlines();
            }

            return InteractionType.Interact;
        }

        public virtual PlayerInteractionFlags HoldInteractionFlags => PlayerInteractionFlags.All;

        public void InteractEnd(Player player) => interactingPlayer = null;

        public bool GetHandPlacement(out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            return false;
        }

        public string InteractionDescription => "Climb";

        public void InteractStart(PlayerInteractEventArgs e)
        {
            interactingPlayer = e.player;

            if (e.type == InteractionType.Interact)
            {
                Vector3 playerPosition = interactingPlayer.transform.position;
                
                // The midpoint height is the ladder's world y plus the average of the two local y
                // values: for a ladder at y 10 with points at 0 and 4, it is 12.
                float center = this.transform.position.y + (this.bottomPosition.y + this.topPosition.y) / 2f;
                bool isClimbingUp = playerPosition.y < center;

                Vector3 destination = isClimbingUp ? topPosition : bottomPosition;
                // The stored points are local to the ladder and are converted to world space here.
                destination = this.transform.TransformPoint(destination);
                Vector3 direction = interactingPlayer.transform.rotation.eulerAngles;

                interactingPlayer.TeleportTo(destination, direction);
            }
        }

        protected void RenderOutlines() => OutlineRenderer.Render(renderers);

        protected virtual void Awake()
        {
            renderers = GetComponentsInChildren<Renderer>();
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            UnityEssentials.ExtraGizmos.DrawPoint(this.topPosition);
            UnityEssentials.ExtraGizmos.DrawPoint(this.bottomPosition);
        }
    }
}
