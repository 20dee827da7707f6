// Stand-in for DOTween's UI module (DOTweenModuleUI) and curve eases: tweens on a CanvasGroup and on UI
// Graphic/Image/Text/Slider/ScrollRect values, and SetEase with an AnimationCurve.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.Value(() => target.alpha, a => target.alpha = a, endValue, duration, Lerp).On(target);

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => DOTween.Value(() => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration, Lerp).On(target);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => DOTween.Value(() => target.color, c => target.color = c, endValue, duration, DOTween.ColorLerp).On(target);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
            => DOTween.Value(() => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue), duration, Lerp).On(target);

        public static Tweener DOValue(this Slider target, float endValue, float duration)
            => DOTween.Value(() => target.value, v => target.value = v, endValue, duration, Lerp).On(target);

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration)
            => DOTween.Value(() => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration, Lerp).On(target);

        // Types endValue in over the text there was when the tween started.
        public static Tweener DOText(this Text target, string endValue, float duration)
        {
            // Rich text tags are not handled and nothing is scrambled here, unlike DOTween's
            // DOText, which takes richTextEnabled, scrambleMode and scrambleChars as optional
            // arguments.
            string start = "", end = endValue ?? "";
            return new Tweener(duration, () => start = target.text ?? "", t =>
            {
                int n = Math.Clamp((int)MathF.Round(end.Length * t), 0, end.Length);
                target.text = end.Substring(0, n) + (start.Length > n ? start.Substring(n) : "");
            }).On(target);
        }
    }

    public static partial class TweenSettingsExtensions
    {
        // The curve is read over 0..1 of the tween's time.
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.easeCurve = animCurve.Evaluate; return t; }
    }
}
