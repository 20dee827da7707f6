/*
 * Shows a spinner and a message while work runs, with an optional cancel button whose click is
 * forwarded to a handler set through SetCancelHandler. Show starts a coroutine that rotates the
 * spinner every frame while the popup reports itself visible, and it replaces any loop already
 * running. Show and hide are plain fades with their own durations. Setup, UpdateMessage and
 * SetCancellable change the text and the cancel button's visibility afterwards. ResetState stops
 * the spinner and clears the handler, text and cancel button.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;

/// <summary>
/// Loading popup with spinner and message text.
/// </summary>
public class LoadingPopup : PopupBase
{
    [Header("Loading Elements")]
    [SerializeField] private RectTransform spinnerRect;
    [SerializeField] private RTLTextMeshPro messageText;

    [SerializeField] private Button cancelButton;
    [SerializeField] private GameObject cancelButtonObject;

    [Header("Animation Settings")]
    [SerializeField] private float fadeInDuration = 0.3f;
    [SerializeField] private float fadeOutDuration = 0.2f;
    [SerializeField] private float spinSpeed = 360f; // degrees per second

    private Action onCancelRequested;
    /// <summary>
    /// The handle is kept so a second Show, a reset or destroy can stop the earlier spin loop
    /// instead of running two.
    /// </summary>
    private Coroutine spinCoroutine;

    protected override void Awake()
    {
        base.Awake();

        if (cancelButton != null)
        {
            cancelButton.onClick.AddListener(OnCancelClicked);
        }
    }

    protected override void OnDestroy()
    {
        if (spinCoroutine != null)
        {
            // Stops the spin loop so it does not outlive the component.
            StopCoroutine(spinCoroutine);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Setup loading popup with request data.
    /// </summary>
    public void Setup(LoadingRequest request)
    {
        if (request == null)
        {
            return;
        }

        if (messageText != null)
        {
            messageText.text = request.MessageText;
        }

        if (cancelButtonObject != null)
        {
            // Setup leaves the cancel handler alone; it is set separately through
            // SetCancelHandler.
            cancelButtonObject.SetActive(request.IsCancellable);
        }
    }

    /// <summary>
    /// Allows modules to hook cancellation.
    /// </summary>
    public void SetCancelHandler(Action onCancelRequested)
    {
        // Replaces any earlier handler; passing null makes a cancel click only play its sound.
        this.onCancelRequested = onCancelRequested;
    }

    /// <summary>
    /// Toggle cancel button visibility dynamically.
    /// </summary>
    public void SetCancellable(bool cancellable)
    {
        if (cancelButtonObject != null)
        {
            cancelButtonObject.SetActive(cancellable);
        }
    }

    public override void Show()
    {
        base.Show();

        if (spinCoroutine != null)
        {
            StopCoroutine(spinCoroutine);
        }
        // The loop tests IsVisible before each step, so it ends by itself once the popup no longer
        // reports visible.
        spinCoroutine = StartCoroutine(SpinRoutine());
    }

    protected override void PlayShowAnimation()
    {
        // Only alpha is animated, over fadeInDuration instead of the base animationDuration, so
        // scale and position are left untouched.
        canvasGroup.alpha = 0f;

        Sequence showSequence = DOTween.Sequence()
            .Join(canvasGroup.DOFade(1f, fadeInDuration));

        showSequence.OnComplete(InvokeOnShowCompleted);
    }

    protected override void PlayHideAnimation()
    {
        DOTween.Sequence()
            .Join(canvasGroup.DOFade(0f, fadeOutDuration))
            .OnComplete(InvokeOnHideCompleted);
    }

    private System.Collections.IEnumerator SpinRoutine()
    {
        while (IsVisible)
        {
            if (spinnerRect != null)
            {
                // Turns by minus spinSpeed times the frame time about Z; at 360 degrees per second
                // and a 0.016 s frame that is about 5.76 degrees.
                spinnerRect.Rotate(0f, 0f, -spinSpeed * Time.deltaTime);
            }
            // Yielding null resumes the loop on the next frame.
            yield return null;
        }
    }

    /// <summary>
    /// Update message text dynamically.
    /// </summary>
    public void UpdateMessage(string message)
    {
        if (messageText != null)
        {
            messageText.text = message;
        }
    }

    private void OnCancelClicked()
    {
        PopupSoundManager.Instance?.PlayButtonClick();
        // The popup is not hidden here; closing after a cancel is left to the handler.
        onCancelRequested?.Invoke();
    }

    public override void ResetState()
    {
        base.ResetState();

        if (spinCoroutine != null)
        {
            StopCoroutine(spinCoroutine);
            // Cleared so a later Show or OnDestroy does not try to stop a loop that has already
            // ended.
            spinCoroutine = null;
        }

        onCancelRequested = null;

        if (messageText != null)
        {
            messageText.text = string.Empty;
        }

        if (cancelButtonObject != null)
        {
            // The cancel button starts hidden after a reset until Setup or SetCancellable shows it
            // again.
            cancelButtonObject.SetActive(false);
        }
    }
}
