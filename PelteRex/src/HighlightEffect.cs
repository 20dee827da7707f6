/*
 * While enabled, loops the required Outline's color to (1, 0.8, 0) and back in half-second yoyo
 * steps. When disabled, it stops the loop and restores the color read in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(Outline))]
public class HighlightEffect : MonoBehaviour
{
    private Outline outline;
    private Tween colorTween;
    private Color originalColor;

    private void Awake()
    {
        outline = GetComponent<Outline>();
        if (outline != null) originalColor = outline.effectColor;
    }

    private void OnEnable()
    {
        if (outline == null) return;

        colorTween = DOTween.To(
            () => outline.effectColor,
            x => outline.effectColor = x,
            new Color(1f, 0.8f, 0f, 1f),
            0.5f
        )
        .SetEase(Ease.InOutSine)
        .SetLoops(-1, LoopType.Yoyo);
    }

    private void OnDisable()
    {
        // The tween is killed before the color is reset, so a pending tween update cannot
        // overwrite the restored color.
        colorTween?.Kill();
        if (outline != null) outline.effectColor = originalColor;
    }
}
