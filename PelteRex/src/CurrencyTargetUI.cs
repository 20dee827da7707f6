using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the visual feedback when currency icons arrive at their target.
/// Attach this to any currency display UI element (e.g., player header).
/// Provides punch scale animation and live text counter updates.
///
/// Requirements:
/// - Parent GameObject must be a child of a Canvas (within UI hierarchy)
/// - If using standalone static methods, any RectTransform works as long as it's in a Canvas
/// </summary>
public class CurrencyTargetUI : MonoBehaviour
{
    [Header("References")] [SerializeField]
    private RectTransform iconTransform;

    [SerializeField] private Text currencyText;

    [Header("Punch Animation Settings")] [SerializeField]
    private float punchScale = 0.25f;

    [SerializeField] private float punchDuration = 0.2f;
    [SerializeField] private int punchVibrato = 6;
    [SerializeField] private float punchElasticity = 0.6f;

    [Header("Count Animation Settings")] [SerializeField]
    private float countDuration = 0.5f;

    [SerializeField] private Ease countEase = Ease.OutQuad;

    /// <summary>
    /// Display value is what the text shows now; target is where the count tween ends, and arrivals
    /// stack onto it.
    /// </summary>
    private long _currentDisplayValue = 0;

    private long _targetValue = 0;

    private Tweener _countTweener;

    private Tweener _punchTweener;

    private static readonly float DefaultPunchScale = 0.25f;
    private static readonly float DefaultPunchDuration = 0.2f;
    private static readonly int DefaultPunchVibrato = 6;
    private static readonly float DefaultPunchElasticity = 0.6f;

    private void Awake()
    {
        if (iconTransform == null)
        {
            iconTransform = GetComponent<RectTransform>();
        }

        // Validate that this is a UI element in a Canvas
        if (iconTransform != null && iconTransform.parent == null)
        {
            SelvoroLog.Warning($"CurrencyTargetUI: RectTransform has no parent. Ensure this is a child of a Canvas!");
        }
    }

    /// <summary>
    /// Gets the RectTransform for targeting.
    /// </summary>
    public RectTransform GetTargetRect()
    {
        if (iconTransform == null)
        {
            iconTransform = GetComponent<RectTransform>();
        }

        return iconTransform;
    }

    /// <summary>
    /// Call before icons fly so arrivals count up from the real balance rather than a stale one.
    /// </summary>
    public void PrepareForAnimation(long currentPlayerValue)
    {
        _countTweener?.Kill();

        _currentDisplayValue = currentPlayerValue;
        _targetValue = currentPlayerValue;
        UpdateText(_currentDisplayValue);
    }

    public void OnCurrencyArrived(long amountPerIcon)
    {
        PlayPunchAnimation();

        // Each arrival raises the target and restarts the tween from the current display value, so
        // rapid arrivals run on without jumping back.
        _targetValue += amountPerIcon;

        AnimateCountTo(_targetValue);
    }

    public void StartCountAnimation(int fromValue, int toValue, float duration = -1f)
    {
        _currentDisplayValue = fromValue;
        _targetValue = toValue;

        // Zero or negative duration means use the inspector countDuration.
        float actualDuration = duration > 0 ? duration : countDuration;

        _countTweener?.Kill();

        // DOTween.To with long getter and setter interpolates whole values; the count reaches
        // toValue after the duration.
        _countTweener = DOTween.To(() => _currentDisplayValue, x =>
                {
                    _currentDisplayValue = x;
                    UpdateText(_currentDisplayValue);
                }, _targetValue, actualDuration)
            .SetEase(countEase);
    }

    public void AnimateCountTo(long newValue)
    {
        _countTweener?.Kill();

        _countTweener = DOTween.To(() => _currentDisplayValue, x =>
                {
                    _currentDisplayValue = x;
                    UpdateText(_currentDisplayValue);
                }, newValue, countDuration)
            .SetEase(countEase);
    }

    /// <summary>
    /// Triggers a satisfying punch scale animation using DOTween.
    /// </summary>
    public void PlayPunchAnimation()
    {
        if (iconTransform == null)
        {
            return;
        }

        PlayPunchOn(iconTransform, punchScale, punchDuration, punchVibrato, punchElasticity, ref _punchTweener);
    }

    /// <summary>
    /// Plays a punch scale animation on any RectTransform target.
    /// This is the main entry point for animating UI elements.
    /// 
    /// Example usage:
    /// <code>
    /// CurrencyTargetUI.PlayPunchOn(myRectTransform);
    /// </code>
    /// </summary>
    /// <param name="target">The RectTransform to animate</param>
    public static void PlayPunchOn(RectTransform target)
    {
        PlayPunchOn((Transform)target);
    }

    /// <summary>
    /// DOKill clears every tween on this transform, not only punches, and the scale reset stops
    /// stacked punches from drifting the size.
    /// </summary>
    public static void PlayPunchOn(Transform target)
    {
        if (target == null)
        {
            return;
        }

        // Kill any existing animation on this target
        target.DOKill();

        target.localScale = Vector3.one;

        target.DOPunchScale(
                Vector3.one * DefaultPunchScale,
                DefaultPunchDuration,
                DefaultPunchVibrato,
                DefaultPunchElasticity)
            .SetEase(Ease.OutElastic);
    }

    /// <summary>
    /// Plays a punch animation on a specific RectTransform target with custom parameters.
    /// </summary>
    /// <param name="target">The RectTransform to animate</param>
    /// <param name="scale">Punch scale amount (how much it grows/shrinks)</param>
    /// <param name="duration">Animation duration in seconds</param>
    /// <param name="vibrato">Number of vibrations (higher = more oscillations)</param>
    /// <param name="elasticity">Bounce elasticity (0-1, higher = bouncier)</param>
    /// <param name="punchTweener">Reference to store the tween for killing later</param>
    private static void PlayPunchOn(RectTransform target, float scale, float duration, int vibrato, float elasticity,
        ref Tweener punchTweener)
    {
        if (target == null)
        {
            return;
        }

        // Kill previous punch animation if exists
        if (punchTweener != null && punchTweener.IsActive())
        {
            punchTweener.Kill();
            target.localScale = Vector3.one;
        }


        punchTweener = target.DOPunchScale(
                Vector3.one * scale,
                duration,
                vibrato,
                elasticity)
            .SetEase(Ease.OutElastic);
    }

    public void SetValueImmediate(long value)
    {
        _countTweener?.Kill();
        _currentDisplayValue = value;
        _targetValue = value;
        UpdateText(value);
    }

    private void UpdateText(long value)
    {
        if (currencyText != null)
        {
            currencyText.text = FormatNumber(value);
        }
    }

    /// <summary>
    /// 1500 shows as "1.5K" and 2500000 as "2.5M"; only values below 1000 reach the N0 branch.
    /// </summary>
    private string FormatNumber(long value)
    {
        // Format large numbers with separators
        if (value >= 1000000)
        {
            return $"{value / 1000000f:F1}M";
        }

        if (value >= 1000)
        {
            return $"{value / 1000f:F1}K";
        }

        return value.ToString("N0"); // Adds thousand separators
    }

    /// <summary>
    /// Count and punch tweens capture this object, so they are killed with it.
    /// </summary>
    private void OnDestroy()
    {
        _countTweener?.Kill();

        _punchTweener?.Kill();
    }
}
