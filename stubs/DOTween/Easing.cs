// Stand-in for DOTween's easing (DG.Tweening.Core.Easing) and its getter/setter delegates (DG.Tweening.Core):
// the standard ease equations over a normalized time 0..1.
using System;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        const float HalfPi = (float)(Math.PI / 2), TwoPi = (float)(Math.PI * 2);

        // `overshoot` is the Back ease's overshoot, and the Flash ease's flash count.
        public static float Evaluate(Ease ease, float t, float overshoot)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * HalfPi);
                case Ease.OutSine: return MathF.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.OutCirc: { float u = t - 1f; return MathF.Sqrt(Math.Max(0f, 1f - u * u)); }
                case Ease.OutElastic:
                {
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    const float period = 0.3f;
                    return MathF.Pow(2f, -10f * t) * MathF.Sin((t - period / 4f) * TwoPi / period) + 1f;
                }
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((overshoot + 1f) * u + overshoot) + 1f; }
                case Ease.InOutBack:
                {
                    float s = overshoot * 1.525f, u = t * 2f;
                    if (u < 1f) return 0.5f * (u * u * ((s + 1f) * u - s));
                    u -= 2f;
                    return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
                }
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                case Ease.Flash:
                {
                    // Goes to the end and back `overshoot` times (rounded up), ending on the end value.
                    int halves = 2 * Math.Max(1, (int)MathF.Ceiling(overshoot)) - 1;
                    float u = t * halves;
                    int k = Math.Min((int)u, halves - 1);
                    float f = u - k;
                    return (k & 1) == 0 ? f : 1f - f;
                }
                // Any ease without its own case above also lands here, so those eases move as
                // OutQuad in this stub, while DOTween evaluates each of its eases with its own
                // curve.
                default: { float u = 1f - t; return 1f - u * u; } // OutQuad, and Unset
            }
        }
    }
}
