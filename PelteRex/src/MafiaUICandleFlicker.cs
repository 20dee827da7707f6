/*
 * Makes two UI glow rectangles pulse while the component is enabled. Each glow shrinks to minScale
 * and grows back to maxScale over a new random duration, and each finished cycle starts the next
 * one from its completion callback. Disabling kills both running sequences and restores full
 * scale.
 */
using DG.Tweening;
using UnityEngine;

public class MafiaUICandleFlicker : MonoBehaviour
{
    [SerializeField] private float minDuration = 0.5f;
    [SerializeField] private float maxDuration = 2f;
    [SerializeField] private float minScale = 0.8f;
    [SerializeField] private float maxScale = 1f;

    public RectTransform topCandleGlow;
    public RectTransform downCandleGlow;

    private Tween topTween;
    private Tween downTween;

    private void OnEnable()
    {
        PulseGlow(topCandleGlow, isTop: true);
        PulseGlow(downCandleGlow, isTop: false);
    }

    private void OnDisable()
    {
        topTween?.Kill();
        downTween?.Kill();

        topTween = null;
        downTween = null;

        ResetScale(topCandleGlow);
        ResetScale(downCandleGlow);
    }

    private void PulseGlow(RectTransform glow, bool isTop)
    {
        if (glow == null)
        {
            return;
        }

        ResetScale(glow);

        // Half of a random cycle length; with the defaults, each shrink and each grow lasts
        // between 0.25 and 1 second.
        var halfDuration = Random.Range(minDuration, maxDuration) * 0.5f;

        var sequence = DOTween
            .Sequence()
            .SetTarget(glow)
            .SetEase(Ease.InOutSine)
            .Append(glow.DOScale(minScale, halfDuration))
            .Append(glow.DOScale(maxScale, halfDuration))
            .OnComplete(() =>
            {
                if (!isActiveAndEnabled)
                {
                    return;
                }

                PulseGlow(glow, isTop);
            });

        // Kept so OnDisable can kill whichever sequence is running for each glow.
        if (isTop)
        {
            topTween = sequence;
        }
        else
        {
            downTween = sequence;
        }
    }

    private void ResetScale(RectTransform glow)
    {
        if (glow == null)
        {
            return;
        }

        glow.localScale = Vector3.one * maxScale;
    }
}
