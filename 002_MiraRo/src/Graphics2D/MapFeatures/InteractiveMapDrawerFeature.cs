/*
 * Adapts an InteractiveMapPathSelector to the feature stack, so each feature draw hands the
 * compositor to its path-network drawing.
 */
using UnityEngine;

namespace MiraRo.Graphics2D.MapFeatures
{
    [System.Serializable]
    public class InteractiveMapDrawerFeature : MapFeature
    {
        public InteractiveMapPathSelector drawer;

        public override string CustomName => "Interactive Map UI";

        public override void OnDraw(WorldMapRenderer renderer, MapGraphicsCompositor comp, float deltaTime)
        {
            drawer.DrawPathNetwork(comp);
        }
    }
}
