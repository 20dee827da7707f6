/*
 * Fetches the player's inbox once per game launch and shows the items in categories 0, 10 and 11
 * as popup banners, oldest first. CheckAndShowPendingBanners runs the flow in order: it waits,
 * fetches the list, deletes the per-id shown keys in PlayerPrefs, filters and sorts, then passes
 * each item in turn to ShowBanner. ShowBanner fetches the item's detail and loads an image from
 * one of its blocks. For category 11 it swaps in special-offer copy from the shop catalog, then
 * hands a banner request to PopupManager. A click on any banner stops the remaining queue and
 * routes by category to the shop tab or the lottery controller. A static flag limits the run to
 * one per launch, and an instance flag blocks overlapping calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selvoro.Model.Inbox;
using UnityEngine;

/// <summary>
/// Auto-shows inbox banner items (categories 0, 10 and 11) once per game launch.
/// Every item in those categories is eligible — not just ones whose link matches a known game id.
/// </summary>
public class InboxBannerAutoShower : MonoBehaviour
{
    /// <summary>
    /// These are values of InboxItemDto.category. IsAutoBannerCategory accepts exactly these three,
    /// and ShowBanner and HandleBannerClick give 10 and 11 their own handling.
    /// </summary>
    private const int BannerCategory = 10;
    private const int ShopBannerCategory = 11;
    /// <summary>0 = generic inbox story sent by the CMS ("/INBOX/Send with Json").</summary>
    private const int GeneralCategory = 0;

    /// <summary>
    /// Legacy PlayerPrefs prefix. Earlier behaviour recorded every shown banner id and
    /// only showed it once per device. Banners should appear again on every cold start,
    /// so we now delete any lingering prefs for the ids in the current inbox response.
    /// </summary>
    private const string LegacyShownPrefsPrefix = "InboxBanner_Shown_";

    /// <summary>
    /// When this is unassigned, a click on a category-10 banner only stops the remaining queue.
    /// </summary>
    [SerializeField]
    private LotteryEventController lotteryEventController;
    /// <summary>
    /// Seconds waited after each banner that was not clicked; zero or less skips the wait.
    /// </summary>
    [SerializeField]
    private float delayBetweenBanners = 0.3f;
    /// <summary>
    /// Seconds waited before the inbox fetch; zero or less fetches at once.
    /// </summary>
    [SerializeField]
    private float delayBeforeFirstBanner = 1.5f;
    public InboxRedDotManager dotManager;
    /// <summary>
    /// GetInboxApi caches this on the first successful resolve and reuses it on every later call.
    /// </summary>
    private InboxApi _inboxApi;
    /// <summary>
    /// Blocks a second CheckAndShowPendingBanners on this instance while the first is still
    /// awaiting; the finally block clears it.
    /// </summary>
    private bool _isChecking;

    /// <summary>
    /// Whether the inbox banner auto-show already ran this process launch.
    /// Any next cold start runs again. This guard prevents duplicate runs within one launch.
    /// </summary>
    private static bool AutoShowDoneThisLaunch;

    /// <summary>Lazily resolve InboxApi once SelvoroManager is ready (not at Start() time).</summary>
    private InboxApi GetInboxApi()
    {
        if (_inboxApi != null)
            return _inboxApi;

        // Returns null without caching anything, so a later call can resolve the API once the
        // manager exists.
        if (SelvoroManager.instance == null)
            return null;

        _inboxApi = new InboxApi(SelvoroManager.instance);
        return _inboxApi;
    }

    /// <summary>
    /// Unity runs this at load before the first scene, so the static flag starts false in each new
    /// play session even if static fields kept their values.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetLaunchFlags()
    {
        AutoShowDoneThisLaunch = false;
    }

    public async Task CheckAndShowPendingBanners()
    {
        // The flag is static, so it also holds across scene reloads and across other instances of
        // this component.
        if (AutoShowDoneThisLaunch)
        {
            SelvoroLog.Log($"[InboxBannerAutoShower] skip: already ran this launch");
            return;
        }

        if (_isChecking)
            return;

        _isChecking = true;
        try
        {
            var api = GetInboxApi();
            if (api == null)
            {
                SelvoroLog.Log("[InboxBannerAutoShower] InboxApi unavailable (SelvoroManager missing)");
                return;
            }

            SelvoroLog.Log($"[InboxBannerAutoShower] CheckAndShow start (delay={delayBeforeFirstBanner}s)");

            if (delayBeforeFirstBanner > 0f)
                await Task.Delay(TimeSpan.FromSeconds(delayBeforeFirstBanner));

            List<InboxItemDto> items;
            // A failed fetch returns before the launch flag is set, so a later call in the same
            // launch can try again.
            try
            {
                items = await api.GetInboxItems();
            }
            catch (Exception e)
            {
                SelvoroLog.Error($"[InboxBannerAutoShower] Fetch failed: {e.Message}");
                return;
            }

            // Set as soon as the fetch returns, even when the list is null, so no later call in
            // this launch runs again.
            AutoShowDoneThisLaunch = true;

            // Previous build recorded every shown banner id and then never showed it again,
            // so the newest category-10 item could be skipped after one impression.
            // Clear those prefs on every launch.
            ClearLegacyShownPrefs(items);

            if (items == null)
            {
                SelvoroLog.Log($"[InboxBannerAutoShower] inbox list null");
                return;
            }

            foreach (var item in items)
            {
                SelvoroLog.Log($"[InboxBannerAutoShower] inbox row id={item.id} cat={item.category} " +
                                    $"read={item.isRead} title='{item.title}'");
            }

            // Category 10 = banner artwork.
            // Category 11 = shop / special-offer banner.
            // Category 0  = general inbox banner ("/INBOX/Send with Json" in CMS).
            var pending = items
                .Where(x => IsAutoBannerCategory(x.category))
                .OrderBy(x => x.createdAt)
                .ToList();

            // pending holds only the auto categories, sorted by createdAt ascending so the oldest
            // item is shown first; other categories were only logged above.
            SelvoroLog.Log($"[InboxBannerAutoShower] pending banners={pending.Count} " +
                                $"(auto cats: 0/10/11; once per launch, then again next cold start)");

            if (pending.Count == 0)
                return;

            // Checked once before the loop; ShowBanner checks again because the manager can be
            // gone after its awaits.
            if (PopupManager.Instance == null)
            {
                SelvoroLog.Error("[InboxBannerAutoShower] PopupManager.Instance is null; cannot show banner");
                return;
            }

            // Each banner's click callback captures this flag. After a click sets it, no further
            // banner is shown and the wait is skipped. Example: with three pending items, a click
            // on the first while the second is loading still lets the second show, then the loop
            // stops before the third.
            bool bannerClicked = false;
            foreach (var item in pending)
            {
                if (bannerClicked)
                    break;

                // ShowBanner catches its own exceptions, so one failing item does not end the
                // loop.
                await ShowBanner(item, onClicked: () => { bannerClicked = true; });
                if (!bannerClicked && delayBetweenBanners > 0f)
                    await Task.Delay(TimeSpan.FromSeconds(delayBetweenBanners));
            }
        }
        finally
        {
            _isChecking = false;
        }
    }

    /// <summary>
    /// Deletes the LegacyShownPrefsPrefix + id key for each auto-category item in this response and
    /// skips null entries; keys for ids absent from the list remain. PlayerPrefs.Save runs only
    /// when at least one key was deleted, so a launch with nothing to clear writes nothing.
    /// </summary>
    private static void ClearLegacyShownPrefs(List<InboxItemDto> items)
    {
        if (items == null)
            return;

        bool changed = false;
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (item == null || !IsAutoBannerCategory(item.category))
                continue;

            string key = LegacyShownPrefsPrefix + item.id;
            if (PlayerPrefs.HasKey(key))
            {
                PlayerPrefs.DeleteKey(key);
                changed = true;
                SelvoroLog.Log($"[InboxBannerAutoShower] cleared legacy prefs key {key}");
            }
        }

        if (changed)
            PlayerPrefs.Save();
    }

    private static bool IsAutoBannerCategory(int category)
    {
        return category == BannerCategory
            || category == ShopBannerCategory
            || category == GeneralCategory;
    }

    /// <summary>
    /// The image and link come from the fetched detail, while title, description and category come
    /// from the list item passed in.
    /// </summary>
    private async Task ShowBanner(InboxItemDto itemDto, Action onClicked)
    {
        var api = GetInboxApi();
        if (api == null)
            return;

        try
        {
            InboxItemDto detail = await api.GetInboxItemDetail(itemDto.id);

            Sprite bannerImage = null;
            string link = null;

            // Example: with blocks whose values are 'Welcome' and 'img/a.png', the second is
            // picked because it contains '/'. If no value ends in an image extension or contains
            // '/', the first block is used and its value still goes to LoadSprite.
            if (detail?.listItem != null && detail.listItem.Count > 0)
            {
                // Pick the first image-like block; fall back to the first block.
                var contentItem = detail.listItem.FirstOrDefault(x =>
                    !string.IsNullOrEmpty(x.value) &&
                        (x.value.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
                         x.value.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                         x.value.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                         x.value.EndsWith(".webp", StringComparison.OrdinalIgnoreCase) ||
                         x.value.Contains("/"))) ?? detail.listItem[0];

                SelvoroLog.Log($"[InboxBannerAutoShower] detail id={itemDto.id} blocks={detail.listItem.Count} " +
                                    $"picked type={contentItem.type} value='{contentItem.value}' link='{contentItem.link}'");

                bannerImage = await LoadSprite(contentItem.value);
                // The link comes from the chosen block only, and it later decides both the special
                // offer and the click target.
                link = contentItem.link;
            }
            else
            {
                SelvoroLog.Log($"[InboxBannerAutoShower] detail id={itemDto.id} has no listItem blocks");
            }

            // Even without an image we show a banner when the CMS gave us title +
            // description.
            bool hasImage = bannerImage != null;
            // A banner is shown when it has an image or a non-empty title or description; with
            // neither, the item is skipped and logged.
            bool hasTextBody = !string.IsNullOrEmpty(itemDto.title) || !string.IsNullOrEmpty(itemDto.description);
            if (!hasImage && !hasTextBody)
            {
                SelvoroLog.Log($"[InboxBannerAutoShower] skip id={itemDto.id} cat={itemDto.category}: " +
                                    $"no image/title/description");
                return;
            }

            if (PopupManager.Instance == null)
            {
                SelvoroLog.Error("[InboxBannerAutoShower] PopupManager lost before ShowBanner");
                return;
            }

            string title = itemDto.title;
            string description = itemDto.description;

            // Only category 11 gets shop copy. When no offer is found, the list item's title and
            // description stay unchanged.
            if (itemDto.category == ShopBannerCategory)
                TryBuildSpecialOfferCopy(link, ref title, ref description);

            SelvoroLog.Log($"[InboxBannerAutoShower] show id={itemDto.id} cat={itemDto.category} " +
                                $"title='{title}' desc='{description}' hasImage={hasImage} link='{link}'");

            // bannerImage is null here when the item has only text.
            var request = BannerRequest.Create(bannerImage)
                .WithTitle(title)
                .WithDescription(description)
                .WithOnClick(() =>
                {
                    // onClicked runs before the category handler, so the queue in
                    // CheckAndShowPendingBanners is marked as stopped even if the handler throws.
                    onClicked?.Invoke();
                    HandleBannerClick(itemDto.category, link);
                })
                .Build();

            PopupManager.Instance.ShowBanner(request);
        }
        catch (Exception e)
        {
            // A failure in the detail fetch, the sprite load or the request building is logged and
            // swallowed, so the caller moves on to the next item.
            SelvoroLog.Error($"[InboxBannerAutoShower] ShowBanner failed for id={itemDto.id}: {e.Message}");
        }
    }

    /// <summary>
    /// Replace the CMS banner copy with shop text derived from the special-offer catalog row.
    /// The linked shopId is authoritative; name/price are not hard-coded.
    /// </summary>
    private static void TryBuildSpecialOfferCopy(string link, ref string title, ref string description)
    {
        // The title is replaced only when it is blank; the description is always replaced once an
        // offer is found.
        var offer = ResolveSpecialOfferForBanner(link);
        if (offer == null)
        {
            SelvoroLog.Log("[InboxBannerAutoShower] no special-offer shop row for banner copy");
            return;
        }

        if (string.IsNullOrWhiteSpace(title))
            title = "پیشنهاد ویژه";

        description = BuildSpecialOfferBannerDescription(offer);
        SelvoroLog.Log($"[InboxBannerAutoShower] special-offer copy from shop id={offer.Id} " +
                            $"name='{offer.Name}' price={offer.CurrencyPrice} → '{description}'");
    }

    private static MainUnitShopItem ResolveSpecialOfferForBanner(string link)
    {
        // Returns null when user data or the shop list is missing or empty, when the active filter
        // leaves nothing, or when no active row is a special offer.
        var rows = SelvoroManager.Instance?.userData?.mainUnitShopItem;
        if (rows == null || rows.Count == 0)
            return null;

        var active = ShopCatalogFilter.ForActiveStore(rows);
        if (active == null || active.Count == 0)
            return null;

        // Lookup order is the link parsed as an integer shop Id, then the link as a ProductId
        // ignoring case, then the first active special offer. Example: link '42' picks the special
        // offer with Id 42; failing that, a special offer whose ProductId is '42'; failing both,
        // the first special offer. An empty link goes straight to the first special offer.
        if (!string.IsNullOrEmpty(link))
        {
            if (int.TryParse(link, out var shopId))
            {
                var byId = active.FirstOrDefault(x => x != null && x.Id == shopId && ShopCatalogFilter.IsSpecialOffer(x));
                if (byId != null)
                    return byId;
            }

            var byProductId = active.FirstOrDefault(x =>
                x != null &&
                ShopCatalogFilter.IsSpecialOffer(x) &&
                string.Equals(x.ProductId, link, StringComparison.OrdinalIgnoreCase));
            if (byProductId != null)
                return byProductId;
        }

        return active.FirstOrDefault(ShopCatalogFilter.IsSpecialOffer);
    }

    private static string BuildSpecialOfferBannerDescription(MainUnitShopItem offer)
    {
        // A null CurrencyPrice is formatted as 0. The template with the bonus is used only when
        // the name yields a bonus token.
        ParseBaseAndBonusCoins(offer, out var baseCoins, out var bonusCoins);
        var price = Helper.FormatNumber(offer.CurrencyPrice ?? 0);

        if (!string.IsNullOrEmpty(bonusCoins))
            return $"شما {baseCoins} سکه به اضافه {bonusCoins} سکه دیگر را به قیمت {price} تومان می‌توانید از فروشگاه بخرید";

        return $"شما {baseCoins} سکه را به قیمت {price} تومان می‌توانید از فروشگاه بخرید";
    }

    /// <summary>
    /// Parse coin counts from the offer row: prefers shop Name
    /// ("۱۲۰۰۰" or "۶۰۰۰+۲۰۰۰"), then catalog Amount.
    /// </summary>
    private static void ParseBaseAndBonusCoins(MainUnitShopItem offer, out string baseCoins, out string bonusCoins)
    {
        bonusCoins = null;

        // Example: Name '6000+2000' gives a base of FormatCoinToken('6000') and a bonus of
        // FormatCoinToken('2000'); '6000+' leaves the bonus null; '12000' gives only a base. The
        // Amount fallback applies only when Name is null or blank, since any other trimmed name
        // formats to a non-empty token.
        string name = offer?.Name?.Trim() ?? string.Empty;
        if (name.Length > 0)
        {
            var plusIndex = name.IndexOf('+');
            if (plusIndex >= 0)
            {
                baseCoins = FormatCoinToken(name.Substring(0, plusIndex));
                bonusCoins = FormatCoinToken(name.Substring(plusIndex + 1));
                if (string.IsNullOrEmpty(bonusCoins))
                    bonusCoins = null;
                return;
            }

            baseCoins = FormatCoinToken(name);
            if (!string.IsNullOrEmpty(baseCoins))
                return;
        }

        baseCoins = Helper.FormatNumber(offer?.Amount ?? 0);
    }

    /// <summary>
    /// Blank input returns null. Commas are stripped and a value that parses as a long is formatted
    /// by Helper.FormatNumber. Other text, such as digits outside ASCII, comes back trimmed.
    /// </summary>
    private static string FormatCoinToken(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        // Keep the CMS Persian digits; only thousand-separate plain integers.
        if (long.TryParse(raw.Trim().Replace(",", string.Empty), out var amount))
            return Helper.FormatNumber(amount);

        return raw.Trim();
    }

    /// <summary>
    /// Category 11 opens the shop whatever the link is. Category 10 opens the lottery only for an
    /// integer link and an assigned controller. Other categories do nothing here beyond the queue
    /// stop.
    /// </summary>
    private void HandleBannerClick(int category, string link)
    {
        if (category == ShopBannerCategory)
        {
            OpenShopTab();
            return;
        }

        if (category == BannerCategory &&
            int.TryParse(link, out var gameId) &&
            lotteryEventController != null)
        {
            // The object is activated first, so InitializeByGameId runs on an active object.
            lotteryEventController.gameObject.SetActive(true);
            lotteryEventController.InitializeByGameId(gameId);
        }
    }

    private static void OpenShopTab()
    {
        // FindObjectsInactive.Include lets this find the menu even when its object is inactive.
        var mainMenu = UnityEngine.Object.FindFirstObjectByType<MainMenuPanel>(FindObjectsInactive.Include);
        if (mainMenu == null)
        {
            SelvoroLog.Warning("[InboxBannerAutoShower] MainMenuPanel not found; cannot open shop");
            return;
        }

        mainMenu.OpenShopTab();
    }

    private async Task<Sprite> LoadSprite(string imageUrl)
    {
        return await InboxImageCache.LoadSpriteAsync(imageUrl);
    }
}
