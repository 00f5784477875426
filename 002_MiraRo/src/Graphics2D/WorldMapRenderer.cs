/*
 * Draws the navigation map onto screen graphics each frame through a compositor, for the vehicle
 * found above it. Draw picks which legacy layers are visible from the navigation system's power
 * and startup progress and paints the startup or offline overlay. RenderMap then builds the
 * world-to-map matrix and its inverse, runs the feature stack, draws map elements and any
 * precision-mode override, and sets terrain and text-grid parameters. A tick subscription counts
 * down a cooldown after range changes, during which terrain is replaced by a notice.
 */
using MiraRo.Graphics2D.MapFeatures;
using MiraRo.Serialization;
using System;
using UnityEngine;
using UnityEssentials;

namespace MiraRo.Graphics2D
{
    [ExecuteAlways]
    public class WorldMapRenderer : ScreenGraphicsRenderer, ISerializable
    {
        /// <summary>
        /// Bit flags combined with | and masked with &amp;; the deprecated visibleLayerMask and
        /// visibleLayersWhenOff fields hold combinations of these.
        /// </summary>
        [Flags]
        public enum MapLayers : byte
        {
            None = 0,
            Vehicle = 1 << 0,
            RangeLines = 1 << 1,
            NorthPointer = 1 << 2,
            Terrain = 1 << 3,
            Paths = 1 << 4,
            Markers = 1 << 6,
        }

        [Header("Positioning")]
        [SerializeField] private Transform center;

        // Allows offsetting the vehicle icon from the center of the screen.
        [SerializeField] private Vector2 centerOffset = Vector2.zero;

        /// <summary>
        /// Used unless a precision-mode override supplies its own range; RenderMap scales world
        /// distances by 1/(2×range), so with 200 a point 100 m from the center lands 0.25 from the
        /// origin.
        /// </summary>
        [SerializeField, Suffix("m")] private float range = 200f;
        [SerializeField] private bool alignRotation = false;

        [Header("Terrain")]
        [SerializeField] private bool renderTerrain = false;
        [SerializeField] private bool dynamicTerrainGradientAltitude = true;
        [SerializeField] private float terrainGradientAltitudeRange = 100f;
        [SerializeField] private float contourLineSpacing = 10f;
        [SerializeField, Suffix("s")] private float rangeChangeDuration = 0.5f;

        [Header("Text Grid")]
        [SerializeField] private float textGridInset = 0.1f;
        [SerializeField] private Vector2Int textGridCharacterCount = new(20, 10);

        [Header("Features")]
        [SerializeField] private MapFeatureStack features = new();

        [Header("Deprecated")]
        [SerializeField] private MapElementLayerMask mapElementLayerMask = MapElementLayerMask.Everything;
        /// <summary>
        /// ~MapLayers.None sets every bit, so by default no layer is masked out.
        /// </summary>
        [SerializeField] private MapLayers visibleLayerMask = ~MapLayers.None;
        /// <summary>
        /// Layers kept in the set regardless of power or startup progress, before visibleLayerMask
        /// is applied.
        /// </summary>
        [SerializeField] private MapLayers visibleLayersWhenOff = MapLayers.None;

        public bool AlignRotation => alignRotation;
        public bool RenderTerrain => renderTerrain;

        /// <summary>
        /// Counts as powered when no vehicle was found; otherwise the vehicle's NavigationSystem
        /// module decides.
        /// </summary>
        public bool NavHasPower => !vehicle || vehicle.GetModule<NavigationSystem>().NavigationIsActive;

        public Vector3? OverrideCenterPosition { get; set; } = null;
        public float? OverrideRotation { get; set; } = null;

        public Transform CenterAnchor => center;

        /// <summary>
        /// Priority: the override position, then the center transform, then the world origin.
        /// </summary>
        public Vector3 CenterPosition => OverrideCenterPosition ?? (center ? center.position : Vector3.zero);
        public Vector2 CenterOffset => centerOffset;

        /// <summary>
        /// Zero whenever alignRotation is off; otherwise the override angle, else the center's yaw
        /// in degrees, else zero.
        /// </summary>
        public float Rotation => alignRotation ? (OverrideRotation ?? (center ? center.eulerAngles.y : 0)) : 0;

        public Matrix4x4 ScreenToWorldMatrix { get; private set; }

        /// <summary>
        /// Startup progress of the navigation system; 1 outside play mode or without a vehicle.
        /// </summary>
        public float StartupProgress => !Application.isPlaying ? 1 : (vehicle ? vehicle.GetModule<NavigationSystem>().StartupProgress : 1);

        private Vehicle vehicle;
        private float rangeChangeCooldown = 0f;

        public Vehicle Vehicle => vehicle;

