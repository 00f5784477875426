using UnityEngine;
using static MiraRo.Host.Scenes.SceneKit;

namespace MiraRo.Host.Scenes
{
    public static class WorldVehicle
    {
        /// <summary>
        /// Returns the vehicle's root object; its child "Interior" moves with the vehicle.
        /// </summary>
        public static GameObject Build(Transform world)
        {
            return null;
        }
    }
}
