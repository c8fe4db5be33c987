// Stand-in for DOTween's DOTween class and its updater (Demigiant DOTween, absent here): active tweens are ticked once a frame, with Time.deltaTime, by a hidden "[DOTween]" GameObject kept across scene loads.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent updater;

        // A host reset (Engine.Reset) destroys every object; the tweens go with them.
        static DOTween()
        {
            Engine.OnReset += () => tweens.Clear();
        }

        // True if a tween of this target is running (a delayed one counts).
        public static bool IsTweening(object targetOrId)
        {
            foreach (Tween t in tweens)
                if (t.active && Matches(t, targetOrId) && !t.TargetGone) return true;
            return false;
        }

        // Kills every tween of this target; with complete, each first jumps to its end and calls OnComplete. Returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || !Matches(t, targetOrId)) continue;
                n++;
                if (complete && !t.TargetGone) t.Complete();
                t.active = false;
            }
            tweens.RemoveAll(x => !x.active);
            return n;
        }

        static bool Matches(Tween t, object targetOrId)
        {
            return targetOrId != null && (ReferenceEquals(t.target, targetOrId) || targetOrId.Equals(t.target));
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            EnsureUpdater();
            tweens.Add(tween);
            return tween;
        }

        // The updater is made on the first tween, and again if it was destroyed.
        static void EnsureUpdater()
        {
            if (updater != null) return;
            GameObject go = new GameObject("[DOTween]");
            Object.DontDestroyOnLoad(go);
            updater = go.AddComponent<DOTweenComponent>();
        }

        internal static void Tick(float deltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active) continue;
                if (t.TargetGone)
                {
                    t.active = false;
                    continue;
                }
                t.Advance(deltaTime);
            }
            tweens.RemoveAll(x => !x.active);
        }
    }

    // The updater behaviour on the "[DOTween]" GameObject.
    public class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Tick(Time.deltaTime);
        }
    }
}