        public PrecisionModeTrigger PrecisionModeOverride { get; set; }

        /// <summary>
        /// An assigned precision-mode trigger replaces the configured range with its own MapRange.
        /// </summary>
        public float ActualRange => PrecisionModeOverride ? PrecisionModeOverride.MapRange : range;

        private void OnEnable()
        {
            // Looked up on every enable from this transform's hierarchy; the tick subscription
            // here is paired with its removal in OnDisable.
            vehicle = Vehicle.FindInHierarchy(transform);

            TickSystem.Tick += TickUpdate;
        }

        private void OnDisable()
        {
            TickSystem.Tick -= TickUpdate;
        }

        private void TickUpdate()
        {
            // Counts the cooldown down by the tick delta and clamps at zero, so the terrain check
            // in RenderMap sees exactly 0 once it has elapsed.
            if (rangeChangeCooldown > 0)
            {
                rangeChangeCooldown -= TickSystem.TickDelta;
                if (rangeChangeCooldown < 0)
                    rangeChangeCooldown = 0;
            }
        }

        public void SetRange(float newRange, float? newRangeLineDistance, bool instant = false)
        {
            // The new range takes effect on the next draw; unless instant or outside play mode,
            // terrain is then hidden for rangeChangeDuration seconds while the cooldown runs.
            range = newRange;

            if (newRangeLineDistance.HasValue && features.TryGet(out RangeLinesFeature rangeLines))
            {
                // Applied only when a RangeLinesFeature exists in the stack; spacing is held at 1
                // or more.
                rangeLines.rangeLineSpacing = Mathf.Max(newRangeLineDistance.Value, 1);
            }

            // Update lines to new range:
            if (!instant && Application.isPlaying)
                rangeChangeCooldown = rangeChangeDuration;
        }

        protected override void Draw()
        {
            // Nothing is drawn without settings, since the overlays and markers read their colors
            // and weights from them.
            if (!renderSettings)
                return;

            // Any exception during drawing is logged here rather than escaping the draw call.
            try
            {
                compositor.range = ActualRange;

                // Start with the layers that stay visible while the map is off.
                MapLayers layers = visibleLayersWhenOff;

                // Next draw other things as progress increases.
                if (NavHasPower)
                {
                    // Layers are added as startup advances: at progress 0.75 the vehicle, range
                    // lines, north pointer and markers are set, while paths wait for above 0.8 and
                    // terrain for above 0.9.
                    if (StartupProgress > 0.5f)
                        layers |= MapLayers.Vehicle | MapLayers.RangeLines | MapLayers.NorthPointer;
                    if (StartupProgress > 0.7f)
                        layers |= MapLayers.Markers;
                    if (StartupProgress > 0.8f)
                        layers |= MapLayers.Paths;
                    if (StartupProgress > 0.9f)
                        layers |= MapLayers.Terrain;
                }

                // Factor in custom layers to be allowed to appear, both in and outside of startup:
                layers &= visibleLayerMask;

                // Handle startup animation:
                if (!Application.isPlaying || NavHasPower)
                {
                    // The overlay shows only until startup completes; outside play mode
                    // StartupProgress is 1, so it never appears there.
                    if (StartupProgress < 1)
                    {
                        compositor.Color = renderSettings.activePathStyle.color.WithAlpha(1);
                        compositor.Shapes.OutlineSquare(Vector2.zero, 0, Size.Normalized(0.45f), DashStyle.Dotted);

                        // With no layer visible yet, a two-line centered message is shown;
                        // otherwise a single heading is written at the top.
                        if (layers == MapLayers.None)
                        {
                            // Nothing visible yet:
                            compositor.TextGrid.SetCursorTo(TextAnchor.MiddleCenter, 0, -1);
                            compositor.TextGrid.WriteCentered("Nav System", compositor.Color);
                            compositor.TextGrid.SetCursorTo(TextAnchor.MiddleCenter, 0, 0);
                            compositor.TextGrid.WriteCentered("Starting...", compositor.Color);
                        }
                        else
                        {
                            compositor.TextGrid.SetCursorTo(TextAnchor.UpperCenter, 0, 0);
                            compositor.TextGrid.WriteCentered("Nav Startup", compositor.Color);
                        }
                        compositor.TextGrid.SetCursorTo(TextAnchor.LowerCenter, 0, 1);
                        compositor.TextGrid.WriteCentered(TextGridLayer.BuildProgressBar(StartupProgress, compositor.TextGrid.characterCounts.x), compositor.Color);
                        compositor.TextGrid.SetCursorTo(TextAnchor.LowerCenter, 1, 0);
                        // Rounds down to steps of 4 percent: progress 0.63 gives 15.75, truncated
                        // to 15, times 4 is 60%.
                        compositor.TextGrid.WriteCentered(Mathf.FloorToInt((int)(StartupProgress * 25) * 4) + "%", compositor.Color);
                    }
                }

                if (Application.isPlaying)
                {
                    // Appears only in play mode when power is off and some layer is still visible,
                    // which after the mask means visibleLayersWhenOff still contributes.
                    if (!NavHasPower && layers != MapLayers.None)
                    {
                        compositor.Color = renderSettings.activePathStyle.color.WithAlpha(1);
                        compositor.Shapes.OutlineSquare(Vector2.zero, 0, Size.Normalized(0.45f), DashStyle.Dotted);
                        compositor.TextGrid.SetCursorTo(TextAnchor.MiddleCenter, 0, 0);
                        compositor.TextGrid.WriteCentered("Nav offline", compositor.Color);
                    }
                }

                // Runs even when no layer is visible, because features are gated by their own
                // visibility rather than by these layers.
                RenderMap(compositor, layers);
            }
            catch (Exception e)
            {
                e.LogException();
            }
            finally
            {
                // Nothing to clean up.
            }
        }

