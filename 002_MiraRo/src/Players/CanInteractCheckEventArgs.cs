/*
 * Event arguments for an interaction check, taken from PlayerEventArgsCache and filled with the
 * interaction module and its player.
 */
namespace MiraRo.Players
{
    public class CanInteractCheckEventArgs : PlayerEventArgs
    {
        public Player player;
        public PlayerInteractionModule interactor;

        void Initialize(PlayerInteractionModule interactor)
        {
            player = interactor.player;
            this.interactor = interactor;
        }

        /// <summary>
        /// Clears both references so a reused instance keeps no previous player or module.
        /// </summary>
        protected override void ResetValues()
        {
            player = null;
            interactor = null;
        }

        public static CanInteractCheckEventArgs Get(PlayerInteractionModule playerInteractionModule)
        {
            var args = PlayerEventArgsCache.Get<CanInteractCheckEventArgs>();
            args.Initialize(playerInteractionModule);
            return args;
        }
    }
}
