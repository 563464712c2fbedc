// Stand-in for the DOTween package (DG.Tweening): each tween goes from the value at its start to the
// end over the duration, through its ease, advanced by the frame loop in Engine.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { OutQuad, OutBounce }

    public class Tweener
    {
        internal static readonly List<Tweener> all = new List<Tweener>();
        readonly Action<float> apply;
        readonly float duration;
        float elapsed;
        Func<float, float> ease = t => t * (2f - t);
        Action update;

        internal Tweener(Action<float> apply, float duration)
        {
            this.apply = apply;
            this.duration = duration;
            all.Add(this);
        }

        public Tweener OnUpdate(Action action)
        {
            update = action;
            return this;
        }

        public Tweener SetEase(Ease ease)
        {
            // In this stub Ease.OutQuad keeps whatever ease is already set, unlike DOTween, which
            // switches to OutQuad; the two match only while no curve or bounce was set first.
            if (ease == Ease.OutBounce)
            {
                this.ease = OutBounce;
            }
            return this;
        }

        public Tweener SetEase(AnimationCurve animCurve)
        {
            ease = animCurve.Evaluate;
            return this;
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + .75f;
            if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + .9375f;
            return 7.5625f * (t -= 2.625f / 2.75f) * t + .984375f;
        }

        internal static void Advance(float deltaTime)
        {
            foreach (Tweener tween in all.ToList())
            {
                tween.elapsed += deltaTime;
                float t = tween.duration > 0f ? Mathf.Clamp01(tween.elapsed / tween.duration) : 1f;
                tween.apply(tween.ease(t));
                tween.update?.Invoke();
                if (t >= 1f)
                {
                    all.Remove(tween);
                }
            }
        }
    }

    public static class DOTween
    {
        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            float start = getter();
            return new Tweener(e => setter(start + (endValue - start) * e), duration);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.position;
            return new Tweener(e => target.position = start + (endValue - start) * e, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 start = target.localScale;
            return new Tweener(e => target.localScale = start + (Vector3.one * endValue - start) * e, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.To(() => target.fillAmount, x => target.fillAmount = x, endValue, duration);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            Color start = target.color;
            return new Tweener(e => target.color = Color.Lerp(start, endValue, e), duration);
        }
    }
}
