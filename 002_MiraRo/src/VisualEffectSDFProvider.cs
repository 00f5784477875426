/*
 * Describes a box in this object's rotated frame, offset by center and sized by size but not
 * scaled by the object's own scale, that holds a 3D SDF texture. It hands the box's world centre,
 * the object's Euler angles, the box size and the texture to visual effects. The gizmos draw the
 * box along with its two opposite corners.
 */
using System;
using UnityEngine;
using UnityEssentials;

namespace MiraRo {
    public class VisualEffectSDFProvider : MonoBehaviour {
        [System.Serializable]
        public class BakeSettings {
            public enum BakeSource {
                Colliders,
                AreaBoxes
            }

            public BakeSource bakeSource;
            [IntPopup(new int[] { 16, 32, 64, 128 })]
            public int resolution = 32;
        }

        [SerializeField] private Vector3 center = Vector3.zero;
        [SerializeField] private Vector3 size = Vector3.one;
        [SerializeField] private BakeSettings bake = new();
        [SerializeField] private Texture3D sdf;
        [SerializeField, Button("Bake")] private Null _;

        public void GetVFXParameters(out Vector3 center, out Vector3 angles, out Vector3 size, out Texture3D sdf) {
            Matrix4x4 matrix = GetSDFToWorldMatrix();
            // SDF-space origin maps to transform.position plus the rotated center offset.
            center = matrix.MultiplyPoint(Vector3.zero);
            angles = transform.eulerAngles;
            size = this.size;
            sdf = this.sdf;
        }

        /// <summary>
        /// The unit cube is scaled by size, then shifted by center, then rotated and placed by the
        /// transform. For example, with no rotation, position 0, center (0,1,0) and size 2, the
        /// point (0.5,0,0) maps to (1,1,0).
        /// </summary>
        private Matrix4x4 GetSDFToWorldMatrix() {
            Matrix4x4 transformMatrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            Matrix4x4 centerMatrix = Matrix4x4.Translate(center);
            Matrix4x4 sizeMatrix = Matrix4x4.Scale(size);
            return transformMatrix * centerMatrix * sizeMatrix;
        }

        private Vector3 SDFToWorldPoint(Vector3 uvw) {
            // Shifts 0..1 texture coordinates to -0.5..0.5, so 0.5 on each axis lands on the box
            // centre and 0 and 1 land on opposite corners.
            uvw -= Vector3.one * 0.5f;
            Matrix4x4 matrix = GetSDFToWorldMatrix();
            return matrix.MultiplyPoint(uvw);
        }

        private void OnDrawGizmosSelected() {
            Gizmos.color = Color.red;
            ExtraGizmos.DrawPoint(SDFToWorldPoint(Vector3.zero), 0.1f);
            Gizmos.color = Color.blue;
            ExtraGizmos.DrawPoint(SDFToWorldPoint(Vector3.one), 0.1f);
            Gizmos.color = Color.white;
            // Drawing a unit cube under this matrix traces exactly the box that the texture fills.
            Gizmos.matrix = GetSDFToWorldMatrix();
            Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
        }
    }
}
