/*
 * Placeholder provider for the Myket store: each operation yields once and then fails with an
 * Unsupported error, so callers receive a failed result. InitializeAsync explains that an Android
 * build is required; the other operations report the store as unavailable. IsInitialized is only
 * ever written by Dispose, which sets it to false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteRex.Domain.StoreCore
{
    /// <summary>
    /// Implements IPurchaseProvider directly, so its failure messages are fixed here rather than
    /// supplied through NotReadyMessage.
    /// </summary>
    public sealed class MyketPurchaseProvider : IPurchaseProvider
    {
        public StoreKind StoreKind => StoreKind.Myket;
        public bool IsInitialized { get; private set; }

        public async Task<StoreOperationResult<bool>> InitializeAsync()
        {
            // The yield makes each returned task complete asynchronously instead of being already
            // finished when the caller receives it.
            await Task.Yield();

            return StoreOperationResult<bool>.Fail(
                StoreError.From(StoreErrorCode.Unsupported, "STORE_MYKET requires Android build"));
        }

        public async Task<StoreOperationResult<IReadOnlyList<StoreProduct>>> GetProductsAsync(
            IReadOnlyList<StoreProduct> products)
        {
            await Task.Yield();

            return StoreOperationResult<IReadOnlyList<StoreProduct>>.Fail(
                StoreError.From(StoreErrorCode.Unsupported, "Myket unavailable"));
        }

        public async Task<StoreOperationResult<PurchaseResult>> PurchaseAsync(
            StoreProduct product, string sku, string payload)
        {
            await Task.Yield();

            return StoreOperationResult<PurchaseResult>.Fail(
                StoreError.From(StoreErrorCode.Unsupported, "Myket unavailable"));
        }

        public async Task<StoreOperationResult<bool>> ConsumeAsync(string sku, string purchaseToken)
        {
            await Task.Yield();

            return StoreOperationResult<bool>.Fail(
                StoreError.From(StoreErrorCode.Unsupported, "Myket unavailable"));
        }

        public async Task<StoreOperationResult<IReadOnlyList<PurchaseResult>>> GetPurchasesAsync(
            IReadOnlyList<StoreProduct> products)
        {
            await Task.Yield();

            return StoreOperationResult<IReadOnlyList<PurchaseResult>>.Fail(
                StoreError.From(StoreErrorCode.Unsupported, "Myket unavailable"));
        }

        public void Dispose()
        {
            IsInitialized = false;
        }
    }
}
