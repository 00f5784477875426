using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Draws TextMesh Pro text into render targets. The component sits on a prefab with a
    /// TextMeshPro; one instance is reused for every text: each call sets the text, colour and
    /// alignment, then draws the text's mesh with its font material at a position, scale and
    /// rotation in target space, where 0 to 1 spans the target on both axes.
    /// </summary>
    public class TextRenderer : MonoBehaviour
    {
        /// <summary>
        /// Maps target space (0 to 1 on x and y) to the whole render target.
        /// </summary>
        private static readonly Matrix4x4 TargetProjection = Matrix4x4.Ortho(0f, 1f, 0f, 1f, -1f, 1f);

        private static CommandBuffer immediateCommands;

        [SerializeField] private TextMeshPro textMesh;

        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;

        /// <summary>
        /// Starts a batch of immediate texts (RenderText without a command buffer), which draw into
        /// the active render target. The current view and projection are saved, because immediate
        /// texts replace them; EndRender restores them.
        /// </summary>
        public static void BeginRender()
        {
            GL.PushMatrix();
            GL.LoadProjectionMatrix(TargetProjection);
        }

        public static void EndRender()
        {
            GL.PopMatrix();
        }

        /// <summary>
        /// With a command buffer the draw is recorded into it, for the buffer's current target;
        /// without one it is drawn into the active render target at once, between BeginRender and
        /// EndRender. Rotation is in degrees, counter-clockwise.
        /// </summary>
        public void RenderText(CommandBuffer commandBuffer, string text, Vector2 position, Vector2 scale, float rotation, Color color, HorizontalAlignmentOptions horizontalAlignment, VerticalAlignmentOptions verticalAlignment)
        {
            if (!textMesh)
                textMesh = GetComponent<TextMeshPro>();
            if (!meshFilter)
                meshFilter = textMesh.GetComponent<MeshFilter>();
            if (!meshRenderer)
                meshRenderer = textMesh.GetComponent<MeshRenderer>();

            textMesh.text = text;
            textMesh.color = color;
            textMesh.horizontalAlignment = horizontalAlignment;
            textMesh.verticalAlignment = verticalAlignment;

            Matrix4x4 matrix = Matrix4x4.TRS(position, Quaternion.Euler(0f, 0f, rotation), new Vector3(scale.x, scale.y, 1f));
            Mesh mesh = meshFilter ? meshFilter.sharedMesh : null;
            Material material = meshRenderer ? meshRenderer.sharedMaterial : null;

            CommandBuffer commands = commandBuffer;
            if (commands == null)
            {
                immediateCommands ??= new CommandBuffer { name = "TextRenderer" };
                immediateCommands.Clear();
                commands = immediateCommands;
            }

            commands.SetViewProjectionMatrices(Matrix4x4.identity, TargetProjection);
            commands.DrawMesh(mesh, matrix, material);

            if (commandBuffer == null)
                Graphics.ExecuteCommandBuffer(immediateCommands);
        }
    }
}
