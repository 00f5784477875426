// Stand-in for UnityEngine.Rendering's CoreUtils helpers the game's render passes call.
namespace UnityEngine.Rendering
{
    public static class CoreUtils
    {
        public static Material CreateEngineMaterial(string shaderPath) => CreateEngineMaterial(Shader.Find(shaderPath));

        public static Material CreateEngineMaterial(Shader shader)
        {
            if (shader == null)
            {
                Debug.LogError("Cannot create required material because shader is null");
                return null;
            }
            return new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
        }

        public static void Destroy(Object obj)
        {
            if (obj != null) Object.Destroy(obj);
        }

        public static void SetRenderTarget(CommandBuffer cmd, RTHandle buffer, ClearFlag clearFlag = ClearFlag.None)
            => SetRenderTarget(cmd, buffer, clearFlag, Color.clear);

        public static void SetRenderTarget(CommandBuffer cmd, RTHandle buffer, ClearFlag clearFlag, Color clearColor)
        {
            cmd.SetRenderTarget(buffer);
            if (clearFlag != ClearFlag.None)
                cmd.ClearRenderTarget((clearFlag & ClearFlag.Depth) != 0, (clearFlag & ClearFlag.Color) != 0, clearColor);
        }

        /// <summary>
        /// Records nothing here, whereas Unity adds a full-screen draw of the material to the
        /// buffer.
        /// </summary>
        public static void DrawFullScreen(CommandBuffer commandBuffer, Material material, MaterialPropertyBlock properties = null, int shaderPassId = 0) { }
    }
}
