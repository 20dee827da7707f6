/*
 * Drives a sticker picker panel that loads a per-mode catalog of packs, mood categories, recents
 * and favorites, from a disk store or from StickerApi, and spawns pack-strip and sticker-grid
 * cells under the assigned content parents. Control runs from OpenPanel into LoadAsync, then
 * PresentSelection picks which strip entry to show, and a cell click either switches the grid or
 * sends the sticker through a chat or game-room manager found in the scene. One selection field
 * mixes three id ranges: positive pack ids, a fixed recents id, and category ids folded below a
 * negative base. A request counter drops stale fetch results, and a mutation flag serializes
 * purchases and favorite edits.
 */
using Selvoro.Model.Sticker;
using Selvoro.Model.Social;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sticker picker for normal chat or game room.
/// </summary>
public class StickerController : MonoBehaviour
{
    [Header("Catalog")]
    [Tooltip("normal in lobby chat, game on the live-game screen. Recents and favorites are separate per mode.")]
    [SerializeField] private string mode = "normal";

    [Header("Dependencies")]
    [SerializeField] private SelvoroManager selvoroManager;
    [Tooltip("Optional exact emoji filter for the pack list. Empty loads every pack usable in Mode.")]
    [SerializeField] private string emoji;

    [Header("Panel")]
    [Tooltip("Sheet shown by OpenPanel and hidden by ClosePanel. Empty toggles this GameObject.")]
    [SerializeField] private GameObject stickerPanel;

    [Header("Lists")]
    [Tooltip("Content parent for pack category cells.")]
    [SerializeField] private RectTransform packContent;
    [Tooltip("Content parent for sticker cells in the selected pack.")]
    [SerializeField] private RectTransform stickerContent;
    [SerializeField] private GameObject packPrefab;
    [SerializeField] private GameObject stickerPrefab;
    [Tooltip("Shows the selected pack name. Accepts RTLTextMeshPro or TextMeshPro.")]
    [SerializeField] private TMP_Text packNameText;

    [Header("Optional UI hooks")]
    [SerializeField] private GameObject emptyPanel;
    [SerializeField] private GameObject unavailablePanel;
    [SerializeField] private GameObject loadingPanel;

    /// <summary>
    /// ApplyPacks keeps this free of nulls and sorted by displayOrder then id, so index 0 is the
    /// default pack PresentSelection falls back to.
    /// </summary>
    private readonly List<StickerPackSummary> _packs = new List<StickerPackSummary>();
    /// <summary>
    /// Holds only categories with a positive id, which ToCategoryBarId needs to produce a bar id
    /// that cannot collide with packs or recents.
    /// </summary>
    private readonly List<StickerCategory> _categories = new List<StickerCategory>();
    /// <summary>
    /// Most recent first and capped at 20 entries by RememberRecent; the list object itself is
    /// never replaced, so the read-only view handed to listeners stays current.
    /// </summary>
    private readonly List<StickerCard> _recents = new List<StickerCard>();
    private readonly List<StickerCard> _favorites = new List<StickerCard>();
    /// <summary>
    /// Strip cells in spawn order: the recents cell, then category cells, then packs. Each slot's
    /// Id is the value that goes into _selectedPackId when it is clicked.
    /// </summary>
    private readonly List<StickerGridSlot> _packSlots = new List<StickerGridSlot>();
    private readonly List<StickerGridSlot> _stickerSlots = new List<StickerGridSlot>();
    /// <summary>
    /// Pack id to its sticker list. It is saved to disk with the catalog, restored by
    /// TryRestoreDisk, and pruned of packs no longer listed during the background refresh.
    /// </summary>
    private readonly Dictionary<int, List<StickerCard>> _packCache = new Dictionary<int, List<StickerCard>>();
    /// <summary>
    /// Keyed by the positive category id rather than its bar id. It is not persisted, and is
    /// cleared on refresh, mode change and purchase.
    /// </summary>
    private readonly Dictionary<int, List<StickerCard>> _categoryCache = new Dictionary<int, List<StickerCard>>();

    [Tooltip("Assign a sprite per mood category. Match by server id when set, otherwise by exact name.")]
    [SerializeField] private List<StickerCategoryIconEntry> categoryIcons = new List<StickerCategoryIconEntry>();

    [Serializable]
    public class StickerCategoryIconEntry
    {
        [Tooltip("Server category id. Prefer this when greater than 0.")]
        public int categoryId;
        [Tooltip("Exact server category name when categoryId is 0 (e.g. Love, Happy).")]
        public string categoryName;
        public Sprite icon;
    }

    [Header("Category icons")]
    [Tooltip("Icon for the History (تاریخچه) tab at the start of the pack bar.")]
    [SerializeField] private Sprite historyIcon;

    private const int RecentsCategoryId = -2;
    private const string RecentsCategoryName = "تاریخچه";
    /// <summary>
    /// Category 7 maps to bar id -1000 - 7 = -1007, and TryGetCategoryId turns -1007 back into 7.
    /// Because pack ids are positive and recents use -2, the three kinds of strip id never overlap.
    /// </summary>
    private const int CategoryBarIdBase = -1000;
    private StickerApi _api;
    private CancellationTokenSource _loadCts;
    /// <summary>
    /// Limits RefreshCatalogAsync to one run per load cycle. A network load sets it because its
    /// data is already fresh, and SetModeAsync clears it so the new mode can refresh once.
    /// </summary>
    private bool _catalogRefreshStarted;

    /// <summary>
    /// Set while a purchase or favorite edit runs; it rejects a second mutation and stops load and
    /// fetch finally blocks from hiding the loading panel the mutation still owns.
    /// </summary>
    private bool _mutationInFlight;
    private bool _missingListWarned;
    /// <summary>
    /// Holds a pack id, RecentsCategoryId or a category bar id. The initial 0 matches none of the
    /// special ranges, so PresentSelection falls through to the first pack.
    /// </summary>
    private int _selectedPackId;
    /// <summary>
    /// Generation counter: each recents switch and each uncached pack or category fetch increments
    /// it, and a fetch whose captured value no longer matches drops its result, so a slow reply
    /// cannot overwrite a newer choice.
    /// </summary>
    private int _packRequest;

    public string Mode => mode;
    public IReadOnlyList<StickerPackSummary> Packs => _packs;
    public IReadOnlyList<StickerCategory> Categories => _categories;
    public StickerPackDetail SelectedPack { get; private set; }
    public IReadOnlyList<StickerCard> Recents => _recents;
    public IReadOnlyList<StickerCard> Favorites => _favorites;

    public IReadOnlyList<StickerCard> UsableFavorites
    {
        get
        {
            // Builds a new filtered list on every read, so callers get a snapshot that does not
            // follow later favorite changes.
            List<StickerCard> list = new List<StickerCard>();
            for (int i = 0; i < _favorites.Count; i++) if (_favorites[i] != null && _favorites[i].usable) list.Add(_favorites[i]);
            return list;
        }
    }

    /// <summary>
    /// True once more than six favorites are held, counting nulls and unusable cards.
    /// </summary>
    public bool FavoritesExceedQuickBar => _favorites.Count > 6;
    public bool HasLoaded { get; private set; }
    public bool IsBusy { get; private set; }
    public int ActingPackId { get; private set; }
    public int ActingStickerId { get; private set; }

    /// <summary>
    /// RaiseLoaded fires OnPacksLoaded, OnRecentsLoaded, OnFavoritesChanged and then this one after
    /// each completed load, including the second round after a background refresh.
    /// </summary>
    public event Action<IReadOnlyList<StickerPackSummary>, IReadOnlyList<StickerCard>, IReadOnlyList<StickerCard>> OnStateLoaded;
    public event Action<IReadOnlyList<StickerPackSummary>> OnPacksLoaded;
    public event Action<StickerPackDetail> OnPackLoaded;
    public event Action<IReadOnlyList<StickerCard>> OnRecentsLoaded;
    public event Action<IReadOnlyList<StickerCard>> OnFavoritesChanged;
    public event Action<StickerPackSummary, StickerPackPurchaseResult, IReadOnlyList<StickerPackSummary>> OnPurchased;
    public event Action<StickerPackDetail> OnPriceChanged;
    public event Action<StickerInfo> OnStickerInfo;
    public event Action<int> OnStickerWithdrawn;
    public event Action<MessageDto> OnStickerSent;
    public event Action OnRateLimited;
    /// <summary>
    /// Carries a numeric code and a message from StickerErrorParser.ToFa; auth failures and errors
    /// with no parsed id use code 0.
    /// </summary>
    public event Action<int, string> OnError;
    public event Action OnCatalogEmpty;

