/*
 * Shows a banner image with an optional title and description, filled from a BannerRequest through
 * Setup, and reacts to clicks on the banner and on the background. A banner click plays a sound,
 * runs the request's click action and, if the request asks for it, hides the popup. Hide is
 * overridden to mark the close as one that should report back. The request's close action then
 * runs from HandleHideAnimationComplete, only after the hide tween finishes. ResetState clears
 * every callback, flag and displayed element so a reused instance starts blank.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Banner popup component that displays a banner image with optional text and click interaction.
/// </summary>
public class BannerPopup : PopupBase
{
    [Header("Banner Elements")]
    [SerializeField] private Image bannerImage;
    [SerializeField] private Button bannerButton;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI descriptionText;

    private Action onClickAction;
    private Action onCloseAction;
    /// <summary>
    /// Defaults to true, so a banner whose request never set the flag still hides on click;
    /// ResetState restores this default.
    /// </summary>
    private bool closeOnClick = true;
    /// <summary>
    /// Set only by this class's Hide once its guards pass, and cleared when the hide tween
    /// completes or on reset, so the close action fires once per hide that went through that
    /// override.
    /// </summary>
    private bool invokeCloseCallbackOnHide;

    protected override void Awake()
    {
        base.Awake();

        if (bannerButton != null)
        {
            // Added once per instance here and removed in OnDestroy; Setup adds no listeners, so
            // reusing the popup never stacks click handlers.
            bannerButton.onClick.AddListener(OnBannerClicked);
        }
    }

    protected override void OnDestroy()
    {
        if (bannerButton != null)
        {
            bannerButton.onClick.RemoveAllListeners();
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Setup the banner with data from a banner request.
    /// </summary>
    public void Setup(BannerRequest request)
    {
        if (request == null)
        {
            return;
        }

        // A request without an image keeps whatever sprite is already assigned, which after
        // ResetState is none.
        if (bannerImage != null && request.Image != null)
        {
            bannerImage.sprite = request.Image;
        }

        if (titleText != null)
        {
            bool hasTitle = !string.IsNullOrEmpty(request.Title);
            // A null or empty title hides the text object instead of showing a blank line; the
            // description below follows the same rule.
            titleText.gameObject.SetActive(hasTitle);
            if (hasTitle)
            {
                titleText.text = request.Title;
            }
        }

        if (descriptionText != null)
        {
            bool hasDescription = !string.IsNullOrEmpty(request.Description);
            descriptionText.gameObject.SetActive(hasDescription);
            if (hasDescription)
            {
                descriptionText.text = request.Description;
            }
        }

        onClickAction = request.OnClick;
        onCloseAction = request.OnClose;
        this.closeOnClick = request.CloseOnClick;
        // closeOnBackgroundClick is a base-class field; OnBackgroundClicked below reads it to
        // decide whether a background click does anything.
        closeOnBackgroundClick = request.CloseOnBackgroundClick;
    }

    private void OnBannerClicked()
    {
        PopupSoundManager.Instance?.PlayBannerClick();
        // The click action runs before any hide, so it runs while the popup is still visible.
        onClickAction?.Invoke();

        if (closeOnClick)
        {
            Hide();
        }
    }

    /// <summary>
    /// Custom hide so OnClose runs after the hide tween.
    /// </summary>
    public override void Hide()
    {
        // A hide asked for while the show tween is running is recorded in the base
        // pendingHideRequested flag rather than acted on now, and the close flag is left unset.
        if (isShowAnimationRunning)
        {
            pendingHideRequested = true;
            return;
        }

        // Returns early while an animation is running or when already hidden, so repeated Hide
        // calls in that window do not call base.Hide again.
        if (IsAnimating || !IsVisible)
        {
            return;
        }

        invokeCloseCallbackOnHide = true;
        base.Hide();
    }

    protected override void OnBackgroundClicked()
    {
        if (!closeOnBackgroundClick)
        {
            return;
        }

        PopupSoundManager.Instance?.PlayBackgroundClick();
        Hide();
    }

    protected override void PlayShowAnimation()
    {
        // Starts at 85% scale and zero alpha, then Join runs the scale-up and the fade-in side by
        // side over animationDuration.
        popupRect.localScale = Vector3.one * 0.85f;
        canvasGroup.alpha = 0f;

        Sequence showSequence = DOTween.Sequence()
            .Join(popupRect.DOScale(1f, animationDuration).SetEase(showEase))
            .Join(canvasGroup.DOFade(1f, animationDuration));

        showSequence.OnComplete(InvokeOnShowCompleted);
    }

    protected override void PlayHideAnimation()
    {
        // Mirrors the show tween: shrinks back to 85% and fades to zero alpha in parallel.
        Sequence hideSequence = DOTween.Sequence()
            .Join(popupRect.DOScale(0.85f, animationDuration).SetEase(hideEase))
            .Join(canvasGroup.DOFade(0f, animationDuration));

        hideSequence.OnComplete(HandleHideAnimationComplete);
    }

    private void HandleHideAnimationComplete()
    {
        // The base completion runs before OnClose, so the popup is already in its hidden state
        // when the caller's callback runs. It hands the popup back to its pool, which may reuse it
        // at once, so this close's callback is taken first.
        Action onClose = invokeCloseCallbackOnHide ? onCloseAction : null;
        // Cleared before the base completion runs so a popup reused at once starts with the flag
        // off.
        invokeCloseCallbackOnHide = false;
        InvokeOnHideCompleted();
        onClose?.Invoke();
    }

    public override void ResetState()
    {
        // Base state is reset first, then this class's own callbacks, flags and elements.
        base.ResetState();
        onClickAction = null;
        onCloseAction = null;
        closeOnClick = true;
        invokeCloseCallbackOnHide = false;

        if (bannerImage != null)
        {
            bannerImage.sprite = null;
        }

        if (titleText != null)
        {
            titleText.text = string.Empty;
            titleText.gameObject.SetActive(false);
        }

        if (descriptionText != null)
        {
            descriptionText.text = string.Empty;
            descriptionText.gameObject.SetActive(false);
        }
    }
}
