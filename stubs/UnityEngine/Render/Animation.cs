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

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) throw new ArgumentNullException("evt");
            m_Events.Add(evt);
        }

        public void EnsureQuaternionContinuity() { }
    }

    // Legacy animation component: clips are kept by name; Play records which one was asked for (IsPlaying), nothing moves and no event fires.
    public sealed class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        private string m_Playing;

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            m_Clips[newName] = clip;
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
        internal AnimatorStateInfo(int fullPath) { m_FullPath = fullPath; }
        public int fullPathHash { get { return m_FullPath; } }
    }

    // No controller runs: bools are kept as set, triggers are never consumed, and the current state is the one last given to Play.
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private int m_State;

        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public bool GetBool(string name) { bool b; return m_Bools.TryGetValue(name, out b) && b; }
        public void SetTrigger(string name) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(m_State); }

        public void Play(int stateNameHash, int layer, float normalizedTime) { m_State = stateNameHash; }
    }
}
