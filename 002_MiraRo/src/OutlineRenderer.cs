/*
 * Collects outline requests for the current frame. Callers add renderers, or mesh-and-matrix
 * pairs, with a color, and in play mode the list is cleared at every PreUpdate. A request
 * therefore lasts only until the next frame, and a caller must repeat it to keep an outline
 * visible. Each distinct color gets its own cached copy of the mask material. Init also registers
 * an OutlineRenderPass globally at the configured injection point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEssentials.PlayerLoop;

namespace MiraRo
{
    /// <summary>
    /// An entry takes one of two forms. Renderer-based entries have a null mesh and a default
    /// matrix; mesh-based entries have a null renderer.
    /// </summary>
    public struct OutlineRendererData
    {
        public Renderer renderer;
        public Matrix4x4 matrix;
        public Mesh mesh;
        public Material material;

        public OutlineRendererData(Renderer renderer, Material material)
        {
            this.renderer = renderer;
            this.material = material;
            this.mesh = null;
            this.matrix = default;
        }

        public OutlineRendererData(Matrix4x4 matrix, Mesh mesh, Material material)
        {
            this.matrix = matrix;
            this.mesh = mesh;
            this.material = material;
            this.renderer = null;
        }
    }

    public static class OutlineRenderer
    {
        public static readonly List<OutlineRendererData> outlinedRenderers = new List<OutlineRendererData>();
        private static Dictionary<Color, Material> materials = new Dictionary<Color, Material>();
        static readonly int COLOR_ID = Shader.PropertyToID("_Color");

        public static void Render(Renderer r, Color? color = null)
        {
            if (r != null)
            {
                // Renderers are deduplicated within a frame. A second request for the same
                // renderer is ignored even with another color, so the first color wins.
                if (!outlinedRenderers.Exists(d => d.renderer == r))
                {
                    // A missing color falls back to OutlineRenderSettings.DefaultLineColor.
                    AddData(new OutlineRendererData(r, GetMaterial(color ?? OutlineRenderSettings.DefaultLineColor)));
                }
            }
        }

        public static void Render(IEnumerable<Renderer> renderers, Color? color = null)
        {
            if (renderers == null)
            {
                return;
            }

            foreach (var renderer in renderers)
            { 
                Render(renderer, color);
            }
        }

        /// <summary>
        /// Mesh requests are not deduplicated; each call adds its own entry.
        /// </summary>
        public static void Render(Matrix4x4 matrix, Mesh mesh, Color color)
        {
            if (mesh != null)
            {
                AddData(new OutlineRendererData(matrix, mesh, GetMaterial(color)));
            }
        }

        private static void AddData(OutlineRendererData data)
        {
            // At most 1000 entries are kept per frame. Each extra request logs a warning and is
            // dropped.
            if (outlinedRenderers.Count >= 1000)
            {
                Debug.LogWarning("Attempted to draw more than 1000 outlined meshes.");
                return;
            }

            outlinedRenderers.Add(data);
        }

        [RuntimeInitializeOnLoadMethod]
        static void Init()
        {
            if (Application.isPlaying)
            {
                // Clearing at PreUpdate empties the list before this frame's callers add to it
                // again.
                UpdateLoop.PreUpdate += ClearRenderersList;
            }

            var renderPass = new OutlineRenderPass();
            CustomPassVolume.RegisterUniqueGlobalCustomPass(OutlineRenderSettings.InjectionPoint, renderPass, 0);
        }

        static void ClearRenderersList()
        {
            outlinedRenderers.Clear();
        }

        static Material GetMaterial(Color color)
        {
            // Colors are compared exactly, so every distinct color value creates and keeps its own
            // material.
            if (materials.TryGetValue(color, out var material))
            {
                return material;
            }
            else
            {
                // The copy gets its own _Color, so the shared MaskMaterial stays unchanged.
                material = Object.Instantiate(OutlineRenderSettings.MaskMaterial);
                material.SetColor(COLOR_ID, color);
                materials[color] = material;

                return material;
            }
        }
    }
}
