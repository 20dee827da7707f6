/*
 * Fills coin-shop card slots from the active store's catalog rows and runs a purchase when a
 * slot's buy button is tapped. Start begins store initialization early. Each OnEnable rebinds
 * every slot, hides the surplus ones, starts a pending-purchase recovery pass and schedules the
 * shop tutorial. Each slot keeps its own row and id, so a tap resolves its item from the slot
 * itself. One purchaseRunning flag, shared by all slots, lets only one purchase run at a time, and
 * a finally block clears it on every exit.
 */
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using PelteRex.Domain.StoreCore;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Coin shop: binds <see cref="ShopCatalogFilter"/>-filtered coin rows to the UI slots and adds one listener per slot.
/// Purchase does <b>not</b> use <c>DataManager.SelectedShopItem</c>.
/// Resolution: the slot's bound row, falling back to its <c>mainUnitShopItemId</c>.
/// </summary>
public class ShopPanel : MonoBehaviour
{
    /// <summary>Banner/CTA is a separate object; <see cref="itemGameObject"/> must be the item card root.</summary>
    [System.Serializable]
    public class ShopItemElement
    {
        public GameObject itemGameObject;
        public Image itemImage;
        public Text itemAmount;
        public Text itemPrice;
        public Button buyButton;
        public GameObject descriptionButton;
        public GameObject discountGameObject;
        public GameObject discountText;
        public GameObject lockPanel;

        /// <summary>
        /// Id of the bound row, written together with boundShopItem in OnEnable; both are passed to
        /// ResolveBoundOrFallback when the slot is tapped.
        /// </summary>
        public int mainUnitShopItemId;
        /// <summary>Row object bound in OnEnable (reference only).</summary>
        public MainUnitShopItem boundShopItem;
    }

    public ShopItemElement[] shopItemElement;

    private StoreManager storeManager;
    /// <summary>
    /// Shared guard for every slot's buy button. It is true from the moment a tap passes the check
    /// until buyButtonClick's finally runs, so a second tap on any slot in that time is logged and
    /// dropped.
    /// </summary>
    private bool purchaseRunning;

    private void Start()
    {
        storeManager = StoreManager.Instance;
        // Early init so the store is ready before the user taps Buy.
        _ = storeManager.InitializeAsync();
    }

    void OnEnable()
    {
        // Keeps only rows with IdMainUnit 1 and sorts them by Order, with a null Order mapped to
        // int.MaxValue so it sorts last; Id breaks ties. For Orders 2, null and 1, the slot order
        // is 1, 2, null.
        var items = ShopCatalogFilter.ForActiveStore(SelvoroManager.Instance.userData.mainUnitShopItem)
            .Where(x => x.IdMainUnit == 1)
            .OrderBy(x => x.Order ?? int.MaxValue)
            .ThenBy(x => x.Id)
            .ToList();

        // Rows past the slot count, which are the ones sorted last, are not bound, because the
        // loop below walks only the slots.
        if (items.Count > shopItemElement.Length)
        {
            SelvoroLog.Warning(
                $"ShopPanel: {items.Count} coin items but only {shopItemElement.Length} UI slots; " +
                $"dropping {items.Count - shopItemElement.Length} (highest Order). " +
                "Segment/personalized offers with low Order still bind; add slots or use SimpleShopManager.");
        }

        for (var i = 0; i < shopItemElement.Length; i++)
        {
            var element = shopItemElement[i];
            if (element?.itemGameObject == null)
                continue;

            // Slots past the last row are hidden. The warning fires once, on the first empty slot,
            // where i equals the row count.
            if (i >= items.Count)
            {
                element.itemGameObject.SetActive(false);
                if (i == items.Count)
                    SelvoroLog.Warning(
                        $"ShopPanel: not enough coin items ({items.Count}) for UI slots ({shopItemElement.Length}).");
                continue;
            }

            element.itemGameObject.SetActive(true);
            element.itemAmount.text = $"{items[i].Amount} Coin";
            element.itemPrice.text = $" {items[i].CurrencyPrice}T";
            element.discountGameObject.SetActive(false);
            element.lockPanel.SetActive(false);
            element.mainUnitShopItemId = items[i].Id;
            element.boundShopItem = items[i];

            // Clearing first matters because OnEnable runs each time the panel is shown; without
            // it, every reopen would stack another listener and one tap would start several
            // purchases. The lambda captures the per-iteration element, so each button buys its
            // own slot.
            element.buyButton.onClick.RemoveAllListeners();
            element.buyButton.onClick.AddListener(() => buyButtonClick(element));
        }

        // Deliver purchases a previous session crashed before granting.
        if (StoreManager.Instance != null
            && StoreManager.Instance.StoreKind != StoreKind.None)
        {
            // The returned task is not awaited, so the pass runs alongside the rest of the setup.
            _ = ShopPendingPurchaseRecovery.RunAsync(null, "catalog-load");
        }

        // Started on every enable. Unity stops the coroutine if the panel is disabled during the
        // one-second wait, and the tutorial is then not started.
        StartCoroutine(startTutorialWithDelay());
    }

    private IEnumerator startTutorialWithDelay()
    {
        yield return new WaitForSeconds(1f);
        TutorialManager.Instance.StartTutorial("shop");
    }

