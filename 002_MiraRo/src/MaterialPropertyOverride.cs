/*
 * Applies per-renderer float, color and texture overrides through a MaterialPropertyBlock, so the
 * shared material asset is left unchanged. Apply reads the renderer's current block and writes
 * each override array in turn: floats, then colors, then textures. It then sets the block back.
 * Apply runs at Start, after inspector edits, and every frame outside play mode.
 */
using System;
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    [ExecuteAlways]
    [RequireComponent(typeof(Renderer))]
    public class MaterialPropertyOverride : MonoBehaviour
    {
        /// <summary>
        /// Each override kind writes its own value into a block, so Apply can treat all three
        /// arrays alike.
        /// </summary>
        public abstract class PropertyOverride : IDrawInlined
        {
            public abstract void Apply(MaterialPropertyBlock block);
        }

        [Serializable]
        public class FloatOverride : PropertyOverride
        {
            [MaterialPropertyHint(MaterialPropertyType.Float)]
            public MaterialPropertyName propertyName;
            public float value;

            public override void Apply(MaterialPropertyBlock block)
            {
                block.SetFloat(this.propertyName, this.value);
            }
        }

        [Serializable]
        public class ColorOverride : PropertyOverride
        {
            [MaterialPropertyHint(MaterialPropertyType.Vector)]
            public MaterialPropertyName propertyName;
            public Color color;

            public override void Apply(MaterialPropertyBlock block)
            {
                block.SetColor(this.propertyName, this.color);
            }
        }

        [Serializable]
        public class TextureOverride : PropertyOverride
        {
            [MaterialPropertyHint(MaterialPropertyType.Texture)]
            public MaterialPropertyName propertyName;
            public Texture texture;

            public override void Apply(MaterialPropertyBlock block)
            {
                // An unset texture writes nothing. The material's texture, or a texture already in
                // the renderer's block, then stays in place.
                if (this.texture)
                {
                    block.SetTexture(this.propertyName, this.texture);
                }
            }
        }

        public FloatOverride[] floatOverrides;
        public ColorOverride[] colorOverrides;
        public TextureOverride[] textureOverrides;

        private MaterialPropertyBlock block;

        public void Apply()
        {
            // RequireComponent guarantees a Renderer is present on this object.
            var renderer = this.GetComponent<Renderer>();

            if (this.block == null)
            {
                this.block = new MaterialPropertyBlock();
            }

            // Reading the existing block first keeps properties set by other components. Overrides
            // replace only the names they target, and within an array a later entry with the same
            // name wins.
            renderer.GetPropertyBlock(this.block);

            // Null arrays, for example ones not yet serialized, are skipped.
            if (this.floatOverrides != null)
            {
                foreach (var o in this.floatOverrides)
                    o.Apply(this.block);
            }

            if (this.colorOverrides != null)
            {
                foreach (var o in this.colorOverrides)
                    o.Apply(this.block);
            }

            if (this.textureOverrides != null)
            {
                foreach (var o in this.textureOverrides)
                    o.Apply(this.block);
            }

            renderer.SetPropertyBlock(this.block);
        }

        private void Start()
        {
            this.Apply();
        }

        private void OnValidate()
        {
            this.Apply();
        }

        private void Update()
        {
            // In play mode overrides are applied only at Start, so changes made at runtime need a
            // call to Apply.
            if (!Application.isPlaying)
            {
                this.Apply();
            }
        }
    }
}
