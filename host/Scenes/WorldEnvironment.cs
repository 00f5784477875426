using UnityEngine;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    public static class WorldEnvironment
    {
        public static void Build(Transform world, GameObject vehicle)
        {
        }
    }
}
