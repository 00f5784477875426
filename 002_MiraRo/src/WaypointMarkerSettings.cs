using System;
using UnityEngine;
using UnityEssentials;
using MiraRo.Graphics2D;

namespace MiraRo
{
    /// <summary>
    /// Serializable per-marker display settings, drawn onto a map through a MapGraphicsCompositor.
    /// The marker type picks either a shape from the render settings, one of three icon indices, or
    /// a custom shape. An optional label is written to the right of the marker, offset by the
    /// marker's drawn size. The compositor's color is restored after every draw.
    /// </summary>
    [Serializable]
    public class WaypointMarkerSettings
    {
        public MarkerType type;

        public NullableColor customColor = new NullableColor(false, Color.white);

        [ShowIf(nameof(type), MarkerType.CustomShape)][SerializeField]
        public ShapeType shapeType;

        [ShowIf(nameof(type), MarkerType.CustomShape)][SerializeField]
        public bool fill = false;

        /// <summary>
        /// Used only by the CustomShape type.
        /// </summary>
        [ShowIf(nameof(type), MarkerType.CustomShape)][SerializeField]
        public int polygonSides = 4;

        [ShowIf(nameof(type), MarkerType.CustomShape)][SerializeField]
        public Size size = Size.Pixels(8f);

        [SerializeField]
        public string label = "";
        public bool HasLabel => !string.IsNullOrEmpty(label);

        [ShowIf(nameof(HasLabel))][SerializeField]
        public float labelSize = 0.1f;

        public void Draw(MapGraphicsCompositor compositor, Component node)
        {
            // Draws nothing when the vehicle has no NavigationSystem module.
            if (Vehicle.Instance.GetModule<NavigationSystem>() == null)
            {
                // Do not draw waypoints if there's no NavigationSystem module.
                return;
            }
            var old = compositor.Color;
            try
            {
                var pos = node.transform.position.XZ();
                // Adds the map's yaw to the node's yaw, so icons turn with the map. Example: node
                // 30 and map 90 give 120.
                float rotation = node.transform.eulerAngles.y + compositor.Matrix.ExtractRotation().eulerAngles.y;
                Size usedSize = size;
                // The compositor's color on entry, used wherever customColor has no value.
                var defaultColor = old;
                switch (type)
                {
                    case MarkerType.PathPoint:
                        compositor.Color = customColor.Nullable ?? defaultColor;
                        compositor.Shapes.Draw(pos, 0, compositor.renderSettings.pathPointShape, compositor.renderSettings.pathPointFill, compositor.renderSettings.pathPointSize, compositor.renderSettings.pathPointPolygonSides);
                        usedSize = compositor.renderSettings.pathPointSize;
                        break;
                    case MarkerType.Vehicle:
                        // Icons receive the nullable color itself rather than the fallback.
                        // usedSize is set to half the icon size, which positions the label.
                        compositor.Icons.MapIcon(pos, rotation, 0, customColor.Nullable);
                        usedSize = Size.Pixels(compositor.renderSettings.iconSize / 2);
                        break;
                    case MarkerType.Checkpoint:
                        compositor.Icons.MapIcon(pos, rotation, 1, customColor.Nullable);
                        usedSize = Size.Pixels(compositor.renderSettings.iconSize / 2);
                        break;
                    case MarkerType.Resource:
                        compositor.Icons.MapIcon(pos, rotation, 2, customColor.Nullable);
                        usedSize = Size.Pixels(compositor.renderSettings.iconSize / 2);
                        break;
                    case MarkerType.CustomShape:
                        compositor.Color = customColor.Nullable ?? defaultColor;
                        compositor.Shapes.Draw(pos, 0, shapeType, fill, size, polygonSides);
                        usedSize = size;
                        break;
                }
                if (HasLabel)
                {
                    compositor.Color = customColor.Nullable ?? defaultColor;
                    // The label starts one normalized marker size plus 0.01 to the right, and is
                    // anchored middle-left.
                    compositor.TextMeshes.Write(label, pos, Vector2.one * labelSize, 0, Vector2.right * (usedSize.GetNormalized(compositor) + 0.01f), TextAnchor.MiddleLeft);
                }
            }
            finally
            {
                // Runs even if drawing throws, so later draws keep the caller's color.
                compositor.Color = old;
            }
        }
    }
}
