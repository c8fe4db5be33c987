// Stand-in for UnityEngine.Renderer, MeshRenderer, SpriteRenderer, LineRenderer and MeshFilter (Unity engine, absent here).

namespace UnityEngine
{
    // Draws nothing. Materials follow Unity: `material(s)` hands out this renderer's own copies, `sharedMaterial(s)` the assets.
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material material
        {
            get { return m_Materials.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Own(i);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        // The first time a slot is asked for through `material(s)`, it is replaced by a copy named "<name> (Instance)".
        private Material Own(int i)
        {
            Material m = m_Materials[i];
            if (m == null || m.owner == this) return m;
            var copy = new Material(m);
            copy.name = m.name + " (Instance)";
            copy.owner = this;
            m_Materials[i] = copy;
            return copy;
        }

        // World-space axis-aligned box around what the renderer shows.
        public Bounds bounds { get { return WorldBounds(); } }

        internal virtual Bounds WorldBounds()
        {
            Bounds local;
            if (!LocalBounds(out local)) return new Bounds(transform.position, Vector3.zero);
            return TransformBounds(transform.localToWorldMatrix, local);
        }

        internal virtual bool LocalBounds(out Bounds b) { b = default(Bounds); return false; }

        // Visible when enabled, active, and inside the view of some enabled camera whose culling mask has its layer.
        public bool isVisible
        {
            get
            {
                // Unity sets isVisible from what was actually rendered, so a renderer drawn only
                // for shadows or seen only by a Scene view camera counts there; this stub instead
                // tests the current bounds against the cameras each time the property is read.
                if (!m_Enabled || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (var cam in Camera.allCameras)
                    if ((cam.cullingMask & (1 << gameObject.layer)) != 0 && cam.SeesBounds(b)) return true;
                return false;
            }
        }

        internal static Bounds TransformBounds(Matrix4x4 m, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                var p = m.MultiplyPoint3x4(new Vector3(c.x + ((i & 1) != 0 ? e.x : -e.x), c.y + ((i & 2) != 0 ? e.y : -e.y), c.z + ((i & 4) != 0 ? e.z : -e.z)));
                if (i == 0) { min = p; max = p; } else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool LocalBounds(out Bounds b)
        {
            var mf = GetComponent<MeshFilter>();
            Mesh mesh = mf != null ? mf.sharedMesh : null;
            if (mesh == null) { b = default(Bounds); return false; }
            b = mesh.bounds;
            return true;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }

        internal override bool LocalBounds(out Bounds b)
        {
            if (m_Sprite == null) { b = default(Bounds); return false; }
            b = m_Sprite.bounds;
            return true;
        }
    }

    // Positions are kept (world space); nothing is drawn. positionCount/GetPosition read them back.
    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];
        [SerializeField] private float m_StartWidth = 1f, m_EndWidth = 1f;
        [SerializeField] private Color m_StartColor = Color.white, m_EndColor = Color.white;

        public int positionCount { get { return m_Positions.Length; } }

        public void SetVertexCount(int count)
        {
            var p = new Vector3[Mathf.Max(0, count)];
            System.Array.Copy(m_Positions, p, Mathf.Min(p.Length, m_Positions.Length));
            m_Positions = p;
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.GetPosition index out of bounds!"); return Vector3.zero; }
            return m_Positions[index];
        }

        public void SetWidth(float start, float end) { m_StartWidth = start; m_EndWidth = end; }
        public void SetColors(Color start, Color end) { m_StartColor = start; m_EndColor = end; }

        internal override Bounds WorldBounds()
        {
            // The box spans the stored positions only, with no room for line width, whereas
            // Unity's bounds come from the drawn line, which has width.
            if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
            Vector3 min = m_Positions[0], max = min;
            foreach (var p in m_Positions) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    // Holds the mesh a MeshRenderer shows. `mesh` hands out this filter's own copy, `sharedMesh` the asset.
    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_Mesh.owner = this;
                }
                else if (m_Mesh.owner != this)
                {
                    var copy = m_Mesh.Copy();
                    copy.name = m_Mesh.name + " Instance";
                    copy.owner = this;
                    m_Mesh = copy;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                if (value != null) value.owner = this;
            }
        }
    }
}
