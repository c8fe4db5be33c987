// Stand-in for DOTween's shortcut extension methods (Demigiant DOTween, absent here): tweens of a Transform's position, rotation and scale and of a SpriteRenderer's alpha, with the component as target.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vec(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return Num(target, () => target.position.x, x => { Vector3 p = target.position; p.x = x; target.position = p; }, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vec(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Num(target, () => target.localPosition.x, x => { Vector3 p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Num(target, () => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return Num(target, () => target.localPosition.z, z => { Vector3 p = target.localPosition; p.z = z; target.localPosition = p; }, endValue, duration);
        }

        // Rotates to the Euler angles by the shortest way.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return Rot(target, () => target.rotation, q => target.rotation = q, Quaternion.Euler(endValue), duration);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return Rot(target, () => target.localRotation, q => target.localRotation = q, Quaternion.Euler(endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vec(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Num(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }

        // Kills the tweens whose target is this component (completing them first with complete). Returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        static Tweener Num(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            return DOTween.Add(new ValueTweener<float>(target, get, set, (a, b, p) => a + (b - a) * p, end, duration));
        }

        static Tweener Vec(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            return DOTween.Add(new ValueTweener<Vector3>(target, get, set,
                (a, b, p) => new Vector3(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p, a.z + (b.z - a.z) * p), end, duration));
        }

        static Tweener Rot(object target, Func<Quaternion> get, Action<Quaternion> set, Quaternion end, float duration)
        {
            return DOTween.Add(new ValueTweener<Quaternion>(target, get, set, Slerp, end, duration));
        }

        // Spherical interpolation along the shorter arc; p outside 0..1 (overshooting eases) continues the arc.
        static Quaternion Slerp(Quaternion a, Quaternion b, float p)
        {
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0f)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                dot = -dot;
            }
            float wa, wb;
            if (dot > 0.9995f)
            {
                wa = 1f - p;
                wb = p;
            }
            else
            {
                double theta = Math.Acos(Math.Min(1f, dot));
                double sin = Math.Sin(theta);
                wa = (float)(Math.Sin((1 - p) * theta) / sin);
                wb = (float)(Math.Sin(p * theta) / sin);
            }
            Quaternion q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
            float len = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return len > 0f ? new Quaternion(q.x / len, q.y / len, q.z / len, q.w / len) : b;
        }
    }
}
