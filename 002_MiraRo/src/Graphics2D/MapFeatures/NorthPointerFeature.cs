/*
 * Draws a filled triangle with an N label straight north of the map centre, rotated by the
 * negative map rotation.
 */
namespace MiraRo.Graphics2D.MapFeatures
{
    using System;
    using UnityEssentials;
    using UnityEngine;

    [Serializable]
    public class NorthPointerFeature : MapFeature
    {
        public override string CustomName => "North Pointer";
        public Size distanceFromCenter = Size.Normalized(0.3f);

        public override void OnDraw(WorldMapRenderer renderer, MapGraphicsCompositor comp, float deltaTime)
        {
            comp.Color = comp.renderSettings.rangeLineColor;
            // The normalized distance is scaled by comp.range into an offset; the triangle sits at
            // 95% of it and the label a further 6% of ActualRange below.
            float northOffset = distanceFromCenter.GetNormalized(comp) * comp.range;
            comp.LineWeightPixels = 1;

            Vector2 northPos = renderer.CenterPosition.XZ() + Vector2.up * northOffset * 0.95f;
            comp.Shapes.Draw(northPos, -renderer.Rotation, ShapeType.Polygon, true, Size.Normalized(0.015f), 3);
            comp.TextMeshes.Write("N", northPos + Vector2.down * renderer.ActualRange * 0.06f, Vector2.one * 0.2f, -renderer.Rotation, Vector2.zero, TextAnchor.MiddleCenter);
        }
    }
}
