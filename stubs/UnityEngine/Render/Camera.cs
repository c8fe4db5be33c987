// Stand-in for UnityEngine.Camera, CameraClearFlags, Skybox and RenderSettings (Unity engine, absent here).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    // Draws nothing; its projections are computed from the transform and the lens settings, as Unity's are.
    public sealed class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] private float m_Depth;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] private RenderTexture m_TargetTexture;
        private float m_Aspect = -1f;   // < 0: follows the viewport

        // The first enabled camera tagged "MainCamera" (null if none).
        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (var c in Object.FindObjectsOfType<Camera>()) if (c.enabled) list.Add(c);
                return list.ToArray();
            }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        // Aspect follows the pixel rect until set.
        public float aspect
        {
            get
            {
                if (m_Aspect >= 0f) return m_Aspect;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_Aspect = value; }
        }

        // Normalized viewport rect (0,0,1,1 = the whole target).
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

        // The viewport in pixels of the render target (the screen, or targetTexture).
        public Rect pixelRect
        {
            get
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
                float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
            set
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
                float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        /// <summary>
        /// Render does nothing in this stub, so no image ever reaches the screen or targetTexture;
        /// Unity's Camera.Render draws the camera's view once, right on the call.
        /// </summary>
        public void Render() { }

        // View space is right-handed, the camera looking down -z; the transform's scale is ignored.
        public Matrix4x4 worldToCameraMatrix
        {
            // In this stub the matrix can only be read and always follows the transform; Unity's
            // worldToCameraMatrix can also be set, and then overrides the transform until
            // ResetWorldToCameraMatrix is called.
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }
        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        // OpenGL-style projection, as Unity reports it.
        public Matrix4x4 projectionMatrix
        {
            // This matrix can only be read here and is always rebuilt from the lens fields;
            // Unity's projectionMatrix can also be assigned a custom matrix, which lasts until
            // ResetProjectionMatrix.
            get
            {
                float n = m_NearClipPlane, f = m_FarClipPlane, a = aspect;
                var m = Matrix4x4.zero;
                if (m_Orthographic)
                {
                    m.m00 = 1f / (m_OrthographicSize * a);
                    m.m11 = 1f / m_OrthographicSize;
                    m.m22 = -2f / (f - n);
                    m.m23 = -(f + n) / (f - n);
                    m.m33 = 1f;
                }
                else
                {
                    float c = 1f / Mathf.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);
                    m.m00 = c / a;
                    m.m11 = c;
                    m.m22 = -(f + n) / (f - n);
                    m.m23 = -2f * f * n / (f - n);
                    m.m32 = -1f;
                }
                return m;
            }
        }

        // x, y in [0,1] across the viewport; z is the distance in front of the camera in world units.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = clip.w == 0f ? 1e-7f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        // The point at viewport (x, y) that lies z world units in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return cameraToWorldMatrix.MultiplyPoint3x4(ViewportToView(position.x, position.y, position.z));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        // From the near plane through the point (z ignored), as Unity's rays start.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Matrix4x4 toWorld = cameraToWorldMatrix;
            Vector3 near = toWorld.MultiplyPoint3x4(ViewportToView(position.x, position.y, m_NearClipPlane));
            Vector3 far = toWorld.MultiplyPoint3x4(ViewportToView(position.x, position.y, m_FarClipPlane));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        private Vector3 ViewportToView(float vx, float vy, float distance)
        {
            float nx = vx * 2f - 1f, ny = vy * 2f - 1f;
            if (m_Orthographic)
                return new Vector3(nx * m_OrthographicSize * aspect, ny * m_OrthographicSize, -distance);
            float t = Mathf.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);
            return new Vector3(nx * t * aspect * distance, ny * t * distance, -distance);
        }

        // Whether a world-space box is at least partly inside the view frustum (for Renderer.isVisible).
        internal bool SeesBounds(Bounds b)
        {
            Matrix4x4 m = projectionMatrix * worldToCameraMatrix;
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            var planes = new[] { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            Vector3 c = b.center, e = b.extents;
            foreach (var p in planes)
            {
                float reach = Mathf.Abs(p.x) * e.x + Mathf.Abs(p.y) * e.y + Mathf.Abs(p.z) * e.z;
                if (p.x * c.x + p.y * c.y + p.z * c.z + p.w + reach < 0f) return false;
            }
            return true;
        }
    }

    public sealed class Skybox : Behaviour
    {
        [SerializeField] private Material m_Material;
        public Material material { get { return m_Material; } set { m_Material = value; } }
    }

    /// <summary>
    /// Only ambientLight is kept here; Unity's RenderSettings also carries fog, skybox and other
    /// lighting settings, which this stub does not have.
    /// </summary>
    public static class RenderSettings
    {
        private static readonly Color DefaultAmbient = new Color(0.2f, 0.2f, 0.2f, 1f);
        static RenderSettings() { Engine.OnReset += () => ambientLight = DefaultAmbient; }
        public static Color ambientLight { get; set; } = DefaultAmbient;
    }
}
