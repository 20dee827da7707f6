/*
 * Placeholder provider for the Bazaar store: each operation yields once and then fails with an
 * Unsupported error, so callers get a normal failed result rather than an exception. IsInitialized
 * is never set to true here; only Dispose writes it, resetting it to false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteRex.Domain.StoreCore
{
    /// <summary>
    /// Implements IPurchaseProvider directly rather than deriving from UnsupportedPurchaseProvider,
    /// so its messages are fixed strings instead of a NotReadyMessage override.
    /// </summary>
    public sealed class BazaarPurchaseProvider : IPurchaseProvider
    {
        public StoreKind StoreKind => StoreKind.Bazaar;
        public bool IsInitialized { get; private set; }

        public async Task<StoreOperationResult<bool>> InitializeAsync()
        {
            // Yielding makes the returned task finish after the caller resumes, so code awaiting
            // it always sees an asynchronous completion, unlike the already-completed tasks of
            // UnsupportedPurchaseProvider.
            await Task.Yield();

            return StoreOperationResult<bool>.Fail(
                StoreError.From(StoreErrorCode.Unsupported, "STORE_BAZAAR is not enabled"));
        }

        public async Task<StoreOperationResult<IReadOnlyList<StoreProduct>>> GetProductsAsync(
            IReadOnlyList<StoreProduct> products)
        {
            // Every other operation repeats the same yield-then-fail shape with the same message.
            await Task.Yield();

            return StoreOperationResult<IReadOnlyList<StoreProduct>>.Fail(
                StoreError.From(StoreErrorCode.Unsupported, "STORE_BAZAAR is not enabled"));
        }

        public async Task<StoreOperationResult<PurchaseResult>> PurchaseAsync(
            StoreProduct product, string sku, string payload)
        {
            await Task.Yield();

            return StoreOperationResult<PurchaseResult>.Fail(
                StoreError.From(StoreErrorCode.Unsupported, "STORE_BAZAAR is not enabled"));
        }

        public async Task<StoreOperationResult<bool>> ConsumeAsync(string sku, string purchaseToken)
        {
            await Task.Yield();

            return StoreOperationResult<bool>.Fail(
                StoreError.From(StoreErrorCode.Unsupported, "STORE_BAZAAR is not enabled"));
        }

        public async Task<StoreOperationResult<IReadOnlyList<PurchaseResult>>> GetPurchasesAsync(
            IReadOnlyList<StoreProduct> products)
        {
            await Task.Yield();

            return StoreOperationResult<IReadOnlyList<PurchaseResult>>.Fail(
                StoreError.From(StoreErrorCode.Unsupported, "STORE_BAZAAR is not enabled"));
        }

        public void Dispose()
        {
            IsInitialized = false;
        }
    }
}
