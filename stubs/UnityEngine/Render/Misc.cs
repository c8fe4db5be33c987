// Stand-in for UnityEngine.Gizmos, Projector, TextMesh and CanvasGroup (Unity engine, absent here).
namespace UnityEngine
{
    // Gizmos are an editor drawing aid: these draw nothing.
    public static class Gizmos
    {
        static Gizmos() { Engine.OnReset += () => color = Color.white; }
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public sealed class Projector : Behaviour
    {
    }

    public sealed class TextMesh : Component
    {
        [SerializeField] private string m_Text = "";
        public string text { get { return m_Text; } set { m_Text = value; } }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private bool m_BlocksRaycasts = true;
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }
}
