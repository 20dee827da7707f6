/*
 * Runs a store purchase for a shop item and credits it only after the game server confirms it. The
 * purchase path is: check the store kind and the market platform id, ask the server to open an
 * order ("init"), pay through StoreManager, then verify the token with the server before updating
 * the wallet and UI. Recovery of an already owned purchase joins the same path through
 * TryGrantAsync, which opens or reuses a server order and then verifies. Both paths end in
 * VerifyAfterStorePayAsync and then ApplySuccessUiAsync. EnsureFakePrefixes keeps fake-store ids
 * and tokens marked so that real stores can reject them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using PelteRex.Domain.StoreCore;

public static class ShopPurchaseGrant
{
    /// <summary>
    /// Returns a failed StoreOperationResult for each precondition or server check that fails.
    /// Otherwise it returns whatever StoreManager.PurchaseAndCompleteAsync reports, which includes
    /// the outcome of the verify callback.
    /// </summary>
    public static async Task<StoreOperationResult<PurchaseResult>> PurchaseAndGrantAsync(MainUnitShopItem shopItem,Vector3? animationFromWorld,
        bool showSuccessPopup = true,
        string diagnosticTraceId = null,
        bool animateBalance = true)
    {
        // Without the balance animation no icons fly from the item.
        if(!animateBalance)
            animationFromWorld = null;
        // A caller's trace id is kept as given; otherwise a new GUID in "N" form (32 hex digits,
        // no dashes) is used, so every attempt carries one id through its log lines.
        diagnosticTraceId = string.IsNullOrEmpty(diagnosticTraceId)
            ? Guid.NewGuid().ToString("N")
            : diagnosticTraceId;
        StoreManager storeManager = StoreManager.Instance;
        if(storeManager == null)
            return StoreOperationResult<PurchaseResult>.Fail(
                StoreError.From(StoreErrorCode.NotInitialized, "StoreManager missing"));
        if(shopItem == null)
            return StoreOperationResult<PurchaseResult>.Fail(
                StoreError.From(StoreErrorCode.InvalidProduct, "Shop item missing"));

        StoreKind store = storeManager.StoreKind;
        // A null id aborts the purchase before any server call is made.
        int? platformId = ShopMarketPlatform.TryResolveId();
        SelvoroLog.Log($"[Shop] store={store} marketPlatformId={platformId}");

        if(!platformId.HasValue){
            SelvoroLog.Warning("Shop buy aborted: cannot resolve marketPlatformId.");
            return StoreOperationResult<PurchaseResult>.Fail(
                StoreError.From(StoreErrorCode.InvalidProduct, "marketPlatformId unresolved"));
        }
        // A resolved id must still match the active store; the warning text states the expected
        // pairs of 2 for Bazaar and 1 for Myket.
        if(!ShopMarketPlatform.IsValidForActiveStore(platformId.Value)){
            SelvoroLog.Warning(
                $"Shop buy aborted: marketPlatformId={platformId} invalid for store={store} " +
                $"(Bazaar must be {2}, Myket {1}).");
            return StoreOperationResult<PurchaseResult>.Fail(
                StoreError.From(StoreErrorCode.InvalidProduct, "marketPlatformId mismatch"));
        }

        SelvoroApi api = SelvoroManager.Instance.selvoroApi;
        string clientOrderId = null;
        // Only the Fake store sends its own order id to init; real stores send null and rely on
        // the order id the server returns.
        if(store == StoreKind.Fake)
        {
            clientOrderId = "FAKE-" + Guid.NewGuid().ToString("N");
            SelvoroLog.Log("[Shop] FAKE init order prepared.");
        }

        SelvoroLog.Log($"[ShopDiag] tsUtc={DateTime.UtcNow:O} source=tap stage=init-request " +
                    $"endpoint={"/api/v2/market/main/purchase/init"} itemId={shopItem.Id} sku='{shopItem.ProductId}' store={store} platform={platformId.Value}");

        var initResult = await api.InitMainPurchaseAsync(shopItem.Id, platformId.Value, clientOrderId);
        SelvoroLog.Log($"[ShopDiag] tsUtc={DateTime.UtcNow:O} source=tap stage=init-response " +
                    $"endpoint={"/api/v2/market/main/purchase/init"} success={initResult.IsSuccess} errorKind={initResult.ErrorKind} errorCode={initResult.ErrorCode} serverPlatform={initResult.Value?.marketPlatformId}");

        if(!initResult.IsSuccess || initResult.Value == null){
            SelvoroLog.Warning($"Shop init failed: {initResult.ErrorKind} code={initResult.ErrorCode}");
            return StoreOperationResult<PurchaseResult>.Fail(
                StoreError.From(StoreErrorCode.GrantFailed, initResult.Error ?? "init failed"));
        }

        // The server's platform id wins when it is present and falls back to the locally resolved
        // one. It is checked again so a Bazaar or Myket build never pays against an order opened
        // for the other store.
        int initPlatform = initResult.Value.marketPlatformId ?? platformId.Value;
        if(store == StoreKind.Bazaar && initPlatform != 2){
            SelvoroLog.Warning($"[Shop] FAIL init returned marketPlatformId={initPlatform} on Bazaar APK (expected 2).");
            return StoreOperationResult<PurchaseResult>.Fail(
                StoreError.From(StoreErrorCode.GrantFailed, "init platform is not Cafe Bazaar"));
        }
        if(store == StoreKind.Myket && initPlatform != 1){
            SelvoroLog.Warning($"[Shop] FAIL init returned marketPlatformId={initPlatform} on Myket APK (expected 1).");
            return StoreOperationResult<PurchaseResult>.Fail(
                StoreError.From(StoreErrorCode.GrantFailed, "init platform is not Myket"));
        }

        string paySku = initResult.Value.productId;
        // Only the Fake store may fall back to the catalogue SKU; a real store with an empty init
        // productId fails with InvalidProduct.
        if(string.IsNullOrEmpty(paySku) && store == StoreKind.Fake)
            paySku = ShopCatalogFilter.ResolvePurchaseSku(shopItem, store);
        if(string.IsNullOrEmpty(paySku)){
            SelvoroLog.Warning($"Shop buy aborted: init.productId empty (code 1805?). store={store} itemId={shopItem.Id}");
            return StoreOperationResult<PurchaseResult>.Fail(
                StoreError.From(StoreErrorCode.InvalidProduct, "init.productId empty"));
        }

        long transactionId = initResult.Value.transactionId;
        // An empty server order id falls back to the client order id, which is null outside the
        // Fake store.
        string serverOrderId = !string.IsNullOrEmpty(initResult.Value.orderId)
            ? initResult.Value.orderId
            : clientOrderId;
        // The retry hook below overwrites this, so verify logs show "retry" for a re-initialised
        // order.
        string purchaseSource = "tap";
        SelvoroLog.Log($"[ShopDiag] tsUtc={DateTime.UtcNow:O} source=tap stage=init-ok sku='{paySku}' store={store} platform={initPlatform}");

        // The loading overlay is hidden before the store's own payment UI opens.
        PopupManager.Instance.HideLoading();

        string userKey = SelvoroManager.Instance.userData.user.Id.ToString();
        var payResult = await storeManager.PurchaseAndCompleteAsync(
            paySku,
            result =>
            {
                // For the Fake store the SDK's order id is replaced by the server order id, and
                // prefixes are re-applied so verify can tell the token is fake.
                if(store == StoreKind.Fake && !string.IsNullOrEmpty(serverOrderId))
                {
                    result.OrderId = serverOrderId;
                    EnsureFakePrefixes(result);
                }
                // The lambdas capture transactionId, serverOrderId, paySku and purchaseSource as
                // variables, not copies. Values written by prepareRetry are therefore what this
                // callback passes on any later call.
                return VerifyAfterStorePayAsync(result, shopItem, transactionId, serverOrderId, paySku, animationFromWorld,
                    showSuccessPopup, diagnosticTraceId, purchaseSource);
            },
            userKey,
            null,
            prepareRetry: async () =>
            {
                // Each retry opens a fresh server order and does not reuse the first one.
                purchaseSource = "retry";
                SelvoroLog.Log($"[ShopDiag] tsUtc={DateTime.UtcNow:O} source=retry stage=prepare-retry itemId={shopItem.Id}");
                string retryClientOrderId = null;
                if(store == StoreKind.Fake)
                    retryClientOrderId = "FAKE-" + Guid.NewGuid().ToString("N");

                // initPlatform, already checked against the store, is sent here rather than the
                // locally resolved id.
                var retryInit = await api.InitMainPurchaseAsync(shopItem.Id, initPlatform, retryClientOrderId);
                SelvoroLog.Log(
                    $"[ShopDiag] tsUtc={DateTime.UtcNow:O} source=retry stage=init-response " +
                    $"endpoint={"/api/v2/market/main/purchase/init"} success={retryInit.IsSuccess} errorKind={retryInit.ErrorKind} errorCode={retryInit.ErrorCode} serverPlatform={retryInit.Value?.marketPlatformId}");
                if(!retryInit.IsSuccess || retryInit.Value == null)
                {
                    SelvoroLog.Warning($"Shop retry init failed: {retryInit.ErrorKind} code={retryInit.ErrorCode}");
                    return StoreOperationResult<string>.Fail(
                        StoreError.From(StoreErrorCode.GrantFailed, retryInit.Error ?? "Purchase retry init failed"));
                }

                // Unlike the first init, the retry result is checked with IsValidForActiveStore
                // rather than with the per-store constants.
                int retryPlatform = retryInit.Value.marketPlatformId ?? initPlatform;
                if(!ShopMarketPlatform.IsValidForActiveStore(retryPlatform))
                {
                    SelvoroLog.Warning($"Shop retry init returned invalid marketPlatformId={retryPlatform} for {store}.");
                    return StoreOperationResult<string>.Fail(
                        StoreError.From(StoreErrorCode.GrantFailed, "Purchase retry init platform mismatch"));
                }

                string retrySku = retryInit.Value.productId;
                if(string.IsNullOrEmpty(retrySku) && store == StoreKind.Fake)
                    retrySku = ShopCatalogFilter.ResolvePurchaseSku(shopItem, store);
                if(string.IsNullOrEmpty(retrySku))
                {
                    SelvoroLog.Warning("Shop retry init returned an empty productId.");
                    return StoreOperationResult<string>.Fail(
                        StoreError.From(StoreErrorCode.InvalidProduct, "Retry init productId empty"));
                }

                // These writes replace the captured order data, so the next verify uses the
                // retried transaction and SKU.
                transactionId = retryInit.Value.transactionId;
                serverOrderId = !string.IsNullOrEmpty(retryInit.Value.orderId)
                    ? retryInit.Value.orderId
                    : retryClientOrderId;
                paySku = retrySku;
                return StoreOperationResult<string>.Ok(retrySku);
            });
        // The result is returned as StoreManager reports it, with no extra handling here.
        return payResult;
    }

    /// <summary>
    /// A purchase with no catalogue match gives a null item, and the overload below then returns
    /// false.
    /// </summary>
    public static Task<bool> TryGrantAsync(PurchaseResult result,bool showSuccessPopup = true,string diagnosticTraceId = null){
        return TryGrantAsync(result,FindShopItem(result),null,showSuccessPopup,diagnosticTraceId);
    }

    /// <summary>
    /// Recovery / explicit-shop grant. Requires loaded catalogue item.
    /// </summary>
    public static async Task<bool> TryGrantAsync(PurchaseResult result,MainUnitShopItem shopItem,Vector3? animationFromWorld,
        bool showSuccessPopup = true,string diagnosticTraceId = null)
    {
        diagnosticTraceId = string.IsNullOrEmpty(diagnosticTraceId)
            ? System.Guid.NewGuid().ToString("N")
            : diagnosticTraceId;
        // With no StoreManager instance the store is treated as Fake.
        StoreKind store = StoreManager.Instance != null ? StoreManager.Instance.StoreKind : StoreKind.Fake;
        // Recovery needs a purchase token, since verify sends nothing else that proves payment.
        if(result == null || string.IsNullOrEmpty(result.PurchaseToken))
        {
            SelvoroLog.Warning("Grant skipped: marketplace returned empty PurchaseToken.");
            return false;
        }
        if(shopItem == null)
        {
            SelvoroLog.Warning("Grant skipped: no matching MainUnitShopItem for marketplace SKU.");
            return false;
        }

        if(store == StoreKind.Fake)
            EnsureFakePrefixes(result);

        // An empty SDK order id on a real store is only logged; recovery continues with the token.
        if(string.IsNullOrEmpty(result.OrderId) && store != StoreKind.Fake){
            SelvoroLog.Log("[Shop] Recovery: OrderId is empty from marketplace SDK, proceeding with purchaseToken.");
        }

        SelvoroLog.Log($"[ShopDiag] tsUtc={DateTime.UtcNow:O} source=pending-recovery stage=owned-purchase store={store} sku='{result.Sku}' sdkOrderIdEmpty={string.IsNullOrEmpty(result.OrderId)} purchaseTokenPresent={!string.IsNullOrEmpty(result.PurchaseToken)} itemId={shopItem.Id}");

        // Unlike the tap path, a null or mismatched platform id gives false rather than an error
        // result.
        int? platformId = ShopMarketPlatform.TryResolveId();
        if(!platformId.HasValue || !ShopMarketPlatform.IsValidForActiveStore(platformId.Value))
        {
            SelvoroLog.Warning($"Grant skipped: marketPlatformId={platformId} invalid for {store}.");
            return false;
        }

        SelvoroApi api = SelvoroManager.Instance.selvoroApi;
        string clientOrderId = null;
        // A Fake purchase reuses its own FAKE- order id as the client order id, so a second
        // recovery of the same purchase sends the same id to init.
        if(store == StoreKind.Fake)
        {
            EnsureFakePrefixes(result);
            clientOrderId = result.OrderId;
        }

        var initResult = await api.InitMainPurchaseAsync(shopItem.Id, platformId.Value, clientOrderId);
        SelvoroLog.Log($"[ShopDiag] tsUtc={DateTime.UtcNow:O} source=pending-recovery stage=init-response " +
                    $"endpoint={"/api/v2/market/main/purchase/init"} success={initResult.IsSuccess} errorKind={initResult.ErrorKind} errorCode={initResult.ErrorCode} serverPlatform={initResult.Value?.marketPlatformId}");
        // transactionId stays null unless init succeeds, which makes verify look the order up by
        // serverOrderId instead.
        long? transactionId = null;
        string serverOrderId = null;
        // Three outcomes are possible: a new order, code 1806 (an existing order is reused), or a
        // failure that ends the grant. On a real store clientOrderId is null, so the 1806 path
        // verifies with the token alone.
        if(initResult.IsSuccess && initResult.Value != null)
        {
            transactionId = initResult.Value.transactionId;
            serverOrderId = initResult.Value.orderId;
        }
        else if(initResult.ErrorCode == 1806)
        {
            // The existing row is the one this client order id opened, so verify finds it by that id.
            serverOrderId = clientOrderId;
            SelvoroLog.Warning($"Grant init skipped: orderId already exists; verifying existing row.");
        }
        else
        {
            SelvoroLog.Warning($"Grant init failed: {initResult.ErrorKind} code={initResult.ErrorCode}");
            return false;
        }

        // The purchase's own SKU is the expected SKU, and the source tag marks these logs as
        // recovery.
        return await VerifyAfterStorePayAsync(result, shopItem, transactionId, serverOrderId, result.Sku,
            animationFromWorld, showSuccessPopup, diagnosticTraceId, "pending-recovery");
    }

    /// <summary>
    /// Returns true when the server reports state 2 for the token. It also returns true for a
    /// rejected Fake-store purchase, after a local-only wallet update. Every other case returns
    /// false.
    /// </summary>
    private static async Task<bool> VerifyAfterStorePayAsync(
        PurchaseResult result,
        MainUnitShopItem shopItem,
        long? transactionId,
        string serverOrderId,
        string expectedSku,
        Vector3? animationFromWorld,
        bool showSuccessPopup,
        string diagnosticTraceId,
        string source)
    {
        StoreKind store = StoreManager.Instance != null ? StoreManager.Instance.StoreKind : StoreKind.Fake;
        // The store kind is read again because this method is reached from both the tap path and
        // the recovery path.
        if(result == null || string.IsNullOrEmpty(result.PurchaseToken))
        {
            SelvoroLog.Warning("Verify skipped: empty purchaseToken.");
            return false;
        }
        if(store == StoreKind.Fake)
            EnsureFakePrefixes(result);

        string token = result.PurchaseToken;
        // A token counts as fake only with the exact, case-sensitive "FAKE-TOKEN-" prefix.
        bool isFakeToken = !string.IsNullOrEmpty(token) && token.StartsWith("FAKE-TOKEN-", StringComparison.Ordinal);

        // Only Bazaar and Myket builds refuse fake tokens; the Fake store carries on to the server
        // with them.
        if(store == StoreKind.Bazaar || store == StoreKind.Myket)
        {
            SelvoroLog.Log($"[ShopDiag] tsUtc={DateTime.UtcNow:O} source={source} stage=store-result " +
                        $"store={store} sku='{expectedSku ?? result.Sku}' sdkOrderIdEmpty={string.IsNullOrEmpty(result.OrderId)} purchaseTokenPresent={!string.IsNullOrEmpty(token)} fakeToken={isFakeToken}");
            if(isFakeToken){
                SelvoroLog.Warning($"Verify aborted: FAKE-TOKEN on {store} APK.");
                return false;
            }
        }

        // The order id is sent only when no transaction id exists. For example, transactionId 42
        // sends (token, 42, null), and the 1806 recovery path sends (token, null, clientOrderId).
        string verifyOrderId = transactionId.HasValue ? null : serverOrderId;
        SelvoroLog.Log($"[ShopDiag] tsUtc={DateTime.UtcNow:O} source={source} stage=verify-request " +
                    $"endpoint={"/api/v2/market/main/purchase/verify"} itemId={shopItem?.Id} sku='{expectedSku}' store={store} purchaseTokenPresent=true");
        var verifyResult = await SelvoroManager.Instance.selvoroApi.VerifyMainPurchaseAsync(token, transactionId, verifyOrderId);
        SelvoroLog.Log($"[ShopDiag] tsUtc={DateTime.UtcNow:O} source={source} stage=verify-response " +
                    $"endpoint={"/api/v2/market/main/purchase/verify"} success={verifyResult.IsSuccess} errorKind={verifyResult.ErrorKind} errorCode={verifyResult.ErrorCode} state={verifyResult.Value?.state}");

        // Success needs an HTTP success, a body, and state exactly 2. Any other state counts as
        // not credited.
        if(!verifyResult.IsSuccess || verifyResult.Value == null
           || verifyResult.Value.state != 2)
        {
            SelvoroLog.Warning($"[Shop] verify http fail code={verifyResult.ErrorCode} kind={verifyResult.ErrorKind} " +
                            "— consume SKIPPED; purchase stays owned in store until verify succeeds.");

            // A Fake-store purchase whose order id and token both carry the fake prefixes still
            // gets the success UI. bumpLocalIfUnchanged adds the amount locally, because the
            // server did not credit the wallet.
            if(store == StoreKind.Fake && isFakeToken && !string.IsNullOrEmpty(result.OrderId) &&
               result.OrderId.StartsWith("FAKE-", StringComparison.Ordinal))
            {
                SelvoroLog.Warning($"[Shop] FAKE verify rejected (code={verifyResult.ErrorCode}). Local Fake UX only. " +
                                "For wallet credit: Development API or Shop:Iap:AcceptFakeTokens=true.");
                await ApplySuccessUiAsync(shopItem, animationFromWorld, showSuccessPopup, bumpLocalIfUnchanged: true);
                return true;
            }

            return false;
        }

        SelvoroLog.Log($"[Shop] verify http=200 state={verifyResult.Value.state}");
        // Tracking is not awaited, so it does not delay the success UI. A null shop item reports
        // price 0, and a null server productId falls back to the expected SKU.
        _ = PelteRex.Domain.Attribution.SelvoroTracker.TrackPurchase(new PelteRex.Domain.Attribution.PurchaseEvent
        {
            transactionId = verifyResult.Value.transactionId.ToString(), productId = verifyResult.Value.productId ?? expectedSku,
            price = shopItem?.CurrencyPrice ?? 0, currency = "IRT"
        });
        await ApplySuccessUiAsync(shopItem, animationFromWorld, showSuccessPopup, bumpLocalIfUnchanged: false);
        return true;
    }

    /// <summary>
    /// Repeated calls leave the values unchanged once the prefixes exist. A null OrderId becomes
    /// "FAKE-" plus a new GUID, "abc" becomes "FAKE-abc", and an empty string becomes just "FAKE-"
    /// because ?? replaces only null.
    /// </summary>
    public static void EnsureFakePrefixes(PurchaseResult result)
    {
        if(result == null)
            return;
        if(string.IsNullOrEmpty(result.OrderId) || !result.OrderId.StartsWith("FAKE-", StringComparison.Ordinal))
            result.OrderId = "FAKE-" + (result.OrderId ?? Guid.NewGuid().ToString("N"));
        if(string.IsNullOrEmpty(result.PurchaseToken) || !result.PurchaseToken.StartsWith("FAKE-TOKEN-", StringComparison.Ordinal))
            result.PurchaseToken = "FAKE-TOKEN-" + (result.PurchaseToken ?? Guid.NewGuid().ToString("N"));
        SelvoroLog.Log($"[Store][ShopBuy] FAKE prefixes ensured sdkOrderIdEmpty={string.IsNullOrEmpty(result.OrderId)} " +
                    $"purchaseTokenPresent={!string.IsNullOrEmpty(result.PurchaseToken)}");
    }

    /// <summary>
    /// Every exception, including a null shop item or wallet list, is caught and logged, so a UI
    /// failure never undoes a grant the caller has already counted as successful.
    /// </summary>
    private static async Task ApplySuccessUiAsync(MainUnitShopItem shopItem,Vector3? animationFromWorld,bool showSuccessPopup,bool bumpLocalIfUnchanged)
    {
        try
        {
            var userUnit = SelvoroManager.Instance.userData.userMainUnit
                .FirstOrDefault(x => x.IdMainUnit == shopItem.IdMainUnit);
            // currentValue is the balance before the refresh. It is the base for local additions
            // and the starting value handed to the animation.
            long currentValue = userUnit?.Amount ?? 0;
            try
            {
                // A null server list, or an exception, adds the item amount to the old balance
                // locally. For example, 100 coins plus a 50-coin item gives 150.
                var units = await SelvoroManager.Instance.selvoroApi.GetUserMainUnits(0);
                if(units != null)
                    SelvoroManager.Instance.userData.userMainUnit = units;
                else if(userUnit != null)
                    userUnit.Amount = currentValue + shopItem.Amount.GetValueOrDefault();
            }
            catch(Exception refreshEx)
            {
                StoreLog.Warning("Wallet refresh failed after grant: " + refreshEx.Message);
                if(userUnit != null)
                    userUnit.Amount = currentValue + shopItem.Amount.GetValueOrDefault();
            }

            // The unit is looked up again because a successful refresh replaces the whole list,
            // and the earlier reference may now belong to the old list.
            userUnit = SelvoroManager.Instance.userData.userMainUnit
                .FirstOrDefault(x => x.IdMainUnit == shopItem.IdMainUnit);
            long valueAfter = userUnit?.Amount ?? 0;
            SelvoroLog.Log($"[Shop] wallet coin after={valueAfter}");
            // The local bump applies only when the caller asks for it and the refresh left the
            // balance exactly unchanged. It guards against adding the amount twice when the server
            // did credit it.
            if(bumpLocalIfUnchanged && userUnit != null && userUnit.Amount.GetValueOrDefault() == currentValue
               && shopItem.Amount.GetValueOrDefault() > 0){
                userUnit.Amount = currentValue + shopItem.Amount.GetValueOrDefault();
                SelvoroLog.Log($"[Shop] wallet coin after(local bump)={userUnit.Amount}");
            }

            // Shows a fixed notification text for 4 seconds.
            if(showSuccessPopup)
                PopupManager.Instance.ShowNotification("", "خرید با موفقیت انجام شد !", 4f);

            // The currency type is IdMainUnit minus 1, and the icon count is clamped to 0–20. An
            // item of 500 flies 20 icons, and an item of 7 flies 7.
            if(animationFromWorld != null && CurrencyAnimationManager.Instance != null)
            {
                CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos(
                    (CurrencyType)(shopItem.IdMainUnit.GetValueOrDefault() - 1),
                    animationFromWorld.Value,
                    (int)Math.Clamp(shopItem.Amount.GetValueOrDefault(), 0, 20),
                    shopItem.Amount.GetValueOrDefault(),
                    currentValue);
            }
        }
        catch(Exception e)
        {
            SelvoroLog.Warning("Shop grant UI failed after server credit: " + e.Message);
        }
    }

    /// <summary>
    /// Matches are tried in order: by ProductId among active-store items, then the same lookup on
    /// the full catalogue for "fake_&lt;id&gt;" SKUs by numeric Id, then by ProductId over the full
    /// catalogue. UnifiedProductId takes priority over Sku, and Sku is tried second at each step.
    /// </summary>
    public static MainUnitShopItem FindShopItem(PurchaseResult result)
    {
        if(result == null)
            return null;
        string sku = !string.IsNullOrEmpty(result.UnifiedProductId) ? result.UnifiedProductId : result.Sku;
        if(string.IsNullOrEmpty(sku))
            return null;

        var activeItems = ShopCatalogFilter.ForActiveStore(SelvoroManager.Instance?.userData?.mainUnitShopItem);
        var shopItem = activeItems?.FirstOrDefault(x => x != null && x.ProductId == sku)
            ?? activeItems?.FirstOrDefault(x => x != null && !string.IsNullOrEmpty(result.Sku) && x.ProductId == result.Sku);
        if(shopItem != null)
            return shopItem;

        // For example, "fake_12" with no active-store match returns the catalogue item whose Id is
        // 12. A non-numeric suffix skips to the ProductId search.
        if(sku.StartsWith("fake_", StringComparison.Ordinal)
           && int.TryParse(sku.Substring("fake_".Length), out int fakeId))
        {
            return SelvoroManager.Instance?.userData?.mainUnitShopItem?.FirstOrDefault(x => x != null && x.Id == fakeId);
        }
        var allItems = SelvoroManager.Instance?.userData?.mainUnitShopItem;
        return allItems?.FirstOrDefault(x => x != null && x.ProductId == sku)
            ?? allItems?.FirstOrDefault(x => x != null && !string.IsNullOrEmpty(result.Sku) && x.ProductId == result.Sku);
    }
}
