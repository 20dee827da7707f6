/*
 * Base for providers that are not available: each operation returns an already-completed task
 * holding an Unsupported failure whose message comes from the subclass. A subclass only has to
 * name its store kind and message; the methods are virtual, so it can replace them one at a time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteRex.Domain.StoreCore
{
    public abstract class UnsupportedPurchaseProvider : IPurchaseProvider
    {
        public abstract StoreKind StoreKind { get; }
        /// <summary>
        /// The setter is protected so subclasses that override InitializeAsync can mark themselves
        /// initialized.
        /// </summary>
        public bool IsInitialized { get; protected set; }

        public virtual Task<StoreOperationResult<bool>> InitializeAsync()
        {
            return Fail<bool>();
        }

        public virtual Task<StoreOperationResult<IReadOnlyList<StoreProduct>>> GetProductsAsync(
            IReadOnlyList<StoreProduct> products)
        {
            return Fail<IReadOnlyList<StoreProduct>>();
        }

        public virtual Task<StoreOperationResult<PurchaseResult>> PurchaseAsync(
            StoreProduct product, string sku, string payload)
        {
            return Fail<PurchaseResult>();
        }

        public virtual Task<StoreOperationResult<bool>> ConsumeAsync(string sku, string purchaseToken)
        {
            return Fail<bool>();
        }

        public virtual Task<StoreOperationResult<IReadOnlyList<PurchaseResult>>> GetPurchasesAsync(
            IReadOnlyList<StoreProduct> products)
        {
            return Fail<IReadOnlyList<PurchaseResult>>();
        }

        public virtual void Dispose()
        {
            IsInitialized = false;
        }

        /// <summary>
        /// Uses Task.FromResult, so the task is already complete when returned and no work is
        /// scheduled.
        /// </summary>
        protected Task<StoreOperationResult<T>> Fail<T>()
        {
            return Task.FromResult(
                StoreOperationResult<T>.Fail(StoreError.From(StoreErrorCode.Unsupported, NotReadyMessage)));
        }

        /// <summary>
        /// Read each time a failure is built, so the message reflects the concrete subclass.
        /// </summary>
        protected abstract string NotReadyMessage { get; }
    }
}