    /// <summary>
    /// Resolves the shop row for this slot (not <c>SelectedShopItem</c>),
    /// initializes the store and runs the purchase and grant via <see cref="ShopPurchaseGrant"/>.
    /// </summary>
    private async Task buyButtonClick(ShopItemElement element)
    {
        // Logged before the busy check, so an ignored tap still leaves a TAP line showing
        // purchaseRunning=true.
        SelvoroLog.Log(
            "[Store][ShopBuy] TAP ShopPanel " +
            $"boundId={element?.boundShopItem?.Id} name='{element?.boundShopItem?.Name}' " +
            $"boundProductId='{element?.boundShopItem?.ProductId}' " +
            $"boundPlatformId={element?.boundShopItem?.MarketPlatformId} " +
            $"amount={element?.boundShopItem?.Amount} price={element?.boundShopItem?.CurrencyPrice} " +
            $"mainUnitShopItemId={element?.mainUnitShopItemId} " +
            $"purchaseRunning={purchaseRunning}");

        if (purchaseRunning)
        {
            SelvoroLog.Warning("[Store][ShopBuy] ignored: purchase already running on ShopPanel");
            return;
        }
        purchaseRunning = true;
        try
        {
        // A null element passes id 0 as the fallback.
        var item = ShopCatalogFilter.ResolveBoundOrFallback(
            element?.boundShopItem, element?.mainUnitShopItemId ?? 0);
        // Refills the field if Start has not set it yet.
        storeManager ??= StoreManager.Instance;
        var marketPlatformId = ShopMarketPlatform.TryResolveId(null);
        SelvoroLog.Log(
            "[Store][ShopBuy] RESOLVED ShopPanel " +
            $"shopItemId={item?.Id} name='{item?.Name}' " +
            $"catalogProductId='{item?.ProductId}' " +
            $"marketPlatformId={marketPlatformId} " +
            $"store={storeManager.StoreKind} " +
            "→ Market V2: init → pay(init.productId) → verify(transactionId)");
        // An unresolved item stops the purchase before any store call; the finally still clears
        // purchaseRunning.
        if (item == null)
        {
            SelvoroLog.Warning("[Store][ShopBuy] ABORT: shop item unresolved");
            SelvoroLog.Warning("Shop item unresolved.");
            PopupManager.Instance.ShowNotification("", "شناسه محصول فروشگاه نامعتبر است !", 4f);
            return;
        }

        var pkMsg =
            $"Shop buy tap: itemId={item.Id}, store={storeManager.StoreKind}";
        PelteRex.Domain.StoreCore.StoreLog.Info(pkMsg);

        // Init is awaited here even though Start already began it. A failed result stops the
        // purchase with a notification.
        var init = await storeManager.InitializeAsync();
        if (!init.Success)
        {
            SelvoroLog.Warning($"Store init failed: {init.Error}");
            PopupManager.Instance.ShowNotification("", "فروشگاه در دسترس نیست !", 4f);
            return;
        }

        // Pass the slot's world position so the post-purchase
        // celebration burst radiates out of the item the player bought.
        Vector3? fireworksAt = element == null ? null : element.itemGameObject.transform.position;
        var result = await ShopPurchaseGrant.PurchaseAndGrantAsync(
            item,
            fireworksAt,
            animateBalance: true);
        // Failures are handled in order. A cancellation only shows a notification. AlreadyOwned
        // runs recovery and reports whether anything was recovered. Any other error also runs
        // recovery but shows a notification only when at least one purchase was recovered.
        if (result == null || !result.Success)
        {
            SelvoroLog.Warning($"Purchase failed: {result?.Error}");
            if (result?.Error != null && result.Error.IsCancelled)
            {
                PopupManager.Instance.ShowNotification("", "خرید لغو شد.", 4f);
                return;
            }

            if (result?.Error != null
                && result.Error.Code == StoreErrorCode.AlreadyOwned)
            {
                // The store still holds an unconsumed purchase for this product.
                // Run the recovery pass (grant + consume) so the
                // balance updates and the tap can be retried.
                SelvoroLog.Warning(
                    $"[Shop] already-owned on itemId={item.Id}; " +
                    "running pending recovery to grant+consume the stuck purchase.");
                // The recovered count chooses between two notifications: one for a recovered
                // purchase and one for none.
                var recovered = await ShopPendingPurchaseRecovery.RunAsync(
                    null, "catalog-load");
                if (recovered > 0)
                {
                    PopupManager.Instance.ShowNotification(
                        "", "خرید قبلی اعمال شد؛ دوباره تلاش کنید.", 4f);
                }
                else
                {
                    PopupManager.Instance.ShowNotification(
                        "", "خرید قبلی آزاد نشد؛ چند لحظه بعد دوباره تلاش کنید.", 4f);
                }
                return;
            }

            // Recovery may grant a purchase that the primary flow did
            // not yet know about.
            var recovered2 = await ShopPendingPurchaseRecovery.RunAsync(
                null, "catalog-load");
            if (recovered2 > 0)
            {
                PopupManager.Instance.ShowNotification("", "خرید قبلی اعمال شد.", 4f);
            }
            return;
        }

        // Reached only on success. The log records the SKU and whether a purchase token came back,
        // without printing the token.
        SelvoroLog.Info(
            "Purchase completed! sku=" + result.Data?.Sku + " " +
            $"hasToken={!string.IsNullOrEmpty(result.Data?.PurchaseToken)}");
        }
        finally
        {
            // Runs on every exit, including the early returns and any exception, so the flag is
            // released after each attempt.
            purchaseRunning = false;
        }
    }
}
