// Stand-in for UnityEngine.SystemInfo (Unity engine, absent here).
namespace UnityEngine
{
    /// <summary>
    /// Always this fixed name in this stub, unlike Unity, which names the actual device.
    /// </summary>
    public sealed class SystemInfo
    {
        // What Unity reports when it runs without a graphics device.
        public static string graphicsDeviceName { get { return "Null Device"; } }
    }
}