    /// <summary>
    /// Static, so one raise reaches every enabled controller; HandleExternalSent then filters by
    /// mode.
    /// </summary>
    public static event Action<string, int> StickerSent;

    public static void NotifySent(string sentMode, int stickerId)
    {
        // Non-positive ids and blank modes are dropped. The mode is trimmed here and compared
        // case-insensitively by receivers, so " Game " reaches a controller whose mode is "game".
        if (stickerId <= 0 || string.IsNullOrWhiteSpace(sentMode)) return;
        StickerSent?.Invoke(sentMode.Trim(), stickerId);
    }

    private void Reset()
    {
        // Unity calls Reset when the component is added or reset in the inspector, so a fresh
        // component starts with the default mood names listed.
        SeedDefaultCategoryIcons();
    }

    private void Awake()
    {
        if (selvoroManager == null) selvoroManager = SelvoroManager.Instance;
        _api = new StickerApi(selvoroManager);
        // Seeding only fills an empty or null list, so entries configured in the inspector are
        // kept.
        if (categoryIcons == null || categoryIcons.Count == 0) SeedDefaultCategoryIcons();
    }

    /// <summary>
    /// Creates the twelve server moods when the icon list is empty.
    /// </summary>
    private void SeedDefaultCategoryIcons()
    {
        // The seeded entries carry no sprite and are skipped by FindCategoryIcon until one is
        // assigned; they only pre-fill the names to match against.
        if (categoryIcons == null) categoryIcons = new List<StickerCategoryIconEntry>();
        if (categoryIcons.Count > 0) return;

        string[] names = { "Love", "Like", "Dislike", "Celebrate", "Hello", "Happy", "Surprised", "Sad", "Angry", "Neutral", "Thinking", "Silly" };
        for (int i = 0; i < names.Length; i++)
            categoryIcons.Add(new StickerCategoryIconEntry { categoryId = 0, categoryName = names[i], icon = null });
    }

    /// <summary>
    /// Shows the panel and reuses the disk or memory catalog.
    /// </summary>
    public void OpenPanel()
    {
        // Activation comes before the isActiveAndEnabled check because, when no separate panel is
        // assigned, activating this GameObject is what enables the component. The load needs it
        // enabled, since its awaits drop results once it is not.
        GameObject panel = PanelRoot();
        Log("OpenPanel panel=" + panel.name + " wasActive=" + panel.activeSelf + " cached=" + HasLoaded);
        panel.SetActive(true);
        if (!isActiveAndEnabled) return;
        if (HasLoaded)
        {
            // A loaded catalog always reopens on recents, not on the last viewed pack or category.
            ShowRecents();
        }
        else
        {
            // Same value as RecentsCategoryId, so the first PresentSelection after loading shows
            // recents.
            _selectedPackId = -2;
            _ = LoadAsync();
        }
    }

    /// <summary>Hides the panel without clearing the catalog.</summary>
    public void ClosePanel()
    {
        GameObject panel = PanelRoot();
        Log("ClosePanel " + panel.name);
        panel.SetActive(false);
    }

    private GameObject PanelRoot()
    {
        // An unassigned sheet means OpenPanel and ClosePanel toggle this controller's own
        // GameObject, which also fires OnEnable and OnDisable.
        return stickerPanel != null ? stickerPanel : gameObject;
    }

    private void RebuildPackButtons()
    {
        // Without both content parents and both prefabs nothing is spawned and the existing cells
        // stay as they are.
        if (!HasListRefs()) return;
        ClearSpawned(_packSlots);
        EnsurePackLayout(packContent);
        // Cells are destroyed and respawned on every rebuild, so slot references from earlier
        // rebuilds do not survive.
        Log("Rebuild packs count=" + _packs.Count + " categories=" + _categories.Count + " recents=" + _recents.Count + " content=" + packContent.name);

        SpawnRecentsCategory();
        SpawnMoodCategories();

        for (int i = 0; i < _packs.Count; i++)
        {
            StickerPackSummary pack = _packs[i];
            if (pack == null) continue;

            StickerGridSlot slot = SpawnSlot(packPrefab, packContent);
            if (slot == null) continue;

            int packId = pack.id;
            // packId is copied to a local so each click closure binds its own pack rather than the
            // last one in the loop.
            slot.Bind(packId, pack.imageUrl, pack.name, true, () => OnPackClicked(packId));
            _packSlots.Add(slot);
            Log("Pack cell id=" + pack.id + " name=" + pack.name + " owned=" + pack.owned + " url=" + pack.imageUrl);
        }

        Log("Pack cells spawned=" + _packSlots.Count);
        // Re-highlights whichever cell has an Id equal to _selectedPackId and refreshes the name
        // label; if no cell matches, none is highlighted.
        ApplyPackSelection();
    }

    private void SpawnRecentsCategory()
    {
        StickerGridSlot slot = SpawnSlot(packPrefab, packContent);
        if (slot == null) return;
        // A local historyIcon wins and no url is passed; otherwise the cell borrows the image of
        // the first recent with a non-blank url, or gets none when recents are empty.
        string imageUrl = historyIcon != null ? null : FirstImageUrl(_recents);
        slot.Bind(RecentsCategoryId, imageUrl, RecentsCategoryName, true, () => OnPackClicked(RecentsCategoryId), historyIcon);
        _packSlots.Add(slot);
        Log("Recents category count=" + _recents.Count + " localIcon=" + (historyIcon != null));
    }

    private void SpawnMoodCategories()
    {
        for (int i = 0; i < _categories.Count; i++)
        {
            StickerCategory cat = _categories[i];
            // Null and non-positive categories are skipped because a zero id would map to bar id
            // -1000, which TryGetCategoryId rejects.
            if (cat == null || cat.id <= 0) continue;

            StickerGridSlot slot = SpawnSlot(packPrefab, packContent);
            if (slot == null) continue;

            int categoryId = cat.id;
            int barId = ToCategoryBarId(categoryId);
            Sprite icon = FindCategoryIcon(cat);
            string imageUrl = null;
            string label = cat.name;
            // Icon priority: an inspector sprite, then a server icon that StickerCategoryIcons
            // treats as an image, with backslashes turned into forward slashes, then any other
            // non-blank server icon cut to 16 characters as the label, and otherwise the category
            // name as label.
            if (icon == null && StickerCategoryIcons.IsImageIcon(cat.icon))
                imageUrl = cat.icon.Replace('\\', '/');
            else if (icon == null && !string.IsNullOrWhiteSpace(cat.icon))
                label = TruncateIconLabel(cat.icon);

            // The click passes the bar id, not the category id, so OnPackClicked can tell
            // categories from packs by range.
            slot.Bind(barId, imageUrl, label, true, () => OnPackClicked(barId), icon);
            _packSlots.Add(slot);
            Log("Category cell id=" + cat.id + " name=" + cat.name + " icon=" + cat.icon + " local=" + (icon != null));
        }
    }

