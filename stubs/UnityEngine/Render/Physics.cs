// Stand-in for UnityEngine.Collider family, ConfigurableJoint, RaycastHit and Physics ray casts (Unity engine, absent here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        private Vector3 m_Point, m_Normal;
        private float m_Distance;
        private Vector2 m_TextureCoord;
        private Collider m_Collider;

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        // The uv at the hit point (mesh colliders only; zero otherwise).
        public Vector2 textureCoord { get { return m_TextureCoord; } }
        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }

        internal RaycastHit(Collider c, Vector3 point, Vector3 normal, float distance, Vector2 uv)
        {
            m_Collider = c; m_Point = point; m_Normal = normal; m_Distance = distance; m_TextureCoord = uv;
        }
    }

    // No simulation runs; a collider answers ray casts and bounds, computed from its transform and shape, and a trigger
    // collider's overlaps with others send the trigger messages (Physics.SimulateTriggers).
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        internal bool Live { get { return m_Enabled && gameObject.activeInHierarchy; } }

        // World-space box around the shape; empty while the collider is disabled or inactive, as in Unity.
        public Bounds bounds { get { return Live ? WorldBounds() : new Bounds(Vector3.zero, Vector3.zero); } }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!Live) return false;
            Vector3 dir = ray.direction.normalized;
            if (dir == Vector3.zero) return false;
            return Cast(ray.origin, dir, maxDistance, out hitInfo);
        }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
        internal virtual bool Cast(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit) { hit = default(RaycastHit); return false; }
    }

    public sealed class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Bounds WorldBounds() { return Renderer.TransformBounds(transform.localToWorldMatrix, new Bounds(m_Center, m_Size)); }

        // Slab test in the box's own space (the transform's full matrix), so rotated and scaled boxes are exact.
        internal override bool Cast(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Matrix4x4 toLocal = toWorld.inverse;
            Vector3 o = toLocal.MultiplyPoint3x4(origin), d = toLocal.MultiplyVector(dir);
            Vector3 min = m_Center - m_Size * 0.5f, max = m_Center + m_Size * 0.5f;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                if (t1 > tNear) { tNear = t1; axis = i; sign = s; }
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar) return false;
            }
            if (axis < 0 || tNear < 0f || tNear > maxDistance) return false;   // starting inside the box is no hit
            var n = Vector3.zero; n[axis] = sign;
            Vector3 worldNormal = toLocal.transpose.MultiplyVector(n).normalized;
            hit = new RaycastHit(this, origin + dir * tNear, worldNormal, tNear, Vector2.zero);
            return true;
        }
    }

    public sealed class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        // As Unity: the radius scales by the largest absolute component of lossyScale.
        private void World(out Vector3 c, out float r)
        {
            c = transform.TransformPoint(m_Center);
            Vector3 s = transform.lossyScale;
            r = m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        internal override Bounds WorldBounds()
        {
            Vector3 c; float r; World(out c, out r);
            return new Bounds(c, Vector3.one * (2f * r));
        }

        internal override bool Cast(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Vector3 c; float r; World(out c, out r);
            Vector3 oc = origin - c;
            float b = Vector3.Dot(oc, dir), q = Vector3.Dot(oc, oc) - r * r;
            if (q <= 0f) return false;   // starting inside the sphere is no hit
            float disc = b * b - q;
            if (disc < 0f) return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f || t > maxDistance) return false;
            Vector3 p = origin + dir * t;
            hit = new RaycastHit(this, p, (p - c).normalized, t, Vector2.zero);
            return true;
        }
    }

    public sealed class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_MeshSet;

        // Until one is assigned, the collider uses the MeshFilter's mesh, as AddComponent<MeshCollider>() does in Unity.
        public Mesh sharedMesh
        {
            get
            {
                if (!m_MeshSet)
                {
                    var mf = GetComponent<MeshFilter>();
                    if (mf != null && mf.sharedMesh != null) { m_Mesh = mf.sharedMesh; m_MeshSet = true; }
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_MeshSet = true; }
        }

        internal override Bounds WorldBounds()
        {
            Mesh m = sharedMesh;
            if (m == null) return new Bounds(transform.position, Vector3.zero);
            return Renderer.TransformBounds(transform.localToWorldMatrix, m.bounds);
        }

        // Ray against every triangle in world space; back faces are not hit (Unity's default). A mirroring scale flips the winding.
        internal override bool Cast(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Mesh m = sharedMesh;
            if (m == null) return false;
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Vector3[] lv = m.RawVertices;
            var v = new Vector3[lv.Length];
            for (int i = 0; i < lv.Length; i++) v[i] = toWorld.MultiplyPoint3x4(lv[i]);
            float facing = Vector3.Dot(Vector3.Cross(toWorld.MultiplyVector(Vector3.right), toWorld.MultiplyVector(Vector3.up)), toWorld.MultiplyVector(Vector3.forward)) < 0f ? -1f : 1f;
            float best = maxDistance; bool found = false;
            foreach (int[] tris in m.RawSubMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = v[tris[i]], b = v[tris[i + 1]], c = v[tris[i + 2]];
                    Vector3 e1 = b - a, e2 = c - a;
                    Vector3 p = Vector3.Cross(dir, e2);
                    float det = Vector3.Dot(e1, p);
                    if (det * facing < 1e-12f) continue;   // parallel, or seen from behind (front faces are wound clockwise)
                    float inv = 1f / det;
                    Vector3 s = origin - a;
                    float u = Vector3.Dot(s, p) * inv;
                    if (u < 0f || u > 1f) continue;
                    Vector3 qv = Vector3.Cross(s, e1);
                    float w = Vector3.Dot(dir, qv) * inv;
                    if (w < 0f || u + w > 1f) continue;
                    float t = Vector3.Dot(e2, qv) * inv;
                    if (t < 0f || t > best) continue;
                    best = t; found = true;
                    Vector2 uv = Vector2.zero;
                    Vector2[] uvs = m.RawUV;
                    if (uvs.Length == lv.Length)
                        uv = uvs[tris[i]] * (1f - u - w) + uvs[tris[i + 1]] * u + uvs[tris[i + 2]] * w;
                    hit = new RaycastHit(this, origin + dir * t, Vector3.Cross(e1, e2).normalized * facing, t, uv);
                }
            }
            return found;
        }
    }

    // Kept as data only; no simulation.
    public sealed class ConfigurableJoint : Component
    {
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);   // all but "Ignore Raycast"

        /// <summary>
        /// The Raycast overloads here take no QueryTriggerInteraction argument. Trigger colliders
        /// are hit like any other, which matches Unity's default setting for queries.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(origin, direction, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        private static List<(Collider, Collider)> touching = new List<(Collider, Collider)>();

        // A physics step's trigger messages (Engine.Step, after FixedUpdate): a trigger collider and another collider whose
        // bounds overlap each get OnTriggerEnter with the other, then OnTriggerStay each step, and OnTriggerExit when they part.
        // Unity asks a Rigidbody of one of them too; the app has none, so none is asked here.
        internal static void SimulateTriggers()
        {
            // The overlap test uses each collider's world bounds box, not its exact shape. Unity
            // tests the real shapes, so a rotated box or a sphere can trigger here where Unity
            // would not. In the pair loop, a trigger meeting another trigger is recorded only
            // once, from the lower index, so each side gets each message once per step.
            var live = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.Live) live.Add(c);
            var now = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = 0; j < live.Count; j++)
                    if (live[i].isTrigger && i != j && !(live[j].isTrigger && j < i) && live[i].WorldBounds().Intersects(live[j].WorldBounds()))
                        now.Add((live[i], live[j]));
            foreach (var pair in now)
                Send(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in touching)
                if (!now.Contains(pair)) Send(pair, "OnTriggerExit");
            touching = now;
        }

        private static void Send((Collider, Collider) pair, string message)
        {
            if (pair.Item1 == null || pair.Item2 == null) return;
            pair.Item1.gameObject.SendMessage(message, pair.Item2, SendMessageOptions.DontRequireReceiver);
            pair.Item2.gameObject.SendMessage(message, pair.Item1, SendMessageOptions.DontRequireReceiver);
        }

        internal static void ResetState() { touching.Clear(); }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            // RaycastAll returns the hits sorted nearest first here, because Cast sorts them.
            // Unity gives RaycastAll's results in no set order, so code that needs the nearest hit
            // must sort them itself.
            return Cast(ray.origin, ray.direction, maxDistance, layerMask).ToArray();
        }

        // Every enabled collider of an active object in the mask, nearest hit first.
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero || maxDistance < 0f) return hits;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit h;
                if (c.Cast(origin, dir, maxDistance, out h)) hits.Add(h);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }
}
