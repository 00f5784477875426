using System.Collections.Generic;
using MiraRo.Graphics2D;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    /// <summary>
    /// A place that needs precise manoeuvring, such as a docking bay. While a vehicle is within
    /// the trigger radius and heads along the trigger's forward direction, the map zooms to
    /// MapRange and shows the target area and its approach line.
    /// </summary>
    public class PrecisionModeTrigger : MonoBehaviour
    {
        private static readonly List<PrecisionModeTrigger> instances = new();

        /// <summary>
        /// Enabled triggers in the order they were enabled.
        /// </summary>
        public static IEnumerable<PrecisionModeTrigger> Instances => instances;

        [SerializeField, Suffix("m")] private float triggerRadius = 30f;
        [SerializeField, Range(0f, 180f)] private float maxHeadingDeviation = 45f;
        [SerializeField, Suffix("m")] private float mapRange = 25f;
        /// <summary>
        /// Width (x) and length (y) of the target area, centred on this transform and aligned with
        /// its forward direction.
        /// </summary>
        [SerializeField] private Vector2 targetSize = new(6f, 10f);

        public float MapRange => mapRange;

        private void OnEnable()
        {
            instances.Add(this);
        }

        private void OnDisable()
        {
            instances.Remove(this);
        }

        /// <summary>
        /// True when the position is within the trigger radius on the ground plane and the
        /// direction is at most maxHeadingDeviation degrees off the trigger's forward direction.
        /// </summary>
        public bool Matches(Vector3 position, Vector3 forward)
        {
            if (WorldPos.Distance(position, transform.position) > triggerRadius)
                return false;
            return Vector2.Angle(forward.XZ(), transform.forward.XZ()) <= maxHeadingDeviation;
        }

        /// <summary>
        /// Draws the target area as a rectangle and the approach line through it, in world space
        /// with the compositor's current colour.
        /// </summary>
        public void DrawMapGraphics(MapGraphicsCompositor compositor)
        {
            Vector2 center = transform.position.XZ();
            Vector2 forward = transform.forward.XZ().normalized;
            Vector2 right = new(forward.y, -forward.x);
            Vector2 halfWidth = right * (targetSize.x * 0.5f);
            Vector2 halfLength = forward * (targetSize.y * 0.5f);

            compositor.Lines.Draw(center - halfWidth - halfLength, center + halfWidth - halfLength);
            compositor.Lines.Draw(center + halfWidth - halfLength, center + halfWidth + halfLength);
            compositor.Lines.Draw(center + halfWidth + halfLength, center - halfWidth + halfLength);
            compositor.Lines.Draw(center - halfWidth + halfLength, center - halfWidth - halfLength);

            compositor.Lines.Draw(center - forward * triggerRadius, center + forward * triggerRadius, DashStyle.Dashed);
        }
    }
}
