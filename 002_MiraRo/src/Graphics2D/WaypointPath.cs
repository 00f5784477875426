/*
 * Renders a path from the positions of this object's children, in child order, both onto the 2D
 * map compositor and as editor gizmos. Both routines draw a segment between each consecutive pair
 * of children, add a closing segment from last to first when closedTrack is set, then mark every
 * child point. The map version flattens positions to XZ and styles points by state; the gizmo
 * version works in 3D and labels each point with its index.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Paths are lines that connect a series of points (i.e. waypoints) together.
    /// </summary>
    public class WaypointPath : MapElement
    {
        public enum State
        {
            Inactive,
            Active,
            Highlighted
        }

        /// <summary>
        /// Only Active and Highlighted are passed on to the marker as flags; Inactive sends both as
        /// false.
        /// </summary>
        [SerializeField]
        private State state = State.Active;

        [SerializeField]
        private bool closedTrack = false;

        [SerializeField]
        private NullableColor customPathColor = new();

        [SerializeField]
        private NullableValue<ShapeType> customPointShape = new();

        [SerializeField]
        private NullableInt customPointSize = new(false, 8);

        // Graphics //

        public override void Draw(MapGraphicsCompositor compositor)
        {
            // Cache the current color.
            Color oldColor = compositor.Color;

            // Falls back to the active path style color when no custom color is set; the earlier
            // compositor color is saved above and restored at the end, so later elements are
            // unaffected.
            compositor.Color = customPathColor.GetOrFallback(compositor.renderSettings.activePathStyle.color);

            // Draw vector connected by each point.
            for (int i = 0; i < transform.childCount - 1; i++)
            {
                Vector3 point1 = transform.GetChild(i).position;
                Vector3 point2 = transform.GetChild(i + 1).position;
                compositor.Lines.Draw(point1.XZ(), point2.XZ());
            }

            // Connect last and first point together if closed track.
            if (closedTrack && transform.childCount > 1)
            {
                // With three children this adds segment 2→0 after 0→1 and 1→2; the count check
                // keeps a single point from being joined to itself.
                Vector3 point1 = transform.GetChild(transform.childCount - 1).position;
                Vector3 point2 = transform.GetChild(0).position;
                compositor.Lines.Draw(point1.XZ(), point2.XZ());
            }

            // Draw each point.
            for (int i = 0; i < transform.childCount; i++)
            {
                // This is null when no custom size is set.
                Size? singleSize = customPointSize.HasValue ? Size.Pixels(customPointSize.Value) : null;
                compositor.WaypointMarker
                    (
                        transform.GetChild(i).position.XZ(),
                        state == State.Active,
                        state == State.Highlighted,
                        customPointShape,
                        singleSize
                    );
            }

            // Restore color.
            compositor.Color = oldColor;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = customPathColor.GetOrFallback(Color.green);

            for (int i = 0; i < transform.childCount - 1; i++)
            {
                Vector3 point1 = transform.GetChild(i).position;
                Vector3 point2 = transform.GetChild(i + 1).position;
                Gizmos.DrawLine(point1, point2);
            }

            if (closedTrack && transform.childCount > 1)
            {
                Vector3 point1 = transform.GetChild(transform.childCount - 1).position;
                Vector3 point2 = transform.GetChild(0).position;
                Gizmos.DrawLine(point1, point2);
            }

            for (int i = 0; i < transform.childCount; i++)
            {
                // Draw index:
                ExtraGizmos.DrawText(transform.GetChild(i).position, i.ToString(), null, anchor: TextAnchor.MiddleCenter);
            }
        }
    }
}
