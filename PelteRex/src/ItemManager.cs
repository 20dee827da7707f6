/*
 * Drives one shop row in the UI: setData fills the amount, price, icon, discount ribbon and lock
 * panel from a MainUnitShopItem and wires the buy button, and buyButtonClick runs the purchase for
 * that row. The tap path resolves the bound row through ShopCatalogFilter.ResolveBoundOrFallback
 * and awaits StoreManager initialization. It then hands the row to
 * ShopPurchaseGrant.PurchaseAndGrantAsync and turns the outcome into a notification, running
 * ShopPendingPurchaseRecovery on several failure paths. boundShopItem and mainUnitShopItemId, both
 * set by setData, are the state the tap handler reads at tap time, and purchaseRunning keeps taps
 * on the same row from overlapping.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RTLTMPro;
using PelteRex.Domain.StoreCore;
using System;
using UnityEngine.Localization.Settings;
using TMPro;
using System.Threading.Tasks;

public class ItemManager : MonoBehaviour
{
    public GameObject itemGameObject;
    public Image       itemImage;
    public RTLTextMeshPro       itemAmount;
    public RTLTextMeshPro       itemPrice;
    public Button      buyButton;
    public GameObject  descriptionButton;
    public GameObject  discountGameObject;
    public GameObject  discountText;
    public GameObject lockPanel;
    /// <summary>
    /// Copy of the bound row's Id, set near the end of setData; it is the fallback lookup key when
    /// the bound row has no ProductId.
    /// </summary>
    public int mainUnitShopItemId;
    /// <summary>Catalog row bound via setData.</summary>
    public MainUnitShopItem BoundShopItem => boundShopItem;

    /// <summary>
    /// Null until setData runs; the button listener reads this field when tapped rather than
    /// capturing a row, so a rebind before a tap changes what is bought.
    /// </summary>
    private MainUnitShopItem boundShopItem;
    private StoreManager storeManager;
    /// <summary>Guards a second native sheet if Unity fires <see cref="Button.onClick"/> again before the first completes.</summary>
    private bool purchaseRunning;

    [Header("Special offer amount")]
    [Tooltip("Color for the \"+ bonus\" segment in پیشنهاد ویژه amount text (e.g. 25000 + 2500).")]
    [SerializeField] private Color specialOfferBonusColor = new Color(1f, 0.84f, 0f, 1f);

    void Start()
    {
        // Starts store initialization early without awaiting it; buyButtonClick awaits
        // InitializeAsync again before buying.
        storeManager = StoreManager.Instance;
        storeManager.InitializeAsync();
    }

    public void setData(MainUnitShopItem shopItem)
    {
        boundShopItem = shopItem;
        StoreLog.Info(
            $"Shop row bound: id={shopItem?.Id}, name='{shopItem?.Name}', " +
            $"productId='{shopItem?.ProductId}', marketPlatformId={shopItem?.MarketPlatformId}");

        // itemAmount is optional on the prefab, while itemPrice, itemImage and buyButton are used
        // without null checks.
        if (itemAmount != null)
        {
            ApplyAmountLabel(shopItem);
        }
        // The price text is the formatted CurrencyPrice followed by a currency word and a trailing
        // space.
        itemPrice.text = Helper.FormatNumber(shopItem.CurrencyPrice) + " تومان ";
        
        SelvoroLog.Log(shopItem.ProductId);
        
        // The icon is looked up by ProductId under a Resources folder; when no sprite exists, the
        // prefab's current sprite stays.
        if (Resources.Load<Sprite>("ShopIcons/" + shopItem.ProductId) is { } icon)
        {
            itemImage.sprite = icon;
        }
        //settings description of item 

        if (descriptionButton != null)
        {
            // The description button is always hidden here, and nothing in this class turns it
            // back on.
            descriptionButton.SetActive(false);
        }

        // One flag drives both the ribbon object and the discount label, so the two show or hide
        // together.
        bool showDiscountRibbon = ShouldShowDiscountRibbon(shopItem);
        if (discountGameObject != null)
        {
            discountGameObject.SetActive(showDiscountRibbon);
        }
        ApplyDiscountText(shopItem, showDiscountRibbon);
        if (lockPanel != null)
        {
            // Every freshly bound row is shown unlocked.
            lockPanel.SetActive(false);
        }

        mainUnitShopItemId = shopItem.Id;

        // Listeners are cleared first so that a row bound more than once starts only one purchase
        // per tap.
        buyButton.onClick.RemoveAllListeners();
        buyButton.onClick.AddListener(() => buyButtonClick());
    }

    /// <summary>
    /// پیشنهاد ویژه (Order &lt;= 0): bold amount with gold "+ bonus".
    /// </summary>
    private void ApplyAmountLabel(MainUnitShopItem shopItem)
    {
        string fullAmount = shopItem?.Name ?? string.Empty;
        bool isSpecialOffer = ShopCatalogFilter.IsSpecialOffer(shopItem);
        // The first '+' splits the Name, e.g. "25000 + 2500" gives baseAmount "25000" and
        // bonusPart "+ 2500".
        int plusIndex = fullAmount.IndexOf('+');
        bool showBonusColor = isSpecialOffer && plusIndex >= 0;

        itemAmount.richText = true;

        // Regular rows, and special offers whose Name has no '+', get the plain Name with no color
        // markup.
        if (!showBonusColor)
        {
            itemAmount.text = fullAmount;
            return;
        }

        string baseAmount = fullAmount.Substring(0, plusIndex).TrimEnd();
        string bonusPart = fullAmount.Substring(plusIndex).Trim();
        if (bonusPart.Length == 0)
        {
            itemAmount.text = fullAmount;
            return;
        }

        // The space is added only when there is a base segment, so a Name starting with '+' gets
        // no leading space.
        string space = baseAmount.Length > 0 ? " " : string.Empty;
        string bonusColorHex = ColorUtility.ToHtmlStringRGB(specialOfferBonusColor);

        // Amount segments stay LTR inside RTL labels (avoid "+ 25000" visual swap).
        const char lrmForceLtr = '\u202A';
        const char popdf = '\u202C';
        // U+202A opens a left-to-right embedding and U+202C closes it; with RTL handling off on
        // this label, the amount and its color tag read left to right as written.
        itemAmount.ForceFix = false;
        itemAmount.PreserveNumbers = true;
        itemAmount.isRightToLeftText = false;
        itemAmount.text =
            $"{lrmForceLtr}{baseAmount}{space}<color=#{bonusColorHex}>{bonusPart}</color>{popdf}";
    }

    /// <summary>
    /// Special offers always get the ribbon regardless of dates. Other rows need a positive
    /// Discount or a DiscountLabelImage, and the date window must also be open; e.g. Discount 20
    /// with an end date already past gives false.
    /// </summary>
    private static bool ShouldShowDiscountRibbon(MainUnitShopItem shopItem)
    {
        if (shopItem == null) return false;
        if (ShopCatalogFilter.IsSpecialOffer(shopItem)) return true;

        if (shopItem.Discount.HasValue && shopItem.Discount.Value > 0)
        {
            return IsDiscountWindowOpen(shopItem);
        }

        return !string.IsNullOrEmpty(shopItem.DiscountLabelImage) && IsDiscountWindowOpen(shopItem);
    }

    /// <summary>
    /// Both bounds are optional and inclusive: a missing start or end leaves that side open, and a
    /// time equal to a bound still counts as open. ToUniversalTime treats an Unspecified date kind
    /// as local time.
    /// </summary>
    private static bool IsDiscountWindowOpen(MainUnitShopItem shopItem)
    {
        DateTime utcNow = DateTime.UtcNow;
        if (shopItem.DiscountStartDateTime.HasValue &&
            utcNow < shopItem.DiscountStartDateTime.Value.ToUniversalTime())
        {
            return false;
        }

        if (shopItem.DiscountEndDateTime.HasValue &&
            utcNow > shopItem.DiscountEndDateTime.Value.ToUniversalTime())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// discountText follows the ribbon flag. Its label comes from the object itself or, failing
    /// that, from any child, including inactive ones.
    /// </summary>
    private void ApplyDiscountText(MainUnitShopItem shopItem, bool showRibbon)
    {
        if (discountText == null) return;

        discountText.SetActive(showRibbon);
        if (!showRibbon) return;

        RTLTextMeshPro label = discountText.GetComponent<RTLTextMeshPro>()
                               ?? discountText.GetComponentInChildren<RTLTextMeshPro>(true);
        if (label == null) return;

        // With only a label image or a special offer without Discount, the text is cleared.
        if (shopItem.Discount.HasValue && shopItem.Discount.Value > 0)
        {
            // E.g. Discount 15 shows "15%".
            label.text = shopItem.Discount.Value + "%";
        }
        else
        {
            label.text = string.Empty;
        }
    }

    // خرید  
    private async Task buyButtonClick()
    {
        SelvoroLog.Log(
            "[Store][ShopBuy] TAP ItemManager " +
            $"boundId={boundShopItem?.Id} name='{boundShopItem?.Name}' " +
            $"boundProductId='{boundShopItem?.ProductId}' " +
            $"boundPlatformId={boundShopItem?.MarketPlatformId} " +
            $"amount={boundShopItem?.Amount} price={boundShopItem?.CurrencyPrice} " +
            $"mainUnitShopItemId={mainUnitShopItemId} " +
            $"purchaseRunning={purchaseRunning}");

        if (purchaseRunning)
        {
            SelvoroLog.Warning("[Store][ShopBuy] ignored: purchase already running on this row");
            return;
        }

        purchaseRunning = true;
        // This trace id goes to the purchase-and-grant call and to the recovery run on the
        // error-code branch.
        string purchaseTraceId = Guid.NewGuid().ToString("N");
        SelvoroLog.Log(
            $"[ShopDiag] tsUtc={DateTime.UtcNow:O} source=tap stage=begin " +
            $"itemId={boundShopItem?.Id} store={storeManager?.StoreKind}");
        try
        {
            MainUnitShopItem shopItem =
                ShopCatalogFilter.ResolveBoundOrFallback(boundShopItem, mainUnitShopItemId);
            // Covers a tap that arrives before Start has assigned storeManager.
            if (ReferenceEquals(storeManager, null))
            {
                storeManager = StoreManager.Instance;
            }

            // The resolved platform id is only logged here; the purchase call does not receive it.
            int? resolvedPlatformId = ShopMarketPlatform.TryResolveId();
            SelvoroLog.Log(
                "[Store][ShopBuy] RESOLVED ItemManager " +
                $"shopItemId={shopItem?.Id} name='{shopItem?.Name}' " +
                $"catalogProductId='{shopItem?.ProductId}' " +
                $"marketPlatformId={resolvedPlatformId} " +
                $"store={storeManager.StoreKind} " +
                "→ Market V2: init → pay(init.productId) → verify(transactionId)");

            // Null only when the bound row had no ProductId, no catalog lookup matched, and the
            // bound row had no positive Id.
            if (shopItem == null)
            {
                SelvoroLog.Warning("[Store][ShopBuy] ABORT: shop item unresolved");
                PopupManager.Instance.ShowNotification("", "شناسه محصول فروشگاه نامعتبر است !", 4f);
                return;
            }

            StoreLog.Info($"Shop buy tap: itemId={shopItem.Id}, store={storeManager.StoreKind}");
            // A failed initialization stops before the purchase call is made.
            var initResult = await storeManager.InitializeAsync();
            if (!initResult.Success)
            {
                PopupManager.Instance.ShowNotification("", "فروشگاه در دسترس نیست !", 4f);
                return;
            }

            StoreOperationResult<PurchaseResult> completion =
                await ShopPurchaseGrant.PurchaseAndGrantAsync(shopItem, transform.position, true, purchaseTraceId);
            SelvoroLog.Log(
                $"[ShopDiag] tsUtc={DateTime.UtcNow:O} source=tap stage=grant-consume-result " +
                $"itemId={shopItem.Id} success={completion?.Success} errorCode={completion?.Error?.Code} " +
                $"error='{completion?.Error?.Message}' (success means grant and consume completed)");
            // A null completion is handled as a failure.
            if (completion == null || !completion.Success)
            {
                StoreLog.Warning(
                    $"Shop buy failed: itemId={shopItem.Id}, " +
                    $"code={completion?.Error?.Code}, message={completion?.Error?.Message}");

                // A cancellation shows its own notice and skips recovery.
                if (completion?.Error != null && completion.Error.IsCancelled)
                {
                    PopupManager.Instance.ShowNotification("", "خرید لغو شد.", 4f);
                    return;
                }

                // For these three codes, recovery runs under this tap's trace id. If it applies at
                // least one earlier purchase, the user is asked to retry; otherwise GrantFailed
                // gets one message and the other two codes share another.
                if (completion?.Error != null &&
                    (completion.Error.Code == StoreErrorCode.GrantFailed ||
                     completion.Error.Code == StoreErrorCode.AlreadyOwned ||
                     completion.Error.Code == StoreErrorCode.RecoveryFailed))
                {
                    SelvoroLog.Warning(
                        $"[ShopDiag] tsUtc={DateTime.UtcNow:O} source=pending-recovery reason=buy-error-{completion.Error.Code} itemId={shopItem.Id} " +
                        $"code={completion.Error.Code}; running pending recovery.");
                    int recovered =
                        await ShopPendingPurchaseRecovery.RunAsync(
                            purchaseTraceId,
                            $"buy-error-{completion.Error.Code}");
                    if (recovered > 0)
                    {
                        PopupManager.Instance.ShowNotification(
                            "",
                            "خرید قبلی اعمال شد؛ دوباره تلاش کنید.",
                            4f);
                        return;
                    }

                    if (completion.Error.Code == StoreErrorCode.GrantFailed)
                    {
                        PopupManager.Instance.ShowNotification("", "مشکل در خرید سکه !", 4f);
                        return;
                    }

                    PopupManager.Instance.ShowNotification(
                        "",
                        "خرید قبلی آزاد نشد؛ چند لحظه بعد دوباره تلاش کنید.",
                        4f);
                    return;
                }

                // Any other failure runs recovery with no trace id. The failure notice appears
                // only when nothing was recovered, and a positive count shows no message here.
                int pendingRecovered =
                    await ShopPendingPurchaseRecovery.RunAsync(null, "catalog-load");
                if (pendingRecovered <= 0)
                {
                    PopupManager.Instance.ShowNotification("", "خرید انجام نشد !", 4f);
                }
                return;
            }

            // The success path only logs the SKU and whether a token came back; this method shows
            // no notification for it.
            if (completion.Data != null)
            {
                StoreLog.Info(
                    $"Shop buy ok: sku={completion.Data.Sku}, " +
                    $"hasToken={!string.IsNullOrEmpty(completion.Data.PurchaseToken)}");
            }
        }
        finally
        {
            SelvoroLog.Log(
                $"[ShopDiag] tsUtc={DateTime.UtcNow:O} source=tap stage=end " +
                $"itemId={boundShopItem?.Id}");
            purchaseRunning = false;
        }
    }

}
