using UnityEngine;
using UnityEngine.Rendering;
using UnityEssentials;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// An in-game screen that shows a character grid. Unlike the map, it is not redrawn every
    /// frame: callers clear and write TextLayer, then call Render, which draws the grid into the
    /// screen's texture. The initial text is shown on Start.
    /// </summary>
    public class TextScreenRenderer : MonoBehaviour
    {
        /// <summary>
        /// A compositor holding just the text grid layer.
        /// </summary>
        private class TextScreenCompositor : Compositor
        {
            public TextGridLayer TextGrid { get; }

            public TextScreenCompositor() : base()
            {
                TextGrid = RegisterLayer(new TextGridLayer(this));
            }
        }

        [Header("Text Screen")]
        [SerializeField] private TextGridAtlas characterAtlas;
        [SerializeField] private Vector2Int characterCounts = new(20, 10);
        [SerializeField] private Color tint = Color.white;
        [SerializeField] private Vector2Int resolution = new(256, 128);
        [SerializeField] private Renderer screenRenderer;
        [SerializeField, MaterialPropertyHint(MaterialPropertyType.Texture)] private MaterialPropertyName texturePropertyName = "_MainTex";

        [TextArea(4, 12)]
        public string initialText;

        private TextScreenCompositor compositor;
        private RenderTexture renderTexture;
        private CommandBuffer commandBuffer;

        /// <summary>
        /// The screen's character grid. Text written here shows after the next Render.
        /// </summary>
        public TextGridLayer TextLayer
        {
            get
            {
                EnsureResources();
                return compositor.TextGrid;
            }
        }

        private void Start()
        {
            ShowInitialText();
        }

        /// <summary>
        /// Draws the current grid into the screen's texture. Skipped while screen rendering is
        /// globally off.
        /// </summary>
        public void Render()
        {
            if (!ScreenGraphicsRenderer.GlobalEnabled)
                return;

            EnsureResources();
            commandBuffer.Clear();
            compositor.Render(commandBuffer, renderTexture, null);
            Graphics.ExecuteCommandBuffer(commandBuffer);
        }

        /// <summary>
        /// Applies the inspector settings to the grid and previews the initial text.
        /// </summary>
        public void OnValidate()
        {
            if (compositor != null)
                ApplySettings();
            ShowInitialText();
        }

        private void ShowInitialText()
        {
            TextLayer.Clear();
            TextLayer.Write(initialText ?? string.Empty);
            Render();
        }

        private void ApplySettings()
        {
            compositor.TextGrid.characterAtlas = characterAtlas;
            compositor.TextGrid.characterCounts = characterCounts;
            compositor.TextGrid.tint = tint;
        }

        private void EnsureResources()
        {
            if (compositor == null)
            {
                compositor = new TextScreenCompositor();
                // Clearing once sets the reference resolution and allocates the grid's buffer.
                compositor.Clear(resolution.x);
                ApplySettings();
            }

            commandBuffer ??= new CommandBuffer { name = name };

            if (renderTexture)
                return;

            renderTexture = new RenderTexture(resolution.x, resolution.y, 0) { name = name };
            renderTexture.Create();

            if (!screenRenderer)
                screenRenderer = GetComponent<Renderer>();
            ScreenGraphicsRenderer.ShowOnScreen(screenRenderer, texturePropertyName, renderTexture);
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
