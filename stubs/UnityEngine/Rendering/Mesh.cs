// Stand-in for UnityEngine's Mesh: vertex data and sub-mesh indices kept in memory, with real normal and bounds computation.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Color[] m_Colors = new Color[0];
        private Vector4[][] m_UVs = new Vector4[8][];
        private List<int[]> m_Indices = new List<int[]> { new int[0] };
        private List<MeshTopology> m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
        private Bounds m_Bounds;

        public Mesh() { }

        internal static Mesh CopyOf(Mesh src)
        {
            var m = new Mesh
            {
                m_Vertices = (Vector3[])src.m_Vertices.Clone(),
                m_Normals = (Vector3[])src.m_Normals.Clone(),
                m_Tangents = (Vector4[])src.m_Tangents.Clone(),
                m_Colors = (Color[])src.m_Colors.Clone(),
                m_Bounds = src.m_Bounds,
                indexFormat = src.indexFormat,
            };
            for (int i = 0; i < 8; i++) m.m_UVs[i] = (Vector4[])src.m_UVs[i]?.Clone();
            m.m_Indices = src.m_Indices.ConvertAll(a => (int[])a.Clone());
            m.m_Topology = new List<MeshTopology>(src.m_Topology);
            return m;
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        /// <summary>
        /// Always true here; in Unity it is false for a mesh imported without read/write access or
        /// after UploadMeshData(true).
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = value == null ? new Vector4[0] : (Vector4[])value.Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); }
        public Color32[] colors32
        {
            get => Array.ConvertAll(m_Colors, c => (Color32)c);
            set => m_Colors = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c);
        }
        public Vector2[] uv { get => GetUV2(0); set => SetUVs(0, value); }
        public Vector2[] uv2 { get => GetUV2(1); set => SetUVs(1, value); }
        public Vector2[] uv3 { get => GetUV2(2); set => SetUVs(2, value); }
        public Vector2[] uv4 { get => GetUV2(3); set => SetUVs(3, value); }

        private Vector2[] GetUV2(int channel) => m_UVs[channel] == null ? new Vector2[0] : Array.ConvertAll(m_UVs[channel], v => new Vector2(v.x, v.y));

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void GetVertices(List<Vector3> into) { into.Clear(); into.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void GetNormals(List<Vector3> into) { into.Clear(); into.AddRange(m_Normals); }
        public void SetTangents(List<Vector4> inTangents) => tangents = inTangents?.ToArray();
        public void SetTangents(Vector4[] inTangents) => tangents = inTangents;
        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray();
        public void SetColors(Color32[] inColors) => colors32 = inColors;

        public void SetUVs(int channel, Vector2[] uvs) => m_UVs[channel] = uvs == null ? null : Array.ConvertAll(uvs, v => new Vector4(v.x, v.y, 0, 0));
        public void SetUVs(int channel, List<Vector2> uvs) => SetUVs(channel, uvs?.ToArray());
        public void SetUVs(int channel, Vector3[] uvs) => m_UVs[channel] = uvs == null ? null : Array.ConvertAll(uvs, v => new Vector4(v.x, v.y, v.z, 0));
        public void SetUVs(int channel, List<Vector3> uvs) => SetUVs(channel, uvs?.ToArray());
        public void SetUVs(int channel, Vector4[] uvs) => m_UVs[channel] = (Vector4[])uvs?.Clone();
        public void SetUVs(int channel, List<Vector4> uvs) => SetUVs(channel, uvs?.ToArray());
        public void GetUVs(int channel, List<Vector2> into) { into.Clear(); into.AddRange(GetUV2(channel)); }
        public void GetUVs(int channel, List<Vector4> into) { into.Clear(); if (m_UVs[channel] != null) into.AddRange(m_UVs[channel]); }

        public int subMeshCount
        {
            get => m_Indices.Count;
            set
            {
                while (m_Indices.Count < value) { m_Indices.Add(new int[0]); m_Topology.Add(MeshTopology.Triangles); }
                if (value < m_Indices.Count) { m_Indices.RemoveRange(value, m_Indices.Count - value); m_Topology.RemoveRange(value, m_Topology.Count - value); }
            }
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_Indices.Count; i++) if (m_Topology[i] == MeshTopology.Triangles) all.AddRange(m_Indices[i]);
                return all.ToArray();
            }
            set { subMeshCount = 1; SetTriangles(value, 0); }
        }

        public int[] GetTriangles(int submesh) => m_Topology[submesh] == MeshTopology.Triangles ? (int[])m_Indices[submesh].Clone() : new int[0];
        public int[] GetIndices(int submesh) => (int[])m_Indices[submesh].Clone();
        public MeshTopology GetTopology(int submesh) => m_Topology[submesh];
        public uint GetIndexCount(int submesh) => (uint)m_Indices[submesh].Length;

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(triangles?.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(indices?.ToArray(), topology, submesh, calculateBounds, baseVertex);

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (submesh < 0 || submesh >= m_Indices.Count) throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be less than subMeshCount.");
            var copy = indices == null ? new int[0] : (int[])indices.Clone();
            foreach (int i in copy)
                if (i + baseVertex < 0 || i + baseVertex >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            if (baseVertex != 0) for (int i = 0; i < copy.Length; i++) copy[i] += baseVertex;
            m_Indices[submesh] = copy;
            m_Topology[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }

        /// <summary>
        /// keepVertexLayout is ignored here: every vertex attribute, UV channel and sub-mesh is
        /// dropped whatever the argument, whereas Unity keeps the vertex attribute layout when it
        /// is true.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            m_UVs = new Vector4[8][];
            m_Indices = new List<int[]> { new int[0] };
            m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
            m_Bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted: each triangle adds its unnormalised face normal (length = twice its area) to its three vertices.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_Indices.Count; s++)
            {
                if (m_Topology[s] != MeshTopology.Triangles) continue;
                var idx = m_Indices[s];
                for (int t = 0; t + 2 < idx.Length; t += 3)
                {
                    Vector3 a = m_Vertices[idx[t]], b = m_Vertices[idx[t + 1]], c = m_Vertices[idx[t + 2]];
                    var face = Vector3.Cross(b - a, c - a);
                    n[idx[t]] += face;
                    n[idx[t + 1]] += face;
                    n[idx[t + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        /// <summary>
        /// Both do nothing in this stub: no GPU copy exists, and markNoLongerReadable is ignored,
        /// so the vertex data stays readable, unlike Unity, which frees the CPU-side data when it
        /// is true.
        /// </summary>
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
    }
}
