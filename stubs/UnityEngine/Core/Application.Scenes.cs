// Stand-in for UnityEngine.Application's scene loading (Unity engine, absent here); scenes are registered with Engine.RegisterScene.
namespace UnityEngine
{
    public static partial class Application
    {
        public static int loadedLevel { get { return Engine.loadedLevel; } }

        public static string loadedLevelName { get { return Engine.loadedLevelName; } }

        public static int levelCount { get { return Engine.SceneCount; } }

        public static void LoadLevel(string name) { Engine.RequestLoad(Engine.SceneIndex(name), name, true); }

        public static void LoadLevel(int index) { Engine.RequestLoad(index, index.ToString(), true); }

        public static AsyncOperation LoadLevelAsync(string levelName) { return Engine.RequestLoad(Engine.SceneIndex(levelName), levelName, false); }

        public static AsyncOperation LoadLevelAsync(int index) { return Engine.RequestLoad(index, index.ToString(), false); }
    }
}
