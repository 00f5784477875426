/*
 * Collects icon instances on the CPU and hands them to the GPU as one batch. Draw and MapIcon
 * transform a position through the compositor, turn the size and angle into a normalized radius
 * and radians, and add an IconData to the buffer. At render time ApplyMaterialProperties uploads
 * that buffer with the icon texture array, the resolution and, for a map compositor, the map
 * transform. Clear empties the buffer between updates and restores the default icon size.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Draws a batch of icons from an icon texture array on the GPU.
    /// </summary>
    [AlwaysIncludeShader("Hidden/Graphics2D/Icons")]
    public class IconsLayer : GraphicsLayer
    {
        public Texture2DArray iconTextureArray;
        protected override string ShaderName => "Hidden/Graphics2D/Icons";

        public int IconSize { get; set; } = 8;

        // GPU must mirror <c>IconData</c>
        public struct IconData
        {
            public Vector2 position;
            public float rotation;

            public float radius;
            public uint spriteIndex;
            public Color color;

            public IconData(Vector2 position, float rotation, float radius, uint spriteIndex, Color color)
            {
                this.position = position;
                this.rotation = rotation;
                this.radius = radius;
                this.spriteIndex = spriteIndex;
                // Converted to linear colour space here, so every Draw and MapIcon tint is already
                // linear when it reaches the GPU.
                this.color = color.linear;
            }
        }

        private readonly ShaderBufferBuilder<IconData> buffer = new(32, "_IconBuffer", "_IconCount", true);

        public IconsLayer(Compositor compositor) : base(compositor) { }

        protected override void Initialize()
        {
            // Initialize runs on every render, so the texture array is re-read from render
            // settings each time; with any other compositor the public field keeps whatever was
            // assigned to it.
            if (Compositor is not MapGraphicsCompositor mapCompositor)
                return;
            iconTextureArray = mapCompositor.renderSettings.iconTextureArray;
        }

        public override void Clear()
        {
            buffer.Clear();
            // A changed IconSize only lasts until the next Clear.
            IconSize = 8;
        }

        public override void Dispose()
        {
            buffer.Dispose();
            base.Dispose();
        }

        protected override void ApplyMaterialProperties()
        {
            buffer.UploadParameters(material);

            // pipe the icon texture array arg
            material.SetTexture("_Icons", iconTextureArray ? iconTextureArray : Texture2D.whiteTexture);

            // Resolution mapping
            int res = Compositor.referenceResolution;
            // For res 512 this is (512, 512, 0.001953125, 0.001953125).
            material.SetVector("_Resolution", new Vector4(res, res, 1f / res, 1f / res));

            if (Compositor is MapGraphicsCompositor mapCompositor)
            {
                // MapTransform mapping
                material.SetVector("_MapTransform", new Vector4(
                    mapCompositor.mapTranslation.x,
                    mapCompositor.mapTranslation.y,
                    mapCompositor.mapRotation,
                    mapCompositor.mapSize));
            }
        }

        public void Draw(Vector2 pos, float rotation, int iconIndex, Color tint)
        {
            // transform
            TransformPoint(ref pos);

            float radians = Mathf.Deg2Rad * rotation;
            // IconSize is in reference pixels: 8 pixels at res 512 gives a radius of 0.015625.
            float radius = IconSize / (float)Compositor.referenceResolution;

            // append to buffer
            buffer.Add(new IconData(pos, radians, radius, (uint)iconIndex, tint));
        }

        public void MapIcon(Vector2 pos, float rotation, int iconIndex, Color? customColor)
        {
            if (Compositor is not MapGraphicsCompositor mapCompositor)
                return;

            var icon = mapCompositor.renderSettings.GetIcon(iconIndex);

            // transform
            TransformPoint(ref pos);

            // Icons whose settings turn rotation off always get 0 radians, whatever rotation is
            // passed.
            float radians = icon.rotateIcon ? Mathf.Deg2Rad * rotation : 0;
            // from number of total pixels to screen space
            float radius = IconSize / (float)Compositor.referenceResolution;

            // append to buffer
            buffer.Add(new IconData(pos, radians, radius, (uint)iconIndex, customColor ?? icon.defaultColor));
        }
    }
}
