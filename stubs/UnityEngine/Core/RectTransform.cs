// Stand-in for UnityEngine.RectTransform (Unity engine, absent here): a Transform; the UI part adds its rect members in its own partial file.
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
    }
}
