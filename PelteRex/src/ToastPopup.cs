/*
 * A pooled toast view built on PopupBase. Setup copies a ToastRequest's message and duration and
 * picks the background colour and icon from the toast type. Show runs the base show and then a
 * coroutine that waits the duration and calls Hide. The animations slide the toast in from 300
 * units to the right while fading it. Call Setup before Show, because the timer reads
 * displayDuration. ResetState stops any pending timer and returns every widget to its defaults, so
 * a reused instance does not carry over the previous toast.
 */
using System;
using System.Collections;
using DG.Tweening;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ToastPopup : PopupBase
{
    #region Inspector

    [Header("Toast Elements")]
    [SerializeField] private RTLTextMeshPro messageText;

    [SerializeField] private Image iconImage;
    [SerializeField] private Image backgroundImage;

    /// <summary>
    /// ApplyToastType picks one of these colours by type. Default, and any value it does not list,
    /// gets defaultColor. All of them use alpha 0.9.
    /// </summary>
    [Header("Toast Type Colors")]
    [SerializeField] private Color defaultColor = new Color(0.2f, 0.2f, 0.2f, 0.9f);
    [SerializeField] private Color successColor = new Color(0.2f, 0.6f, 0.2f, 0.9f);
    [SerializeField] private Color errorColor = new Color(0.7f, 0.2f, 0.2f, 0.9f);
    [SerializeField] private Color warningColor = new Color(0.8f, 0.6f, 0.1f, 0.9f);
    [SerializeField] private Color infoColor = new Color(0.2f, 0.4f, 0.7f, 0.9f);

    /// <summary>
    /// There is no Default icon, so a Default toast hides the icon image unless the request
    /// supplies a custom icon.
    /// </summary>
    [Header("Toast Type Icons")]
    [SerializeField] private Sprite successIcon;

    [SerializeField] private Sprite errorIcon;
    [SerializeField] private Sprite warningIcon;
    [SerializeField] private Sprite infoIcon;

    #endregion

    #region State

    /// <summary>
    /// The duration is in seconds, taken from the request, and is set back to zero by ResetState.
    /// </summary>
    private float displayDuration;
    /// <summary>
    /// The handle is kept so a second Show or a ResetState can stop a pending timer before it hides
    /// the popup.
    /// </summary>
    private Coroutine autoHideCoroutine;
    private ToastType currentType;

    #endregion

    #region Public API

    public void Setup(ToastRequest request)
    {
        // Each widget is null-checked, so a prefab can leave any of them unassigned.
        if (messageText != null)
            messageText.text = request.Message;

        displayDuration = request.Duration;
        currentType = request.Type;

        ApplyToastType(request.Type);

        // This runs after ApplyToastType, so a custom icon replaces the type icon. It also
        // re-enables the image for Default toasts, which ApplyToastType had hidden.
        if (request.CustomIcon != null && iconImage != null)
        {
            iconImage.sprite = request.CustomIcon;
            iconImage.gameObject.SetActive(true);
        }
    }

    #endregion

    #region Type Helpers

    private void ApplyToastType(ToastType type)
    {
        var bg = type switch
        {
            ToastType.Success => successColor,
            ToastType.Error => errorColor,
            ToastType.Warning => warningColor,
            ToastType.Info => infoColor,
            _ => defaultColor
        };

        if (backgroundImage != null)
            backgroundImage.color = bg;

        // ic is null for Default, which sends it to the hide branch below.
        var ic = type switch
        {
            ToastType.Success => successIcon,
            ToastType.Error => errorIcon,
            ToastType.Warning => warningIcon,
            ToastType.Info => infoIcon,
            _ => null
        };

        if (iconImage != null)
        {
            if (ic != null)
            {
                iconImage.sprite = ic;
                iconImage.gameObject.SetActive(true);
            }
            else
            {
                iconImage.gameObject.SetActive(false);
            }
        }
    }

    #endregion

    #region Lifecycle

    public override void Show()
    {
        base.Show();

        // Stopping the old timer first keeps a toast shown twice from being hidden early by the
        // earlier countdown.
        if (autoHideCoroutine != null)
            StopCoroutine(autoHideCoroutine);

        autoHideCoroutine = StartCoroutine(AutoHideRoutine());
    }

    private IEnumerator AutoHideRoutine()
    {
        // WaitForSeconds counts scaled time. With the default 2 seconds, Hide runs about 2 seconds
        // after Show.
        yield return new WaitForSeconds(displayDuration);
        Hide();
    }

    #endregion

    #region Animations

    protected override void PlayShowAnimation()
    {
        // The popup starts 300 units to the right with its y unchanged and fully transparent. Join
        // runs the slide and the fade together over animationDuration, and the show-completed
        // callback fires only after both finish.
        popupRect.anchoredPosition = new Vector2(300f, popupRect.anchoredPosition.y);
        canvasGroup.alpha = 0f;

        DOTween.Sequence()
            .Join(popupRect.DOAnchorPosX(0f, animationDuration).SetEase(showEase))
            .Join(canvasGroup.DOFade(1f, animationDuration))
            .OnComplete(InvokeOnShowCompleted);
    }

    protected override void PlayHideAnimation()
    {
        // This mirrors the show animation. The hide-completed callback fires only after the slide
        // back out and the fade have both finished.
        DOTween.Sequence()
            .Join(popupRect.DOAnchorPosX(300f, animationDuration).SetEase(hideEase))
            .Join(canvasGroup.DOFade(0f, animationDuration))
            .OnComplete(InvokeOnHideCompleted);
    }

    #endregion

    #region Reset

    public override void ResetState()
    {
        base.ResetState();

        if (autoHideCoroutine != null)
        {
            StopCoroutine(autoHideCoroutine);
            autoHideCoroutine = null;
        }

        displayDuration = 0f;
        currentType = ToastType.Default;

        // Clear UI elements
        if (messageText != null)
            messageText.text = string.Empty;

        if (iconImage != null)
            iconImage.gameObject.SetActive(false);

        if (backgroundImage != null)
            backgroundImage.color = defaultColor;

        // This undoes the 300-unit x offset left by the hide animation.
        popupRect.anchoredPosition = new Vector2(0f, popupRect.anchoredPosition.y);
    }

    #endregion
}