        private void RenderMap(MapGraphicsCompositor comp, MapLayers visibleLayers)
        {
            // Each step is built with its inverse, so screen positions can be mapped back to the
            // world.
            Matrix4x4 centerTrans = Matrix4x4.Translate(-CenterPosition);
            Matrix4x4 negativeCenterTrans = Matrix4x4.Translate(CenterPosition);

            Matrix4x4 rotation = alignRotation ? Matrix4x4.Rotate(Quaternion.Euler(0, -Rotation, 0)) : Matrix4x4.identity;
            Matrix4x4 negativeRotation = alignRotation ? Matrix4x4.Rotate(Quaternion.Euler(0, Rotation, 0)) : Matrix4x4.identity;

            Matrix4x4 scaling = Matrix4x4.Scale(Vector3.one * (1f / (ActualRange * 2)));
            Matrix4x4 negativeScaling = Matrix4x4.Scale(Vector3.one * ActualRange);

            // The offset is multiplied by 2×ActualRange because this translation is applied before
            // scaling; after the 1/(2×range) scale it moves the map by exactly centerOffset.
            Matrix4x4 translation = Matrix4x4.Translate(centerOffset.XVY(0) * ActualRange * 2);
            Matrix4x4 negativeTranslation = Matrix4x4.Translate(-centerOffset.XVY(0) * ActualRange * 2);

            // First we shift so the center is at the origin (i.e. subtraction):
            // Trans -> Rot -> Scale -> Translate
            comp.Matrix = scaling * translation * rotation * centerTrans;

            // Inverse goes:
            // Translate^(-1) -> Scale^(-1) -> Rot^(-1) -> Trans^(-1)
            ScreenToWorldMatrix = negativeCenterTrans * negativeRotation * negativeTranslation * negativeScaling;

            // Allow screen space to world coordinate conversion:
            comp.screenToWorldMatrix = ScreenToWorldMatrix;

            // Cache the base matrix so each feature starts from it.
            Matrix4x4 matrixAfterContainers = comp.Matrix;

            // Run features:
            for (int i = 0; i < features.Count; i++)
            {
                MapFeature feature = features[i];

                // Outside play mode only the enabled flag counts; in play mode IsVisible can also
                // hide the feature based on power and startup progress.
                bool isActive = feature.enabled;

                // Also check feature visibility, as needed:
                if (Application.isPlaying && !feature.IsVisible(NavHasPower, StartupProgress))
                    isActive = false;

                if (isActive)
                {
                    feature.OnBeforeDraw(this, TickSystem.TickDelta);
                    feature.OnDraw(this, comp, TickSystem.TickDelta);
                    // Restores the base matrix after each active feature, so a matrix change made
                    // by one feature does not carry into the next or into the marker drawing
                    // below.
                    comp.Matrix = matrixAfterContainers;
                }
            }

            // Old-style rendering:
            if (visibleLayers.HasFlag(MapLayers.Markers))
            {
                // Markers follow the legacy layer gate; each element is drawn only if its layer is
                // in mapElementLayerMask, all with the configured line weight.
                comp.LineWeightPixels = renderSettings.pathLineWeight;

                // Draw each map element:
                foreach (MapElement waypoint in MapElement.Instances)
                {
                    if (mapElementLayerMask.HasFlag(waypoint.layer))
                    {
                        waypoint.Draw(comp);
                    }
                }
            }

            // Override:
            if (PrecisionModeOverride)
            {
                // The override draws after the markers, in the active path color at full opacity.
                comp.Color = renderSettings.activePathStyle.color.WithAlpha(1);
                PrecisionModeOverride.DrawMapGraphics(comp);
            }

            if (renderTerrain && WorldMap.Instance && WorldMap.Instance.MapData && visibleLayers.HasFlag(MapLayers.Terrain))
            {
                // While a range change is cooling down, no terrain parameters are set and a notice
                // is written instead.
                if (rangeChangeCooldown > 0)
                {
                    // Terrain is hidden while the range is changing.
                    comp.TextGrid.SetCursorTo(TextAnchor.UpperCenter, 0, 2);
                    comp.TextGrid.WriteCentered("Map Update", renderSettings.activePathStyle.color.WithAlpha(1));
                }
                else
                {
                    comp.mapData = WorldMap.Instance.MapData;
                    comp.contourSpacing = contourLineSpacing;

                    Vector2 offset = (centerOffset * ActualRange * 2);

                    // Rotates the offset by the same negative angle the view matrix uses, so the
                    // terrain shift lines up with the rotated map; at 90° the offset (a, b)
                    // becomes (b, −a).
                    if (alignRotation)
                    {
                        float radAngle = -Mathf.Deg2Rad * Rotation;
                        float sin = Mathf.Sin(radAngle);
                        float cos = Mathf.Cos(radAngle);
                        offset = new(offset.x * cos - offset.y * sin, offset.x * sin + offset.y * cos);
                    }

                    comp.mapToWorldMatrix = WorldMap.Instance.MapToWorldMatrix;
                    // The view center relative to the world map's origin on the XZ plane, minus
                    // the rotated offset.
                    comp.mapTranslation = CenterPosition.XZ() - WorldMap.Instance.transform.position.XZ() - offset;
                    comp.mapRotation = alignRotation ? Mathf.Deg2Rad * Rotation : 0;
                    comp.mapSize = WorldMap.Instance.Size;

                    // With dynamic altitude on and a center set, the gradient is based at the
                    // center's height; otherwise at zero.
                    comp.TerrainLayer.terrainGradientBaseAltitude = dynamicTerrainGradientAltitude && center ? center.transform.position.y : 0;
                    comp.TerrainLayer.terrainGradientAltitudeRange = terrainGradientAltitudeRange;
                }
            }

            // An inset of 0.1 gives the rect (0.1, 0.1, 0.9, 0.9), trimming the same margin from
            // each side.
            comp.TextGrid.textRect = new Vector4(textGridInset, textGridInset, 1 - textGridInset, 1 - textGridInset);
            comp.TextGrid.characterCounts = textGridCharacterCount;
        }

