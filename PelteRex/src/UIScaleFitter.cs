/*
 * Uniformly scales a UI element, in edit mode as well, so that a reference-sized layout fits
 * inside its parent rect minus a margin on each side. The scale follows whichever parent dimension
 * is the tighter fit for the reference aspect ratio. It is then clamped to the limits and written
 * only when it changes.
 */
using UnityEngine;

[ExecuteAlways]
public class UIScaleFitter : MonoBehaviour
{
    public Vector2 referenceResolution = new Vector2(900,1600);

    [Header("Scale Limits")]
    public float minScale = 0.3f;
    public float maxScale = 2f;

    [Header("Margin (Percent of parent size)")]
    [Range(0f, 0.4f)]
    public float marginPercent = 0f;

    /// <summary>
    /// Starts at -1 so the first ApplyScale always writes a scale.
    /// </summary>
    float lastScale = -1f;

    RectTransform rt;
    RectTransform parentRt;

    void OnEnable()
    {
        ApplyScale();
    }

    void OnRectTransformDimensionsChange()
    {
        ApplyScale();
    }

    void ApplyScale()
    {
        if (!rt) rt = GetComponent<RectTransform>();
        if (!parentRt) parentRt = rt.parent as RectTransform;
        if (!parentRt) return;

        // Get parent size with margin
        float parentWidth = parentRt.rect.width;
        float parentHeight = parentRt.rect.height;
        if (parentWidth <= 0 || parentHeight <= 0) return;

        // The margin is taken from both sides; marginPercent 0.1 leaves 80% of each dimension.
        float availableWidth = parentWidth * (1f - marginPercent * 2f);
        float availableHeight = parentHeight * (1f - marginPercent * 2f);

        float targetAspect = referenceResolution.x / referenceResolution.y;

        float scale;
        // A space wider than the reference aspect means height limits the fit: a 1920x1080 parent
        // gives 1080/1600 = 0.675. A 1080x1920 parent matches the 900x1600 aspect and uses width
        // instead, giving 1080/900 = 1.2.
        if (availableWidth / availableHeight > targetAspect)
            scale = availableHeight / referenceResolution.y;
        else
            scale = availableWidth / referenceResolution.x;

        scale = Mathf.Clamp(scale, minScale, maxScale);

        if (Mathf.Approximately(scale, lastScale))
            return;

        lastScale = scale;
        rt.localScale = new Vector3(scale, scale, 1f);
    }
}
