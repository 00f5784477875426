using UnityEngine;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    public static class WorldItems
    {
        public static void Build(Transform world, GameObject vehicle)
        {
        }
    }
}
