using UnityEngine;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Marks this object on the map (a vehicle, checkpoint or resource icon, a path point or a
    /// custom shape, with an optional label) while the component is enabled.
    /// </summary>
    public class MapMarker : MapElement
    {
        [SerializeField] private WaypointMarkerSettings marker = new();

        public override void Draw(MapGraphicsCompositor compositor)
        {
            marker.Draw(compositor, this);
        }
    }
}
