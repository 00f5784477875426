/*
 * Defines an oriented box volume relative to the GameObject's transform, using a local center and
 * size. It answers point containment and closest-point queries in world space by converting the
 * point into the transform's local space and back. The same local values feed the selected-object
 * gizmo and the IBoundsComponent members, where GetBoxParameters turns them into a world center,
 * Euler angles and a scaled size.
 */
using UnityEngine;
using UnityEssentials;

namespace MiraRo
{
    public class AreaBox : MonoBehaviour, IBoundsComponent
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one * 10f;

        public Color gizmoColor = Color.blue;

        /// <summary>
        /// The test is inclusive on every face: with center zero and size (10,10,10), a point at
        /// local (5,0,0) counts as inside and (5.01,0,0) does not.
        /// </summary>
        public bool IsPointInside(Vector3 point)
        {
            Vector3 halfSize = size * 0.5f;

            // Convert the point to local space
            Vector3 localPoint = transform.InverseTransformPoint(point);
            localPoint -= center;

            // Check if the point is within the box
            return Mathf.Abs(localPoint.x) <= halfSize.x
                && Mathf.Abs(localPoint.y) <= halfSize.y
                && Mathf.Abs(localPoint.z) <= halfSize.z;
        }

        /// <summary>
        /// Each local axis is clamped on its own, so a point already inside comes back unchanged
        /// and a point outside lands on the nearest face, edge or corner.
        /// </summary>
        public Vector3 GetClosestPoint(Vector3 point)
        {
            // Convert the target point to the local space of the area
            Vector3 localPoint = transform.InverseTransformPoint(point);

            // Clamp the local point within the bounds of the area
            localPoint.x = Mathf.Clamp(localPoint.x, center.x - size.x * 0.5f, center.x + size.x * 0.5f);
            localPoint.y = Mathf.Clamp(localPoint.y, center.y - size.y * 0.5f, center.y + size.y * 0.5f);
            localPoint.z = Mathf.Clamp(localPoint.z, center.z - size.z * 0.5f, center.z + size.z * 0.5f);

            // Convert the point back into world space
            return transform.TransformPoint(localPoint);
        }

        private void OnDrawGizmosSelected()
        {
            // These locals shadow the fields and hold world-space values rather than the local
            // center and size.
            GetBoxParameters(out Vector3 center, out Vector3 angles, out Vector3 size);
            Gizmos.matrix = Matrix4x4.TRS(center, Quaternion.Euler(angles), size);
            Gizmos.color = enabled ? gizmoColor.WithAlpha(1f) : Color.gray4;
            ExtraGizmos.DrawCombinedCube(Vector3.zero, Vector3.one, gizmoColor.a * .5f);
        }

        #region IBoundsComponent
        public BoundsPropertyFlags BoundsProperties => BoundsPropertyFlags.Center | BoundsPropertyFlags.Size;

        public void SetBounds(Bounds bounds, int index, bool moveTransform)
        {
            center = bounds.center;
            size = bounds.size;
        }

        public void GetBoxParameters(out Vector3 center, out Vector3 angles, out Vector3 size)
        {
            center = transform.TransformPoint(this.center);
            angles = transform.eulerAngles;
            size = Vector3.Scale(transform.localScale, this.size);
        }
        #endregion
    }
}
