/*
 * Renders one content block of an inbox item in a row that can be set up again, choosing text,
 * link, image or popup-banner display from the block's type. Setup always calls HideAll first,
 * which hides every root, removes button listeners, clears the stored link and increments a
 * version counter. Image loads finish asynchronously. LoadAndSetImage compares that counter so a
 * sprite from an earlier Setup is not applied after a newer one. The link and image buttons open
 * whatever URL _currentLink holds at click time.
 */
using System.Threading.Tasks;
using Selvoro.Model.Inbox;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the UI presentation and interaction for a single block of an InboxItem.
/// </summary>
public class InboxContentItemUI : MonoBehaviour
{
    [Header("Common")]
    [SerializeField] private GameObject textRoot;
    [SerializeField] private GameObject linkRoot;
    [SerializeField] private GameObject imageRoot;

    [Header("Text Type")]
    [SerializeField] private RTLTextMeshPro bodyText;

    [Header("Link Type")]
    [SerializeField] private RTLTextMeshPro linkText;
    [SerializeField] private Button linkButton;

    [Header("Image Type")]
    [SerializeField] private Image bannerIconImage;
    [SerializeField] private Button bannerButton;

    private string _currentLink;
    /// <summary>
    /// HideAll increments this on every Setup; async image loads capture it and drop their result
    /// if it has changed.
    /// </summary>
    private int _setupVersion;

    public void Setup(InboxContentDto data)
    {
        HideAll();

        if (data == null)
            return;

        // Types outside 1 to 4 go to SetupUnknown, which shows the raw value prefixed with its
        // type number.
        switch (data.type)
        {
            case 1: // Text
                SetupText(data);
                break;
            case 2: // LinkText
                SetupLink(data);
                break;
            case 3: // Image
                SetupImageOrUrl(data);
                break;
            case 4: // Display Image as Banner popup
                SetupBanner(data);
                break;
            default:
                SetupUnknown(data);
                break;
        }

        // Force rebuild everything in the hierarchy immediately to prevent overlap when this object pops under a scrolling layout
        var rect = GetComponent<RectTransform>();
        // For types 3 and 4 this runs once the async setup reaches its first await, before the
        // image has loaded.
        if (rect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }
    }

    private void HideAll()
    {
        textRoot?.SetActive(false);
        linkRoot?.SetActive(false);
        imageRoot?.SetActive(false);
        linkButton?.onClick.RemoveAllListeners();
        bannerButton?.onClick.RemoveAllListeners();

        // The sprite is cleared so a reused row does not keep showing the previous block's image
        // while a new one loads.
        if (bannerIconImage != null)
        {
            bannerIconImage.sprite = null;
            bannerIconImage.gameObject.SetActive(false);
        }

        _currentLink = null;
        _setupVersion++;
    }

    /// <summary>
    /// Type 4 leaves every root of the row hidden and only opens a popup through PopupManager once
    /// the sprite loads. It is async void, so Setup does not wait for it.
    /// </summary>
    private async void SetupBanner(InboxContentDto data)
    {
        string imageUrl = data.value;
        if (string.IsNullOrEmpty(imageUrl))
            return;

        Sprite bannerImage = await LoadSprite(imageUrl);
        if (bannerImage == null)
            return;

        PopupManager.Instance.ShowBanner(bannerImage, null);
    }

    private void SetupText(InboxContentDto data)
    {
        if (textRoot == null || bodyText == null)
            return;

        textRoot.SetActive(true);
        bodyText.text = data.value ?? string.Empty;
    }

    private void SetupLink(InboxContentDto data)
    {
        if (linkRoot == null)
            return;

        linkRoot.SetActive(true);
        _currentLink = data.link;

        // In this 'value' block, the link text itself is usually in 'value' and the URL in 'link'
        if (linkText != null)
        {
            linkText.text = data.value;
        }

        if (linkButton != null)
        {
            linkButton.onClick.RemoveAllListeners();
            linkButton.onClick.AddListener(OpenCurrentLink);
        }
    }

    /// <summary>
    /// The image root is shown even when the URL is empty. The button gets a listener only when a
    /// link exists, so an image without a link does nothing on click.
    /// </summary>
    private async void SetupImageOrUrl(InboxContentDto data)
    {
        if (imageRoot == null || bannerIconImage == null)
            return;

        imageRoot.SetActive(true);
        string imageUrl = data.value;
        _currentLink = data.link; // using link as target destination on click

        if (string.IsNullOrEmpty(imageUrl))
            return;

        bannerIconImage.gameObject.SetActive(true);

        // Setup button click
        if (bannerButton != null)
        {
            bannerButton.onClick.RemoveAllListeners();
            if (!string.IsNullOrEmpty(_currentLink))
            {
                bannerButton.onClick.AddListener(OpenCurrentLink);
            }
        }

        // Setup's own rebuild ran before the sprite was set, so the layout is rebuilt here again
        // once the load completes; errors are logged because an async void method has no caller to
        // report to.
        try
        {
            await LoadAndSetImage(bannerIconImage, imageUrl);
            bannerIconImage.GetComponent<Image>().preserveAspect = true;

            // Force rebuild the whole layout so parent groups (like VerticalLayoutGroup) allocate enough height for the image
            var rect = GetComponent<RectTransform>();
            if (rect != null)
            {
                // Force rebuild the entire layout hierarchy immediately so parent groups 
                // (like VerticalLayoutGroup/ContentSizeFitter) know the new height is ready
                LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
            }
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error($"[InboxContentItemUI] Error in SetupImageOrUrl: {e.Message}");
        }
    }

    private async Task LoadAndSetImage(Image targetImage, string imageUrl)
    {
        if (targetImage == null || string.IsNullOrEmpty(imageUrl))
            return;

        // Example: Setup for block A captures version 5, and a second Setup raises the counter to
        // 6 before A's sprite arrives. Since 5 ≠ 6, A's sprite is dropped.
        int version = _setupVersion;
        Sprite sprite = await InboxImageCache.LoadSpriteAsync(imageUrl);
        // targetImage is checked again because the Image can be destroyed during the await, and
        // Unity's null comparison treats destroyed objects as null.
        if (sprite != null && targetImage != null && version == _setupVersion)
        {
            targetImage.sprite = sprite;
        }
    }

    private void SetupUnknown(InboxContentDto data)
    {
        if (textRoot == null || bodyText == null)
            return;

        textRoot.SetActive(true);
        bodyText.text = $"[Unknown Type {data.type}] {data.value}";
    }

    /// <summary>
    /// Does nothing when the current block stored no link.
    /// </summary>
    private void OpenCurrentLink()
    {
        if (!string.IsNullOrEmpty(_currentLink))
        {
            Application.OpenURL(_currentLink);
        }
    }

    private async Task<Sprite> LoadSprite(string imageUrl)
    {
        return await InboxImageCache.LoadSpriteAsync(imageUrl);
    }
}
