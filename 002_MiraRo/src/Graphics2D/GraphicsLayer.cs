using UnityEngine;
using UnityEngine.Rendering;
using UnityEssentials;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Abstract base class for compositor layers.
    /// </summary>
    public abstract class GraphicsLayer : System.IDisposable
    {
        /// <summary>
        /// The owning compositor; it supplies the transform matrix, resolution, colour and line
        /// weight to the layer.
        /// </summary>
        public Compositor Compositor { get; private set; }

        /// <summary>
        /// Name of the shader to use for this layer (override in subclasses).
        /// </summary>
        protected abstract string ShaderName { get; }

        protected Material material;

        public virtual bool ShouldRender => true; // by default, the layer always renders

        public GraphicsLayer(Compositor compositor)
        {
            Compositor = compositor;
        }

        // early-initialize the graphics layer with a minimal payload to make it renderable in editor
        public void EnsureInitialized()
        {
            // The material is created only once. A missing shader logs an error every call and
            // leaves material null.
            if (!material && ShaderName != null)
            {
                var shader = Shader.Find(ShaderName);
                if (!shader)
                {
                    Debug.LogError($"Shader not found: {ShaderName}");
                }
                else
                {
                    material = new Material(shader);
                }
            }
            // Runs on every render, not once, so subclasses put per-frame setup here as well.
            Initialize();
        }

        /// <summary>
        /// Called on every initialization pass before rendering. Use for material/buffer setup.
        /// </summary>
        protected abstract void Initialize();

        /// <summary>
        /// Apply any per-frame properties to the material before rendering.
        /// </summary>
        protected virtual void ApplyMaterialProperties()
        {
        }

        /// <summary>
        /// Called on the layer at the start of each frame or context update. 
        /// You can reset any temporary state or datatable here.
        /// </summary>
        public abstract void Clear();

        /// <summary>
        /// Blit function for applying the layer: by default, applies the material to target frame
        /// </summary>
        protected virtual void Blit(CommandBuffer commandBuffer, RenderTexture target)
        {
            // A null source means the material draws the whole target by itself, with no input
            // texture.
            commandBuffer.Blit(null, target, material);
        }

        /// <summary>
        /// Main render function to be triggered by the compositor.
        /// </summary>
        public virtual void Render(CommandBuffer commandBuffer, RenderTexture target)
        {
            // The order matters: the material must exist before properties are set, and properties
            // must be set before the blit.
            EnsureInitialized();
            ApplyMaterialProperties();
            Blit(commandBuffer, target);
        }

        /// <summary>
        /// Destroys the material the layer created. Layers that own a buffer release it too.
        /// </summary>
        public virtual void Dispose()
        {
            CoreUtils.Destroy(material);
        }

        protected void TransformPoint(ref Vector2 point)
        {
            // Maps the 2D point through the compositor matrix in the XZ plane, with y = 0.
            point = Compositor.Matrix.MultiplyPoint(point.XVY(0f)).XZ();
            // add 0.5f to make it center on the UV point: the same as floor(point * res) / res + 0.5f * 1/res
            point.x += 0.5f;
            point.y += 0.5f;
        }
    }
}