        /// <summary>
        /// Draws a fixed pattern under the identity matrix: a circle, two crossing lines, and
        /// labels in the corners and center of the text grid.
        /// </summary>
        private void RenderTest(MapGraphicsCompositor comp)
        {
            comp.Matrix = Matrix4x4.identity;

            comp.Color = Color.yellow;
            comp.LineWeightPixels = 3;
            comp.Shapes.OutlineCircle(Vector2.zero, 0, Size.Normalized(0.5f), DashStyle.Solid);

            comp.Color = Color.red;
            comp.Lines.Draw(new Vector2(-0.25f, -0.25f), new Vector2(0.25f, 0.25f));
            comp.Color = Color.blue;
            comp.Lines.Draw(new Vector2(-0.25f, 0.25f), new Vector2(0.25f, -0.25f));

            comp.TextGrid.Write("Top L", Color.darkGreen);
            comp.TextGrid.WriteRightAligned("Top R", Color.yellow);
            comp.TextGrid.SetCursorPos(0, textGridCharacterCount.y - 1);
            comp.TextGrid.Write("Bottom L", Color.blue);
            comp.TextGrid.WriteRightAligned("Bottom R", Color.red);
            comp.TextGrid.SetCursorPos(textGridCharacterCount.x / 2, textGridCharacterCount.y / 2);
            comp.TextGrid.WriteCentered("Center", Color.white);
        }

        public void Save(DataContainer data)
        {

        }

        public void Load(DataContainer data)
        {

        }

        /// <summary>
        /// Maps a normalized map position back to world space using the inverse matrix stored by
        /// the last RenderMap call.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector2 screenPos, float y = 0)
        {
            return ScreenToWorldMatrix.MultiplyPoint(screenPos.XVY(0));
        }

        /// <summary>
        /// Flips the setting and returns the new value; the change shows on the next draw.
        /// </summary>
        public bool ToggleAlignRotation()
        {
            alignRotation = !alignRotation;
            return alignRotation;
        }

        public bool ToggleTerrainRendering()
        {
            renderTerrain = !renderTerrain;
            return renderTerrain;
        }
    }
}
