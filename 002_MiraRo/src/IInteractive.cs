using MiraRo;
using MiraRo.Players;
using UnityEngine;

/// <summary>
/// Describes an object that can be interacted with by the player's PlayerInteractionModule.
/// </summary>
public interface IInteractive : IInteractionBase
{
    /// <returns>Any player control flags that should be applied while the object is manipulated</returns>
    PlayerInteractionFlags HoldInteractionFlags { get; }
    
    /// <summary>
    ///   Called when the player is trying to interact with the object.
    /// </summary>
    void InteractStart(PlayerInteractEventArgs e) { }

    /// <summary>
    ///   Called when the player stops interacting with the object.
    /// </summary>
    void InteractEnd(Player player) { }

    /// <summary>
    /// Returns false when there is no hand pose; the outputs are then not meaningful.
    /// </summary>
    bool GetHandPlacement(out Vector3 position, out Quaternion rotation);
    string InteractionDescription { get; }
}
