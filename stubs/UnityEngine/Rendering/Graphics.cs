// Stand-in for UnityEngine's Graphics, GL and RenderParams: draw calls draw nothing; blits, clears and copies act on the stand-in render targets.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera = 0, Object = 1, ForceNoMotion = 2 }

    public struct RenderParams
    {
        public Material material;
        public int layer;
        public uint renderingLayerMask;
        public int rendererPriority;
        public Bounds worldBounds;
        public Camera camera;
        public MotionVectorGenerationMode motionVectorMode;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public MaterialPropertyBlock matProps;
        public EntityId entityId;

        public RenderParams(Material mat)
        {
            this = default;
            material = mat;
            renderingLayerMask = 1;
            motionVectorMode = MotionVectorGenerationMode.Camera;
            shadowCastingMode = ShadowCastingMode.On;
            receiveShadows = true;
        }
    }

    public static class Graphics
    {
        // Like the engine, a blit makes its destination the active render target. A material's shader cannot run here, so only a plain copy writes pixels.
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null, -1);
        public static void Blit(Texture source, Material mat, int pass = -1) => Blit(source, null, mat, pass);
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            RenderTexture.active = dest;
            if (mat == null && dest != null) dest.CopyFrom(source);
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
            if (dst is RenderTexture rt) rt.CopyFrom(src);
            else if (dst is Texture2D t && src != null)
                for (int y = 0; y < t.height; y++)
                    for (int x = 0; x < t.width; x++) t.SetPixel(x, y, src.SamplePixel(x, y));
        }

        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void SetRenderTarget(RenderTexture rt, int mipLevel) => RenderTexture.active = rt;
        public static void ExecuteCommandBuffer(CommandBuffer buffer) => buffer.Execute();

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true, bool useLightProbes = true) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true, bool useLightProbes = true) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows = true, Transform probeAnchor = null) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count = -1, MaterialPropertyBlock properties = null) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices, MaterialPropertyBlock properties = null) { }
        public static void DrawProcedural(Material material, Bounds bounds, MeshTopology topology, int vertexCount, int instanceCount = 1, Camera camera = null, MaterialPropertyBlock properties = null) { }
        public static void RenderMesh(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld, Matrix4x4? prevObjectToWorld = null) { }
        public static void RenderMeshInstanced<T>(in RenderParams rparams, Mesh mesh, int submeshIndex, T[] instanceData, int instanceCount = -1, int startInstance = 0) where T : unmanaged { }
        public static void RenderPrimitives(in RenderParams rparams, MeshTopology topology, int vertexCount, int instanceCount = 1) { }
    }

    public static class GL
    {
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;

        public static bool sRGBWrite { get; set; }
        public static bool invertCulling { get; set; }
        public static bool wireframe { get; set; }

        /// <summary>
        /// Only colour is cleared here and the depth arguments are ignored, whereas Unity also
        /// clears the depth buffer.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1.0f)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active.Fill(backgroundColor);
        }

        /// <summary>
        /// The matrix calls keep no state here, whereas Unity pushes, pops and loads the matrices
        /// used for immediate-mode drawing.
        /// </summary>
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadPixelMatrix() { }
        public static void LoadIdentity() { }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void Color(Color c) { }
        public static void Flush() { }
    }
}
