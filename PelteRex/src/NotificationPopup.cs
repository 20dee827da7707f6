/*
 * Shows a toast with a title, message, icon and optional countdown bar, sliding it down into place
 * from 200 units above its rest position. Setup stores the duration and callbacks and picks the
 * icon. When the duration is positive, Show then starts a timer coroutine that hides the popup
 * after that duration. Alongside it runs a linear tween that drains the progress bar over the same
 * time. The click, close-button and timer paths all call the overridden Hide, which kills the bar
 * tween and flags the close. The request's OnHide therefore fires only after the slide-out tween
 * completes. ResetState and OnDestroy stop the timer and tween so they are not carried into the
 * next use.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;

/// <summary>
/// Notification popup displayed as toast at bottom of screen.
/// </summary>
public class NotificationPopup : PopupBase
{
    [Header("Notification Elements")]
    [SerializeField] private RTLTextMeshPro titleText;
    [SerializeField] private RTLTextMeshPro messageText;
    [SerializeField] private Image iconImage;
    [SerializeField] private Button clickableArea;
    [SerializeField] private Button closeButton;

    [Header("Progress Bar")]
    [SerializeField] private Image progressBar;

    [Header("Notification Icons")]
    [SerializeField] private Sprite attentionIcon;
    [SerializeField] private Sprite errorIcon;
    [SerializeField] private Sprite warningIcon;

    /// <summary>
    /// In seconds; zero or less turns off both the auto-hide timer and the bar animation.
    /// </summary>
    private float displayDuration;
    private Action onClickCallback;
    private Action onHideCallback;
    private Coroutine autoHideCoroutine;
    private Tween progressTween;
    /// <summary>
    /// Set by Hide after its guards pass, and cleared when OnHide fires or on reset, so OnHide runs
    /// once per hide that went through the override.
    /// </summary>
    private bool invokeHideCallbackOnAnimationEnd;

    protected override void Awake()
    {
        base.Awake();

        // Setup click handler
        if (clickableArea != null)
        {
            clickableArea.onClick.AddListener(OnNotificationClicked);
        }

        // Setup close button
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(OnCloseClicked);
        }
    }

    public void Setup(NotificationRequest request)
    {
        // Set texts
        if (titleText != null)
        {
            titleText.text = request.Title;
        }

        if (messageText != null)
        {
            messageText.text = request.Message;
        }

        // Store duration
        displayDuration = request.Duration;


        clickableArea?.onClick.RemoveAllListeners();
        // RemoveAllListeners also drops the runtime listener Awake added, so after each Setup
        // every click calls its handler once.
        clickableArea?.onClick.AddListener(OnNotificationClicked);
        
        closeButton?.onClick.RemoveAllListeners();
        closeButton?.onClick.AddListener(OnCloseClicked);

        // Store callbacks
        onClickCallback = request.OnClick;
        onHideCallback = request.OnHide;

        // Set icon
        if (request.Icon != null && iconImage != null)
        {
            // An explicit icon takes priority; otherwise the type's icon is used, and the icon is
            // hidden only when that sprite is not assigned.
            iconImage.sprite = request.Icon;
            iconImage.gameObject.SetActive(true);
        }
        else if (iconImage != null)
        {
            Sprite iconForType = GetIconByType(request.Type);
            if (iconForType != null)
            {
                iconImage.sprite = iconForType;
                iconImage.gameObject.SetActive(true);
            }
            else
            {
                iconImage.gameObject.SetActive(false);
            }
        }

        if (progressBar != null)
        {
            // The bar starts full, so a notification with no duration shows a full bar that never
            // drains.
            progressBar.fillAmount = 1.0f;
        }
    }

    /// <summary>
    /// Gets the appropriate icon sprite based on notification type.
    /// </summary>
    private Sprite GetIconByType(NotificationRequest.NotificationType type)
    {
        switch (type)
        {
            case NotificationRequest.NotificationType.Attention:
                return attentionIcon;
            case NotificationRequest.NotificationType.Error:
                return errorIcon;
            case NotificationRequest.NotificationType.Warning:
                return warningIcon;
            default:
                // Types not listed above fall back to the attention icon.
                return attentionIcon;
        }
    }

    public override void Show()
    {
        base.Show();

        // Start auto-hide if duration is set
        if (autoHideCoroutine != null)
        {
            // A repeated Show restarts both the countdown and the bar instead of stacking timers.
            StopCoroutine(autoHideCoroutine);
        }

        StopProgressTween();
        if (displayDuration > 0f)
        {
            autoHideCoroutine = StartCoroutine(AutoHideRoutine());
            // The timer and the tween share displayDuration, so the bar empties as the hide fires:
            // 3 s drains the fill from 1 to 0 over 3 s, then Hide is called.
            StartProgressAnimation();
        }
    }

    /// <summary>
    /// Starts progress bar animation from 100% to 0% over the display duration.
    /// </summary>
    private void StartProgressAnimation()
    {
        if (progressBar == null)
        {
            return;
        }

        // Reset to 100%
        progressBar.fillAmount = 1.0f;

        // Animate to 0 over the display duration
        progressTween = progressBar.DOFillAmount(0f, displayDuration)
            .SetEase(Ease.Linear);
    }

    /// <summary>
    /// Kills the progress tween if active.
    /// </summary>
    private void StopProgressTween()
    {
        if (progressTween != null && progressTween.IsActive())
        {
            progressTween.Kill();
            progressTween = null;
        }
    }

    private IEnumerator AutoHideRoutine()
    {
        // WaitForSeconds uses scaled time, as the DOTween fill tween does by default, so both
        // pause together when Time.timeScale is 0.
        yield return new WaitForSeconds(displayDuration);
        // Hide defers this if the show tween is still running, and ignores it if the popup is
        // already hidden.
        Hide();
    }

    private void OnNotificationClicked()
    {
        PopupSoundManager.Instance?.PlayNotificationClick();
        onClickCallback?.Invoke();
        // The click callback runs first; OnHide follows once the slide-out ends.
        Hide();
    }

    private void OnCloseClicked()
    {
        PopupSoundManager.Instance?.PlayButtonClick();
        Hide();
    }

    /// <summary>
    /// Custom hide so OnHide runs after the hide tween.
    /// </summary>
    public override void Hide()
    {
        // The bar tween is killed before the guards, so even a deferred or ignored hide freezes
        // the bar where it is.
        StopProgressTween();

        if (isShowAnimationRunning)
        {
            pendingHideRequested = true;
            return;
        }

        if (IsAnimating || !IsVisible)
        {
            return;
        }

        invokeHideCallbackOnAnimationEnd = true;
        base.Hide();
    }

    protected override void PlayShowAnimation()
    {
        // Set initial position (offset before sliding in)
        popupRect.anchoredPosition = new Vector2(0, 200f);
        // From 200 units up at zero alpha, the popup moves to y 0 and fades in over
        // animationDuration, both side by side.
        canvasGroup.alpha = 0f;

        // Slide in with fade in
        Sequence showSequence = DOTween.Sequence()
            .Join(popupRect.DOAnchorPosY(0f, animationDuration).SetEase(showEase))
            .Join(canvasGroup.DOFade(1f, animationDuration));

        showSequence.OnComplete(InvokeOnShowCompleted);
    }

    protected override void PlayHideAnimation()
    {
        // Slide out with fade out
        Sequence hideSequence = DOTween.Sequence()
            .Join(popupRect.DOAnchorPosY(200f, animationDuration).SetEase(hideEase))
            .Join(canvasGroup.DOFade(0f, animationDuration));

        hideSequence.OnComplete(HandleHideAnimationComplete);
    }

    private void HandleHideAnimationComplete()
    {
        // OnHide runs after the base completion, and only when this hide came through the
        // overridden Hide.
        InvokeOnHideCompleted();

        if (invokeHideCallbackOnAnimationEnd)
        {
            invokeHideCallbackOnAnimationEnd = false;
            onHideCallback?.Invoke();
        }
    }

    public override void ResetState()
    {
        base.ResetState();

        StopProgressTween();

        if (autoHideCoroutine != null)
        {
            StopCoroutine(autoHideCoroutine);
            autoHideCoroutine = null;
        }

        displayDuration = 0f;
        onClickCallback = null;
        onHideCallback = null;
        invokeHideCallbackOnAnimationEnd = false;

        if (titleText != null)
        {
            titleText.text = string.Empty;
        }

        if (messageText != null)
        {
            messageText.text = string.Empty;
        }

        if (iconImage != null)
        {
            iconImage.gameObject.SetActive(false);
        }

        if (progressBar != null)
        {
            progressBar.fillAmount = 1f;
        }


        // Puts the popup back at its rest position, since a finished hide tween leaves it offset
        // at y 200.
        popupRect.anchoredPosition = Vector2.zero;
    }

    protected override void OnDestroy()
    {
        // Kills the bar tween and stops the timer so neither runs on a destroyed popup.
        StopProgressTween();

        if (autoHideCoroutine != null)
        {
            StopCoroutine(autoHideCoroutine);
        }

        base.OnDestroy();
    }
}
