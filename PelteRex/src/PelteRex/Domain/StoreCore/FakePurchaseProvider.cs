/*
 * Simulates a store entirely on the device for tests and editor runs. A purchase succeeds only
 * while the static Paid flag is true; it then gets generated order id and token values, and
 * products of a known type have these saved in PlayerPrefs. GetPurchasesAsync rebuilds restored
 * purchases from those saved records, so ownership persists across runs. Initialization, product
 * lookup and consumption always succeed without further checks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace PelteRex.Domain.StoreCore
{
    /// <summary>
    /// Simulates a store with no network: a purchase answers unpaid (Cancelled) unless a test sets
    /// Paid, and ownership of paid purchases is kept in PlayerPrefs.
    /// </summary>
    public sealed class FakePurchaseProvider : IPurchaseProvider
    {
        /// <summary>
        /// Each key is this prefix plus the SKU and holds "orderId|token", which GetPurchasesAsync
        /// splits back apart.
        /// </summary>
        private const string OwnedPrefix = "Selvoro.Store.FakeOwned.";

        public StoreKind StoreKind => StoreKind.Fake;
        public bool IsInitialized { get; private set; }

        public const string OrderIdPrefix = "FAKE-";

        public const string PurchaseTokenPrefix = "FAKE-TOKEN-";

        /// <summary>Set only by tests; while false no fake purchase is paid.</summary>
        public static bool Paid;

        public Task<StoreOperationResult<bool>> InitializeAsync()
        {
            // Always succeeds; there is nothing to connect to.
            IsInitialized = true;
            StoreLog.Info("Fake initialized");

            return Task.FromResult(StoreOperationResult<bool>.Ok(true));
        }

        public Task<StoreOperationResult<IReadOnlyList<StoreProduct>>> GetProductsAsync(
            IReadOnlyList<StoreProduct> products)
        {
            // A null product list becomes an empty array, so the result is Ok with zero products
            // rather than a failure.
            var list = products ?? Array.Empty<StoreProduct>();

            return Task.FromResult(StoreOperationResult<IReadOnlyList<StoreProduct>>.Ok(list));
        }

        public Task<StoreOperationResult<PurchaseResult>> PurchaseAsync(
            StoreProduct product,
            string sku,
            string payload)
        {
            // Returns Cancelled rather than Unsupported, so callers handle the unpaid case like a
            // user cancelling.
            if (!Paid)
                return Task.FromResult(StoreOperationResult<PurchaseResult>.Fail(
                    StoreError.From(StoreErrorCode.Cancelled, "Unpaid")));

            // Order id and token are new GUIDs in "N" format, so they contain no '|' and split
            // cleanly when read back.
            var result = new PurchaseResult
            {
                Success = true,
                Sku = sku,
                Payload = payload,
                OrderId = OrderIdPrefix + Guid.NewGuid().ToString("N"),
                PurchaseToken = PurchaseTokenPrefix + Guid.NewGuid().ToString("N"),
                PurchasedAtUnixMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };

            StoreLog.Info($"Fake purchase simulated: sku={sku}, orderId={result.OrderId}, purchaseToken={result.PurchaseToken}");
            // A null product or one of Unknown type still gets a successful result but no stored
            // record, so it is never returned by GetPurchasesAsync.
            if (product != null && product.ProductType != StoreProductType.Unknown)
            {
                // Stored under the sku argument, while GetPurchasesAsync looks it up with
                // product.GetSku(StoreKind.Fake); a restore only finds the record when those two
                // strings match.
                PlayerPrefs.SetString(OwnedPrefix + sku, result.OrderId + "|" + result.PurchaseToken);
                PlayerPrefs.Save();
            }

            return Task.FromResult(StoreOperationResult<PurchaseResult>.Ok(result));
        }

        public Task<StoreOperationResult<bool>> ConsumeAsync(string sku, string purchaseToken)
        {
            // Only logs; the owned record in PlayerPrefs is left in place, so the SKU is still
            // reported by GetPurchasesAsync afterwards.
            StoreLog.Info("Fake consume simulated: " + sku);

            return Task.FromResult(StoreOperationResult<bool>.Ok(true));
        }

        public Task<StoreOperationResult<IReadOnlyList<PurchaseResult>>> GetPurchasesAsync(
            IReadOnlyList<StoreProduct> products)
        {
            var list = new List<PurchaseResult>();
            if (products != null)
            {
                foreach (var product in products)
                {
                    // Skips the same products that PurchaseAsync would not have stored.
                    if (product == null || product.ProductType == StoreProductType.Unknown)
                        continue;
                    var sku = product.GetSku(StoreKind.Fake);
                    var raw = PlayerPrefs.GetString(OwnedPrefix + sku, string.Empty);
                    // A missing record reads as an empty string, which splits into one part and is
                    // skipped by the length check below.
                    var parts = raw.Split('|');
                    if (parts.Length == 2 && !string.IsNullOrEmpty(parts[0]) && !string.IsNullOrEmpty(parts[1]))
                    {
                        // The timestamp is the time of this call, not of the original purchase.
                        list.Add(new PurchaseResult
                        {
                            Success = true,
                            IsRestored = true,
                            UnifiedProductId = product.UnifiedProductId,
                            Sku = sku,
                            OrderId = parts[0],
                            PurchaseToken = parts[1],
                            PurchasedAtUnixMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                        });
                    }
                }
            }

            return Task.FromResult(StoreOperationResult<IReadOnlyList<PurchaseResult>>.Ok(list));
        }

        public void Dispose()
        {
            IsInitialized = false;
        }
    }
}
