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
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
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

        public AnimationEvent[] events { get { return m_Events.ToArray(); } }

        // A null curve removes the binding, as in Unity.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_Curves.RemoveAll(b => b.path == relativePath && b.type == type && b.property == propertyName);
            if (curve != null) m_Curves.Add(new Binding { path = relativePath, type = type, property = propertyName, curve = curve });
        }

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) throw new ArgumentNullException("evt");
            m_Events.Add(evt);
            m_Events.Sort((a, b) => a.time.CompareTo(b.time));
        }

        public void EnsureQuaternionContinuity() { }
    }

    // Legacy animation component: clips are kept by name; Play records which one was asked for, nothing moves.
    public sealed class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        private string m_Playing;

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            m_Clips[newName] = clip;
        }

        public AnimationClip GetClip(string name)
        {
            AnimationClip c;
            return m_Clips.TryGetValue(name, out c) ? c : null;
        }

        public bool Play(string animation)
        {
            if (!m_Clips.ContainsKey(animation)) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            m_Playing = animation;
            return true;
        }

        public bool IsPlaying(string name) { return m_Playing == name; }
    }

    public struct AnimatorStateInfo
    {
        private int m_FullPath;
        private float m_NormalizedTime;
        internal AnimatorStateInfo(int fullPath, float normalizedTime) { m_FullPath = fullPath; m_NormalizedTime = normalizedTime; }
        public int fullPathHash { get { return m_FullPath; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    // No controller runs: parameters are kept as set, and the current state is the one last given to Play.
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private readonly HashSet<string> m_Triggers = new HashSet<string>();
        private int m_State;
        private float m_StateTime;

        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public bool GetBool(string name) { bool b; return m_Bools.TryGetValue(name, out b) && b; }
        public void SetTrigger(string name) { m_Triggers.Add(name); }
        public void ResetTrigger(string name) { m_Triggers.Remove(name); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(m_State, m_StateTime); }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_State = stateNameHash;
            if (!float.IsNegativeInfinity(normalizedTime)) m_StateTime = normalizedTime;
        }
    }
}
