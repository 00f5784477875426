/*
 * Makes an object edible: any player interaction calls the player's stats module to eat with this
 * item's restore factor and then destroys the object.
 */
using MiraRo.Players;
using UnityEngine;

namespace MiraRo
{
    public class Food : MonoBehaviour, IInteractive
    {
        [SerializeField, Range(0, 2)] private float healthRestoreFactor = 1f;

        public InteractionType GetAvailableInteraction(CanInteractCheckEventArgs args) => InteractionType.Interact;
        public PlayerInteractionFlags HoldInteractionFlags => PlayerInteractionFlags.None;
        public string InteractionDescription => "Consume";

        public bool GetHandPlacement(out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero; rotation = Quaternion.identity;
            return false;
        }

        public void InteractStart(PlayerInteractEventArgs e)
        {
            // healthRestoreFactor is limited to 0 to 2 in the inspector and is passed to Eat as it
            // is.
            e.player.GetModule<PlayerStatsModule>().Eat(healthRestoreFactor);
            Destroy(gameObject);
        }
    }
}
