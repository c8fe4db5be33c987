// Stand-in for UnityEngine.Animation, AnimationClip, AnimationEvent, Animator and AnimatorStateInfo (Unity engine, absent here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public SendMessageOptions messageOptions { get; set; }
    }

    // Curves and events are kept; the length is the last key time of its curves.
    public sealed class AnimationClip : Object
    {
        private struct Binding { public string path; public Type type; public string property; public AnimationCurve curve; }

        private readonly List<Binding> m_Curves = new List<Binding>();
        private readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public AnimationClip() { }

        public bool legacy { get; set; }

        public float length
        {
            get
            {
                float len = 0f;
                foreach (var b in m_Curves)
                    foreach (var k in b.curve.keys) len = Mathf.Max(len, k.time);
                return len;
            }
        }

        // A null curve removes the binding, as in Unity.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_Curves.RemoveAll(b => b.path == relativePath && b.type == type && b.property == propertyName);
            if (curve != null) m_Curves.Add(new Binding { path = relativePath, type = type, property = propertyName, curve = curve });
        }

        public AnimationEvent[] events { get { return m_Events.ToArray(); } }

        // Writes the curves' values at the time to the bound transforms ("localPosition.x", "localRotation.w", "localScale.y"...)
        internal void Sample(GameObject root, float time)
        {
            var values = new Dictionary<(Transform, string), float[]>();
            foreach (var b in m_Curves)
            {
                Transform t = b.path.Length == 0 ? root.transform : root.transform.Find(b.path);
                string[] p = b.property.Split('.');
                if (t == null || b.type != typeof(Transform) || p.Length != 2) continue;
                float[] v;
                if (!values.TryGetValue((t, p[0]), out v))
                {
                    Vector3 x = p[0] == "localPosition" ? t.localPosition : t.localScale;
                    Quaternion q = t.localRotation;
                    values[(t, p[0])] = v = p[0] == "localRotation" ? new[] { q.x, q.y, q.z, q.w } : new[] { x.x, x.y, x.z, 0f };
                }
                v["xyzw".IndexOf(p[1])] = b.curve.Evaluate(time);
            }
            foreach (var e in values)
            {
                float[] v = e.Value;
                if (e.Key.Item2 == "localPosition") e.Key.Item1.localPosition = new Vector3(v[0], v[1], v[2]);
                else if (e.Key.Item2 == "localScale") e.Key.Item1.localScale = new Vector3(v[0], v[1], v[2]);
                else if (e.Key.Item2 == "localRotation") e.Key.Item1.localRotation = new Quaternion(v[0], v[1], v[2], v[3]);
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) throw new ArgumentNullException("evt");
            m_Events.Add(evt);
        }

        /// <summary>
        /// The body is empty in this stub, so the curves stay as given. Unity's
        /// EnsureQuaternionContinuity rewrites the clip's rotation curves so that neighbouring
        /// quaternion keys do not flip sign between frames.
        /// </summary>
        public void EnsureQuaternionContinuity() { }
    }

    // Legacy animation component: clips are kept by name; the one played runs with the frames (Engine.Step, after Update),
    // its Transform curves written to the object and its events sent as messages, and stops at its end (Unity's WrapMode.Once).
    public sealed class Animation : Behaviour
    {
        private static readonly List<Animation> playing = new List<Animation>();
        private readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        private string m_Playing;
        private float m_Time;

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            m_Clips[newName] = clip;
        }

        public bool Play(string animation)
        {
            if (!m_Clips.ContainsKey(animation)) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            m_Playing = animation;
            m_Time = 0f;
            if (!playing.Contains(this)) playing.Add(this);
            return true;
        }

        public bool IsPlaying(string name) { return m_Playing == name; }

        internal static void Advance(float deltaTime)
        {
            foreach (Animation a in playing.ToArray())
            {
                if (a == null || a.m_Playing == null) { playing.Remove(a); continue; }
                if (!a.enabled || !a.gameObject.activeInHierarchy) continue;
                AnimationClip clip = a.m_Clips[a.m_Playing];
                float from = a.m_Time;
                a.m_Time = Mathf.Min(from + deltaTime, clip.length);
                clip.Sample(a.gameObject, a.m_Time);
                if (a.m_Time >= clip.length) { a.m_Playing = null; playing.Remove(a); }
                foreach (AnimationEvent e in clip.events)
                    if (e.time > from && e.time <= a.m_Time || from == 0f && e.time == 0f)
                        a.gameObject.SendMessage(e.functionName, e.stringParameter, e.messageOptions);
            }
        }

        internal static void ResetState() { playing.Clear(); }
    }

    public struct AnimatorStateInfo
    {
        private int m_FullPath;
        internal AnimatorStateInfo(int fullPath) { m_FullPath = fullPath; }
        public int fullPathHash { get { return m_FullPath; } }
    }

    // No controller runs: bools are kept as set, triggers are never consumed, and the current state is the one last given to Play.
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private int m_State;

        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        /// <summary>
        /// An unknown name quietly gives false here, while Unity also logs a warning that the
        /// parameter does not exist.
        /// </summary>
        public bool GetBool(string name) { bool b; return m_Bools.TryGetValue(name, out b) && b; }
        public void SetTrigger(string name) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(m_State); }

        /// <summary>
        /// The layer and normalizedTime arguments are ignored, unlike Unity, where they choose the
        /// layer and the point within the state at which playing starts.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) { m_State = stateNameHash; }
    }
}
