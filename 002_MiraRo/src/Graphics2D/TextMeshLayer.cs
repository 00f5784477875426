using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Free-placed text labels, drawn with TextMesh Pro through the render settings' text
    /// renderer. Unlike the text grid, labels can sit anywhere, at any size and rotation.
    /// </summary>
    public class TextMeshLayer : GraphicsLayer
    {
        /// <summary>
        /// One label, with its position already in target space (0 to 1).
        /// </summary>
        private struct TextEntry
        {
            public string text;
            public Vector2 position;
            public Vector2 size;
            public float rotation;
            public Color color;
            public HorizontalAlignmentOptions horizontalAlignment;
            public VerticalAlignmentOptions verticalAlignment;
        }

        private readonly List<TextEntry> entries = new();
        private TextRenderer textRenderer;

        /// <summary>
        /// Texts are drawn with their font's material, so the layer needs no shader of its own.
        /// </summary>
        protected override string ShaderName => null;

        public override bool ShouldRender => entries.Count > 0;

        public TextMeshLayer(Compositor compositor) : base(compositor) { }

        protected override void Initialize()
        {
            // Outside a map compositor there are no render settings to take a text renderer from.
            if (Compositor is not MapGraphicsCompositor mapCompositor || !mapCompositor.renderSettings)
                return;
            textRenderer = mapCompositor.renderSettings.TextRenderer;
        }

        public override void Clear()
        {
            entries.Clear();
        }

        /// <summary>
        /// Adds a label at a point, which goes through the compositor matrix like any other
        /// point. Size and offset are normalized screen sizes, the offset is applied after the
        /// transform, rotation is in degrees, and the anchor sets which part of the text sits on
        /// the point. The colour comes from the compositor at call time.
        /// </summary>
        public void Write(string text, Vector2 position, Vector2 size, float rotation, Vector2 offset, TextAnchor anchor)
        {
            TransformPoint(ref position);
            GetAlignment(anchor, out var horizontalAlignment, out var verticalAlignment);

            entries.Add(new TextEntry
            {
                text = text,
                position = position + offset,
                size = size,
                rotation = rotation,
                color = Compositor.Color,
                horizontalAlignment = horizontalAlignment,
                verticalAlignment = verticalAlignment
            });
        }

        protected override void Blit(CommandBuffer commandBuffer, RenderTexture target)
        {
            if (!textRenderer)
            {
                Debug.LogWarning("Text renderer not assigned.");
                return;
            }

            commandBuffer.SetRenderTarget(target);
            foreach (TextEntry entry in entries)
            {
                textRenderer.RenderText(commandBuffer, entry.text, entry.position, entry.size, entry.rotation, entry.color, entry.horizontalAlignment, entry.verticalAlignment);
            }
        }

        private static void GetAlignment(TextAnchor anchor, out HorizontalAlignmentOptions horizontal, out VerticalAlignmentOptions vertical)
        {
            horizontal = anchor switch
            {
                TextAnchor.UpperLeft or TextAnchor.MiddleLeft or TextAnchor.LowerLeft => HorizontalAlignmentOptions.Left,
                TextAnchor.UpperRight or TextAnchor.MiddleRight or TextAnchor.LowerRight => HorizontalAlignmentOptions.Right,
                _ => HorizontalAlignmentOptions.Center
            };
            vertical = anchor switch
            {
                TextAnchor.UpperLeft or TextAnchor.UpperCenter or TextAnchor.UpperRight => VerticalAlignmentOptions.Top,
                TextAnchor.LowerLeft or TextAnchor.LowerCenter or TextAnchor.LowerRight => VerticalAlignmentOptions.Bottom,
                _ => VerticalAlignmentOptions.Middle
            };
        }
    }
}
