/*
 * Gathers every Renderer on this object and its children once in Start, and submits them to
 * OutlineRenderer each frame with overrideColor. Renderers added after Start are not included.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo {
    public class OutlineTest : MonoBehaviour {
        [SerializeField] private NullableColor overrideColor = new(false, Color.yellow);

        private Renderer[] renderers;

        private void Start() {
            renderers = GetComponentsInChildren<Renderer>();
        }

        private void Update() {
            OutlineRenderer.Render(renderers, overrideColor);
        }
    }
}
