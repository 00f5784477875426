using UnityEngine;
using UnityEngine.Rendering;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Settings asset that generates a texture from 2D graphics: each Generate call composes the
    /// subclass's drawing into a new render texture of the requested size.
    /// </summary>
    public abstract class GraphicsGenerator : ScriptableObject
    {
        [SerializeField] protected WorldMapRenderSettings renderSettings;

        /// <summary>
        /// Adds the graphics to the compositor, which has just been cleared for the texture's
        /// width as reference resolution.
        /// </summary>
        protected abstract void Draw(MapGraphicsCompositor compositor);

        /// <summary>
        /// Returns a new render texture every call; the caller owns it.
        /// </summary>
        public RenderTexture Generate(Vector2Int resolution)
        {
            RenderTexture texture = new(resolution.x, resolution.y, 0) { name = name };
            texture.Create();

            using MapGraphicsCompositor compositor = new() { renderSettings = renderSettings };
            using CommandBuffer commandBuffer = new() { name = name };

            compositor.Clear(resolution.x);
            Draw(compositor);
            compositor.Render(commandBuffer, texture, renderSettings);
            Graphics.ExecuteCommandBuffer(commandBuffer);

            return texture;
        }
    }
}
