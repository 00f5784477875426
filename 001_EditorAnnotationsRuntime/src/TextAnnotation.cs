/*
 * Defines a scene annotation component that holds a tag, a title, details, a display shape, a
 * radius and a completion flag, plus a static cache of gizmo meshes. EnsureMeshCreation builds the
 * diamond, sphere and two pointer meshes in one pass. The static mesh fields stay null until it
 * has run, so callers invoke it before reading them.
 */
using UnityEssentials;
using UnityEngine;
using UnityEssentials.Meshes;

namespace EditorAnnotations.Runtime
{
    public class TextAnnotation : MonoBehaviour
    {
        [EnumButtonGroup]
        public AnnotationTag type = AnnotationTag.General;
        public string title = "(Title)";
        [Multiline(4)]
        public string details = "";
        public bool syncObjectName = false;

        [EnumButtonGroup]
        public ShapeType shape = ShapeType.Sphere;
        public bool showInSceneView = true;
        public bool complete = false;
        public float radius = .1f;

        public enum AnnotationTag : int
        {
            General,
            Feature,
            Todo,

            Minor,
            Major,
            Critical
        }
        public enum ShapeType : int
        {
            Sphere,
            Diamond,
            LineSphere,
            Pointer
        }
        public static class GizmoShapes
        {
            public static Mesh diamond;
            public static Mesh sphere;
            public static Mesh pointerSolid;
            public static Mesh pointerWire;
            public static void EnsureMeshCreation()
            {
                // Only diamond is checked. This works because all four meshes are assigned
                // together in this one call, so a non-null diamond means the rest exist too.
                if (diamond != null) return;
                MeshBuilder builder = new MeshBuilder();

                // Both spheres are unit size at the origin. The lower counts, 4 and 4, give the
                // coarse diamond, and 6 and 8 give the smoother sphere.
                builder.AddSphere(Vector3.zero, 1, 4, 4);
                diamond = builder.CreateMesh();
                builder.Clear();

                builder.AddSphere(Vector3.zero, 1, 6, 8);
                sphere = builder.CreateMesh();
                builder.Clear();

                // The pointer's tip sits at the origin, and its square base lies at height 2 with
                // corners 0.8 off the axis along x and z.
                Vector3 bot = Vector3.zero;
                Vector3 right = new Vector3(-.8f, 2, 0);
                Vector3 back = new Vector3(0, 2, -.8f);
                Vector3 left = new Vector3(.8f, 2, 0);
                Vector3 front = new Vector3(0, 2, .8f);
                Vector3 top = new Vector3(0, 2, 0);

                builder.AddTriangle(bot, right, back, Vector3.zero);
                builder.AddTriangle(bot, back, left, Vector3.zero);
                builder.AddTriangle(bot, left, front, Vector3.zero);
                builder.AddTriangle(bot, front, right, Vector3.zero);
                // No Clear follows, so pointerSolid below also contains these four side triangles
                // along with the top cap.
                pointerWire = builder.CreateMesh();

                builder.AddTriangle(top, back, right, Vector3.up);
                builder.AddTriangle(top, left, back, Vector3.up);
                builder.AddTriangle(top, front, left, Vector3.up);
                builder.AddTriangle(top, right, front, Vector3.up);
                builder.AddQuad(right, back, front, left, Vector3.up);
                pointerSolid = builder.CreateMesh();
                // Normals are recalculated from the solid mesh's geometry, replacing the normals
                // passed to AddTriangle and AddQuad.
                pointerSolid.RecalculateNormals();
            }
        }
    }
}
