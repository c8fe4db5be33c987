// Stand-in for UnityEngine.Light (Unity engine, absent here).
namespace UnityEngine
{
    // Lights nothing; its settings are kept.
    public sealed class Light : Behaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_Range = 10f;
        [SerializeField] private int m_CullingMask = -1;

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
    }
}
