/*
 * Recovers consumable purchases the store still holds as pending, granting each through
 * ShopPurchaseGrant.TryGrantAsync. RunAsync admits one pass at a time through a static flag.
 * BuildServerSkuProducts turns the active store's catalog into distinct consumable products, and
 * RunCoreAsync initializes the store, recovers and reports. The result is the recovered count, or
 * 0 when skipped, empty or failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteRex.Domain.StoreCore;

/// <summary>
/// After app restart / shop open: finish or acknowledge consumables that are still owned on the store
/// but missing or failed in our transaction table (verify 401, timeout, etc.).
/// </summary>
public static class ShopPendingPurchaseRecovery
{
    /// <summary>
    /// 1 while a pass runs and 0 otherwise; it is read and written only through Interlocked.
    /// </summary>
    private static int running;

    public static async Task<int> RunAsync(string diagnosticTraceId = null, string reason = "catalog-load")
    {
        // Every grant in this pass is logged under the same trace id, which is generated when the
        // caller passes none.
        diagnosticTraceId = string.IsNullOrEmpty(diagnosticTraceId) ? Guid.NewGuid().ToString("N") : diagnosticTraceId;
        // Atomically sets 1 only if the flag was 0, so an overlapping call returns 0 at once
        // instead of waiting.
        if (System.Threading.Interlocked.CompareExchange(ref running, 1, 0) != 0)
        {
            SelvoroLog.Warning("[ShopDiag] tsUtc=" + DateTime.UtcNow.ToString("O") +
                " source=pending-recovery stage=skipped reason=already-running trigger=" + reason);
            return 0;
        }

        try
        {
            List<StoreProduct> products = BuildServerSkuProducts();
            if (products.Count == 0)
                return 0;

            return await RunCoreAsync(products, diagnosticTraceId, reason);
        }
        finally
        {
            // Reset in finally, so an exception or an empty catalog still allows the next pass.
            System.Threading.Interlocked.Exchange(ref running, 0);
        }
    }

    private static List<StoreProduct> BuildServerSkuProducts()
    {
        List<MainUnitShopItem> catalog = ShopCatalogFilter.ForActiveStore(SelvoroManager.Instance?.userData?.mainUnitShopItem);
        if (catalog == null || catalog.Count == 0)
            return new List<StoreProduct>();

        StoreKind store = StoreManager.Instance.StoreKind;
        // Items are grouped by ProductId, so three catalog items over two ids give two products.
        return catalog
            .Where(item => item != null && !string.IsNullOrEmpty(item.ProductId))
            .GroupBy(item => item.ProductId)
            .Select(group => StoreProduct.FromServerSku(group.Key, store, StoreProductType.Consumable))
            .ToList();
    }

    private static async Task<int> RunCoreAsync(List<StoreProduct> products, string diagnosticTraceId, string reason)
    {
        StoreManager store = StoreManager.Instance;
        // An initialization failure gives 0 with no log here.
        if (!(await store.InitializeAsync()).Success)
            return 0;

        SelvoroLog.Log("[ShopDiag] tsUtc=" + DateTime.UtcNow.ToString("O") +
            " source=pending-recovery stage=start trigger=" + reason +
            " store=" + store.StoreKind +
            " skuCount=" + products.Count);

        // The callback passes false to TryGrantAsync for each recovered purchase, and recover.Data
        // carries their count.
        StoreOperationResult<int> recover = await store.RecoverPendingConsumablesAsync(
            result => ShopPurchaseGrant.TryGrantAsync(result, false, diagnosticTraceId),
            products);

        if (!recover.Success)
        {
            SelvoroLog.Warning("Pending shop recover failed: " + recover.Error);
            return 0;
        }

        SelvoroLog.Log("[ShopDiag] tsUtc=" + DateTime.UtcNow.ToString("O") +
            " source=pending-recovery stage=end recovered=" + recover.Data + " trigger=" + reason);

        if (recover.Data > 0)
            PopupManager.Instance.ShowNotification("", "خریدهای قبلی اعمال شد.", 4f);
        else
            SelvoroLog.Warning("[Shop] recovery pass: nothing recovered — if Bazaar still says duplicate, check verify fail codes and TransactionMainUnitShopItem State 1/3 platform 2.");

        return recover.Data;
    }
}
