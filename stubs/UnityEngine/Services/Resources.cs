// Stand-in for UnityEngine.Resources (Unity engine, absent here): registered assets, data files under Engine.ResourcesPath, blank placeholders for absent art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, List<Object>> registered = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly object gate = new object();
        private static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        private static readonly string[] artExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".exr", ".tif", ".tiff", ".mat", ".prefab", ".fbx", ".obj", ".blend", ".asset", ".anim", ".controller", ".wav", ".mp3", ".ogg", ".aif", ".shader", ".ttf", ".otf", ".meta" };
        private static readonly EnumerationOptions anyCase = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive, RecurseSubdirectories = false };

        // Stand-in only: the host/tests provide an asset (prefab, texture, text...) at a Resources path.
        public static void Register(string path, Object asset)
        {
            if (asset == null) throw new ArgumentNullException("asset");
            string key = Normalize(path);
            lock (gate)
            {
                List<Object> list;
                if (!registered.TryGetValue(key, out list)) registered[key] = list = new List<Object>();
                list.RemoveAll(o => o.GetType() == asset.GetType());
                list.Insert(0, asset);
            }
        }

        internal static void ResetState()
        {
            lock (gate) { registered.Clear(); cache.Clear(); }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            string key = Normalize(path);
            lock (gate)
            {
                Object found = FindRegistered(key, type);
                if (found != null) return found;

                bool wantsData = type == typeof(Object) || type == typeof(TextAsset);
                if (wantsData)
                {
                    Object cached = Cached(key, typeof(TextAsset));
                    if (cached != null) return cached;
                    string file = FindDataFile(key);
                    if (file != null)
                    {
                        TextAsset asset = new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file));
                        cache[CacheKey(key, typeof(TextAsset))] = asset;
                        return asset;
                    }
                    if (type == typeof(TextAsset)) return null;
                }

                // When nothing is registered and no data file is found, this stub makes and caches
                // a blank asset named after the last path segment (a GameObject when no type is
                // asked); Unity returns null for a path with no asset.
                Type placeholderType = type == typeof(Object) ? typeof(GameObject) : type;
                Object placeholder = Cached(key, placeholderType);
                if (placeholder != null) return placeholder;
                placeholder = MakePlaceholder(placeholderType, LastSegment(key));
                if (placeholder != null) cache[CacheKey(key, placeholderType)] = placeholder;
                return placeholder;
            }
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Normalize(path);
            string prefix = folder.Length == 0 ? "" : folder + "/";
            var byPath = new SortedDictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            lock (gate)
            {
                foreach (var entry in registered)
                {
                    if (!(entry.Key.Equals(folder, StringComparison.OrdinalIgnoreCase) || entry.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))) continue;
                    T hit = FindRegistered(entry.Key, typeof(T)) as T;
                    if (hit != null) byPath[entry.Key] = hit;
                }
                if (typeof(T) == typeof(Object) || typeof(T) == typeof(TextAsset))
                {
                    string dir = ResolveDirectory(folder);
                    if (dir != null)
                    {
                        foreach (string file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                        {
                            // Art files are skipped unless registered, so LoadAll<Object> gives
                            // only data files and registered assets; Unity would load those art
                            // assets too.
                            if (IsArt(file)) continue;
                            string rel = Path.GetRelativePath(dir, file).Replace('\\', '/');
                            string relNoExt = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                            string key = prefix + relNoExt;
                            if (byPath.ContainsKey(key)) continue;
                            T asset = Load(key, typeof(TextAsset)) as T;
                            if (asset != null) byPath[key] = asset;
                        }
                    }
                }
            }
            return byPath.Values.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Only drops cached copies of the asset; Unity frees its memory and refuses
            // GameObjects and components.
            if ((object)assetToUnload == null) return;
            lock (gate)
            {
                foreach (string k in cache.Where(e => ReferenceEquals(e.Value, assetToUnload)).Select(e => e.Key).ToList())
                    cache.Remove(k);
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Done at once without unloading anything; Unity unloads assets no longer referenced,
            // asynchronously.
            return new AsyncOperation { m_IsDone = true, m_Progress = 1f };
        }

        private static Object FindRegistered(string key, Type type)
        {
            List<Object> list;
            if (!registered.TryGetValue(key, out list)) return null;
            foreach (Object o in list)
            {
                if (o == null) continue;
                if (type.IsInstanceOfType(o)) return o;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                foreach (Object o in list)
                {
                    GameObject go = o as GameObject;
                    if (go != null)
                    {
                        Component c = go.GetComponent(type);
                        if (c != null) return c;
                    }
                }
            }
            return null;
        }

        private static Object Cached(string key, Type type)
        {
            Object o;
            string ck = CacheKey(key, type);
            if (!cache.TryGetValue(ck, out o)) return null;
            if (o == null) { cache.Remove(ck); return null; }
            return o;
        }

        private static string CacheKey(string key, Type type) { return type.FullName + "|" + key; }

        private static Object MakePlaceholder(Type type, string assetName)
        {
            if (type == typeof(GameObject))
                return Engine.Asset(() => new GameObject(assetName));
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(TextAsset))
                return null;
            Object asset = (Object)Activator.CreateInstance(type, true);
            asset.name = assetName;
            return asset;
        }

        private static string FindDataFile(string key)
        {
            int slash = key.LastIndexOf('/');
            string dir = ResolveDirectory(slash < 0 ? "" : key.Substring(0, slash));
            if (dir == null) return null;
            string fileName = key.Substring(slash + 1);
            string best = null;
            foreach (string file in Directory.EnumerateFiles(dir, "*", anyCase).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (!Path.GetFileNameWithoutExtension(file).Equals(fileName, StringComparison.OrdinalIgnoreCase)) continue;
                if (IsArt(file)) continue;
                if (textExtensions.Contains(Path.GetExtension(file).ToLowerInvariant())) return file;
                // A file with an unknown extension is kept as a fallback and loaded as a
                // TextAsset; Unity imports only its text extensions as TextAsset.
                if (best == null) best = file;
            }
            return best;
        }

        // Walks the folder path under Engine.ResourcesPath segment by segment, ignoring case as Unity does.
        private static string ResolveDirectory(string folder)
        {
            string dir = Engine.ResourcesPath;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return null;
            if (folder.Length == 0) return dir;
            foreach (string segment in folder.Split('/'))
            {
                string exact = Path.Combine(dir, segment);
                if (Directory.Exists(exact)) { dir = exact; continue; }
                string match = Directory.EnumerateDirectories(dir, "*", anyCase)
                    .FirstOrDefault(d => Path.GetFileName(d).Equals(segment, StringComparison.OrdinalIgnoreCase));
                if (match == null) return null;
                dir = match;
            }
            return dir;
        }

        private static bool IsArt(string file)
        {
            return artExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
        }

        private static string Normalize(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim().Trim('/');
        }

        private static string LastSegment(string key)
        {
            int slash = key.LastIndexOf('/');
            return slash < 0 ? key : key.Substring(slash + 1);
        }
    }
}
