using UnityEngine;
using UnityEngine.Rendering;
using UnityEssentials;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Base class of in-game screens that show 2D graphics. Every frame the compositor is cleared,
    /// the subclass draws into it, and its layers are rendered into the screen's render texture,
    /// which the screen renderer shows. Resources are created on the first rendered frame, so
    /// subclasses are free to declare their own OnEnable and OnDisable.
    /// </summary>
    public abstract class ScreenGraphicsRenderer : MonoBehaviour
    {
        /// <summary>
        /// Global switch for screen rendering. While it is off, screens keep their last image.
        /// </summary>
        public static bool GlobalEnabled { get; set; } = true;

        /// <summary>
        /// Every run starts with screen rendering on.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetGlobalEnabled()
        {
            GlobalEnabled = true;
        }

        [Header("Screen")]
        [SerializeField] protected WorldMapRenderSettings renderSettings;
        [SerializeField] private int resolution = 512;
        [SerializeField] private Renderer screenRenderer;
        [SerializeField, MaterialPropertyHint(MaterialPropertyType.Texture)] private MaterialPropertyName texturePropertyName = "_MainTex";

        protected MapGraphicsCompositor compositor;

        private RenderTexture renderTexture;
        private CommandBuffer commandBuffer;

        /// <summary>
        /// Adds this frame's graphics to the compositor, which has just been cleared.
        /// </summary>
        protected abstract void Draw();

        private void LateUpdate()
        {
            // Nothing can be drawn without the settings: the layers read their styles and
            // resources from them.
            if (!GlobalEnabled || !renderSettings)
                return;

            EnsureResources();

            compositor.renderSettings = renderSettings;
            compositor.Clear(resolution);

            Draw();

            commandBuffer.Clear();
            compositor.Render(commandBuffer, renderTexture, renderSettings);
            Graphics.ExecuteCommandBuffer(commandBuffer);
        }

        private void EnsureResources()
        {
            compositor ??= new MapGraphicsCompositor();
            commandBuffer ??= new CommandBuffer { name = name };

            if (renderTexture)
                return;

            renderTexture = new RenderTexture(resolution, resolution, 0) { name = name };
            renderTexture.Create();

            if (!screenRenderer)
                screenRenderer = GetComponent<Renderer>();
            ShowOnScreen(screenRenderer, texturePropertyName, renderTexture);
        }

        /// <summary>
        /// The texture reaches the screen through a property block, leaving the shared material untouched.
        /// </summary>
        public static void ShowOnScreen(Renderer screenRenderer, string texturePropertyName, Texture texture)
        {
            if (!screenRenderer)
                return;
            MaterialPropertyBlock block = new();
            screenRenderer.GetPropertyBlock(block);
            block.SetTexture(texturePropertyName, texture);
            screenRenderer.SetPropertyBlock(block);
        }

        protected virtual void OnDestroy()
        {
            compositor?.Dispose();
            compositor = null;
            commandBuffer?.Release();
            commandBuffer = null;
            if (renderTexture)
            {
                renderTexture.Release();
                CoreUtils.Destroy(renderTexture);
            }
        }
    }
}
