// Stand-in for UnityEssentials.Meshes' MeshBuilder (collects vertices, normals and triangles into a Mesh).
using System.Collections.Generic;
using UnityEngine;

namespace UnityEssentials.Meshes
{
    public class MeshBuilder
    {
        private readonly List<Vector3> vertices = new();
        private readonly List<Vector3> normals = new();
        private readonly List<int> triangles = new();

        /// A UV sphere with smooth normals: latitude bands from pole to pole, longitude segments around.
        public void AddSphere(Vector3 center, float radius, int latitudeSegments, int longitudeSegments)
        {
            int start = vertices.Count;
            for (int i = 0; i <= latitudeSegments; i++)
            {
                float theta = Mathf.PI * i / latitudeSegments;
                for (int j = 0; j <= longitudeSegments; j++)
                {
                    float phi = 2f * Mathf.PI * j / longitudeSegments;
                    var dir = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi));
                    vertices.Add(center + dir * radius);
                    normals.Add(dir);
                }
            }

            int row = longitudeSegments + 1;
            for (int i = 0; i < latitudeSegments; i++)
            {
                for (int j = 0; j < longitudeSegments; j++)
                {
                    int a = start + i * row + j;
                    int b = a + row;
                    // Clockwise seen from outside (the engine's front face).
                    triangles.Add(a); triangles.Add(a + 1); triangles.Add(b);
                    triangles.Add(a + 1); triangles.Add(b + 1); triangles.Add(b);
                }
            }
        }

        /// A flat triangle; a zero normal means the face normal of the clockwise winding.
        public void AddTriangle(Vector3 a, Vector3 b, Vector3 c, Vector3 normal)
        {
            if (normal == Vector3.zero)
                normal = Vector3.Cross(b - a, c - a).normalized;

            int start = vertices.Count;
            vertices.Add(a); vertices.Add(b); vertices.Add(c);
            normals.Add(normal); normals.Add(normal); normals.Add(normal);
            triangles.Add(start); triangles.Add(start + 1); triangles.Add(start + 2);
        }

        /// A flat quad from its corners in order around the edge.
        public void AddQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal)
        {
            if (normal == Vector3.zero)
                normal = Vector3.Cross(b - a, c - a).normalized;

            int start = vertices.Count;
            vertices.Add(a); vertices.Add(b); vertices.Add(c); vertices.Add(d);
            for (int i = 0; i < 4; i++) normals.Add(normal);
            triangles.Add(start); triangles.Add(start + 1); triangles.Add(start + 2);
            triangles.Add(start); triangles.Add(start + 2); triangles.Add(start + 3);
        }

        public Mesh CreateMesh()
        {
            var mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
            return mesh;
        }

        public void Clear()
        {
            vertices.Clear();
            normals.Clear();
            triangles.Clear();
        }
    }
}
