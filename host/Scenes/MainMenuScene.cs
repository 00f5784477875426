using UnityEngine;

namespace MiraRo.Host.Scenes
{
    /// <summary>
    /// Scene 0: the main menu, as the game's scene file would hold it.
    /// </summary>
    public static class MainMenuScene
    {
        public const string Name = "MainMenu";

        public static void Build()
        {
            new GameObject(Name);
        }
    }
}
