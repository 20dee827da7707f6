/*
 * While enabled, scales the object up by 5% and back in a half-second yoyo loop. When disabled, it
 * kills the tween and restores the scale captured on enable.
 */
using UnityEngine;
using DG.Tweening;

public class HighlightPulse : MonoBehaviour
{
    private Tween pulseTween;
    private Vector3 originalScale;

    private void OnEnable()
    {
        originalScale = transform.localScale;

        pulseTween = transform
            .DOScale(originalScale * 1.05f, 0.5f)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo);
    }

    private void OnDisable()
    {
        pulseTween?.Kill();
        transform.localScale = originalScale;
    }
}
