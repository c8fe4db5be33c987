// Stand-in for DOTween's Tween, Tweener, Ease, TweenCallback and settings extensions (Demigiant DOTween, absent here): a tween eases one value of a target from its start to its end over a duration, after an optional delay.
using System;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset,   // the default ease (OutQuad)
        Linear,
        InSine,
        OutQuad,
        OutBack
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal Ease ease = Ease.Unset;
        internal float overshoot = 1.70158f;
        internal TweenCallback onComplete;
        internal bool active = true;
        internal bool started;
        float delayElapsed;
        float elapsed;

        internal Tween(object target, float duration)
        {
            this.target = target;
            this.duration = duration;
        }

        // Takes the start value from the target (when the tween starts, i.e. after its delay).
        internal abstract void Startup();
        // Sets the target to the value at eased position p (0 = start, 1 = end; may leave 0..1 with overshooting eases).
        internal abstract void Apply(float p);

        // A target that is a destroyed Unity object ends the tween without callbacks.
        internal bool TargetGone
        {
            get
            {
                UnityEngine.Object o = target as UnityEngine.Object;
                return !ReferenceEquals(o, null) && o == null;
            }
        }

        internal void Advance(float dt)
        {
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            elapsed += dt;
            if (duration <= 0f || elapsed >= duration) Complete();
            else Apply(Easing.Evaluate(ease, elapsed / duration, overshoot));
        }

        internal void Complete()
        {
            if (!active) return;
            if (!started)
            {
                started = true;
                Startup();
            }
            Apply(1f);
            active = false;
            if (onComplete != null) onComplete();
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener(object target, float duration) : base(target, duration) { }

        // Swaps ends: the current value becomes the end, the end value the start, and the target jumps to it now.
        internal abstract void MakeFrom();
    }

    sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        T start;
        T end;
        bool startFixed;

        internal ValueTweener(object target, Func<T> getter, Action<T> setter, Func<T, T, float, T> lerp, T endValue, float duration)
            : base(target, duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.lerp = lerp;
            end = endValue;
        }

        internal override void Startup()
        {
            if (!startFixed) start = getter();
        }

        internal override void Apply(float p)
        {
            setter(p == 1f ? end : lerp(start, end, p));
        }

        internal override void MakeFrom()
        {
            if (started || startFixed) return;
            T current = getter();
            start = end;
            end = current;
            startFixed = true;
            setter(start);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.ease = ease;
            return t;
        }

        // overshoot: how far Back eases go past the ends (default 1.70158).
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t != null)
            {
                t.ease = ease;
                t.overshoot = overshoot;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.started) t.delay = delay;
            return t;
        }

        public static T From<T>(this T t) where T : Tweener
        {
            if (t != null) t.MakeFrom();
            return t;
        }
    }

    static class Easing
    {
        public static float Evaluate(Ease ease, float t, float overshoot)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutBack:
                    float u = t - 1f;
                    return u * u * ((overshoot + 1f) * u + overshoot) + 1f;
                default: // Unset, OutQuad
                    return t * (2f - t);
            }
        }
    }
}
