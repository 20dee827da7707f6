/*
 * This is the contract for a billing backend. Each operation returns its data wrapped in a
 * StoreOperationResult, and the provider is disposable so its owner can release the backend when
 * done.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteRex.Domain.StoreCore
{
    /// <summary>
    /// One billing backend: initialize, list products, buy, consume and list owned purchases.
    /// </summary>
    public interface IPurchaseProvider : IDisposable
    {
        StoreKind StoreKind { get; }
        bool IsInitialized { get; }
        Task<StoreOperationResult<bool>> InitializeAsync();
        Task<StoreOperationResult<IReadOnlyList<StoreProduct>>> GetProductsAsync(IReadOnlyList<StoreProduct> products);
        /// <summary>
        /// A purchase names both the StoreProduct and a SKU, and carries a caller-supplied payload
        /// string.
        /// </summary>
        Task<StoreOperationResult<PurchaseResult>> PurchaseAsync(StoreProduct product, string sku, string payload);
        /// <summary>
        /// Consumption is addressed by SKU and purchase token, not by StoreProduct.
        /// </summary>
        Task<StoreOperationResult<bool>> ConsumeAsync(string sku, string purchaseToken);
        Task<StoreOperationResult<IReadOnlyList<PurchaseResult>>> GetPurchasesAsync(IReadOnlyList<StoreProduct> products);
    }
}
