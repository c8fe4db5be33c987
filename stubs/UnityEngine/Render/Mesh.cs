// Stand-in for UnityEngine.Mesh, MeshTopology and CombineInstance (Unity engine, absent here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    // Geometry kept in plain arrays; getters hand out copies as Unity does.
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Vector2[] m_UV = new Vector2[0];
        private Vector2[] m_UV2 = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        private List<MeshTopology> m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
        private Bounds m_Bounds;
        internal MeshFilter owner;   // the filter whose own copy this is (MeshFilter.mesh)

        public Mesh() { }

        public int vertexCount { get { return m_Vertices.Length; } }

        // A new vertex count keeps the other channels, cut or padded to the new count.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                var v = value ?? new Vector3[0];
                foreach (var sub in m_SubMeshes)
                    foreach (int i in sub)
                        if (i >= v.Length)
                        {
                            Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                            return;
                        }
                if (v.Length != m_Vertices.Length)
                {
                    m_Normals = Fit(m_Normals, v.Length);
                    m_Tangents = Fit(m_Tangents, v.Length);
                    m_UV = Fit(m_UV, v.Length);
                    m_UV2 = Fit(m_UV2, v.Length);
                    m_Colors = Fit(m_Colors, v.Length);
                }
                m_Vertices = (Vector3[])v.Clone();
            }
        }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Channel(value, m_Normals, "normals"); } }
        public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { m_Tangents = Channel(value, m_Tangents, "tangents"); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = Channel(value, m_UV, "uv"); } }
        public Vector2[] uv2 { get { return (Vector2[])m_UV2.Clone(); } set { m_UV2 = Channel(value, m_UV2, "uv2"); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = Channel(value, m_Colors, "colors"); } }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0) { Debug.LogError("Mesh.subMeshCount can't be negative"); return; }
                while (m_SubMeshes.Count > value) { m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); m_Topologies.RemoveAt(m_Topologies.Count - 1); }
                while (m_SubMeshes.Count < value) { m_SubMeshes.Add(new int[0]); m_Topologies.Add(MeshTopology.Triangles); }
            }
        }

        // All sub-meshes' triangles in order; setting makes a single sub-mesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_SubMeshes.Count; i++) if (m_Topologies[i] == MeshTopology.Triangles) all.AddRange(m_SubMeshes[i]);
                return all.ToArray();
            }
            set
            {
                var t = value ?? new int[0];
                if (!CheckIndices(t, MeshTopology.Triangles)) return;
                m_SubMeshes.Clear(); m_Topologies.Clear();
                m_SubMeshes.Add((int[])t.Clone()); m_Topologies.Add(MeshTopology.Triangles);
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh)
        {
            if (!CheckSubMesh(submesh)) return new int[0];
            return m_Topologies[submesh] == MeshTopology.Triangles ? (int[])m_SubMeshes[submesh].Clone() : new int[0];
        }

        public int[] GetIndices(int submesh)
        {
            return CheckSubMesh(submesh) ? (int[])m_SubMeshes[submesh].Clone() : new int[0];
        }

        public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (!CheckSubMesh(submesh)) return;
            var t = indices ?? new int[0];
            if (!CheckIndices(t, topology)) return;
            m_SubMeshes[submesh] = (int[])t.Clone();
            m_Topologies[submesh] = topology;
            RecalculateBounds();
        }

        public MeshTopology GetTopology(int submesh) { return CheckSubMesh(submesh) ? m_Topologies[submesh] : MeshTopology.Triangles; }

        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0];
            m_UV = new Vector2[0]; m_UV2 = new Vector2[0]; m_Colors = new Color[0];
            for (int i = 0; i < m_SubMeshes.Count; i++) m_SubMeshes[i] = new int[0];
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex gets the normalized sum of the (area-weighted) normals of the triangles that use it.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_SubMeshes.Count; s++)
            {
                if (m_Topologies[s] != MeshTopology.Triangles) continue;
                var t = m_SubMeshes[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void Optimize() { }
        public void MarkDynamic() { }

        public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>();
            var subs = new List<int[]>();
            var merged = new List<int>();
            bool hasN = true, hasUV = true;
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                var m = ci.mesh;
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
                Matrix4x4 nmat = mat.inverse.transpose;
                int baseIndex = v.Count;
                foreach (var p in m.m_Vertices) v.Add(mat.MultiplyPoint3x4(p));
                if (m.m_Normals.Length == m.m_Vertices.Length) foreach (var q in m.m_Normals) n.Add(nmat.MultiplyVector(q).normalized); else hasN = false;
                if (m.m_UV.Length == m.m_Vertices.Length) uv.AddRange(m.m_UV); else hasUV = false;
                var src = m.GetIndices(ci.subMeshIndex);
                var idx = new int[src.Length];
                for (int i = 0; i < src.Length; i++) idx[i] = src[i] + baseIndex;
                if (mergeSubMeshes) merged.AddRange(idx); else subs.Add(idx);
            }
            Clear();
            m_Vertices = v.ToArray();
            if (hasN) m_Normals = n.ToArray();
            if (hasUV) m_UV = uv.ToArray();
            if (mergeSubMeshes) subs.Add(merged.ToArray());
            m_SubMeshes = subs.Count > 0 ? subs : new List<int[]> { new int[0] };
            m_Topologies = new List<MeshTopology>();
            foreach (var _ in m_SubMeshes) m_Topologies.Add(MeshTopology.Triangles);
            RecalculateBounds();
        }

        // A deep copy (used by MeshFilter.mesh and Instantiate).
        internal Mesh Copy()
        {
            var m = new Mesh();
            m.name = name;
            m.m_Vertices = (Vector3[])m_Vertices.Clone(); m.m_Normals = (Vector3[])m_Normals.Clone();
            m.m_Tangents = (Vector4[])m_Tangents.Clone(); m.m_UV = (Vector2[])m_UV.Clone();
            m.m_UV2 = (Vector2[])m_UV2.Clone(); m.m_Colors = (Color[])m_Colors.Clone();
            m.m_SubMeshes = new List<int[]>(); foreach (var s in m_SubMeshes) m.m_SubMeshes.Add((int[])s.Clone());
            m.m_Topologies = new List<MeshTopology>(m_Topologies);
            m.m_Bounds = m_Bounds;
            return m;
        }

        // Every submesh as a flat triangle list, in the mesh's local space (for ray casts).
        internal Vector3[] RawVertices { get { return m_Vertices; } }
        internal IEnumerable<int[]> RawTriangleLists
        {
            get { for (int i = 0; i < m_SubMeshes.Count; i++) if (m_Topologies[i] == MeshTopology.Triangles) yield return m_SubMeshes[i]; }
        }
        internal Vector2[] RawUV { get { return m_UV; } }

        private T[] Channel<T>(T[] value, T[] current, string what)
        {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length == m_Vertices.Length) return (T[])value.Clone();
            Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return current;
        }

        private static T[] Fit<T>(T[] a, int n)
        {
            if (a.Length == 0) return a;
            var r = new T[n];
            Array.Copy(a, r, Math.Min(n, a.Length));
            return r;
        }

        private bool CheckSubMesh(int submesh)
        {
            if (submesh >= 0 && submesh < m_SubMeshes.Count) return true;
            Debug.LogError("Failed getting triangles. Submesh index is out of bounds.");
            return false;
        }

        private bool CheckIndices(int[] t, MeshTopology topology)
        {
            if (topology == MeshTopology.Triangles && t.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in t)
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + t.Length + ", VertexCount: " + m_Vertices.Length);
                    return false;
                }
            return true;
        }
    }
}
