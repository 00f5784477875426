/*
 * Renders a heightmap with one material pass into a temporary single-channel float render texture,
 * reads it back into outputTexture, and builds a square grid mesh whose vertex heights are sampled
 * from that texture. With triangleMesh set the grid is triangulated and lit with recalculated
 * normals; otherwise it is drawn as points. Generate does all the work in one call and assigns the
 * result to this object's MeshFilter.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEssentials;

namespace MiraRo
{
    public class TerrainMeshGen : MonoBehaviour
    {
        public Material material;
        public int pass;
        [TexturePreview(false, 256, 0u)]
        public Texture2D outputTexture;
        [Button("Generate")]
        public Null _;
        public int renderResolution = 256;
        public int meshResolution = 256;
        public bool triangleMesh;
        private MeshFilter meshFilter;

        public void Generate()
        {
            // RFloat with no depth buffer holds a single float height per texel.
            RenderTexture rt = RenderTexture.GetTemporary(renderResolution, renderResolution, 0, RenderTextureFormat.RFloat);
            // A null source means the material pass alone produces the heights.
            Graphics.Blit(null, rt, material, pass);

            // The last argument selects linear space, so values read back are not changed by sRGB
            // conversion; no mipmaps are made.
            outputTexture = new Texture2D(renderResolution, renderResolution, TextureFormat.RFloat, false, true);

            // ReadPixels copies from whatever render texture is active, so rt must be active
            // first; it is cleared again before release.
            RenderTexture.active = rt;
            outputTexture.ReadPixels(new Rect(0, 0, renderResolution, renderResolution), 0, 0);
            outputTexture.Apply();

            Mesh mesh = new Mesh();
            Vector3[] vertices = new Vector3[meshResolution * meshResolution];
            Vector2[] uv = new Vector2[meshResolution * meshResolution];

            for (int y = 0; y < meshResolution; y++)
                for (int x = 0; x < meshResolution; x++)
                {
                    // Dividing by meshResolution - 1 makes the grid span 0 to 1 inclusive: at 256,
                    // x = 255 gives 1.
                    Vector2 normalizedPos = new Vector2(x / (meshResolution - 1f), y / (meshResolution - 1f));
                    uv[y * meshResolution + x] = normalizedPos;
                    // Bilinear sampling lets meshResolution differ from renderResolution.
                    float height = outputTexture.GetPixelBilinear(normalizedPos.x, normalizedPos.y).r;
                    vertices[y * meshResolution + x] = normalizedPos.XVY(height);
                }

            // A 256 x 256 grid has 65536 vertices, one more than 16-bit indices can address, so
            // the format is set before the vertices.
            mesh.indexFormat = IndexFormat.UInt32;
            mesh.vertices = vertices;
            mesh.uv = uv;

            // Each grid cell gets two triangles, so 256 vertices per side give 255 x 255 x 2 =
            // 130050 triangles.
            if (triangleMesh)
            {
                var triangles = new System.Collections.Generic.List<int>();

                for (int y = 0; y < meshResolution - 1; y++)
                    for (int x = 0; x < meshResolution - 1; x++)
                    {
                        // i is the cell's corner at (x, y); i + meshResolution is the vertex one
                        // row up, and i + 1 the one to the right.
                        int i = y * meshResolution + x;
                        triangles.Add(i);
                        triangles.Add(i + meshResolution);
                        triangles.Add(i + meshResolution + 1);

                        triangles.Add(i);
                        triangles.Add(i + meshResolution + 1);
                        triangles.Add(i + 1);
                    }

                mesh.SetIndices(triangles.ToArray(), MeshTopology.Triangles, 0);
                mesh.RecalculateNormals();
            }
            else
            {
                // Point mode draws each vertex once by its own index and computes no normals.
                var indices = Enumerable.Range(0, meshResolution * meshResolution).ToArray();
                mesh.SetIndices(indices, MeshTopology.Points, 0);
            }

            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rt);

            GetComponent<MeshFilter>().mesh = mesh;
        }
    }

}
