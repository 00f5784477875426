/*
 * Draws dashed range circles around the map centre every rangeLineSpacing metres, each labelled
 * with its distance where it meets the map's rotated +X axis.
 */
namespace MiraRo.Graphics2D.MapFeatures
{
    using System;
    using MiraRo.Graphics2D;
    using UnityEngine;
    using UnityEssentials;

    [Serializable]
    public class RangeLinesFeature : MapFeature
    {
        public override string CustomName => "Range Lines";
        [Suffix("m", 0f)] public float rangeLineSpacing = 100f;
        public float rangeLabelSize = 0.1f;

        public override void OnDraw(WorldMapRenderer renderer, MapGraphicsCompositor comp, float deltaTime)
        {
            comp.Color = comp.renderSettings.rangeLineColor;
            comp.LineWeightPixels = comp.renderSettings.rangeLineWeight;

            Matrix4x4 compMatrix = Matrix4x4.TRS(renderer.CenterPosition, Quaternion.Euler(0f, renderer.Rotation, 0f), Vector3.one);

            // Caps drawing at 50 circles. With spacing 100 and ActualRange 1000 the limit is 2820,
            // which gives 28 circles; a spacing of 0 never advances and stops here after 50.
            int safeIterator = 0;
            for (float distanceFromCenter = rangeLineSpacing; distanceFromCenter <= renderer.ActualRange * 2.82f; distanceFromCenter += rangeLineSpacing)
            {
                safeIterator++;
                if (safeIterator > 50) break;

                // Circle
                comp.Shapes.OutlineCircle(renderer.CenterPosition.XZ(), 0f, Size.Units(distanceFromCenter), DashStyle.Dashed);

                // Label
                Vector2 labelPos = compMatrix.MultiplyPoint(Vector3.right * distanceFromCenter).XZ();
                // The cast truncates, so with spacing 12.5 the first ring is labelled 12 and the
                // second 25.
                var distance = (int)distanceFromCenter;
                comp.TextMeshes.Write(IntToString(distance), labelPos, Vector2.one * rangeLabelSize, 0f, Vector2.left * (rangeLabelSize * 0.05f), TextAnchor.MiddleRight);
            }
        }
    }
}
