/*
 * Draws the terrain heightmap as a full-target blit tinted by a low-to-high colour gradient with
 * contour lines, taking map data, map transform, contour spacing, range and colours from the map
 * compositor on each render.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEssentials;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Renders terrain + elevation map tinted by a colour gradient.
    /// </summary>
    [AlwaysIncludeShader("Hidden/Graphics2D/TerrainMap")]
    public class TerrainMapLayer : GraphicsLayer
    {
        public float terrainGradientBaseAltitude;
        /// <summary>
        /// The gradient spans base to base + range; with base 0 and range 100 it covers altitudes 0
        /// to 100.
        /// </summary>
        public float terrainGradientAltitudeRange = 100;

        protected override string ShaderName => "Hidden/Graphics2D/TerrainMap";

        public TerrainMapLayer(Compositor compositor) : base(compositor) { }

        protected override void Initialize() { }

        public override void Clear() { }

        protected override void ApplyMaterialProperties()
        {
            // With any other compositor the error is logged and the material keeps its previous
            // properties.
            if (Compositor is not MapGraphicsCompositor mapCompositor)
            {
                Debug.LogError("No world context");
                return;
            }
            MapData mapData = mapCompositor.mapData;
            // Missing map data or heightmap falls back to a black texture and, on the next line,
            // to a zero height range.
            material.SetTexture("_TerrainMap", mapData && mapData.Heightmap ? mapData.Heightmap : Texture2D.blackTexture);
            material.SetVector("_TerrainMapRange", mapData ? mapData.HeightmapRange.ToVector2() : Vector2.zero);
            material.SetVector("_HeightMapColorHeights", new Vector2(terrainGradientBaseAltitude, terrainGradientBaseAltitude + terrainGradientAltitudeRange));
            material.SetVector("_MapTransform", new Vector4(
                mapCompositor.mapTranslation.x,
                mapCompositor.mapTranslation.y,
                mapCompositor.mapRotation,
                mapCompositor.mapSize));
            material.SetFloat("_ContourSpacing", mapCompositor.contourSpacing);
            material.SetColor("_ContourColor", mapCompositor.renderSettings.terrainContourLineColor);
            material.SetColor("_HeightMapLowColor", mapCompositor.renderSettings.terrainGradientLowColor);
            material.SetColor("_HeightMapHighColor", mapCompositor.renderSettings.terrainGradientHighColor);

            // final transform to UV-space
            int res = Compositor.referenceResolution;
            // Same resolution vector as the icon layer: res 512 gives (512, 512, 1/512, 1/512).
            material.SetVector("_Resolution", new Vector4(res, res, 1f / res, 1f / res));
            material.SetFloat("_Range", mapCompositor.range);
        }

        protected override void Blit(CommandBuffer commandBuffer, RenderTexture target)
        {
            // Delegates unchanged to the base blit of the material over the target.
            base.Blit(commandBuffer, target);
        }
    }
}
