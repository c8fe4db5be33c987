// Stand-in for UnityEngine.AnimationCurve (Unity engine, absent here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationCurve
    {
        readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys.Clear();
                if (value != null) m_Keys.AddRange(value);
                SortKeys();
            }
        }

        void SortKeys()
        {
            // Stable sort by time, as Unity keeps keys ordered.
            Keyframe[] arr = m_Keys.ToArray();
            int[] order = new int[arr.Length];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            Array.Sort(order, (a, b) => arr[a].time != arr[b].time ? arr[a].time.CompareTo(arr[b].time) : a.CompareTo(b));
            m_Keys.Clear();
            foreach (int i in order) m_Keys.Add(arr[i]);
        }

        // Clamped outside the keys (Unity's default wrap mode); cubic Hermite between keys using their tangents.
        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0F;
            if (n == 1 || time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 0;
            while (i < n - 2 && time >= m_Keys[i + 1].time) i++;
            Keyframe lhs = m_Keys[i], rhs = m_Keys[i + 1];
            if (float.IsInfinity(lhs.outTangent) || float.IsInfinity(rhs.inTangent)) return lhs.value;
            float dx = rhs.time - lhs.time;
            float t = 0F, m1 = 0F, m2 = 0F;
            if (dx != 0F)
            {
                t = (time - lhs.time) / dx;
                m1 = lhs.outTangent * dx;
                m2 = rhs.inTangent * dx;
            }
            float t2 = t * t, t3 = t2 * t;
            float a = 2.0F * t3 - 3.0F * t2 + 1.0F;
            float b = t3 - 2.0F * t2 + t;
            float c = t3 - t2;
            float d = -2.0F * t3 + 3.0F * t2;
            return a * lhs.value + b * m1 + c * m2 + d * rhs.value;
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0.0F, 0.0F), new Keyframe(timeEnd, valueEnd, 0.0F, 0.0F));
        }
    }
}