    private static string FirstImageUrl(List<StickerCard> cards)
    {
        // Returns null for a null list, an empty list, or one where no card has a non-blank url.
        if (cards == null) return null;
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i] != null && !string.IsNullOrWhiteSpace(cards[i].imageUrl)) return cards[i].imageUrl;
        }
        return null;
    }

    private void ApplyPackSelection()
    {
        for (int i = 0; i < _packSlots.Count; i++)
        {
            StickerGridSlot slot = _packSlots[i];
            // Null slots are skipped; exactly the cells whose Id equals the selection are marked
            // selected and all others cleared.
            if (slot != null) slot.SetSelected(slot.Id == _selectedPackId);
        }
        ApplyPackName();
    }

    private void ApplyPackName()
    {
        if (packNameText == null) return;

        // The label is resolved by id range, in the same order as OnPackClicked: recents, then
        // category bar ids, then packs. An id that is not found yields an empty label.
        if (_selectedPackId == RecentsCategoryId)
        {
            packNameText.text = RecentsCategoryName;
            return;
        }

        int categoryId;
        if (TryGetCategoryId(_selectedPackId, out categoryId))
        {
            StickerCategory category = FindCategory(categoryId);
            packNameText.text = category != null && !string.IsNullOrEmpty(category.name) ? category.name : string.Empty;
            return;
        }

        StickerPackSummary pack = FindPack(_selectedPackId);
        packNameText.text = pack != null && !string.IsNullOrEmpty(pack.name) ? pack.name : string.Empty;
    }

    private void OnPackClicked(int packId)
    {
        Log("Pack clicked id=" + packId);
        if (packId == RecentsCategoryId)
        {
            ShowRecents();
            return;
        }

        int categoryId;
        if (TryGetCategoryId(packId, out categoryId))
        {
            _ = ShowCategoryStickers(categoryId, CancellationToken.None);
            return;
        }

        _ = ShowPackStickers(packId, CancellationToken.None);
    }

    private void ShowRecents()
    {
        _selectedPackId = RecentsCategoryId;
        // Incrementing the counter invalidates any pack or category fetch still in flight, so it
        // cannot replace the recents grid when it returns.
        _packRequest++;
        SelectedPack = null;
        ApplyPackSelection();
        Log("Show recents count=" + _recents.Count);
        RebuildStickerButtons(_recents, true);
    }

    private async Task ShowCategoryStickers(int categoryId, CancellationToken token)
    {
        // Non-positive category ids are rejected, so a bar id must be converted by
        // TryGetCategoryId before reaching here.
        if (_api == null || categoryId <= 0 || !HasListRefs())
        {
            Log("ShowCategoryStickers skipped categoryId=" + categoryId + " api=" + (_api != null));
            return;
        }

        // The selection is set before the cache lookup so a cache hit highlights the right cell at
        // once.
        _selectedPackId = ToCategoryBarId(categoryId);
        SelectedPack = null;

        List<StickerCard> cached;
        if (_categoryCache.TryGetValue(categoryId, out cached))
        {
            Log("Category cache hit id=" + categoryId + " stickers=" + cached.Count);
            ApplyPackSelection();
            // Category lists keep the order the server returned (keepOrder true); only pack lists
            // are re-sorted.
            RebuildStickerButtons(cached, true);
            return;
        }

        // Counter captured only for network fetches; cache hits return before this point.
        int request = ++_packRequest;
        ApplyPackSelection();
        SetLoading(true);
        Log("GET category stickers id=" + categoryId + " mode=" + mode);
        try
        {
            ApiResult<List<StickerCard>> stickersResult = await _api.GetCategoryStickersAsync(categoryId, mode, token);
            // The result is dropped when the component was disabled, the token was cancelled, or a
            // newer selection bumped the counter in the meantime.
            if (!isActiveAndEnabled || token.IsCancellationRequested || request != _packRequest) return;

            if (!stickersResult.IsSuccess)
            {
                // A missing category, by parser match or HTTP 404, means the local category list
                // is out of date: the stale cache entry is removed, categories are reloaded, the
                // strip rebuilt and the grid falls back to recents.
                if (StickerErrorParser.IsCategoryNotFound(stickersResult) || stickersResult.HttpStatus == 404)
                {
                    Log("Category missing id=" + categoryId + " — refresh list");
                    _categoryCache.Remove(categoryId);
                    await ReloadCategoriesAndShowRecents(token);
                    return;
                }
                LogResult("GET category stickers failed", stickersResult);
                ReportFailure(stickersResult);
                return;
            }

            // A null success body is stored as an empty list, so the category is not fetched again
            // until the cache is cleared.
            List<StickerCard> stickers = stickersResult.Value ?? new List<StickerCard>();
            _categoryCache[categoryId] = stickers;
            Log("GET category stickers ok id=" + categoryId + " count=" + stickers.Count);
            RebuildStickerButtons(stickers, true);
        }
        finally
        {
            // Only the latest request hides the loading panel, and never while a purchase or
            // favorite edit owns it.
            if (request == _packRequest && !_mutationInFlight) SetLoading(false);
        }
    }

    private async Task ReloadCategoriesAndShowRecents(CancellationToken token)
    {
        // If the reload fails the previous category list stays, and the strip is still rebuilt
        // from it.
        await LoadCategoriesAsync(token);
        if (!isActiveAndEnabled || token.IsCancellationRequested) return;
        RebuildPackButtons();
        ShowRecents();
    }

    private async Task ShowPackStickers(int packId, CancellationToken token)
    {
        // Non-positive ids are rejected here, which also keeps recents and category bar ids out of
        // the pack path.
        if (_api == null || packId <= 0 || !HasListRefs())
        {
            Log("ShowPackStickers skipped packId=" + packId + " api=" + (_api != null));
            return;
        }

        _selectedPackId = packId;

        List<StickerCard> cached;
        // A cached pack is shown without touching SelectedPack, so SelectedPack may still describe
        // an earlier pack after a cache hit.
        if (_packCache.TryGetValue(packId, out cached))
        {
            Log("Pack cache hit id=" + packId + " stickers=" + cached.Count);
            ApplyPackSelection();
            RebuildStickerButtons(cached, false);
            return;
        }

        int request = ++_packRequest;
        Log("GET pack id=" + packId + " mode=" + mode + " request=" + request);
        ApiResult<StickerPackDetail> detailResult;
        try
        {
            detailResult = await _api.GetPackAsync(packId, mode, token);
        }
        catch (OperationCanceledException)
        {
            Log("GET pack cancelled id=" + packId);
            return;
        }

        // Same staleness rule as for categories: only the newest request that arrives while the
        // component is enabled and not cancelled changes the grid.
        if (request != _packRequest || !isActiveAndEnabled || token.IsCancellationRequested)
        {
            Log("GET pack dropped id=" + packId + " request=" + request + " latest=" + _packRequest);
            return;
        }

        if (!detailResult.IsSuccess)
        {
            LogResult("GET pack failed id=" + packId, detailResult);
            ReportFailure(detailResult);
            // The grid is cleared on failure so the previous selection's stickers are not shown
            // under the new highlight.
            ClearSpawned(_stickerSlots);
            return;
        }

        SelectedPack = detailResult.Value;
        int count = SelectedPack != null && SelectedPack.stickers != null ? SelectedPack.stickers.Count : 0;
        Log("GET pack ok id=" + packId + " name=" + (SelectedPack != null ? SelectedPack.name : "") + " stickers=" + count);

        // A detail without stickers is cached as an empty list so the pack is not refetched, and
        // SaveCatalog persists the new detail right away.
        _packCache[packId] = SelectedPack != null && SelectedPack.stickers != null
            ? SelectedPack.stickers
            : new List<StickerCard>();
        SaveCatalog();
        OnPackLoaded?.Invoke(SelectedPack);
        ApplyPackSelection();
        RebuildStickerButtons(SelectedPack != null ? SelectedPack.stickers : null, false);
    }

    private void RebuildStickerButtons(List<StickerCard> stickers, bool keepOrder)
    {
        if (!HasListRefs()) return;
        ClearSpawned(_stickerSlots);
        EnsureStickerLayout(stickerContent);

        int incoming = stickers != null ? stickers.Count : 0;
        Log("Rebuild stickers incoming=" + incoming + " content=" + stickerContent.name);

        if (stickers == null || stickers.Count == 0)
        {
            Log("Sticker list empty for packId=" + _selectedPackId);
            return;
        }

        // Null cards are dropped before spawning. Pack lists are sorted by displayOrder, then id:
        // (order 2, id 9), (1, 5), (1, 3) spawn as 3, 5, 9.
        List<StickerCard> ordered = new List<StickerCard>(stickers.Count);
        for (int i = 0; i < stickers.Count; i++)
        {
            if (stickers[i] != null) ordered.Add(stickers[i]);
        }
        if (!keepOrder) ordered.Sort((a, b) =>
        {
            int cmp = a.displayOrder.CompareTo(b.displayOrder);
            return cmp != 0 ? cmp : a.id.CompareTo(b.id);
        });

        for (int i = 0; i < ordered.Count; i++)
        {
            StickerCard card = ordered[i];
            StickerGridSlot slot = SpawnSlot(stickerPrefab, stickerContent);
            if (slot == null) continue;

            // The card is copied to a local so each click closure binds its own sticker.
            StickerCard bound = card;
            slot.Bind(bound.id, bound.imageUrl, null, true, () => OnStickerClicked(bound));
            _stickerSlots.Add(slot);
            Log("Sticker cell id=" + card.id + " usable=" + card.usable + " packId=" + card.stickerPackId + " url=" + card.imageUrl);
        }

        // Forces the grid to compute its layout this frame, so a content size fitter and scroll
        // view see the new height immediately.
        LayoutRebuilder.ForceRebuildLayoutImmediate(stickerContent);
        Log("Sticker cells spawned=" + _stickerSlots.Count + " packId=" + _selectedPackId);
    }

    private void OnStickerClicked(StickerCard card)
    {
        if (card == null || card.id <= 0)
        {
            Log("Sticker click ignored");
            return;
        }
        // A locked sticker is never sent; if it knows its pack, that pack opens so the pack view
        // is shown, otherwise the click is only logged.
        if (!card.usable)
        {
            if (card.stickerPackId > 0)
            {
                Log("Locked sticker id=" + card.id + " open pack=" + card.stickerPackId);
                _ = ShowPackStickers(card.stickerPackId, CancellationToken.None);
            }
            else
            {
                Log("Locked sticker id=" + card.id + " has no stickerPackId");
            }
            return;
        }

        int stickerId = card.id;
        Log("Sticker click id=" + stickerId + " mode=" + mode);

        // Game mode sends through a GamesChatManager found in the scene, inactive objects
        // included. Other modes prefer ChatPageController.ActiveInstance and only then search the
        // scene.
        if (mode == "game") {
            GamesChatManager g = FindFirstObjectByType<GamesChatManager>(FindObjectsInactive.Include);
            if (g == null) {
                Log("Send skipped — GamesChatManager not found");
                return;
            }
            Log("Send room sticker via " + g.name);
            g.SendStickerMessage(stickerId);
        } else {
            ChatPageController chat = ChatPageController.ActiveInstance;
            if (chat == null) chat = FindFirstObjectByType<ChatPageController>(FindObjectsInactive.Include);
            if (chat == null)
            {
                Log("Send skipped — ChatPageController not found");
                return;
            }
            Log("Send conversation sticker via " + chat.name);
            chat.SendStickerMessage(stickerId);
        }

        // The panel closes only after a send was dispatched; when no receiver is found it stays
        // open.
        ClosePanel();
    }

    private static StickerGridSlot SpawnSlot(GameObject prefab, RectTransform parent)
    {
        // Returns null when either the prefab or the parent is missing, and callers skip that
        // cell.
        if (prefab == null || parent == null) return null;

        GameObject go = Instantiate(prefab, parent);
        go.SetActive(true);

        // Disables every StickerMessage component in the new cell, inactive ones included, so only
        // StickerGridSlot drives it inside the picker.
        StickerMessage[] legacy = go.GetComponentsInChildren<StickerMessage>(true);
        for (int i = 0; i < legacy.Length; i++)
        {
            if (legacy[i] != null) legacy[i].enabled = false;
        }

        RectTransform rt = go.transform as RectTransform;
        if (rt != null)
        {
            // Forces unit scale and no rotation whatever the prefab root carries, so cells line up
            // in the layout group.
            rt.localScale = Vector3.one;
            rt.localRotation = Quaternion.identity;
        }

        // Prefabs without a StickerGridSlot get one added, so callers always receive a usable
        // slot.
        return go.GetComponent<StickerGridSlot>() ?? go.AddComponent<StickerGridSlot>();
    }

    private static void ClearSpawned(List<StickerGridSlot> slots)
    {
        // Null entries are skipped; the list itself is emptied at once even though Unity destroys
        // the objects at the end of the frame.
        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i] != null) Destroy(slots[i].gameObject);
        }
        slots.Clear();
    }

    private bool HasListRefs()
    {
        if (packContent != null && stickerContent != null && packPrefab != null && stickerPrefab != null) return true;
        // Warns only once per component lifetime, even though this check runs on every rebuild.
        if (!_missingListWarned)
        {
            _missingListWarned = true;
            Log("Missing UI refs packContent=" + (packContent != null) +
                " stickerContent=" + (stickerContent != null) +
                " packPrefab=" + (packPrefab != null) +
                " stickerPrefab=" + (stickerPrefab != null));
        }
        return false;
    }

    /// Packs sit in a horizontal strip when nothing else lays them out.
    private static void EnsurePackLayout(RectTransform content)
    {
        // Adds a layout only when the content has none of the three layout groups, so layouts set
        // up in the scene are left untouched.
        if (content == null) return;
        bool needSizeFitter = false;
        if (content.GetComponent<HorizontalLayoutGroup>() == null &&
            content.GetComponent<GridLayoutGroup>() == null &&
            content.GetComponent<VerticalLayoutGroup>() == null)
        {
            HorizontalLayoutGroup hLayout = content.gameObject.AddComponent<HorizontalLayoutGroup>();
            hLayout.childAlignment = TextAnchor.MiddleLeft;
            hLayout.spacing = 12f;
            hLayout.childControlWidth = false;
            hLayout.childControlHeight = false;
            hLayout.childForceExpandWidth = false;
            hLayout.childForceExpandHeight = false;
            needSizeFitter = true;
        }
        // The fitter is added only together with the generated group, so content with its own
        // layout keeps its own sizing; preferred width lets the strip grow sideways for scrolling.
        if (needSizeFitter && content.GetComponent<ContentSizeFitter>() == null)
        {
            ContentSizeFitter fitter = content.gameObject.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
        }
    }

    /// Stickers sit in a uniform grid when nothing else lays them out.
    private void EnsureStickerLayout(RectTransform content)
    {
        if (content == null) return;
        bool needSizeFitter = false;
        if (content.GetComponent<HorizontalLayoutGroup>() == null &&
            content.GetComponent<GridLayoutGroup>() == null &&
            content.GetComponent<VerticalLayoutGroup>() == null)
        {
            GridLayoutGroup gridLayout = content.gameObject.AddComponent<GridLayoutGroup>();
            RectTransform prefabRect = stickerPrefab != null ? stickerPrefab.GetComponent<RectTransform>() : null;
            // The cell size comes from the prefab's sizeDelta, and any axis under 8 becomes 128: a
            // 0 by 96 prefab gives 128 by 96 cells, and no RectTransform gives 128 by 128.
            Vector2 cell = prefabRect != null ? prefabRect.sizeDelta : new Vector2(128f, 128f);
            if (cell.x < 8f) cell.x = 128f;
            if (cell.y < 8f) cell.y = 128f;
            gridLayout.cellSize = cell;
            gridLayout.spacing = new Vector2(12f, 12f);
            gridLayout.constraint = GridLayoutGroup.Constraint.Flexible;
            needSizeFitter = true;
        }
        if (needSizeFitter && content.GetComponent<ContentSizeFitter>() == null)
        {
            ContentSizeFitter fitter = content.gameObject.AddComponent<ContentSizeFitter>();
            // Width is left to the parent and height follows the rows, so the grid grows downward.
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
    }

    private void OnEnable()
    {
        Log("OnEnable mode=" + mode);
        // Subscribed only while enabled and paired with the removal in OnDisable, since the static
        // event would otherwise keep calling this controller.
        StickerSent += HandleExternalSent;
    }

    private void OnDisable()
    {
        StickerSent -= HandleExternalSent;
        // Disabling cancels the network load and resets the mutation and acting state, so after
        // re-enabling, purchases and favorite edits are not rejected by a flag left from a call
        // that was still awaiting.
        CancelLoad();
        _mutationInFlight = false;
        ActingPackId = 0;
        ActingStickerId = 0;
        IsBusy = false;
    }

    private void OnDestroy()
    {
        // Spawned cells are destroyed with the controller because they live under the content
        // parents, which may outlive it.
        CancelLoad();
        ClearSpawned(_packSlots);
        ClearSpawned(_stickerSlots);
    }

    public async Task SetModeAsync(string nextMode)
    {
        // Only "normal" and "game" pass; anything else reports code 2507 and leaves the current
        // mode and catalog as they are.
        if (!TryNormalizeMode(nextMode, out string normalized))
        {
            OnError?.Invoke(2507, StickerErrorParser.ToFa(2507));
            return;
        }
        // The same mode with a loaded catalog is a no-op; the same mode before loading still falls
        // through and loads.
        if (string.Equals(mode, normalized, StringComparison.Ordinal) && HasLoaded) return;

        mode = normalized;
        SelectedPack = null;
        // Packs, recents and favorites are not cleared here; LoadAsync overwrites them from the
        // new mode's disk entry or from the network.
        _packCache.Clear();
        _categoryCache.Clear();
        _categories.Clear();
        _catalogRefreshStarted = false;
        HasLoaded = false;
        await LoadAsync();
    }

    public async Task LoadAsync(bool forceNetwork = false)
    {
        // A no-op once loaded; callers that need fresh data clear HasLoaded first, as SetModeAsync
        // and PurchasePackAsync do.
        if (HasLoaded)
        {
            Log("Catalog cache hit");
            return;
        }

        // The disk path presents cached data first, fetches categories live because they are not
        // stored on disk, marks the catalog loaded, and then starts the single background refresh.
        if (!forceNetwork && TryRestoreDisk())
        {
            Log("Catalog disk hit packs=" + _packs.Count + " favorites=" + _favorites.Count + " packDetails=" + _packCache.Count);
            await LoadCategoriesAsync(CancellationToken.None);
            if (!isActiveAndEnabled) return;
            await PresentSelection(CancellationToken.None);
            if (!isActiveAndEnabled) return;
            HasLoaded = true;
            RaiseLoaded();
            _ = RefreshCatalogAsync();
            return;
        }

        if (_api == null)
        {
            Log("LoadAsync aborted — API is null");
            return;
        }

        // Any earlier network load is cancelled before the new token source replaces it.
        CancelLoad();
        _loadCts = new CancellationTokenSource();
        CancellationToken token = _loadCts.Token;

        IsBusy = true;
        SetLoading(true);
        SetUnavailableVisible(false);

        string emojiFilter = string.IsNullOrWhiteSpace(emoji) ? null : emoji.Trim();
        Log("GET packs/categories/recents/favorites mode=" + mode + " emoji=" + (emojiFilter ?? "(none)"));

        try
        {
            // The four requests are started together and awaited together; each result is then
            // checked on its own.
            Task<ApiResult<List<StickerPackSummary>>> packsTask = _api.GetPacksAsync(mode, emojiFilter, token);
            Task<ApiResult<List<StickerCategory>>> categoriesTask = _api.GetCategoriesAsync(mode, token);
            Task<ApiResult<List<StickerCard>>> recentsTask = _api.GetRecentsAsync(mode, token);
            Task<ApiResult<List<StickerCard>>> favoritesTask = _api.GetFavoritesAsync(mode, token);

            await Task.WhenAll(packsTask, categoriesTask, recentsTask, favoritesTask);

            if (!isActiveAndEnabled || token.IsCancellationRequested)
            {
                Log("LoadAsync dropped — active=" + isActiveAndEnabled + " cancelled=" + token.IsCancellationRequested);
                return;
            }

            // ReportFailure returns true on every call, so only the first failure among packs,
            // recents and favorites reaches OnError. A category failure is only logged and leaves
            // the category list empty.
            bool reportedFatal = false;
            if (packsTask.Result.IsSuccess)
            {
                ApplyPacks(packsTask.Result.Value);
                Log("GET packs ok http=" + packsTask.Result.HttpStatus + " count=" + _packs.Count + " body=" + Preview(packsTask.Result.RawResponse));
            }
            else
            {
                LogResult("GET packs failed", packsTask.Result);
                reportedFatal = ReportFailure(packsTask.Result);
            }

            if (categoriesTask.Result.IsSuccess)
            {
                ApplyCategories(categoriesTask.Result.Value);
                Log("GET categories ok count=" + _categories.Count);
            }
            else
            {
                LogResult("GET categories failed", categoriesTask.Result);
                _categories.Clear();
            }

            if (recentsTask.Result.IsSuccess)
            {
                ApplyRecents(recentsTask.Result.Value);
                Log("GET recents ok count=" + _recents.Count);
            }
            else if (!reportedFatal)
            {
                LogResult("GET recents failed", recentsTask.Result);
                reportedFatal = ReportFailure(recentsTask.Result);
            }

            if (favoritesTask.Result.IsSuccess)
            {
                ApplyFavorites(favoritesTask.Result.Value);
                Log("GET favorites ok count=" + _favorites.Count + " body=" + Preview(favoritesTask.Result.RawResponse));
            }
            else if (!reportedFatal)
            {
                LogResult("GET favorites failed", favoritesTask.Result);
                ReportFailure(favoritesTask.Result);
            }

            // Without a pack list the load stops here: HasLoaded stays false, nothing is saved,
            // and the next OpenPanel tries again.
            if (!packsTask.Result.IsSuccess)
            {
                Log("LoadAsync stops — pack list failed");
                return;
            }

            await PresentSelection(token);
            if (!isActiveAndEnabled || token.IsCancellationRequested) return;

            HasLoaded = true;
            // The data is already fresh from the network, so the background refresh is marked as
            // done for this cycle.
            _catalogRefreshStarted = true;
            SaveCatalog();
            RaiseLoaded();
        }
        catch (OperationCanceledException)
        {
            Log("LoadAsync cancelled");
        }
        finally
        {
            // When a mutation is in flight its own finally block clears IsBusy and the loading
            // panel, so this one leaves them set.
            if (!_mutationInFlight)
            {
                IsBusy = false;
                SetLoading(false);
            }
        }
    }

    private bool TryRestoreDisk()
    {
        List<StickerPackSummary> packs;
        List<StickerCard> recents;
        List<StickerCard> favorites;
        List<StickerCatalogStore.PackStickers> packStickers;
        // The store is read per mode; on a miss nothing is applied and the caller goes to the
        // network.
        if (!StickerCatalogStore.TryLoad(mode, out packs, out recents, out favorites, out packStickers))
            return false;

        ApplyPacks(packs);
        ApplyRecents(recents);
        ApplyFavorites(favorites);
        _packCache.Clear();
        if (packStickers != null)
        {
            for (int i = 0; i < packStickers.Count; i++)
            {
                StickerCatalogStore.PackStickers row = packStickers[i];
                // Rows with a non-positive pack id are skipped, and a null sticker list is cached
                // as empty so the pack is not refetched.
                if (row != null && row.packId > 0)
                    _packCache[row.packId] = row.stickers ?? new List<StickerCard>();
            }
        }
        return true;
    }

    private async Task PresentSelection(CancellationToken token)
    {
        // Resolves the selection in order: recents; a category bar id, falling back to recents
        // when the category is no longer listed; else the selected pack if still listed, or the
        // first pack. For example, a selection of pack 12 that the new list lacks shows pack
        // _packs[0].
        RebuildPackButtons();
        if (_selectedPackId == RecentsCategoryId)
        {
            ShowRecents();
            return;
        }

        int categoryId;
        if (TryGetCategoryId(_selectedPackId, out categoryId))
        {
            if (FindCategory(categoryId) != null)
                await ShowCategoryStickers(categoryId, token);
            else
                ShowRecents();
            return;
        }

        // With no packs the grid is cleared and left empty; RaiseLoaded then shows the empty
        // panel.
        if (_packs.Count == 0)
        {
            Log("No packs to show");
            ClearSpawned(_stickerSlots);
            return;
        }

        int first = (_selectedPackId > 0 && FindPack(_selectedPackId) != null) ? _selectedPackId : _packs[0].id;
        await ShowPackStickers(first, token);
    }

    private async Task LoadCategoriesAsync(CancellationToken token)
    {
        if (_api == null) return;
        ApiResult<List<StickerCategory>> categoriesResult = await _api.GetCategoriesAsync(mode, token);
        if (!isActiveAndEnabled || token.IsCancellationRequested) return;
        // A failure keeps the previous category list, unlike the combined load, which clears it.
        if (!categoriesResult.IsSuccess)
        {
            LogResult("GET categories failed", categoriesResult);
            return;
        }
        ApplyCategories(categoriesResult.Value);
        Log("GET categories ok count=" + _categories.Count);
    }

    private void RaiseLoaded()
    {
        OnPacksLoaded?.Invoke(_packs);
        OnRecentsLoaded?.Invoke(_recents);
        OnFavoritesChanged?.Invoke(_favorites);
        OnStateLoaded?.Invoke(_packs, _recents, _favorites);
        // The empty panel and OnCatalogEmpty depend only on the pack count; empty recents or
        // categories do not trigger them.
        SetEmptyVisible(_packs.Count == 0);
        if (_packs.Count == 0) OnCatalogEmpty?.Invoke();
    }

    private void SaveCatalog()
    {
        StickerCatalogStore.Save(mode, _packs, _recents, _favorites, _packCache);
    }

    private async Task RefreshCatalogAsync()
    {
        // Runs once per load cycle and only from the disk path, which clears the flag by never
        // setting it until here.
        if (_catalogRefreshStarted || _api == null) return;
        _catalogRefreshStarted = true;
        Log("Refresh catalog once for new stickers");
        try
        {
            Task<ApiResult<List<StickerPackSummary>>> packsTask = _api.GetPacksAsync(mode, NullIfEmpty(emoji));
            Task<ApiResult<List<StickerCategory>>> categoriesTask = _api.GetCategoriesAsync(mode);
            Task<ApiResult<List<StickerCard>>> recentsTask = _api.GetRecentsAsync(mode);
            Task<ApiResult<List<StickerCard>>> favoritesTask = _api.GetFavoritesAsync(mode);
            await Task.WhenAll(packsTask, categoriesTask, recentsTask, favoritesTask);
            if (!packsTask.Result.IsSuccess)
            {
                LogResult("Refresh packs failed", packsTask.Result);
                return;
            }
            // Nothing is applied unless the pack list succeeded; the other three lists are
            // replaced only when their own request succeeded.
            ApplyPacks(packsTask.Result.Value);
            if (categoriesTask.Result.IsSuccess) ApplyCategories(categoriesTask.Result.Value);
            if (recentsTask.Result.IsSuccess) ApplyRecents(recentsTask.Result.Value);
            if (favoritesTask.Result.IsSuccess) ApplyFavorites(favoritesTask.Result.Value);
            // Category lists are dropped because their contents may have changed along with the
            // packs.
            _categoryCache.Clear();

            List<int> stale = new List<int>();
            for (int i = 0; i < _packs.Count; i++)
            {
                StickerPackSummary pack = _packs[i];
                if (pack == null) continue;
                List<StickerCard> cached;
                // A pack is stale when its cached count differs from the server's stickerCount; an
                // uncached pack counts as -1, so it is fetched. A cache of 10 stickers for a pack
                // now reporting 12 is refetched.
                int cachedCount = _packCache.TryGetValue(pack.id, out cached) && cached != null ? cached.Count : -1;
                if (cachedCount != pack.stickerCount) stale.Add(pack.id);
            }
            HashSet<int> seen = new HashSet<int>();
            for (int i = 0; i < _packs.Count; i++) if (_packs[i] != null) seen.Add(_packs[i].id);
            List<int> drop = new List<int>();
            // Cache entries for packs no longer listed are removed so they are not saved again.
            foreach (int id in _packCache.Keys) if (!seen.Contains(id)) drop.Add(id);
            for (int i = 0; i < drop.Count; i++) _packCache.Remove(drop[i]);

            for (int i = 0; i < stale.Count; i++)
            {
                // Stale packs are fetched one at a time; a failed fetch leaves the old entry, or
                // no entry, in place.
                ApiResult<StickerPackDetail> detail = await _api.GetPackAsync(stale[i], mode);
                if (detail.IsSuccess && detail.Value != null)
                {
                    _packCache[stale[i]] = detail.Value.stickers ?? new List<StickerCard>();
                    Log("New sticker rows for pack id=" + stale[i] + " count=" + _packCache[stale[i]].Count);
                }
            }
            SaveCatalog();
            if (!isActiveAndEnabled) return;
            // The selection is presented again so the grid reflects the refreshed data, then the
            // load events are raised a second time for listeners.
            await PresentSelection(CancellationToken.None);
            HasLoaded = true;
            RaiseLoaded();
        }
        catch (Exception e) { Log("Refresh catalog failed: " + e.Message); }
    }

    public async Task<StickerPackDetail> LoadPackAsync(int packId, string packMode = null)
    {
        if (_api == null || packId <= 0) return null;
        // A null packMode uses the controller's mode, while a blank one is passed as null.
        string loadMode = packMode == null ? mode : NullIfEmpty(packMode);

        IsBusy = true;
        SetLoading(true);
        try
        {
            ApiResult<StickerPackDetail> result = await _api.GetPackAsync(packId, loadMode);
            if (!isActiveAndEnabled) return null;
            if (!result.IsSuccess)
            {
                ReportFailure(result);
                return null;
            }
            // Sets SelectedPack and raises OnPackLoaded without touching the grid, the strip
            // selection or the pack cache.
            SelectedPack = result.Value;
            OnPackLoaded?.Invoke(SelectedPack);
            return SelectedPack;
        }
        finally
        {
            if (!_mutationInFlight)
            {
                IsBusy = false;
                SetLoading(false);
            }
        }
    }

    public async Task PurchasePackAsync(int packId)
    {
        // Ignored while another mutation or a load is running, and only listed packs whose
        // CanPurchase is true proceed.
        if (_api == null || packId <= 0 || _mutationInFlight || IsBusy) return;
        StickerPackSummary pack = FindPack(packId);
        if (pack == null || !pack.CanPurchase) return;

        _mutationInFlight = true;
        ActingPackId = packId;
        IsBusy = true;
        SetLoading(true);

        try
        {
            // The price and unit come from the locally held summary, so a server-side price change
            // surfaces as the error handled below.
            ApiResult<StickerPackPurchaseResult> result = await _api.PurchasePackAsync(packId, pack.price, pack.mainUnitId);
            if (!isActiveAndEnabled) return;

            if (!result.IsSuccess)
            {
                if (StickerErrorParser.IsPriceChanged(result))
                {
                    OnError?.Invoke(2510, StickerErrorParser.ToFa(2510));
                    // The flag is cleared before LoadPackAsync so that call's finally block may
                    // hide the loading panel; OnPriceChanged then receives the refreshed detail,
                    // or null when that reload failed.
                    _mutationInFlight = false;
                    ActingPackId = 0;
                    StickerPackDetail refreshed = await LoadPackAsync(packId);
                    OnPriceChanged?.Invoke(refreshed);
                    return;
                }

                ReportFailure(result);
                return;
            }

            // The wallet units are refreshed only for a real purchase, not when the server reports
            // the pack was already owned.
            if (result.Value != null && !result.Value.alreadyOwned)
                await RefreshMainUnitsAsync();

            _mutationInFlight = false;
            ActingPackId = 0;
            // Caches are cleared and the catalog reloaded from the network so ownership and usable
            // flags reflect the purchase. OnPurchased gets the fresh summary, or the pre-purchase
            // one if the pack vanished from the list.
            _packCache.Clear();
            _categoryCache.Clear();
            HasLoaded = false;
            await LoadAsync(true);
            OnPurchased?.Invoke(FindPack(packId) ?? pack, result.Value, _packs);
        }
        finally
        {
            _mutationInFlight = false;
            ActingPackId = 0;
            IsBusy = false;
            SetLoading(false);
        }
    }

    public async Task LoadRecentsAsync()
    {
        if (_api == null) return;
        // Replaces recents from the server and, when recents are on screen, rebuilds the grid with
        // them.
        ApiResult<List<StickerCard>> result = await _api.GetRecentsAsync(mode);
        if (!isActiveAndEnabled) return;
        if (!result.IsSuccess)
        {
            ReportFailure(result);
            return;
        }
        ApplyRecents(result.Value);
        OnRecentsLoaded?.Invoke(_recents);
        if (_selectedPackId == RecentsCategoryId) ShowRecents();
    }

    public async Task<bool> ReplaceFavoritesAsync(IReadOnlyList<int> stickerIds)
    {
        // Sends the whole ordered list; the server's returned list replaces the local favorites
        // rather than the requested ids.
        if (_api == null || _mutationInFlight) return false;

        int[] ids;
        if (!TryNormalizeFavoriteIds(stickerIds, out ids))
        {
            // Over 30 ids, a non-positive id or a duplicate reports code 2505 without any request.
            OnError?.Invoke(2505, StickerErrorParser.ToFa(2505));
            return false;
        }

        _mutationInFlight = true;
        IsBusy = true;
        SetLoading(true);

        try
        {
            ApiResult<List<StickerCard>> result = await _api.ReplaceFavoritesAsync(mode, ids);
            if (!isActiveAndEnabled) return false;
            if (!result.IsSuccess)
            {
                ReportFailure(result);
                return false;
            }
            ApplyFavorites(result.Value);
            OnFavoritesChanged?.Invoke(_favorites);
            return true;
        }
        finally
        {
            _mutationInFlight = false;
            IsBusy = false;
            SetLoading(false);
        }
    }

    public Task<bool> AddFavoriteAsync(int stickerId)
    {
        // An id already present succeeds without a request; a 31st favorite is refused with code
        // 2505; otherwise the id is appended at the end.
        if (stickerId <= 0) return Task.FromResult(false);

        List<int> ids = CopyFavoriteIds();
        if (ids.Contains(stickerId)) return Task.FromResult(true);
        if (ids.Count >= 30)
        {
            OnError?.Invoke(2505, StickerErrorParser.ToFa(2505));
            return Task.FromResult(false);
        }

        ids.Add(stickerId);
        return ReplaceFavoritesAsync(ids);
    }

    public async Task<bool> RemoveFavoriteAsync(int stickerId)
    {
        // Unlike add and move, removal uses the dedicated delete call instead of replacing the
        // whole list.
        if (_api == null || stickerId <= 0 || _mutationInFlight) return false;

        _mutationInFlight = true;
        IsBusy = true;
        SetLoading(true);

        try
        {
            ApiResult<List<StickerCard>> result = await _api.RemoveFavoriteAsync(stickerId, mode);
            if (!isActiveAndEnabled) return false;
            if (!result.IsSuccess)
            {
                ReportFailure(result);
                return false;
            }

            // Delete may return 204 with no list body; the server already removed the row.
            if (result.Value != null) ApplyFavorites(result.Value);
            else _favorites.RemoveAll(card => card != null && card.id == stickerId);
            OnFavoritesChanged?.Invoke(_favorites);
            return true;
        }
        finally
        {
            _mutationInFlight = false;
            IsBusy = false;
            SetLoading(false);
        }
    }

    public Task<bool> MoveFavoriteAsync(int stickerId, int toIndex)
    {
        // Reorders through a full replace. With favorites [5, 8, 9], moving 9 to index 0 removes
        // it to give [5, 8] and inserts it to give [9, 5, 8]; an index of 10 is clamped to 2,
        // which appends.
        List<int> ids = CopyFavoriteIds();
        int from = ids.IndexOf(stickerId);
        if (from < 0) return Task.FromResult(false);
        ids.RemoveAt(from);
        if (toIndex < 0) toIndex = 0;
        if (toIndex > ids.Count) toIndex = ids.Count;
        ids.Insert(toIndex, stickerId);
        return ReplaceFavoritesAsync(ids);
    }

    public async Task<StickerInfo> GetStickerInfoAsync(int stickerId)
    {
        if (_api == null || stickerId <= 0) return null;

        // Held only during the request and cleared in finally, so the UI can mark the sticker
        // being looked up.
        ActingStickerId = stickerId;
        try
        {
            ApiResult<StickerInfo> result = await _api.GetStickerAsync(stickerId);
            if (!isActiveAndEnabled) return null;
            if (!result.IsSuccess)
            {
                // A not-found result raises OnStickerWithdrawn instead of an error.
                if (StickerErrorParser.IsNotFound(result))
                    OnStickerWithdrawn?.Invoke(stickerId);
                else
                    ReportFailure(result);
                return null;
            }
            OnStickerInfo?.Invoke(result.Value);
            return result.Value;
        }
        finally
        {
            ActingStickerId = 0;
        }
    }

    public Task<MessageDto> SendConversationStickerAsync(long conversationId, int stickerId, long? replyToMessageId = null)
    {
        // A non-positive conversation id reports code 2507 and completes with null without
        // contacting the server.
        if (conversationId <= 0)
        {
            OnError?.Invoke(2507, StickerErrorParser.ToFa(2507));
            return Task.FromResult<MessageDto>(null);
        }
        return SendAsync(stickerId, () => _api.SendConversationStickerAsync(conversationId, stickerId, replyToMessageId));
    }

    public Task<MessageDto> SendRoomStickerAsync(long roomId, int stickerId, long? replyToMessageId = null)
    {
        // Same rule for rooms: a non-positive room id reports code 2507 and completes with null.
        if (roomId <= 0)
        {
            OnError?.Invoke(2507, StickerErrorParser.ToFa(2507));
            return Task.FromResult<MessageDto>(null);
        }
        return SendAsync(stickerId, () => _api.SendRoomStickerAsync(roomId, stickerId, replyToMessageId));
    }

    public StickerPackSummary FindPack(int packId)
    {
        // Linear search; the first listed pack with a matching id wins.
        for (int i = 0; i < _packs.Count; i++) if (_packs[i] != null && _packs[i].id == packId) return _packs[i];
        return null;
    }

    public StickerCategory FindCategory(int categoryId)
    {
        for (int i = 0; i < _categories.Count; i++)
            if (_categories[i] != null && _categories[i].id == categoryId) return _categories[i];
        return null;
    }

    public StickerCard FindCard(int stickerId)
    {
        // Searches the selected pack, recents, favorites, the pack cache and then the category
        // cache, returning the first match, so a card object from an earlier list can shadow a
        // newer copy.
        if (stickerId <= 0) return null;

        StickerCard card = FindIn(SelectedPack != null ? SelectedPack.stickers : null, stickerId);
        if (card != null) return card;
        card = FindIn(_recents, stickerId);
        if (card != null) return card;
        card = FindIn(_favorites, stickerId);
        if (card != null) return card;
        foreach (KeyValuePair<int, List<StickerCard>> pair in _packCache)
        {
            card = FindIn(pair.Value, stickerId);
            if (card != null) return card;
        }
        foreach (KeyValuePair<int, List<StickerCard>> pair in _categoryCache)
        {
            card = FindIn(pair.Value, stickerId);
            if (card != null) return card;
        }
        return null;
    }

    private Sprite FindCategoryIcon(StickerCategory category)
    {
        if (category == null || categoryIcons == null) return null;

        // First pass matches by positive categoryId anywhere in the list, so an id entry beats a
        // name entry placed before it.
        for (int i = 0; i < categoryIcons.Count; i++)
        {
            StickerCategoryIconEntry entry = categoryIcons[i];
            if (entry == null || entry.icon == null) continue;
            if (entry.categoryId > 0 && entry.categoryId == category.id) return entry.icon;
        }

        if (string.IsNullOrWhiteSpace(category.name)) return null;

        for (int i = 0; i < categoryIcons.Count; i++)
        {
            StickerCategoryIconEntry entry = categoryIcons[i];
            if (entry == null || entry.icon == null) continue;
            if (string.IsNullOrWhiteSpace(entry.categoryName)) continue;
            // Second pass compares trimmed names case-insensitively, so "love " matches a server
            // name "Love".
            if (string.Equals(entry.categoryName.Trim(), category.name.Trim(), StringComparison.OrdinalIgnoreCase))
                return entry.icon;
        }

        return null;
    }

    private static int ToCategoryBarId(int categoryId)
    {
        return CategoryBarIdBase - categoryId;
    }

    /// <summary>
    /// Only ids at or below the base count as categories, and the base itself maps to 0 and is
    /// rejected.
    /// </summary>
    private static bool TryGetCategoryId(int barId, out int categoryId)
    {
        if (barId <= CategoryBarIdBase)
        {
            categoryId = CategoryBarIdBase - barId;
            return categoryId > 0;
        }
        categoryId = 0;
        return false;
    }

    private static string TruncateIconLabel(string icon)
    {
        if (string.IsNullOrEmpty(icon)) return string.Empty;
        // Cuts a text icon to its first 16 characters for use as a cell label.
        return icon.Length > 16 ? icon.Substring(0, 16) : icon;
    }

    public static string FindImageUrl(int stickerId)
    {
        if (stickerId <= 0) return null;
        // Searches every controller in the scene, inactive ones included, and returns the first
        // card with a non-blank url.
        StickerController[] bridges = FindObjectsByType<StickerController>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < bridges.Length; i++)
        {
            StickerController bridge = bridges[i];
            if (bridge == null) continue;
            StickerCard card = bridge.FindCard(stickerId);
            if (card != null && !string.IsNullOrWhiteSpace(card.imageUrl))
                return card.imageUrl;
        }
        return null;
    }

    /// <summary>
    /// Picks an image URL for a sticker chat bubble.
    /// Uses imageUrl from the message payload first, then legacy bodies and pack caches.
    /// </summary>
    public static string ResolveChatImageUrl(StickerMessagePayload sticker, string body)
    {
        if (sticker != null && !string.IsNullOrWhiteSpace(sticker.imageUrl)) return sticker.imageUrl;

        int stickerId = sticker != null ? sticker.stickerId : 0;
        // The legacy body is parsed only when the payload has no positive sticker id; a failed
        // parse leaves the id at 0 and the method returns null.
        if (stickerId <= 0)
        {
            string ignored;
            StickerMessageRules.TryParseLegacyBody(body, out stickerId, out ignored);
        }
        if (stickerId <= 0) return null;
        return FindImageUrl(stickerId);
    }

    private async Task<MessageDto> SendAsync(int stickerId, Func<Task<ApiResult<MessageDto>>> send)
    {
        if (_api == null || stickerId <= 0 || send == null) return null;

        StickerCard card = FindCard(stickerId);
        // A card found locally and marked unusable is refused with code 2506; an unknown card is
        // passed to the server.
        if (card != null && !card.usable)
        {
            OnError?.Invoke(2506, StickerErrorParser.ToFa(2506));
            return null;
        }
        // The shared StickerSendGate is checked before any request; when it refuses, only
        // OnRateLimited fires.
        if (!StickerSendGate.TryConsume())
        {
            OnRateLimited?.Invoke();
            return null;
        }

        ActingStickerId = stickerId;
        try
        {
            ApiResult<MessageDto> result = await send();
            if (!isActiveAndEnabled) return null;
            if (!result.IsSuccess || result.Value == null)
            {
                // A server rate limit raises OnRateLimited rather than OnError; a success with a
                // null body counts as a failure.
                if (StickerErrorParser.IsRateLimited(result))
                    OnRateLimited?.Invoke();
                else
                    ReportFailure(result);
                return null;
            }
            // A successful send moves the sticker to the front of recents.
            RememberRecent(stickerId);
            OnStickerSent?.Invoke(result.Value);
            return result.Value;
        }
        finally
        {
            ActingStickerId = 0;
        }
    }

    private void HandleExternalSent(string sentMode, int stickerId)
    {
        if (!isActiveAndEnabled) return;
        // Sends from other code paths update recents only for enabled controllers of the same
        // mode, compared case-insensitively.
        if (!string.Equals(sentMode, mode, StringComparison.OrdinalIgnoreCase)) return;
        RememberRecent(stickerId);
    }

    private void RememberRecent(int stickerId)
    {
        // An unknown card cannot be inserted locally, so recents are reloaded from the server
        // instead.
        StickerCard card = FindCard(stickerId);
        if (card == null)
        {
            _ = LoadRecentsAsync();
            return;
        }

        // Moves the card to the front and trims to 20: recents [4, 7, 9] after sending 7 become
        // [7, 4, 9].
        _recents.RemoveAll(c => c != null && c.id == stickerId);
        _recents.Insert(0, card);
        while (_recents.Count > 20) _recents.RemoveAt(_recents.Count - 1);

        OnRecentsLoaded?.Invoke(_recents);
        if (_selectedPackId == RecentsCategoryId) ShowRecents();
    }

    private void ApplyPacks(List<StickerPackSummary> packs)
    {
        // A null source leaves the pack list empty; nulls are dropped and the rest sorted by
        // displayOrder, then id.
        _packs.Clear();
        if (packs == null) return;
        for (int i = 0; i < packs.Count; i++) if (packs[i] != null) _packs.Add(packs[i]);
        _packs.Sort((a, b) =>
        {
            int cmp = a.displayOrder.CompareTo(b.displayOrder);
            return cmp != 0 ? cmp : a.id.CompareTo(b.id);
        });
    }

    private void ApplyCategories(List<StickerCategory> categories)
    {
        _categories.Clear();
        if (categories == null) return;
        for (int i = 0; i < categories.Count; i++)
            if (categories[i] != null && categories[i].id > 0) _categories.Add(categories[i]);
        _categories.Sort((a, b) =>
        {
            int cmp = a.displayOrder.CompareTo(b.displayOrder);
            return cmp != 0 ? cmp : a.id.CompareTo(b.id);
        });
    }

    private void ApplyRecents(List<StickerCard> cards) { ReplaceCards(_recents, cards); }
    private void ApplyFavorites(List<StickerCard> cards) { ReplaceCards(_favorites, cards); }

    private static void ReplaceCards(List<StickerCard> target, List<StickerCard> source)
    {
        // The target list object is reused, so read-only views handed to listeners keep showing
        // the current contents.
        target.Clear();
        if (source == null) return;
        for (int i = 0; i < source.Count; i++)
            if (source[i] != null) target.Add(source[i]);
    }

    private List<int> CopyFavoriteIds()
    {
        List<int> ids = new List<int>(_favorites.Count);
        // Null cards and non-positive ids are left out, so edits never resend them.
        for (int i = 0; i < _favorites.Count; i++) if (_favorites[i] != null && _favorites[i].id > 0) ids.Add(_favorites[i].id);
        return ids;
    }

    private static StickerCard FindIn(IReadOnlyList<StickerCard> cards, int stickerId)
    {
        if (cards == null) return null;
        for (int i = 0; i < cards.Count; i++) if (cards[i] != null && cards[i].id == stickerId) return cards[i];
        return null;
    }

    private static bool TryNormalizeFavoriteIds(IReadOnlyList<int> stickerIds, out int[] ids)
    {
        // An empty or null request is valid and clears all favorites. More than 30 ids fails, as
        // does any non-positive or repeated id: [3, 3] is rejected, [3, 4] becomes [3, 4].
        if (stickerIds == null || stickerIds.Count == 0) { ids = Array.Empty<int>(); return true; }
        if (stickerIds.Count > 30) { ids = null; return false; }

        HashSet<int> seen = new HashSet<int>();
        ids = new int[stickerIds.Count];
        for (int i = 0; i < stickerIds.Count; i++)
        {
            int id = stickerIds[i];
            if (id <= 0 || !seen.Add(id)) { ids = null; return false; }
            ids[i] = id;
        }
        return true;
    }

    private static bool TryNormalizeMode(string value, out string normalized)
    {
        // The comparison is case-sensitive after trimming, so "game " passes and "Game" fails.
        normalized = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        return normalized == "normal" || normalized == "game";
    }

    private static string NullIfEmpty(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    private static string Preview(string raw)
    {
        if (string.IsNullOrEmpty(raw)) return "(empty)";
        string single = raw.Replace("\r", "").Replace("\n", "");
        // Line breaks are removed and the text cut to 180 characters plus an ellipsis, so one log
        // line shows the start of the body.
        return single.Length <= 180 ? single : single.Substring(0, 180) + "...";
    }

    private void Log(string message)
    {
        SelvoroLog.Log("[Sticker] " + message, this);
    }

    private void LogResult<T>(string step, ApiResult<T> result)
    {
        SelvoroLog.Warning("[Sticker] " + step +
                         " kind=" + result.ErrorKind +
                         " http=" + result.HttpStatus +
                         " code=" + result.ErrorCode +
                         " error=" + result.Error, this);
    }

    private bool ReportFailure<T>(ApiResult<T> result)
    {
        // Checked in order: a cancellation is only logged; a rate limit raises OnRateLimited; an
        // auth error reports code 0 and shows the unavailable panel; anything else reports the
        // parsed id or 0, and network or timeout errors also show the unavailable panel. Every
        // path returns true.
        if (result.ErrorKind == ApiErrorKind.Cancelled)
        {
            Log("Request cancelled");
            return true;
        }
        if (StickerErrorParser.IsRateLimited(result))
        {
            OnRateLimited?.Invoke();
            return true;
        }
        if (result.ErrorKind == ApiErrorKind.Auth)
        {
            OnError?.Invoke(0, StickerErrorParser.ToFa(result));
            SetUnavailableVisible(true);
            return true;
        }
        int? errorId = StickerErrorParser.GetErrorId(result);
        OnError?.Invoke(errorId ?? 0, StickerErrorParser.ToFa(result));
        if (result.ErrorKind == ApiErrorKind.Network || result.ErrorKind == ApiErrorKind.Timeout)
            SetUnavailableVisible(true);
        return true;
    }

    private async Task RefreshMainUnitsAsync()
    {
        // Does nothing without the manager, its API or its user data; a failure is only logged, so
        // the purchase still counts as done.
        if (selvoroManager == null || selvoroManager.selvoroApi == null || selvoroManager.userData == null) return;
        try
        {
            List<UserMainUnit> units = await selvoroManager.selvoroApi.GetUserMainUnits();
            if (units != null) selvoroManager.userData.userMainUnit = units;
        }
        catch (Exception e)
        {
            SelvoroLog.Warning("[Sticker] Wallet refresh after purchase failed: " + e.Message);
        }
    }

    private void SetLoading(bool visible)
    {
        if (loadingPanel != null) loadingPanel.SetActive(visible);
    }

    private void SetEmptyVisible(bool visible)
    {
        if (emptyPanel != null) emptyPanel.SetActive(visible);
    }

    private void SetUnavailableVisible(bool visible)
    {
        if (unavailablePanel != null) unavailablePanel.SetActive(visible);
    }

    private void CancelLoad()
    {
        if (_loadCts == null) return;
        // Cancels, disposes and clears the source, so a later call is a no-op until LoadAsync
        // creates a new one.
        _loadCts.Cancel();
        _loadCts.Dispose();
        _loadCts = null;
    }
}
