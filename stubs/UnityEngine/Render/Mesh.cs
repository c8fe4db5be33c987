// Stand-in for UnityEngine.Mesh, MeshTopology and CombineInstance (Unity engine, absent here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Triangles exists here; Unity's MeshTopology also has Quads, Lines, LineStrip and
    /// Points.
    /// </summary>
    public enum MeshTopology { Triangles = 0 }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    // Geometry kept in plain arrays; getters hand out copies as Unity does. Sub-meshes are triangle lists.
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_UV = new Vector2[0];
        private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        private Bounds m_Bounds;
        internal MeshFilter owner;   // the filter whose own copy this is (MeshFilter.mesh)

        public Mesh() { }

        // Refused (with Unity's error) if triangles refer past the new count; a new count cuts or pads the other channels.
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
                    m_UV = Fit(m_UV, v.Length);
                }
                m_Vertices = (Vector3[])v.Clone();
            }
        }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Channel(value, m_Normals, "normals"); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = Channel(value, m_UV, "uv"); } }

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0) { Debug.LogError("Mesh.subMeshCount can't be negative"); return; }
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
            }
        }

        // All sub-meshes' triangles in order; setting makes a single sub-mesh and recalculates the bounds.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                var t = value ?? new int[0];
                if (!CheckIndices(t)) return;
                m_SubMeshes = new List<int[]> { (int[])t.Clone() };
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh)
        {
            return CheckSubMesh(submesh) ? (int[])m_SubMeshes[submesh].Clone() : new int[0];
        }

        public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }

        /// <summary>
        /// The topology argument is never read, so every index list is checked and stored as a
        /// triangle list. Unity also stores the topology with each sub-mesh and checks the index
        /// count against it.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (!CheckSubMesh(submesh)) return;
            var t = indices ?? new int[0];
            if (!CheckIndices(t)) return;
            m_SubMeshes[submesh] = (int[])t.Clone();
            RecalculateBounds();
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = new Vector2[0];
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
            foreach (var t in m_SubMeshes)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        /// <summary>
        /// Both do nothing in this stub. In Unity, Optimize reorders the geometry for the GPU's
        /// vertex cache, and MarkDynamic marks the mesh's buffers as often updated.
        /// </summary>
        public void Optimize() { }
        public void MarkDynamic() { }

        // Vertices moved by each instance's matrix (normals by its inverse transpose), all merged into one sub-mesh.
        public void CombineMeshes(CombineInstance[] combine)
        {
            // Only the one-argument form exists here. Sub-meshes are always merged into one and
            // every instance's matrix is always applied. Unity does the same by default, but lets
            // its optional mergeSubMeshes and useMatrices arguments turn either off.
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>(); var tris = new List<int>();
            bool hasN = true, hasUV = true;
            foreach (var ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                Matrix4x4 mat = ci.transform, nmat = mat.inverse.transpose;
                int baseIndex = v.Count;
                foreach (var p in m.m_Vertices) v.Add(mat.MultiplyPoint3x4(p));
                if (m.m_Normals.Length == m.m_Vertices.Length) foreach (var q in m.m_Normals) n.Add(nmat.MultiplyVector(q).normalized); else hasN = false;
                if (m.m_UV.Length == m.m_Vertices.Length) uv.AddRange(m.m_UV); else hasUV = false;
                foreach (int i in m.GetTriangles(ci.subMeshIndex)) tris.Add(i + baseIndex);
            }
            m_Vertices = v.ToArray();
            m_Normals = hasN ? n.ToArray() : new Vector3[0];
            m_UV = hasUV ? uv.ToArray() : new Vector2[0];
            m_SubMeshes = new List<int[]> { tris.ToArray() };
            RecalculateBounds();
        }

        // A deep copy (MeshFilter.mesh).
        internal Mesh Copy()
        {
            var m = new Mesh();
            m.name = name;
            m.m_Vertices = (Vector3[])m_Vertices.Clone(); m.m_Normals = (Vector3[])m_Normals.Clone(); m.m_UV = (Vector2[])m_UV.Clone();
            m.m_SubMeshes = new List<int[]>();
            foreach (var s in m_SubMeshes) m.m_SubMeshes.Add((int[])s.Clone());
            m.m_Bounds = m_Bounds;
            return m;
        }

        // Read-only views for ray casts (no copies).
        internal Vector3[] RawVertices { get { return m_Vertices; } }
        internal Vector2[] RawUV { get { return m_UV; } }
        internal List<int[]> RawSubMeshes { get { return m_SubMeshes; } }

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

        private bool CheckIndices(int[] t)
        {
            if (t.Length % 3 != 0)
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
