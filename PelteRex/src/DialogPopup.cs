/*
 * Presents a title, a message and up to three fixed buttons, all filled from a DialogRequest.
 * Setup hides all three buttons, then configures one per request entry in order. For each
 * configured button it stores the callback, close-on-click flag and style in three parallel lists.
 * Each physical button's listener, wired once in Awake, passes a fixed index to OnButtonClicked.
 * That method looks the entry up, picks a sound from the style, runs the callback and hides when
 * asked. Background clicks run an optional action before hiding, and ResetState empties the lists
 * and text and hides every button.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;

/// <summary>
/// Dialog popup component with up to 3 physical buttons that map to user's callbacks.
/// </summary>
public class DialogPopup : PopupBase
{
    [Header("Content")]
    [SerializeField] private RTLTextMeshPro titleText;
    [SerializeField] private RTLTextMeshPro messageText;

    [Header("Buttons (Physical - 3 Fixed)")]
    [SerializeField] private GameObject button1Object;
    [SerializeField] private GameObject button2Object;
    [SerializeField] private GameObject button3Object;

    [SerializeField] private Button button1;
    [SerializeField] private Button button2;
    [SerializeField] private Button button3;

    [SerializeField] private RTLTextMeshPro button1Text;
    [SerializeField] private RTLTextMeshPro button2Text;
    [SerializeField] private RTLTextMeshPro button3Text;

    [SerializeField] private Image button1Image;
    [SerializeField] private Image button2Image;
    [SerializeField] private Image button3Image;

    [Header("Sprites")]
    [SerializeField] private DialogButtonSprites buttonSprites;

    /// <summary>
    /// These three lists are appended together in ConfigureButton and cleared together, so their
    /// counts always match.
    /// </summary>
    private readonly List<Action> buttonCallbacks = new List<Action>(3);
    private readonly List<bool> buttonCloseOnClick = new List<bool>(3);
    private readonly List<DialogButtonStyle> buttonStyles = new List<DialogButtonStyle>(3);

    /// <summary>
    /// Runs on a background click, before the hide, and only when closeOnBackgroundClick is set.
    /// </summary>
    private Action onBackgroundAction;

    protected override void Awake()
    {
        base.Awake();

        if (button1 != null)
        {
            // Each lambda passes a constant index, so a physical button always reports the same
            // slot whatever request is loaded.
            button1.onClick.AddListener(() => OnButtonClicked(0));
        }

        if (button2 != null)
        {
            button2.onClick.AddListener(() => OnButtonClicked(1));
        }

        if (button3 != null)
        {
            button3.onClick.AddListener(() => OnButtonClicked(2));
        }
    }

    protected override void OnDestroy()
    {
        if (button1 != null)
        {
            button1.onClick.RemoveAllListeners();
        }

        if (button2 != null)
        {
            button2.onClick.RemoveAllListeners();
        }

        if (button3 != null)
        {
            button3.onClick.RemoveAllListeners();
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Setup the dialog with data from a dialog request.
    /// Maps up to 3 user buttons to 3 physical buttons.
    /// </summary>
    public void Setup(DialogRequest request)
    {
        if (request == null)
        {
            return;
        }

        // Setup content
        if (titleText != null)
        {
            // A null title or message becomes an empty string, so text from an earlier request
            // does not linger.
            titleText.text = request.Title ?? string.Empty;
        }

        if (messageText != null)
        {
            messageText.text = request.Message ?? string.Empty;
        }

        // Clear previous button data
        buttonCallbacks.Clear();
        // Clearing makes list positions start at zero for this request; without it a reused dialog
        // would look up the previous request's callbacks.
        buttonCloseOnClick.Clear();
        buttonStyles.Clear();
        onBackgroundAction = null;

        // Hide all buttons initially
        HideAllButtons();

        // Setup buttons based on user's provided buttons (1-3)
        for (int i = 0; i < request.Buttons.Count && i < 3; i++)
        {
            // A request with more than three buttons shows only the first three; with none, every
            // button stays hidden from HideAllButtons.
            ConfigureButton(i, request.Buttons[i]);
        }

        closeOnBackgroundClick = request.CloseOnBackgroundClick;
        onBackgroundAction = request.OnBackgroundClick;
    }

    private void ConfigureButton(int index, DialogButtonConfig config)
    {
        // A null entry leaves its button hidden and adds nothing to the lists.
        if (config == null)
        {
            return;
        }

        GameObject buttonObject = GetButtonObject(index);
        Button button = GetButton(index);
        RTLTextMeshPro btnText = GetButtonText(index);
        Image btnImage = GetButtonImage(index);

        if (buttonObject == null)
        {
            return;
        }

        buttonObject.SetActive(true);

        if (btnText != null)
        {
            // A null label falls back to the text "Button".
            btnText.text = config.Text ?? "Button";
        }

        // Set sprite based on style
        if (btnImage != null && buttonSprites != null)
        {
            // If the sprite set has no sprite for this style, the image keeps the sprite it
            // already had.
            Sprite sprite = buttonSprites.GetSprite(config.Style);
            if (sprite != null)
            {
                btnImage.sprite = sprite;
            }
        }

        if (button != null)
        {
            // The Disable style keeps the button visible but not interactable, so its click
            // listener cannot fire.
            button.interactable = config.Style != DialogButtonStyle.Disable;
        }

        // Entries are appended, not written by index, so list order follows the order of
        // configured buttons.
        buttonCallbacks.Add(config.OnClick);
        buttonCloseOnClick.Add(config.CloseOnClick);
        buttonStyles.Add(config.Style);
    }

    private GameObject GetButtonObject(int index)
    {
        // Indexes outside 0 to 2 map to null; the three getters below use the same index-to-field
        // mapping.
        return index switch
        {
            0 => button1Object,
            1 => button2Object,
            2 => button3Object,
            _ => null
        };
    }

    private Button GetButton(int index)
    {
        return index switch
        {
            0 => button1,
            1 => button2,
            2 => button3,
            _ => null
        };
    }

    private RTLTextMeshPro GetButtonText(int index)
    {
        return index switch
        {
            0 => button1Text,
            1 => button2Text,
            2 => button3Text,
            _ => null
        };
    }

    private Image GetButtonImage(int index)
    {
        return index switch
        {
            0 => button1Image,
            1 => button2Image,
            2 => button3Image,
            _ => null
        };
    }

    /// <summary>
    /// Deactivating the button objects hides them; their stored text, sprite and interactable state
    /// stay until the next configure.
    /// </summary>
    private void HideAllButtons()
    {
        if (button1Object != null)
        {
            button1Object.SetActive(false);
        }

        if (button2Object != null)
        {
            button2Object.SetActive(false);
        }

        if (button3Object != null)
        {
            button3Object.SetActive(false);
        }
    }

    private void OnButtonClicked(int index)
    {
        // Ignores clicks on a slot with no stored entry, for example after ResetState has emptied
        // the lists.
        if (index < 0 || index >= buttonCallbacks.Count)
        {
            return;
        }

        // Play dialog sound based on button style
        if (index < buttonStyles.Count && buttonStyles[index] == DialogButtonStyle.Red)
        {
            // The Red style plays the cancel sound; every other style, and a slot with no stored
            // style, plays the confirm sound.
            PopupSoundManager.Instance?.PlayDialogCancel();
        }
        else
        {
            PopupSoundManager.Instance?.PlayDialogConfirm();
        }

        // Execute user's callback
        buttonCallbacks[index]?.Invoke();

        // Hide dialog if configured to close on click
        if (index < buttonCloseOnClick.Count && buttonCloseOnClick[index])
        {
            // The callback has already run with the dialog visible; if the entry's CloseOnClick is
            // false, the dialog stays open afterwards.
            Hide();
        }
    }

    protected override void OnBackgroundClicked()
    {
        if (!closeOnBackgroundClick)
        {
            return;
        }

        PopupSoundManager.Instance?.PlayBackgroundClick();
        // The background action runs only when background closing is enabled, and always before
        // Hide.
        onBackgroundAction?.Invoke();
        Hide();
    }

    protected override void PlayShowAnimation()
    {
        // Uses the same scale-and-fade pair as the banner: from 85% scale and zero alpha up to
        // full over animationDuration.
        popupRect.localScale = Vector3.one * 0.85f;
        canvasGroup.alpha = 0f;

        // Play the effect, then invoke completion callback
        Sequence showSequence = DOTween.Sequence()
            .Join(popupRect.DOScale(1f, animationDuration).SetEase(showEase))
            .Join(canvasGroup.DOFade(1f, animationDuration));

        showSequence.OnComplete(InvokeOnShowCompleted);
    }

    protected override void PlayHideAnimation()
    {
        // Play the effect, then invoke completion callback
        Sequence hideSequence = DOTween.Sequence()
            .Join(popupRect.DOScale(0.85f, animationDuration).SetEase(hideEase))
            .Join(canvasGroup.DOFade(0f, animationDuration));

        // No close callback is held back here; the base completion is handed straight to the
        // tween.
        hideSequence.OnComplete(InvokeOnHideCompleted);
    }

    public override void ResetState()
    {
        base.ResetState();

        // Button sprites and interactable flags are left as they are; the next Setup sets
        // interactable again for each button it configures.
        buttonCallbacks.Clear();
        buttonCloseOnClick.Clear();
        buttonStyles.Clear();
        onBackgroundAction = null;

        if (titleText != null)
        {
            titleText.text = string.Empty;
        }

        if (messageText != null)
        {
            messageText.text = string.Empty;
        }

        HideAllButtons();
    }
}
