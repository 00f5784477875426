/*
 * Builds a map view out of seven stacked layers and exposes map-specific drawing helpers for
 * waypoints and paths. Map parameters (map data, translation, rotation, size, range, contour
 * spacing) live here as public fields that the terrain and icon layers read when they render, and
 * Clear resets them. Render publishes the screen/world and map/world matrices as global shader
 * matrices before handing off to the base Render. Path helpers pick a colour and dash style from
 * renderSettings, store the colour on the compositor, then draw through the Shapes, Icons or Lines
 * layer.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// A configurable renderer for world-map style graphics composition.
    /// </summary>
    public class MapGraphicsCompositor : Compositor
    {
        public MapData mapData;
        public float contourSpacing = 1;
        public Vector2 mapTranslation = Vector2.zero;
        public float mapRotation = 0;
        public float mapSize = 1.0f;
        public float range;
        public Matrix4x4 screenToWorldMatrix; // for pixel icons
        public Matrix4x4 mapToWorldMatrix; // for terrain rendering
        public WorldMapRenderSettings renderSettings;

        public TerrainMapLayer TerrainLayer { get; }
        public WeatherMapLayer WeatherLayer { get; }
        public ShapesLayer Shapes { get; }
        public LinesLayer Lines { get; }
        public IconsLayer Icons { get; }
        public TextMeshLayer TextMeshes { get; }
        public TextGridLayer TextGrid { get; }

        public System.Collections.Generic.List<PathNode> ActiveNodePath = new();

        // Constructor wires up default layers
        public MapGraphicsCompositor() : base()
        {
            // Declaration order equals render order
            TerrainLayer = RegisterLayer(new TerrainMapLayer(this));
            WeatherLayer = RegisterLayer(new WeatherMapLayer(this));
            Shapes = RegisterLayer(new ShapesLayer(this));
            Lines = RegisterLayer(new LinesLayer(this));
            Icons = RegisterLayer(new IconsLayer(this));
            TextMeshes = RegisterLayer(new TextMeshLayer(this));
            TextGrid = RegisterLayer(new TextGridLayer(this));
        }

        /// <summary>
        /// Leaves renderSettings and both matrices untouched; only the map view parameters return
        /// to their defaults, with range set to 1.
        /// </summary>
        public override void Clear(int referenceResolution)
        {
            base.Clear(referenceResolution);
            mapData = null;
            contourSpacing = 1f;
            mapTranslation = Vector2.zero;
            mapRotation = 0;
            mapSize = 1.0f;
            range = 1.0f;
        }

        public override void Render(CommandBuffer commandBuffer, RenderTexture renderTexture, WorldMapRenderSettings renderSettings, bool useGraphicsFence = false)
        {
            // Each matrix is published alongside its inverse, and all four are set before
            // base.Render so they are in place when the layers draw.
            Shader.SetGlobalMatrix("_ScreenToWorldMatrix", screenToWorldMatrix);
            Shader.SetGlobalMatrix("_WorldToScreenMatrix", screenToWorldMatrix.inverse);
            Shader.SetGlobalMatrix("_MapToWorldMatrix", mapToWorldMatrix);
            Shader.SetGlobalMatrix("_WorldToMapMatrix", mapToWorldMatrix.inverse);
            base.Render(commandBuffer, renderTexture, renderSettings, useGraphicsFence);
        }

        public void WaypointMarker(Vector2 position, bool isActive, bool isHighlighted, ShapeType? customShapeType = null, Size? customSize = null, int? customPolyCountOrIconIndex = null)
        {
            GetPathParameters(isActive, isHighlighted, out var pathColor, out var dashStyle);
            // Stored on the compositor because Shapes.Draw reads Compositor.Color; the icon branch
            // passes the colour directly instead.
            Color = pathColor;

            Size size = customSize ?? renderSettings.pathPointSize;
            // customPolyCountOrIconIndex is an icon index in this branch and a polygon side count
            // in the other, falling back to 0 or the configured side count.
            if (customShapeType == ShapeType.Icon)
            {
                Icons.Draw(position, 0, customPolyCountOrIconIndex ?? 0, pathColor);
            }
            else
            {
                // Drawn as an unfilled outline with the default solid dash over the full -180 to
                // 180 degree arc.
                Shapes.Draw(
                    position,
                    0,
                    customShapeType ?? renderSettings.pathPointShape,
                    false,
                    size,
                    customPolyCountOrIconIndex ?? renderSettings.pathPointPolygonSides,
                    default,
                    -180,
                    180);
            }
        }

        public void PathNode(PathNode node, bool isActive, bool isHighlighted)
        {
            // Returns without drawing when the node tests false.
            if (!node) return;
            WaypointMarker(node.Position.ToVector2(), isActive, isHighlighted);
        }

        public void WaypointPath(PathNode a, PathNode b, bool isActive, bool isHighlighted)
        {
            if (!a || !b) return;
            GetPathParameters(isActive, isHighlighted, out var pathColor, out var dashStyle);
            Color = pathColor;
            Lines.Draw(a.Position.ToVector2(), b.Position.ToVector2(), dashStyle);
        }

        public void WaypointPath(PathConnection connection, bool isActive, bool isHighlighted)
        {
            WaypointPath(connection.a, connection.b, isActive, isHighlighted);
        }

        public void GetPathParameters(bool active, bool highlight, out Color color, out DashStyle dashStyle)
        {
            // Highlight wins over active: with highlight true the highlighted style is used
            // whatever active is.
            var style = highlight ? renderSettings.highlightedPathStyle :
                        active ? renderSettings.activePathStyle :
                                 renderSettings.inactivePathStyle;
            color = style.color;
            if (style.colorAnimation == WorldMapRenderSettings.PathStyle.Animation.Animated)
            {
                float time = Time.time;
                // The sine is mapped from -1..1 to 0..1 and used to lerp from pathAnimationAlpha
                // to 1; with alpha 0.3 and a zero sine the multiplier is 0.65. The period is about
                // 2 / pathAnimationFrequency seconds.
                float pulse = Mathf.Lerp(renderSettings.pathAnimationAlpha, 1f, Mathf.Sin(time * 3.14f * renderSettings.pathAnimationFrequency) * 0.5f + 0.5f);
                color.a *= pulse;
            }
            dashStyle = DashStyle.Get(style.dashStyleType);
        }
    }
}
