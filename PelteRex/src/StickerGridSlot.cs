/*
 * A grid cell binds an id, an optional label, a click handler and an icon. The icon is either a
 * supplied local sprite or is loaded asynchronously through three stages: an in-memory dictionary
 * shared by all cells, the disk cache in `StickerImageStore`, then a download through
 * `SelvoroManager.Instance.appApi`, whose bytes are saved to disk and decoded. A generation
 * counter, bumped on every `Bind`, lets a load that finishes after the cell was rebound discard
 * its result instead of showing a stale image.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grid cell: downloads the preview and decodes it with <see cref="Utility.ByteToSprite"/>.
/// </summary>
public class StickerGridSlot : MonoBehaviour
{
    /// <summary>
    /// Static and keyed by the exact URL string, so every cell and every caller of
    /// `LoadSpriteAsync` shares decoded sprites. Nothing in this class removes entries.
    /// </summary>
    private static readonly Dictionary<string, Sprite> ImageCache = new Dictionary<string, Sprite>();

    private Image _icon;
    private Button _button;
    private int _generation;

    public int Id { get; private set; }

    public void Bind(int id, string imageUrl, string label, bool interactable, Action onClick,
        Sprite localSprite = null)
    {
        Id = id;
        EnsureRefs();

        // Must happen before any load starts. For example, `Bind` for sticker A sets generation 1
        // and starts a load, then `Bind` for B sets 2. When A's load completes, 1 != 2 and its
        // sprite is dropped.
        _generation++;

        // An empty label leaves whatever text the cell showed before.
        if (!string.IsNullOrEmpty(label))
            ApplyLabel(label);

        if (_button != null)
        {
            // Replacing the event object drops listeners from earlier binds, so a reused cell
            // never fires an old handler.
            _button.onClick = new Button.ButtonClickedEvent();
            _button.interactable = interactable;

            if (interactable && onClick != null)
            {
                _button.onClick.AddListener(() => { onClick(); });
            }
        }

        // Returning here starts no download, but the generation was already bumped, so any load
        // still pending from a previous bind is ignored.
        if (localSprite != null)
        {
            if (_icon != null)
            {
                _icon.sprite = localSprite;
                _icon.preserveAspect = true;
                _icon.enabled = true;
            }
            return;
        }

        // Fire-and-forget. Exceptions are caught inside `LoadIconAsync`. A blank URL leaves the
        // previous sprite on the icon.
        _ = LoadIconAsync(imageUrl, _generation);
    }

    /// <summary>
    /// An unselected cell is only dimmed to 0.45 alpha. It stays interactable and still receives
    /// raycasts. A `CanvasGroup` is added on first use.
    /// </summary>
    public void SetSelected(bool selected)
    {
        var cg = GetComponent<CanvasGroup>();
        if (cg == null)
            cg = gameObject.AddComponent<CanvasGroup>();

        cg.alpha = selected ? 1f : 0.45f;
        cg.interactable = true;
        cg.blocksRaycasts = true;
    }

    /// <summary>
    /// The button is searched on this object, then on children including inactive ones, and is
    /// added if absent. The icon is resolved once: the first `Image` on a child object is preferred
    /// over one on the cell itself.
    /// </summary>
    private void EnsureRefs()
    {
        if (_button == null)
            _button = GetComponent<Button>() ?? GetComponentInChildren<Button>(true);
        if (_button == null)
            _button = gameObject.AddComponent<Button>();

        if (_icon != null)
            return;

        var images = GetComponentsInChildren<Image>(true);
        for (var i = 0; i < images.Length; i++)
        {
            if (images[i] != null && images[i].gameObject != gameObject)
            {
                _icon = images[i];
                break;
            }
        }

        // Reached only when every `Image` found sits on the cell's own object, so the root image
        // becomes the icon.
        if (_icon == null && images.Length > 0)
            _icon = images[0];
    }

    private void ApplyLabel(string label)
    {
        // RTL text is preferred. A legacy `Text` is used only when no `RTLTextMeshPro` exists.
        var rtl = GetComponentInChildren<RTLTextMeshPro>(true);
        if (rtl != null)
        {
            rtl.text = label;
            return;
        }

        var text = GetComponentInChildren<Text>(true);
        if (text != null)
            text.text = label;
    }

    private async Task LoadIconAsync(string imageUrl, int generation)
    {
        if (_icon == null)
        {
            SelvoroLog.Warning($"[Sticker] Cell id={Id} has no Image", this, nameof(LoadIconAsync));
            return;
        }

        if (string.IsNullOrWhiteSpace(imageUrl))
            return;

        try
        {
            var sprite = await LoadSpriteAsync(imageUrl);

            // `this == null` uses Unity's overloaded equality, which is true for a destroyed cell.
            // The generation check rejects results meant for an earlier bind.
            if (this == null || generation != _generation || _icon == null || sprite == null)
                return;

            _icon.sprite = sprite;
            _icon.preserveAspect = true;
            _icon.enabled = true;
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning($"[Sticker] Image failed id={Id} {ex.Message}", this, nameof(LoadIconAsync));
        }
    }

    /// <summary>
    /// Lookup order is memory, then disk, then network. It returns null for a blank URL, a missing
    /// API, an empty download or undecodable bytes.
    /// </summary>
    public static async Task<Sprite> LoadSpriteAsync(string imageUrl)
    {
        if (string.IsNullOrWhiteSpace(imageUrl))
            return null;

        // A cached entry that compares null, such as a destroyed sprite, falls through and is
        // reloaded.
        if (ImageCache.TryGetValue(imageUrl, out var cached) && cached != null)
            return cached;

        // If the disk bytes fail to decode, the method falls through to a fresh download.
        if (StickerImageStore.TryRead(imageUrl, out var cachedBytes))
        {
            var diskSprite = Utility.ByteToSprite(cachedBytes);
            if (diskSprite != null)
            {
                ImageCache[imageUrl] = diskSprite;
                SelvoroLog.Log("[Sticker] Image disk hit.", null, nameof(LoadSpriteAsync));
                return diskSprite;
            }
        }

        var appApi = SelvoroManager.Instance != null ? SelvoroManager.Instance.appApi : null;
        if (appApi == null)
        {
            SelvoroLog.Warning("[Sticker] Image skipped — appApi is null", null, nameof(LoadSpriteAsync));
            return null;
        }

        var bytes = await appApi.DownloadImageAsync(imageUrl);
        if (bytes == null || bytes.Length == 0)
        {
            SelvoroLog.Warning("[Sticker] Image empty.", null, nameof(LoadSpriteAsync));
            return null;
        }

        // Bytes are stored before decoding, so the disk copy exists even when decoding fails.
        StickerImageStore.Save(imageUrl, bytes);

        // Two concurrent calls for the same URL both download. This re-check lets the later one
        // reuse the sprite the earlier one cached during the await.
        if (!ImageCache.TryGetValue(imageUrl, out var sprite) || sprite == null)
        {
            sprite = Utility.ByteToSprite(bytes);
            if (sprite != null)
                ImageCache[imageUrl] = sprite;
        }

        if (sprite == null)
            SelvoroLog.Warning($"[Sticker] Image decode failed bytes={bytes.Length}", null, nameof(LoadSpriteAsync));

        return sprite;
    }
}
