// Stand-in only (Unity keeps this native): the host API that runs frames, scenes, the object lifecycle and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace UnityEngine
{
    public static class Engine
    {
        // ---- host settings ----

        public static float DeltaTime { get; set; } = 1f / 30f;
        public static int FrameCount { get; private set; }
        public static bool QuitRequested { get; set; }
        public static List<string> OpenedURLs { get; } = new List<string>();
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static event Action OnReset;

        private static string persistentDataPath;

        public static string PersistentDataPath
        {
            get
            {
                // Unity keeps a lasting folder per company and product. This default sits under
                // the system temp directory and is named by process id, so a new run normally
                // starts with an empty folder unless the host sets PersistentDataPath.
                if (persistentDataPath == null)
                    persistentDataPath = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn-" + Environment.ProcessId, "PersistentData");
                Directory.CreateDirectory(persistentDataPath);
                return persistentDataPath;
            }
            set { persistentDataPath = value; }
        }

        // ---- state ----

        private static readonly List<GameObject> sceneObjects = new List<GameObject>();
        private static readonly List<GameObject> assetObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly List<string> sceneNames = new List<string>();
        private static readonly Dictionary<string, Action> sceneBuilds = new Dictionary<string, Action>();
        private static readonly List<AsyncOperation> pendingLoads = new List<AsyncOperation>();
        private static readonly Dictionary<(Type, string, int, bool), MethodInfo> methodCache = new Dictionary<(Type, string, int, bool), MethodInfo>();
        private static int assetDepth, buildDepth;
        private static bool inStep, sceneLoadedSinceReset, beforeInitDone, afterInitDone;
        internal static int loadedLevel = -1;
        internal static string loadedLevelName = "";

        private static bool Deferring { get { return buildDepth > 0; } }

        // ---- host API ----

        public static void Reset()
        {
            var all = new List<GameObject>(sceneObjects);
            all.AddRange(assetObjects);
            foreach (GameObject go in all)
                if (!go.destroyed && (object)go.transform.m_Parent == null) DestroyInternal(go);
            sceneObjects.Clear();
            assetObjects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            pendingLoads.Clear();
            assetDepth = buildDepth = 0;
            loadedLevel = -1;
            loadedLevelName = "";
            sceneLoadedSinceReset = beforeInitDone = afterInitDone = false;
            FrameCount = 0;
            QuitRequested = false;
            lock (OpenedURLs) OpenedURLs.Clear();
            Time.ResetState();
            Input.ResetState();
            Screen.ResetState();
            Resources.ResetState();
            PlayerPrefs.ResetState();
            Application.ResetState();
            Debug.ResetState();
            Animation.ResetState();
            Physics.ResetState();
            if (OnReset != null) OnReset();
        }

        public static void RegisterScene(string name, Action build)
        {
            if (!sceneBuilds.ContainsKey(name)) sceneNames.Add(name);
            sceneBuilds[name] = build;
        }

        public static void LoadScene(string name)
        {
            int index = SceneIndex(name);
            if (index < 0) throw new ArgumentException("Scene '" + name + "' is not registered.");
            LoadSceneNow(index, null);
        }

        public static T Asset<T>(Func<T> make) where T : Object
        {
            assetDepth++;
            try { return make(); }
            finally { assetDepth--; }
        }

        public static void Step()
        {
            inStep = true;
            try
            {
                RunPendingStarts();
                // FixedUpdate, the trigger pass and WaitForFixedUpdate resumes each happen exactly
                // once per Step, whatever the delta time. Unity instead runs its fixed step zero,
                // one or several times per frame to keep pace with its fixed timestep.
                CallAll("FixedUpdate");
                Physics.SimulateTriggers();
                Resume(Coroutine.Wait.FixedUpdate);
                CallAll("Update");
                Resume(Coroutine.Wait.NextFrame);
                Animation.Advance(Time.deltaTime);
                CallAll("LateUpdate");
                GUI.BeginFrame();
                // OnGUI gets a single call per frame here. Unity calls it at least twice per frame
                // (once for layout and once for repaint) and again for each input event.
                CallAll("OnGUI");
                Resume(Coroutine.Wait.EndOfFrame);
                ProcessDestroys();
                ProcessSceneLoads();
            }
            finally { inStep = false; }
            Time.Advance();
            FrameCount++;
            Input.EndFrame();
        }

        public static int Run(int maxFrames, Action<int> beforeFrame = null)
        {
            int frames = 0;
            while (frames < maxFrames && !QuitRequested)
            {
                if (beforeFrame != null) beforeFrame(frames);
                Step();
                frames++;
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.awoken) Call(mb, "OnApplicationQuit");
            return frames;
        }

        // ---- registration ----

        internal static void RegisterGameObject(GameObject go)
        {
            if (assetDepth > 0)
            {
                go.isAsset = true;
                assetObjects.Add(go);
            }
            else sceneObjects.Add(go);
        }

        internal static List<GameObject> SceneObjects() { return sceneObjects; }

        internal static void RegisterBehaviour(MonoBehaviour mb) { behaviours.Add(mb); }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb == null || c.gameObject.isAsset || Deferring || !c.gameObject.activeInHierarchy) return;
            ActivateBehaviour(mb);
        }

        internal static void Instantiated(GameObject clone)
        {
            if (!clone.isAsset && !Deferring && clone.activeInHierarchy) ActivateHierarchy(clone);
        }

        internal static void ScriptableObjectCreated(ScriptableObject so)
        {
            Call(so, "Awake");
            Call(so, "OnEnable");
        }

        // ---- lifecycle ----

        private static void ActivateBehaviour(MonoBehaviour mb)
        {
            GameObject go = mb.gameObject;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (!mb.destroyed && mb.enabledFlag && !mb.running && go.activeInHierarchy)
            {
                mb.running = true;
                Call(mb, "OnEnable");
                QueueStart(mb);
            }
        }

        private static void ActivateHierarchy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null && !mb.destroyed) ActivateBehaviour(mb);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.activeInHierarchy) ActivateHierarchy(child.gameObject);
        }

        private static void DeactivateHierarchy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.destroyed) continue;
                StopCoroutines(mb, co => true);
                if (mb.running)
                {
                    mb.running = false;
                    Call(mb, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.activeSelfFlag && !child.destroyed) DeactivateHierarchy(child.gameObject);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.isAsset || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (!now) DeactivateHierarchy(go);
            else if (!Deferring) ActivateHierarchy(go);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            GameObject go = mb.gameObject;
            if ((object)go == null || go.isAsset || mb.destroyed) return;
            if (mb.enabledFlag)
            {
                if (Deferring || !mb.awoken || mb.running || !go.activeInHierarchy) return;
                mb.running = true;
                Call(mb, "OnEnable");
                QueueStart(mb);
            }
            else if (mb.running)
            {
                mb.running = false;
                Call(mb, "OnDisable");
            }
        }

        private static void QueueStart(MonoBehaviour mb)
        {
            if (mb.started || mb.startQueued) return;
            mb.startQueued = true;
            pendingStart.Add(mb);
        }

        private static void RunPendingStarts()
        {
            for (int pass = 0; pass < 100 && pendingStart.Count > 0; pass++)
            {
                MonoBehaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.startQueued = false;
                    if (mb.destroyed || mb.started || !mb.running) continue;
                    mb.started = true;
                    IEnumerator routine = Call(mb, "Start") as IEnumerator;
                    if (routine != null && !mb.destroyed && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine, null);
                }
            }
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.started || !mb.running) continue;
                MethodInfo m = FindMethod(mb.GetType(), message, 0, false);
                if (m != null) Invoke(m, mb, null);
            }
        }

        // ---- messages ----

        // Unity's messages: found by name on the class and its bases, public or not.
        internal static MethodInfo FindMethod(Type type, string name, int args, bool allowOther)
        {
            var key = (type, name, args, allowOther);
            lock (methodCache)
            {
                MethodInfo found;
                if (methodCache.TryGetValue(key, out found)) return found;
                for (Type t = type; found == null && t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    MethodInfo other = null;
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        int n = m.GetParameters().Length;
                        if (n == args) { found = m; break; }
                        if (allowOther && n <= 1 && other == null) other = m;
                    }
                    if (found == null) found = other;
                }
                methodCache[key] = found;
                return found;
            }
        }

        private static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        private static object Call(Object target, string message)
        {
            MethodInfo m = FindMethod(target.GetType(), message, 0, false);
            return m == null ? null : Invoke(m, target, null);
        }

        // direction: 0 = this object, 1 = this and its children, -1 = this and its parents.
        internal static void SendMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options, int direction)
        {
            var targets = new List<GameObject>();
            if (direction < 0) for (Transform t = go.transform; (object)t != null; t = t.m_Parent) targets.Add(t.gameObject);
            else if (direction > 0) CollectActive(go, targets, true);
            else targets.Add(go);
            bool received = false;
            foreach (GameObject g in targets)
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb == null || mb.destroyed) continue;
                    MethodInfo m = FindMethod(mb.GetType(), methodName, hasValue ? 1 : 0, true);
                    if (m == null) continue;
                    received = true;
                    ParameterInfo[] ps = m.GetParameters();
                    object[] args = ps.Length == 0 ? null : new[] { Argument(value, ps[0].ParameterType) };
                    object result = Invoke(m, mb, args);
                    if (result is IEnumerator && typeof(IEnumerator).IsAssignableFrom(m.ReturnType) && g.activeInHierarchy)
                        StartCoroutine(mb, (IEnumerator)result, null);
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        private static void CollectActive(GameObject go, List<GameObject> list, bool self)
        {
            if (!self && !go.activeInHierarchy) return;
            list.Add(go);
            foreach (Transform child in go.transform.m_Children) CollectActive(child.gameObject, list, false);
        }

        private static object Argument(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            try { return Convert.ChangeType(value, type); }
            catch (Exception) { return value; }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in coroutines)
                if ((object)co.owner == owner && !co.done && match(co)) co.done = true;
        }

        private static void Advance(Coroutine co)
        {
            if (co.done) return;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                Kill(co);
                return;
            }
            if (co.done) return;
            if (!more)
            {
                co.done = true;
                foreach (Coroutine w in co.waiters.ToArray())
                    if (!w.done && w.wait == Coroutine.Wait.Coroutine) Advance(w);
                co.waiters.Clear();
                return;
            }
            Wait(co, co.routine.Current);
        }

        private static void Kill(Coroutine co)
        {
            co.done = true;
            foreach (Coroutine w in co.waiters) if (!w.done && w.wait == Coroutine.Wait.Coroutine) Kill(w);
            co.waiters.Clear();
        }

        private static void Wait(Coroutine co, object y)
        {
            co.waitFrame = inStep ? FrameCount : FrameCount - 1;
            co.wait = Coroutine.Wait.NextFrame;
            if (y is WaitForSeconds)
            {
                co.wait = Coroutine.Wait.Seconds;
                co.resumeAt = Time.time + ((WaitForSeconds)y).m_Seconds;
            }
            else if (y is WaitForEndOfFrame) co.wait = Coroutine.Wait.EndOfFrame;
            else if (y is WaitForFixedUpdate) co.wait = Coroutine.Wait.FixedUpdate;
            else if (y is AsyncOperation)
            {
                co.wait = Coroutine.Wait.Async;
                co.operation = (AsyncOperation)y;
            }
            else if (y is Coroutine || y is IEnumerator)
            {
                Coroutine child = y as Coroutine ?? StartCoroutine(co.owner, (IEnumerator)y, null);
                if (!child.done)
                {
                    co.wait = Coroutine.Wait.Coroutine;
                    child.waiters.Add(co);
                }
            }
        }

        private static void Resume(Coroutine.Wait phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed) { co.done = true; continue; }
                bool due;
                switch (co.wait)
                {
                    case Coroutine.Wait.EndOfFrame: due = phase == Coroutine.Wait.EndOfFrame; break;
                    case Coroutine.Wait.FixedUpdate: due = phase == Coroutine.Wait.FixedUpdate && co.waitFrame < FrameCount; break;
                    case Coroutine.Wait.NextFrame: due = phase == Coroutine.Wait.NextFrame && co.waitFrame < FrameCount; break;
                    case Coroutine.Wait.Seconds: due = phase == Coroutine.Wait.NextFrame && co.waitFrame < FrameCount && Time.time >= co.resumeAt - 1e-4f; break;
                    case Coroutine.Wait.Async: due = phase == Coroutine.Wait.NextFrame && co.waitFrame < FrameCount && co.operation.isDone; break;
                    default: due = false; break;
                }
                if (due) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (IsAsset(obj))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj, bool allowDestroyingAssets)
        {
            if (!allowDestroyingAssets && IsAsset(obj))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            DestroyInternal(obj);
            Compact();
        }

        private static bool IsAsset(Object obj)
        {
            GameObject go = obj as GameObject;
            if ((object)go == null && obj is Component) go = ((Component)obj).gameObject;
            return (object)go != null && go.isAsset;
        }

        private static void ProcessDestroys()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                float now = Time.time + 1e-4f;
                var due = pendingDestroy.FindAll(p => p.Value <= now);
                if (due.Count == 0) break;
                pendingDestroy.RemoveAll(p => p.Value <= now);
                foreach (var p in due) DestroyInternal(p.Key);
            }
            Compact();
        }

        private static void Compact()
        {
            sceneObjects.RemoveAll(g => g.destroyed);
            assetObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        private static void DestroyInternal(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is GameObject) DestroyGameObject((GameObject)obj);
            else if (obj is Component) DestroyComponent((Component)obj);
            else
            {
                if (obj is ScriptableObject)
                {
                    Call(obj, "OnDisable");
                    Call(obj, "OnDestroy");
                }
                obj.destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            CollectAll(go, all);
            if (!go.isAsset)
            {
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if ((object)mb == null) continue;
                        StopCoroutines(mb, co => true);
                        if (mb.running)
                        {
                            mb.running = false;
                            Call(mb, "OnDisable");
                        }
                    }
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour && ((MonoBehaviour)c).awoken && !c.destroyed) Call(c, "OnDestroy");
            }
            foreach (GameObject g in all)
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            Transform p = go.transform.m_Parent;
            if ((object)p != null) p.m_Children.Remove(go.transform);
        }

        private static void CollectAll(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.m_Children) CollectAll(child.gameObject, list);
        }

        private static void DestroyComponent(Component c)
        {
            // Destroying a Transform is silently ignored here. Unity instead logs an error telling
            // the caller to destroy the GameObject.
            if (c is Transform) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null && !c.gameObject.isAsset)
            {
                StopCoroutines(mb, co => true);
                if (mb.running)
                {
                    mb.running = false;
                    Call(mb, "OnDisable");
                }
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        // ---- scenes ----

        internal static int SceneCount { get { return sceneNames.Count; } }

        internal static int SceneIndex(string name) { return sceneNames.IndexOf(name); }

        internal static AsyncOperation RequestLoad(int index, string label, bool immediate)
        {
            if (index < 0 || index >= sceneNames.Count)
            {
                Debug.LogError("Level '" + label + "' (" + index + ") couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation { sceneIndex = index, immediate = immediate };
            pendingLoads.Add(op);
            return op;
        }

        private static void ProcessSceneLoads()
        {
            if (pendingLoads.Count == 0) return;
            AsyncOperation op = pendingLoads.Find(o => o.immediate) ?? pendingLoads[0];
            if (!op.immediate)
            {
                // A queued async load jumps straight to 0.9 progress at one frame's end. When
                // activation is allowed, it completes at a later frame's end, so progress never
                // shows values in between. Unity raises progress over the real load time.
                if (op.m_Progress < 0.9f)
                {
                    op.m_Progress = 0.9f;
                    return;
                }
                if (!op.allowSceneActivation) return;
            }
            pendingLoads.Remove(op);
            LoadSceneNow(op.sceneIndex, op);
        }

        private static void LoadSceneNow(int index, AsyncOperation op)
        {
            bool first = !sceneLoadedSinceReset;
            foreach (GameObject go in sceneObjects.ToArray())
                if (!go.destroyed && (object)go.transform.m_Parent == null && !go.dontDestroyOnLoad) DestroyInternal(go);
            Compact();
            loadedLevel = index;
            loadedLevelName = sceneNames[index];
            sceneLoadedSinceReset = true;
            Time.LevelLoaded();
            if (!beforeInitDone)
            {
                beforeInitDone = true;
                RunRuntimeInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            }
            buildDepth++;
            try { sceneBuilds[loadedLevelName](); }
            catch (Exception e) { Debug.LogException(e); }
            finally { buildDepth--; }
            if (!Deferring)
                foreach (GameObject go in sceneObjects.ToArray())
                    if (!go.destroyed && (object)go.transform.m_Parent == null && go.activeInHierarchy) ActivateHierarchy(go);
            if (op != null)
            {
                op.m_Progress = 1f;
                op.m_IsDone = true;
            }
            if (!afterInitDone)
            {
                afterInitDone = true;
                RunRuntimeInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
            }
            if (!first)
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.destroyed || !mb.running) continue;
                    MethodInfo m = FindMethod(mb.GetType(), "OnLevelWasLoaded", 1, true);
                    if (m != null) Invoke(m, mb, m.GetParameters().Length == 1 ? new object[] { index } : null);
                }
        }

        // [RuntimeInitializeOnLoadMethod] static methods of the assemblies, loaded beside the engine, that reference UnityEngine.
        private static void RunRuntimeInitializers(RuntimeInitializeLoadType when)
        {
            foreach (Assembly asm in ScriptAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                {
                    if (t == null || t.ContainsGenericParameters) continue;
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>(false);
                        if (a != null && a.loadType == when && m.GetParameters().Length == 0) Invoke(m, null, null);
                    }
                }
            }
        }

        private static List<Assembly> ScriptAssemblies()
        {
            var result = new List<Assembly>();
            var seen = new HashSet<string>();
            AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(Engine).Assembly);
            var queue = new Queue<Assembly>(context.Assemblies);
            while (queue.Count > 0)
            {
                Assembly asm = queue.Dequeue();
                if (asm.IsDynamic || asm == typeof(Engine).Assembly || !seen.Add(asm.GetName().Name)) continue;
                AssemblyName[] refs = asm.GetReferencedAssemblies();
                if (!Array.Exists(refs, r => r.Name == "UnityEngine")) continue;
                result.Add(asm);
                foreach (AssemblyName r in refs)
                {
                    if (seen.Contains(r.Name) || IsFramework(r.Name)) continue;
                    try { queue.Enqueue(context.LoadFromAssemblyName(r)); }
                    catch (Exception) { }
                }
            }
            return result;
        }

        private static bool IsFramework(string name)
        {
            return name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
                || name == "netstandard" || name == "mscorlib" || name == "UnityEngine";
        }
    }
}
