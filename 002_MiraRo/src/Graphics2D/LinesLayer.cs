/*
 * Batches line segments for one GPU draw. Draw transforms both endpoints, resolves the dash style,
 * and stores a LineData together with the compositor's current line weight and colour; the buffer
 * is uploaded on render and emptied by Clear.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Draws a batch of line segments on the GPU, each with its own width and color.
    /// </summary>
    [AlwaysIncludeShader("Hidden/Graphics2D/Lines")]
    public class LinesLayer : GraphicsLayer
    {
        protected override string ShaderName => "Hidden/Graphics2D/Lines";

        // GPU must mirror <c>LineData</c>
        public struct LineData
        {
            public Vector2 posA, posB;
            /// <summary>
            /// Dash values arrive as produced by DashStyle.GetData.
            /// </summary>
            public float weight, dashInterval, dashRatio;
            public Color color;

            public LineData(Vector2 posA, Vector2 posB, float weight, float dashInterval, float dashRatio, Color color)
            {
                this.posA = posA;
                this.posB = posB;
                this.weight = weight;
                this.dashInterval = dashInterval;
                this.dashRatio = dashRatio;
                // The colour is converted to linear space once, when the segment is created.
                this.color = color.linear;
            }
        }

        private readonly ShaderBufferBuilder<LineData> buffer = new(128, "_LineBuffer", "_LineCount", true);

        public LinesLayer(Compositor compositor) : base(compositor) { }

        protected override void Initialize() { }

        public override void Clear()
        {
            buffer.Clear();
        }

        protected override void ApplyMaterialProperties()
        {
            buffer.UploadParameters(material);
        }

        public override void Dispose()
        {
            buffer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Weight and colour are read from the compositor at call time, so set Compositor.Color
        /// before calling, as WaypointPath does; leaving out dashStyle gives a solid line.
        /// </summary>
        public void Draw(Vector2 a, Vector2 b, DashStyle dashStyle = default)
        {
            TransformPoint(ref a);
            TransformPoint(ref b);
            dashStyle.GetData(Compositor, out var dashInterval, out var dashRatio);

            buffer.Add(new LineData(a, b, Compositor.LineWeight, dashInterval, dashRatio, Compositor.Color));
        }
    }
}
