/*
 * Base component that generates a texture from its settings at the configured resolution. It
 * applies the texture to this object's Renderer under the chosen property through a property
 * block, on Start and on every OnValidate. A fresh block replaces any block already set on the
 * renderer, and OnValidate also runs in the editor, so settings and a Renderer must exist there
 * too.
 */
using MiraRo.Graphics2D;
using UnityEssentials;
using UnityEngine;

namespace MiraRo {
    public abstract class TextureGeneratorComponent<T> : MonoBehaviour where T : GraphicsGenerator {
        [SerializeField] protected Vector2Int resolution = new(128, 128);
        [SerializeField] protected T settings;
        [SerializeField, MaterialPropertyHintAttribute(MaterialPropertyType.Texture)] protected MaterialPropertyName targetPropertyName;

        protected void Start() {
            Apply();
        }

        protected virtual void OnValidate() {
            Apply();
        }

        protected void Apply() {
            RenderTexture tex = settings.Generate(resolution);
            Renderer rend = GetComponent<Renderer>();
            MaterialPropertyBlock block = new();
            block.SetTexture(targetPropertyName, tex);
            rend.SetPropertyBlock(block);
        }
    }
}
