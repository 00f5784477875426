// Stand-in for UnityEngine.Rendering's CommandBuffer: records the commands whose effects are observable (targets, clears, copies, globals) and runs them when executed; draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class CommandBuffer : IDisposable
    {
        private readonly List<Action> m_Commands = new List<Action>();
        private static readonly Dictionary<int, RenderTexture> s_TemporaryRTs = new Dictionary<int, RenderTexture>();

        public string name { get; set; }

        public CommandBuffer() { }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics() => s_TemporaryRTs.Clear();

        public void Clear() => m_Commands.Clear();
        /// <summary>
        /// Here this only drops the recorded commands and the buffer stays usable, whereas Unity
        /// frees the buffer itself.
        /// </summary>
        public void Release() => m_Commands.Clear();
        public void Dispose() => Release();

        internal void Execute()
        {
            foreach (var c in m_Commands.ToArray()) c();
        }

        private static RenderTexture Resolve(RenderTargetIdentifier id)
        {
            if (id.texture != null) return id.texture as RenderTexture;
            if (id.nameID != 0 && s_TemporaryRTs.TryGetValue(id.nameID, out var rt)) return rt;
            return id.type == BuiltinRenderTextureType.CurrentActive ? RenderTexture.active : null;
        }

        private static Texture ResolveTexture(RenderTargetIdentifier id) => id.texture != null ? id.texture : Resolve(id);

        public void Blit(Texture source, RenderTargetIdentifier dest) => Blit(source, dest, null, -1);
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat, int pass = -1) => m_Commands.Add(() => Graphics.Blit(source, Resolve(dest), mat, pass));
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => Blit(source, dest, null, -1);
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass = -1) => m_Commands.Add(() => Graphics.Blit(ResolveTexture(source), Resolve(dest), mat, pass));
        public void CopyTexture(RenderTargetIdentifier src, RenderTargetIdentifier dst) => m_Commands.Add(() => Graphics.CopyTexture(ResolveTexture(src), ResolveTexture(dst)));

        public void SetRenderTarget(RenderTargetIdentifier rt) => m_Commands.Add(() => RenderTexture.active = Resolve(rt));
        /// <summary>
        /// These overloads ignore the mip level, cube face, depth slice and separate depth target,
        /// and only make the colour target active, whereas Unity binds each of them.
        /// </summary>
        public void SetRenderTarget(RenderTargetIdentifier rt, int mipLevel) => SetRenderTarget(rt);
        public void SetRenderTarget(RenderTargetIdentifier rt, int mipLevel, CubemapFace cubemapFace, int depthSlice) => SetRenderTarget(rt);
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) => SetRenderTarget(color);
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1.0f) => m_Commands.Add(() => GL.Clear(clearDepth, clearColor, backgroundColor, depth));

        /// <summary>
        /// A negative width or height is passed on unchanged here, whereas Unity reads it as the
        /// camera pixel size divided by its magnitude.
        /// </summary>
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point, RenderTextureFormat format = RenderTextureFormat.Default)
            => m_Commands.Add(() => { var rt = RenderTexture.GetTemporary(width, height, depthBuffer, format); rt.filterMode = filter; s_TemporaryRTs[nameID] = rt; });
        public void ReleaseTemporaryRT(int nameID)
            => m_Commands.Add(() => { if (s_TemporaryRTs.Remove(nameID, out var rt)) RenderTexture.ReleaseTemporary(rt); });

        /// <summary>
        /// These draw calls record nothing, so executing the buffer draws no geometry, whereas
        /// Unity adds each draw to the buffer.
        /// </summary>
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) { }
        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count = -1, MaterialPropertyBlock properties = null) { }
        public void DrawProcedural(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount = 1, MaterialPropertyBlock properties = null) { }
        /// <summary>
        /// Viewport and view-projection changes are dropped here, whereas Unity records them for
        /// the draws that follow.
        /// </summary>
        public void SetViewport(Rect pixelRect) { }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }

        public void SetGlobalFloat(string name, float value) => SetGlobalFloat(Shader.PropertyToID(name), value);
        public void SetGlobalFloat(int nameID, float value) => m_Commands.Add(() => Shader.SetGlobalFloat(nameID, value));
        public void SetGlobalInt(string name, int value) => SetGlobalInt(Shader.PropertyToID(name), value);
        public void SetGlobalInt(int nameID, int value) => m_Commands.Add(() => Shader.SetGlobalInt(nameID, value));
        public void SetGlobalInteger(string name, int value) => SetGlobalInteger(Shader.PropertyToID(name), value);
        public void SetGlobalInteger(int nameID, int value) => m_Commands.Add(() => Shader.SetGlobalInteger(nameID, value));
        public void SetGlobalVector(string name, Vector4 value) => SetGlobalVector(Shader.PropertyToID(name), value);
        public void SetGlobalVector(int nameID, Vector4 value) => m_Commands.Add(() => Shader.SetGlobalVector(nameID, value));
        public void SetGlobalColor(string name, Color value) => SetGlobalColor(Shader.PropertyToID(name), value);
        public void SetGlobalColor(int nameID, Color value) => m_Commands.Add(() => Shader.SetGlobalColor(nameID, value));
        public void SetGlobalMatrix(string name, Matrix4x4 value) => SetGlobalMatrix(Shader.PropertyToID(name), value);
        public void SetGlobalMatrix(int nameID, Matrix4x4 value) => m_Commands.Add(() => Shader.SetGlobalMatrix(nameID, value));
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) => SetGlobalTexture(Shader.PropertyToID(name), value);
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => m_Commands.Add(() => Shader.SetGlobalTexture(nameID, ResolveTexture(value)));
        public void SetGlobalBuffer(string name, GraphicsBuffer value) => SetGlobalBuffer(Shader.PropertyToID(name), value);
        public void SetGlobalBuffer(int nameID, GraphicsBuffer value) => m_Commands.Add(() => Shader.SetGlobalBuffer(nameID, value));
        public void SetGlobalBuffer(string name, ComputeBuffer value) => SetGlobalBuffer(Shader.PropertyToID(name), value);
        public void SetGlobalBuffer(int nameID, ComputeBuffer value) => m_Commands.Add(() => Shader.SetGlobalBuffer(nameID, value));
        public void SetGlobalFloatArray(string name, float[] values) => SetGlobalFloatArray(Shader.PropertyToID(name), values);
        public void SetGlobalFloatArray(int nameID, float[] values) { var copy = (float[])values.Clone(); m_Commands.Add(() => Shader.SetGlobalFloatArray(nameID, copy)); }
        public void SetGlobalVectorArray(string name, Vector4[] values) => SetGlobalVectorArray(Shader.PropertyToID(name), values);
        public void SetGlobalVectorArray(int nameID, Vector4[] values) { var copy = (Vector4[])values.Clone(); m_Commands.Add(() => Shader.SetGlobalVectorArray(nameID, copy)); }
        public void EnableShaderKeyword(string keyword) => m_Commands.Add(() => Shader.EnableKeyword(keyword));
        public void DisableShaderKeyword(string keyword) => m_Commands.Add(() => Shader.DisableKeyword(keyword));

        // Data is copied when the command is recorded, as the engine does.
        public void SetBufferData<T>(GraphicsBuffer buffer, T[] data) where T : struct { var copy = (T[])data.Clone(); m_Commands.Add(() => buffer.SetData(copy)); }
        public void SetBufferData<T>(GraphicsBuffer buffer, List<T> data) where T : struct { var copy = data.ToArray(); m_Commands.Add(() => buffer.SetData(copy)); }
        public void SetBufferData<T>(ComputeBuffer buffer, T[] data) where T : struct { var copy = (T[])data.Clone(); m_Commands.Add(() => buffer.SetData(copy)); }
        public void SetBufferData<T>(ComputeBuffer buffer, List<T> data) where T : struct { var copy = data.ToArray(); m_Commands.Add(() => buffer.SetData(copy)); }
    }
}
