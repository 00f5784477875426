using UnityEngine;

namespace MiraRo.Host.Scenes
{
    /// <summary>
    /// Scene 1: the world, as the game's scene file would hold it.
    /// </summary>
    public static class WorldScene
    {
        public const string Name = "World";

        public static void Build()
        {
            new GameObject(Name);
        }
    }
}
