// Stand-in for DOTween's entry points (DG.Tweening.DOTween, DOVirtual) and its chained settings
// (TweenSettingsExtensions): creating, finding and killing tweens, and setting ease, delay, loops, update mode,
// target, link and callbacks.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        // Recycling, safe mode and logging have nothing to set here: tweens are always fresh and always safe.
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { }

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Value(() => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t);

        public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration)
            => Value(() => getter(), v => setter(v), endValue, duration, (a, b, t) => (long)Math.Round(a + (b - a) * (double)t));

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => Value(() => getter(), v => setter(v), endValue, duration, ColorLerp);

        internal static Color ColorLerp(Color a, Color b, float t)
            => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        // A tween from the getter's value when the tween starts to endValue, written through the setter.
        internal static Tweener Value<T>(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            T start = default;
            bool fromSet = false;
            var tween = new Tweener(duration, () => { if (!fromSet) start = getter(); }, t => setter(lerp(start, endValue, t)));
            // From: the target jumps to the given value now and the tween runs from it (a float means every axis).
            tween.from = v =>
            {
                start = v is float f && typeof(T) == typeof(Vector3) ? (T)(object)new Vector3(f, f, f) : (T)v;
                fromSet = true;
                setter(start);
            };
            return tween;
        }

        // Kills the running tweens whose target is `target`; with complete, they jump to their end first.
        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenRunner.Live())
                if (Equals(t.target, target)) { t.Kill(complete); n++; }
            return n;
        }

        public static int KillAll()
        {
            var live = TweenRunner.Live();
            foreach (var t in live) t.Kill();
            return live.Count;
        }

        internal static int Complete(object target)
        {
            int n = 0;
            foreach (var t in TweenRunner.Live())
                if (Equals(t.target, target)) { t.Complete(); n++; }
            return n;
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
            => DOTween.Sequence().AppendInterval(delay).OnComplete(callback).SetUpdate(ignoreTimeScale);
    }

    public static partial class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease == Ease.Unset ? Ease.OutQuad : ease; t.easeCurve = null; return t; }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.SetEase(ease).overshoot = overshoot; return t; }

        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

        // A tween that is not auto-killed stays alive at its end value after it completes.
        public static T SetAutoKill<T>(this T t, bool autoKill) where T : Tween { t.autoKill = autoKill; return t; }

        // loops -1 repeats for ever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        // true plays the tween in unscaled time, so it runs while Time.timeScale is 0.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }

        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }

        // The tween is killed once the GameObject is destroyed.
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { t.link = gameObject; return t; }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }
}
