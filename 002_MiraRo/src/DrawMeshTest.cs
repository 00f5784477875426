/*
 * Draws a mesh at this object's transform every LateUpdate, in edit mode as well. It uses either
 * Graphics.DrawMesh on the object's layer or Graphics.RenderMesh with per-object motion vectors.
 * previousMatrix carries the last drawn transform from frame to frame and is seeded in OnEnable.
 */
using UnityEngine;

namespace MiraRo
{
    [ExecuteAlways]
    public class DrawMeshTest : MonoBehaviour
    {
        public enum Mode { DrawMesh, RenderMesh }

        [SerializeField]
        private Mode mode;
        [SerializeField]
        private Mesh mesh;
        [SerializeField]
        private Material material;

        private Matrix4x4 previousMatrix;

        private void OnEnable() => previousMatrix = transform.localToWorldMatrix;

        private void LateUpdate()
        {
            // With no mesh assigned, nothing is drawn and previousMatrix keeps its old value.
            if (!mesh)
                return;

            if (mode == Mode.DrawMesh)
            {
                Graphics.DrawMesh(mesh, transform.localToWorldMatrix, material, gameObject.layer);
                // Kept current in this mode too, so switching to RenderMesh does not start from a
                // stale matrix.
                previousMatrix = transform.localToWorldMatrix;
            }
            else
            {
                RenderParams rp = new RenderParams(material)
                {
                    entityId = gameObject.GetEntityId(),
                    motionVectorMode = MotionVectorGenerationMode.Object
                };
                Matrix4x4 objectToWorld = transform.localToWorldMatrix;

                Graphics.RenderMesh(ref rp, mesh, 0, objectToWorld, previousMatrix);

                // Keeps this frame's matrix so the next RenderMesh call can produce object motion
                // vectors. The first frame uses the matrix taken on enable.
                previousMatrix = objectToWorld;
            }
        }
    }
}
