/*
 * Fills the whole render target with one colour: each render pushes Color into the material's
 * _Color before the base blit, and Clear sets it back to black.
 */
using UnityEssentials;
using UnityEngine;

namespace MiraRo.Graphics2D
{
    /// <summary>
    /// Fill the texture with a single colour
    /// </summary>
    [AlwaysIncludeShader("Hidden/Graphics2D/Background")]
    public class BackgroundLayer : GraphicsLayer
    {
        protected override string ShaderName => "Hidden/Graphics2D/Background";

        public Color Color { get; set; } = Color.black;

        public BackgroundLayer(Compositor compositor) : base(compositor) { }

        protected override void Initialize() { }

        /// <summary>
        /// Black is also the initial value, so a cleared layer matches a freshly built one.
        /// </summary>
        public override void Clear()
        {
            Color = Color.black;
        }

        protected override void ApplyMaterialProperties()
        {
            material.SetColor("_Color", Color);
            base.ApplyMaterialProperties();
        }
    }
}
