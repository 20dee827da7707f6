// Stand-in for DOTween's shortcut extensions (ShortcutExtensions): tweens on a Transform and RectTransform,
// and DOKill/DOComplete by target.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        internal static Tweener On(this Tweener t, object target) => t.SetTarget(target);

        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v;

        static Vector2 Snap(Vector2 v, bool snapping) => snapping ? new Vector2(MathF.Round(v.x), MathF.Round(v.y)) : v;

        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;

        static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
        }

        // Transform

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Value(() => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped).On(target);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => DOTween.Value(() => target.localScale.x, x => { Vector3 s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration, Lerp).On(target);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.Value(() => target.localPosition, v => target.localPosition = Snap(v, snapping), endValue, duration, Vector3.LerpUnclamped).On(target);

        /// <summary>
        /// DOTween's DOLocalMoveY also takes a snapping flag, but this one has none, so the Y value
        /// is never rounded.
        /// </summary>
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
            => DOTween.Value(() => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, Lerp).On(target);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, false, endValue, duration, mode);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, true, endValue, duration, mode);

        // Fast turns each Euler angle the short way to its end;
        // WorldAxisAdd / LocalAxisAdd turn by endValue (any number of turns) about the outer / own axes.
        static Tweener Rotate(Transform target, bool local, Vector3 endValue, float duration, RotateMode mode)
        {
            Quaternion startRot = default;
            Vector3 startEuler = default, change = default;
            Func<Quaternion> get = () => local ? target.localRotation : target.rotation;
            Action<Quaternion> set = q => { if (local) target.localRotation = q; else target.rotation = q; };
            return new Tweener(duration,
                () =>
                {
                    startRot = get();
                    startEuler = startRot.eulerAngles;
                    change = mode == RotateMode.Fast
                        ? new Vector3(DeltaAngle(startEuler.x, endValue.x), DeltaAngle(startEuler.y, endValue.y), DeltaAngle(startEuler.z, endValue.z))
                        : endValue;
                },
                t =>
                {
                    if (mode == RotateMode.WorldAxisAdd) set(Quaternion.Euler(change * t) * startRot);
                    else if (mode == RotateMode.LocalAxisAdd) set(startRot * Quaternion.Euler(change * t));
                    else set(Quaternion.Euler(startEuler + change * t));
                }).On(target);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => DOTween.Value(() => target.localRotation, q => target.localRotation = q, endValue, duration, Quaternion.LerpUnclamped).On(target);

        // Scales by `punch` and swings back and forth about the start scale, fading out to it by the end;
        // elasticity (0..1) sets how far it swings past the start.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = default;
            int swings = Math.Max(1, vibrato);
            return new Tweener(duration, () => start = target.localScale, t =>
            {
                float f = t >= 1f ? 0f : MathF.Sin(t * MathF.PI * swings) * (1f - t);
                if (f < 0f) f *= Mathf.Clamp01(elasticity);
                target.localScale = start + punch * f;
            }).On(target);
        }

        // RectTransform

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.Value(() => target.anchoredPosition, v => target.anchoredPosition = Snap(v, snapping), endValue, duration, Vector2.LerpUnclamped).On(target);

        /// <summary>
        /// DOTween's DOAnchorPosX and DOAnchorPosY each take a snapping flag, but these take none
        /// and never round.
        /// </summary>
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
            => DOTween.Value(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, Lerp).On(target);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
            => DOTween.Value(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, Lerp).On(target);

        /// <summary>
        /// DOTween's DOSizeDelta takes a snapping flag, but this one has none and never rounds.
        /// </summary>
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
            => DOTween.Value(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, Vector2.LerpUnclamped).On(target);

        // Shakes the anchored position about its start by up to `strength`, `vibrato` shakes a second, with
        // directions spread by `randomness` degrees, fading out and ending at the start.
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90f, bool snapping = false)
        {
            Vector2 start = default;
            int shakes = Math.Max(2, (int)(vibrato * duration));
            var points = new Vector2[shakes + 1];
            var random = new System.Random();
            float angle = (float)(random.NextDouble() * 360.0);
            for (int i = 0; i < shakes; i++)
            {
                float fade = 1f - (float)i / shakes;
                float rad = angle * Mathf.Deg2Rad;
                points[i] = new Vector2(MathF.Cos(rad) * strength.x, MathF.Sin(rad) * strength.y) * fade;
                angle += 180f + (float)(random.NextDouble() * 2.0 - 1.0) * randomness;
            }
            return new Tweener(duration, () => start = target.anchoredPosition, t =>
            {
                float u = Mathf.Clamp01(t) * shakes;
                int i = Math.Min((int)u, shakes - 1);
                target.anchoredPosition = Snap(start + Vector2.Lerp(points[i], points[i + 1], u - i), snapping);
            }).On(target);
        }

        // By target

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static int DOComplete(this Component target) => DOTween.Complete(target);
    }
}
