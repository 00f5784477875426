namespace MiraRo.Animation.Characters
{
    /// <summary>
    /// The outside sources that may take hold of a character's limbs. Whatever holds the player's
    /// hands (a control, a tool) sets itself as the hand target and clears it when it lets go;
    /// while it is null the hands are left to the animation.
    /// </summary>
    [System.Serializable]
    public class IKTargets
    {
        public IIKSource CurrentHandTarget { get; set; }
    }
}
