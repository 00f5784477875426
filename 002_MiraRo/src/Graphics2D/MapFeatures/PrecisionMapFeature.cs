/*
 * A map feature listed as "Precision Map" whose OnDraw draws nothing.
 */
namespace MiraRo.Graphics2D.MapFeatures 
{ 
    using System;

    [Serializable]
    public class PrecisionMapFeature : MapFeature
    {
        public override string CustomName => "Precision Map";

        public override void OnDraw(WorldMapRenderer renderer, MapGraphicsCompositor comp, float deltaTime)
        {
        }
    }
}
