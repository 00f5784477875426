/*
 * Batches filled and outlined shapes for one GPU draw. Every Fill and Outline helper funnels into
 * Draw, which converts the size to a normalized radius, adjusts squares and diamonds, converts
 * angles to radians, transforms the centre through the compositor and encodes the shape type as a
 * polygon side count. Each shape also captures the compositor's line weight and colour at the
 * moment it is drawn. The buffer is uploaded on render, counted by ShapeCount and emptied by
 * Clear.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Draws a batch of configurable shapes (square, circle, diamond, polygon) on the GPU.
    /// </summary>
    [AlwaysIncludeShader("Hidden/Graphics2D/Shapes")]
    public class ShapesLayer : GraphicsLayer
    {
        protected override string ShaderName => "Hidden/Graphics2D/Shapes";

        // GPU must mirror <c>ShapeData</c>
        public struct ShapeData
        {
            public Vector2 position;
            public float rotation;

            public float radius;
            public uint fill;
            public float lineWeight;
            public uint polygonSides;
            public float dashInterval, dashRatio, arcStart, arcEnd;
            public Color color;

            public ShapeData(Vector2 position, float rotation, float radius, bool fill, float lineWeight, uint polygonSides, float dashInterval, float dashRatio, float arcStart, float arcEnd, Color shapeColor)
            {
                this.position = position;
                this.rotation = rotation;
                this.radius = radius;
                // Stored as 1 or 0 because the GPU-side struct holds the flag as a uint.
                this.fill = (uint)(fill ? 1 : 0);
                this.lineWeight = lineWeight;
                this.polygonSides = polygonSides;
                this.dashInterval = dashInterval;
                this.dashRatio = dashRatio;
                this.arcStart = arcStart;
                this.arcEnd = arcEnd;
                color = shapeColor.linear;
            }
        }

        private readonly ShaderBufferBuilder<ShapeData> buffer = new(128, "_ShapeBuffer", "_ShapeCount", true);

        public ShapesLayer(Compositor compositor) : base(compositor) { }

        protected override void Initialize() { }

        /// <summary>
        /// Number of shapes queued since the last Clear, as reported by the buffer.
        /// </summary>
        public int ShapeCount => buffer.Count;

        public override void Clear()
        {
            buffer.Clear();
        }

        protected override void ApplyMaterialProperties()
        {
            buffer.UploadParameters(material);
            base.ApplyMaterialProperties();
        }

        public override void Dispose()
        {
            buffer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Fill helpers take a Vector3, whose z is dropped by the implicit conversion to Vector2
        /// when it is passed to Draw.
        /// </summary>
        public void FillSquare(Vector3 position, float rotation, Size radius)
        {
            Draw(position, rotation, ShapeType.Square, true, radius);
        }

        public void FillCircle(Vector3 position, float rotation, Size radius)
        {
            Draw(position, rotation, ShapeType.Circle, true, radius);
        }

        public void FillDiamond(Vector3 position, float rotation, Size radius)
        {
            Draw(position, rotation, ShapeType.Diamond, true, radius);
        }

        public void FillPolygon(Vector3 position, float rotation, int sides, Size radius)
        {
            Draw(position, rotation, ShapeType.Polygon, true, radius, sides);
        }

        public void OutlineSquare(Vector2 position, float rotation, Size radius, DashStyle dashStyle = default)
        {
            // The 0 side count is ignored, because Draw gives squares, circles and diamonds fixed
            // side counts.
            Draw(position, rotation, ShapeType.Square, false, radius, 0, dashStyle);
        }

        public void OutlineCircle(Vector2 position, float rotation, Size radius, DashStyle dashStyle = default)
        {
            Draw(position, rotation, ShapeType.Circle, false, radius, 0, dashStyle);
        }

        public void OutlineDiamond(Vector2 position, float rotation, Size radius, DashStyle dashStyle = default)
        {
            Draw(position, rotation, ShapeType.Diamond, false, radius, 0, dashStyle);
        }

        public void OutlinePolygon(Vector2 position, float rotation, int sides, Size radius, DashStyle dashStyle = default)
        {
            Draw(position, rotation, ShapeType.Polygon, false, radius, sides, dashStyle);
        }

        /// <summary>
        /// polygonSides is only read for ShapeType.Polygon; a type outside the four known ones is
        /// encoded as 3 sides.
        /// </summary>
        public void Draw(Vector2 position, float rotation, ShapeType type, bool fill, Size radius, int polygonSides = 3, DashStyle dashStyle = default, float arcStart = -180, float arcEnd = 180)
        {
            // determine and encode parameters
            float radValue = radius.GetNormalized(Compositor);
            // Scales the centre-to-edge size to the corner distance: a radius of 0.1 becomes about
            // 0.1414.
            if (type == ShapeType.Square) radValue *= Mathf.Sqrt(2); // squares need to be further extended
            if (type == ShapeType.Diamond) rotation += 45;          // diamonds are squares rotated 45 degrees
            rotation *= Mathf.Deg2Rad;

            // Only the position goes through the compositor matrix; the radius is already
            // normalized above.
            TransformPoint(ref position);

            // A default dashStyle resolves to interval 1 and ratio 1, a solid outline.
            dashStyle.GetData(Compositor, out var interval, out var ratio);

            // encode polygon sides into shape type
            uint shape = type switch
            {
                ShapeType.Square or ShapeType.Diamond => 4,
                ShapeType.Circle => 999, // Circle uses polygon sides = 999, any number of sides above 256 is treated as 999
                ShapeType.Polygon => (uint)polygonSides,
                _ => 3
            };

            // The default arc of -180 to 180 degrees becomes -π to π, a full turn.
            arcStart *= Mathf.Deg2Rad;
            arcEnd *= Mathf.Deg2Rad;

            // append to buffer
            buffer.Add(
                new ShapeData(
                    position,
                    rotation,
                    radValue,
                    fill,
                    Compositor.LineWeight,
                    shape,
                    interval, ratio,
                    arcStart, arcEnd,
                    Compositor.Color));
        }
    }
}
