/*
 * Defines the kinds of interaction and the interfaces an object implements to offer one, to be
 * hovered, or to be scrolled. IHover and IScrollable extend the base interface, so each must also
 * answer GetAvailableInteraction for a check.
 */
namespace MiraRo
{
    using MiraRo.Players;
    using UnityEngine;

    #region Interfaces
    public enum InteractionType
    {
        None = 0,
        Drop = 1,
        Throw = 2,
        Place = 3,
        Insert = 4,
        PickUp = 5,
        Take = 6,
        Press = 7,
        Scroll = 8,
        PropagateSlot = 10,
        PropagateProp = 11,
        PropagateScreen = 12,
        Interact = 15,
        Hover = 20,
        Test = 100
    }
    public interface IInteractionBase
    {
        /// <summary>
        /// enabled, transform and gameObject match members Unity components already have, so a
        /// MonoBehaviour meets these without extra code.
        /// </summary>
        bool enabled { get; }
        Transform transform { get; }
        GameObject gameObject { get; }
        InteractionType GetAvailableInteraction(CanInteractCheckEventArgs args);
    }
    public interface IHover : IInteractionBase
    {
        void BeginHover(PlayerInteractEventArgs e);
        void EndHover(Player player);
    }
    public interface IScrollable : IInteractionBase
    {
        void ScrollUp(Player player);
        void ScrollDown(Player player);
    }
    #endregion
}
