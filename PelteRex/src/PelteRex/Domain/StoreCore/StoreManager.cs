/*
 * Coordinates in-app store work for a Unity app through one persistent component: product queries,
 * purchases, granting and consuming, recovery of owned purchases, and restore. Each public
 * operation goes through RunExclusiveAsync, which holds a one-slot semaphore, and then calls a
 * private Unlocked method. The Unlocked methods call one another directly, so nested steps run
 * under the lock that is already held. Queries, purchases and direct consumes initialize the
 * provider lazily through InitializeUnlockedAsync, which caches one initialization task and drops
 * it on failure. A purchase has two phases: PurchaseUnlockedAsync buys and records the transaction
 * in the EntitlementManager, then CompletePurchaseUnlockedAsync calls the caller's grant callback,
 * records the grant and only then consumes consumables.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace PelteRex.Domain.StoreCore
{
    /// <summary>
    /// Singleton store. Call InitializeAsync then GetProductsAsync / PurchaseAndCompleteAsync.
    /// </summary>
    public sealed class StoreManager : MonoBehaviour
    {
        /// <summary>
        /// Process-wide reference to the live component. Awake or the Instance getter sets it, and
        /// only that same component clears it, in OnDestroy.
        /// </summary>
        private static StoreManager instance;
        /// <summary>
        /// Can be assigned in the inspector. When it is empty, EnsureReady loads it from Resources
        /// at ProductCatalog. It can still be null after that, and the query paths then fall back
        /// to an empty product list.
        /// </summary>
        [SerializeField] private ProductCatalog catalog;

        /// <summary>
        /// EnsureReady creates it once through PurchaseProviderFactory. While it is null, StoreKind
        /// reports Fake and IsInitialized reports false.
        /// </summary>
        private IPurchaseProvider provider;
        /// <summary>
        /// Local ledger of stored transactions, processed consumables and granted products.
        /// CompletePurchaseUnlockedAsync checks it so the grant callback is skipped for purchases
        /// it has already handled.
        /// </summary>
        private readonly EntitlementManager entitlements = new EntitlementManager();

        /// <summary>
        /// Cached initialization, so repeated calls share one provider InitializeAsync. It is
        /// cleared whenever that initialization reports failure, so the next store call tries
        /// again.
        /// </summary>
        private Task<StoreOperationResult<bool>> initializeTask;
        /// <summary>
        /// The two public purchase entry points set this before they wait for billingLock and clear
        /// it in their finally blocks. It is therefore true for the whole time a purchase is queued
        /// and running.
        /// </summary>
        private bool purchaseInProgress;
        /// <summary>
        /// One slot means at most one store operation runs at a time. SemaphoreSlim is not
        /// reentrant, so code already inside the lock must call the private Unlocked methods and
        /// not the public ones, which would wait on themselves.
        /// </summary>
        private readonly SemaphoreSlim billingLock = new SemaphoreSlim(1, 1);

        public static StoreManager Instance
        {
            get
            {
                if (instance != null) { return instance; }
                // No component exists yet, so a new GameObject is created. AddComponent runs Awake
                // at once, which registers the instance and calls EnsureReady, so the assignment
                // below only repeats what Awake set.
                var go = new GameObject("StoreManager");
                instance = go.AddComponent<StoreManager>();
                DontDestroyOnLoad(go);
                return instance;
            }
        }

        public ProductCatalog Catalog => catalog;
        public EntitlementManager Entitlements => entitlements;
        public StoreKind StoreKind => provider == null ? StoreKind.Fake : provider.StoreKind;
        /// <summary>
        /// True only when EnsureReady has created a provider and that provider reports itself
        /// initialized.
        /// </summary>
        public bool IsInitialized => provider != null && provider.IsInitialized;

        private void Awake()
        {
            // A second StoreManager destroys its own GameObject, so only the first registered
            // instance survives. Its OnDestroy then returns early because instance is not this.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);
            // Creating the catalog and provider here lets StoreKind report the real store kind as
            // soon as the component wakes, before any initialization call.
            EnsureReady();
        }

        private void OnApplicationPause(bool pause)
        {
            // Diagnostic only. The lock is free when its count is above zero. Nothing here cancels
            // or resumes a running purchase.
            StoreLog.Info($"Lifecycle pause={pause}, purchaseInProgress={purchaseInProgress}, " +
                           $"billingLockFree={billingLock.CurrentCount > 0}, focus={Application.isFocused}");
        }

        private void OnApplicationFocus(bool focus)
        {
            // Focus changes are logged only while a purchase is running and are ignored otherwise.
            if (!purchaseInProgress)
            {
                return;
            }
            StoreLog.Info($"Lifecycle focus={focus}, purchaseInProgress={purchaseInProgress}, " +
                           $"billingLockFree={billingLock.CurrentCount > 0}");
        }

        private void EnsureReady()
        {
            // Each part is filled only when it is missing, so this can be called at the top of
            // every operation without redoing work.
            if (catalog == null)
            {
                catalog = Resources.Load<ProductCatalog>("ProductCatalog");
            }
            if (provider == null)
            {
                provider = PurchaseProviderFactory.Create();
                StoreLog.Info($"Provider ready: {provider.StoreKind}");
            }
        }

        /// <summary>
        /// Runs one store operation at a time.
        /// Callers do not need to synchronize; excess requests wait for the lock.
        /// </summary>
        private async Task<T> RunExclusiveAsync<T>(Func<Task<T>> action)
        {
            // A zero timeout tries to take the slot at once. Only when another operation holds it
            // is the wait logged and then awaited with no limit.
            if (!await billingLock.WaitAsync(0))
            {
                StoreLog.Info("Waiting for other billing operation to finish");
                await billingLock.WaitAsync();
            }
            try
            {
                return await action();
            }
            finally
            {
                // Released in finally so that an exception or a faulted task from action cannot
                // leave the lock held and stall every later store call.
                billingLock.Release();
            }
        }

        public Task<StoreOperationResult<bool>> InitializeAsync()
        {
            // Public entry that takes the lock. Code that already holds the lock calls
            // InitializeUnlockedAsync instead.
            return RunExclusiveAsync(InitializeUnlockedAsync);
        }

        private Task<StoreOperationResult<bool>> InitializeUnlockedAsync()
        {
            EnsureReady();
            // A pending or successful task is reused, so every caller awaits the same single
            // provider initialization.
            if (initializeTask == null)
            {
                initializeTask = InitializeInternalAsync();
            }
            var task = initializeTask;
            if (task.Status == TaskStatus.RanToCompletion && !task.Result.Success)
            {
                initializeTask = null;
            }
            return task;
        }

        private async Task<StoreOperationResult<bool>> InitializeInternalAsync()
        {
            StoreOperationResult<bool> result;
            try
            {
                result = await provider.InitializeAsync();
            }
            catch (Exception ex)
            {
                // The exception becomes a failed result, so callers always get a
                // StoreOperationResult and the clearing step below still runs.
                result = StoreOperationResult<bool>.Fail(StoreError.From(
                    StoreErrorCode.Adapter,
                    "Provider initialization threw an exception",
                    ex.ToString()));
            }
            if (!result.Success)
            {
                // Clearing here lets the next call start a fresh initialization. An asynchronous
                // failure is cleared at this point; a synchronous one is cleared in
                // InitializeUnlockedAsync.
                initializeTask = null;
                StoreLog.Warning($"Initialize failed: {result.Error}");
                return result;
            }
            StoreLog.Info($"Initialized: {StoreKind}");
            return result;
        }

        public Task<StoreOperationResult<IReadOnlyList<StoreProduct>>> GetProductsAsync()
        {
            // A null product list means the whole catalog is queried.
            return GetProductsAsync(null);
        }

        public Task<StoreOperationResult<IReadOnlyList<StoreProduct>>> GetProductsAsync(
            IReadOnlyList<StoreProduct> products)
        {
            return RunExclusiveAsync(() => GetProductsUnlockedAsync(products));
        }

        private async Task<StoreOperationResult<IReadOnlyList<StoreProduct>>> GetProductsUnlockedAsync(
            IReadOnlyList<StoreProduct> products)
        {
            // This runs inside the held lock, so the unlocked initializer is used. The public
            // InitializeAsync would wait on the same semaphore forever.
            var initResult = await InitializeUnlockedAsync();
            if (!initResult.Success)
            {
                return StoreOperationResult<IReadOnlyList<StoreProduct>>.Fail(initResult.Error);
            }

            // A null argument means the whole catalog. If there is no catalog either, an empty
            // array is sent to the provider.
            var target = products ?? (catalog != null ? catalog.Products : Array.Empty<StoreProduct>());
            try
            {
                return await provider.GetProductsAsync(target);
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the provider are reported as Adapter errors, with the full
                // exception text in the details.
                return StoreOperationResult<IReadOnlyList<StoreProduct>>.Fail(StoreError.From(
                    StoreErrorCode.Adapter,
                    "Product query failed unexpectedly",
                    ex.ToString()));
            }
        }

        /// <summary>Purchase only — call CompletePurchaseAsync on verify success.</summary>
        public async Task<PurchaseResult> PurchaseAsync(string unifiedOrServerProductId, string userId = null, string sessionId = null)
        {
            // An overlapping purchase fails at once with Busy and does not queue behind the lock.
            // Other operations still queue normally.
            if (purchaseInProgress)
            {
                return PurchaseResult.Failed(unifiedOrServerProductId, StoreError.From(
                    StoreErrorCode.Busy, "Another purchase is already in progress", null));
            }
            purchaseInProgress = true;
            try
            {
                // Only the purchase step runs under the lock here. The caller must later call
                // CompletePurchaseAsync, which takes the lock again, to grant and consume.
                return await RunExclusiveAsync(() => PurchaseUnlockedAsync(unifiedOrServerProductId, userId, sessionId));
            }
            finally
            {
                purchaseInProgress = false;
            }
        }

        /// <summary>Purchase, verify, then consume in one serialized billing flow.</summary>
        public async Task<StoreOperationResult<PurchaseResult>> PurchaseAndCompleteAsync(
            string unifiedOrServerProductId,
            Func<PurchaseResult, Task<bool>> grant,
            string userId = null,
            string sessionId = null,
            Func<Task<StoreOperationResult<string>>> prepareRetry = null)
        {
            // Uses the same Busy rule as PurchaseAsync: while any purchase is queued or running, a
            // new one is rejected without waiting.
            if (purchaseInProgress)
            {
                return StoreOperationResult<PurchaseResult>.Fail(StoreError.From(
                    StoreErrorCode.Busy, "Another purchase is already in progress", null));
            }
            purchaseInProgress = true;
            try
            {
                StoreLog.Info("PurchaseAndComplete start: id=" + unifiedOrServerProductId);
                // The whole sequence of buy, optional recovery and retry, grant and consume runs
                // under one lock hold, so no other store call can run between the steps.
                return await RunExclusiveAsync(() => PurchaseAndCompleteUnlockedAsync(
                    unifiedOrServerProductId, grant, userId, sessionId, prepareRetry));
            }
            finally
            {
                purchaseInProgress = false;
            }
        }

        private async Task<StoreOperationResult<PurchaseResult>> PurchaseAndCompleteUnlockedAsync(
            string unifiedOrServerProductId,
            Func<PurchaseResult, Task<bool>> grant,
            string userId,
            string sessionId,
            Func<Task<StoreOperationResult<string>>> prepareRetry)
        {
            // First attempt. Success skips the recovery block entirely and goes straight to
            // completion.
            var purchase = await PurchaseUnlockedAsync(unifiedOrServerProductId, userId, sessionId);
            if (purchase == null || !purchase.Success)
            {
                var error = purchase?.Error;
                // Any failure other than AlreadyOwned is returned as it is. AlreadyOwned is also
                // returned as it is on stores without recovery support. A null purchase becomes
                // Unknown.
                if (error == null || error.Code != StoreErrorCode.AlreadyOwned ||
                    !SupportsAlreadyOwnedRecovery(StoreKind))
                {
                    return StoreOperationResult<PurchaseResult>.Fail(
                        error ?? StoreError.From(StoreErrorCode.Unknown, "Purchase failed", null));
                }

                StoreLog.Warning("AlreadyOwned: recovering unconsumed purchase id=" + unifiedOrServerProductId);
                // Recovery grants and completes the owned purchase with the same grant callback.
                // This means grant can run twice in one call: once for the recovered purchase and
                // once for the retried one.
                var recovery = await RecoverAlreadyOwnedUnlockedAsync(unifiedOrServerProductId, grant);
                if (!recovery.Success)
                {
                    return StoreOperationResult<PurchaseResult>.Fail(recovery.Error);
                }

                StoreLog.Info("AlreadyOwned recovered, retrying purchase: id=" + unifiedOrServerProductId);
                var retryProductId = unifiedOrServerProductId;
                // prepareRetry can supply a different product id for the second attempt. A throw,
                // a failed result or empty Data stops the flow with RecoveryFailed, even though
                // the owned purchase has already been completed by this point.
                if (prepareRetry != null)
                {
                    StoreOperationResult<string> prepared;
                    try
                    {
                        prepared = await prepareRetry();
                    }
                    catch (Exception ex)
                    {
                        return StoreOperationResult<PurchaseResult>.Fail(StoreError.From(
                            StoreErrorCode.RecoveryFailed, "Could not prepare the purchase retry", ex.ToString()));
                    }
                    if (prepared == null || !prepared.Success || string.IsNullOrEmpty(prepared.Data))
                    {
                        return StoreOperationResult<PurchaseResult>.Fail(StoreError.From(
                            StoreErrorCode.RecoveryFailed, "Could not prepare the purchase retry",
                            prepared?.Error?.ToString()));
                    }
                    retryProductId = prepared.Data;
                }

                // There is only one retry. If the store still reports AlreadyOwned after recovery,
                // that error is wrapped as RecoveryFailed with the original error text in its
                // details.
                purchase = await PurchaseUnlockedAsync(retryProductId, userId, sessionId);
                if (purchase == null || !purchase.Success)
                {
                    error = purchase?.Error;
                    if (error != null && error.Code == StoreErrorCode.AlreadyOwned)
                    {
                        return StoreOperationResult<PurchaseResult>.Fail(StoreError.From(
                            StoreErrorCode.RecoveryFailed,
                            "Item is still owned after consuming the pending purchase",
                            error.ToString()));
                    }
                    return StoreOperationResult<PurchaseResult>.Fail(
                        error ?? StoreError.From(StoreErrorCode.Unknown, "Purchase retry failed", null));
                }
            }
            // Reached after a first-try success or a successful retry. The overall result is Ok
            // only when completion succeeds: grant, plus consume for consumables.
            var complete = await CompletePurchaseUnlockedAsync(purchase, grant);
            if (!complete.Success)
            {
                return StoreOperationResult<PurchaseResult>.Fail(complete.Error);
            }
            return StoreOperationResult<PurchaseResult>.Ok(purchase);
        }

        private static bool SupportsAlreadyOwnedRecovery(StoreKind kind)
        {
            // Only Bazaar and Myket store kinds take the AlreadyOwned recovery path. On other
            // kinds that error goes straight back to the caller.
            return kind == StoreKind.Bazaar || kind == StoreKind.Myket;
        }

        private async Task<PurchaseResult> PurchaseUnlockedAsync(string unifiedOrServerProductId, string userId, string sessionId)
        {
            try
            {
                // An initialization failure becomes a failed PurchaseResult carrying the init
                // error, not an exception.
                var initResult = await InitializeUnlockedAsync();
                if (!initResult.Success)
                {
                    return PurchaseResult.Failed(unifiedOrServerProductId, initResult.Error);
                }

                string resolvedSku;
                StoreProduct product;
                // Fake skips catalog resolution. An empty id becomes fake_item and the product is
                // treated as a consumable, and CompletePurchaseUnlockedAsync makes the same
                // choices for Fake.
                if (StoreKind == StoreKind.Fake)
                {
                    resolvedSku = string.IsNullOrEmpty(unifiedOrServerProductId)
                        ? "fake_item"
                        : unifiedOrServerProductId;
                    product = StoreProduct.FromServerSku(resolvedSku, StoreKind.Fake, StoreProductType.Consumable);
                    StoreLog.Info("Fake purchase auto-confirm (no marketplace): sku=" + resolvedSku);
                }
                else
                {
                    // On a real store the catalog maps the caller's id to a SKU. A missing
                    // resolution or an empty SKU fails as InvalidProduct before the provider is
                    // called.
                    var resolution = ProductResolver.Resolve(catalog, unifiedOrServerProductId, StoreKind);
                    if (resolution == null || string.IsNullOrEmpty(resolution.Sku))
                    {
                        return PurchaseResult.Failed(unifiedOrServerProductId, StoreError.From(
                            StoreErrorCode.InvalidProduct, "Product id / SKU is empty", null));
                    }
                    resolvedSku = resolution.Sku;
                    product = resolution.Product;
                    StoreLog.Info($"Purchase start: id={unifiedOrServerProductId}, sku={resolvedSku}, catalog={resolution.FromCatalog}");
                }

                // userId and sessionId may be null. Whatever PurchasePayload.Create builds from
                // them is sent with the purchase.
                var payload = PurchasePayload.Create(userId, sessionId);
                var result = await provider.PurchaseAsync(product, resolvedSku, payload);
                if (!result.Success)
                {
                    StoreLog.Warning($"Purchase failed: id={unifiedOrServerProductId}, {result.Error}");
                    return PurchaseResult.Failed(unifiedOrServerProductId, result.Error);
                }

                // The provider's result object is updated in place. UnifiedProductId keeps the
                // caller's id exactly as passed, because CompletePurchaseUnlockedAsync resolves
                // the product again from it. Sku holds the resolved store SKU.
                var purchase = result.Data;
                purchase.Success = true;
                purchase.UnifiedProductId = unifiedOrServerProductId;
                purchase.Sku = resolvedSku;

                // The transaction is recorded before any grant, so the ledger knows about the
                // order even if the app never completes it.
                entitlements.StoreTransaction(unifiedOrServerProductId, purchase.OrderId, purchase.PurchaseToken);
                StoreLog.Info($"Purchase ok: id={unifiedOrServerProductId}, sku={resolvedSku}, hasOrder={!string.IsNullOrEmpty(purchase.OrderId)}, hasToken={!string.IsNullOrEmpty(purchase.PurchaseToken)}");
                return purchase;
            }
            catch (Exception ex)
            {
                // Any exception from resolution, payload or provider becomes an Unknown failure.
                // Only the message is logged, while the full exception text goes into the error
                // details.
                StoreLog.Error("Purchase exception: " + ex.Message);
                return PurchaseResult.Failed(unifiedOrServerProductId, StoreError.From(
                    StoreErrorCode.Unknown, "Purchase failed unexpectedly", ex.ToString()));
            }
        }

        public Task<StoreOperationResult<bool>> CompletePurchaseAsync(
            PurchaseResult purchase,
            Func<PurchaseResult, Task<bool>> grant)
        {
            // Second phase for a purchase made through PurchaseAsync. It takes the billing lock
            // again, and it also accepts purchases returned by GetPurchasesAsync.
            return RunExclusiveAsync(() => CompletePurchaseUnlockedAsync(purchase, grant));
        }

        private async Task<StoreOperationResult<bool>> CompletePurchaseUnlockedAsync(
            PurchaseResult purchase,
            Func<PurchaseResult, Task<bool>> grant)
        {
            // Failed purchases carry their own error forward, and a null purchase gets Unknown.
            if (purchase == null || !purchase.Success)
            {
                return StoreOperationResult<bool>.Fail(purchase?.Error ?? StoreError.From(
                    StoreErrorCode.Unknown, "Purchase is null", null));
            }

            // Only the provider object and the catalog are ensured here. No provider
            // initialization is attempted on this path.
            EnsureReady();

            string resolvedSku;
            StoreProduct product;
            if (StoreKind == StoreKind.Fake)
            {
                // Fake picks Sku first, then UnifiedProductId, then fake_item. These match the
                // defaults PurchaseUnlockedAsync used, and the item is again treated as
                // consumable.
                resolvedSku = !string.IsNullOrEmpty(purchase.Sku) ? purchase.Sku : purchase.UnifiedProductId;
                if (string.IsNullOrEmpty(resolvedSku))
                {
                    resolvedSku = "fake_item";
                }
                product = StoreProduct.FromServerSku(
                    resolvedSku, StoreKind.Fake, StoreProductType.Consumable);
            }
            else
            {
                // The product is resolved from UnifiedProductId, and the resolved type decides
                // whether the purchase is consumed.
                var resolution = ProductResolver.Resolve(catalog, purchase.UnifiedProductId, StoreKind);
                if (resolution == null)
                {
                    return StoreOperationResult<bool>.Fail(StoreError.From(StoreErrorCode.InvalidProduct,
                        "Cannot resolve product", null));
                }
                product = resolution.Product;
                resolvedSku = resolution.Sku;
            }
            var isConsumable = product.ProductType == StoreProductType.Consumable;

            // A consumable needs at least one of token or order id, because the
            // processed-transaction check and the consume call rely on them.
            if (isConsumable && string.IsNullOrEmpty(purchase.PurchaseToken) &&
                string.IsNullOrEmpty(purchase.OrderId))
            {
                return StoreOperationResult<bool>.Fail(StoreError.From(StoreErrorCode.Adapter,
                    "Consumable purchase has no token/orderId", null));
            }

            // Already processed: either a transaction we previously granted and consumed,
            // or (non-consumable) a product already on the entitlement ledger. In both
            // cases the app-side grant is already done — skip straight to consume so the
            // store is reconciled and the item never stays "owned forever".
            var alreadyProcessed = isConsumable
                ? entitlements.IsTransactionProcessed(purchase.OrderId, purchase.PurchaseToken)
                : entitlements.IsGranted(purchase.UnifiedProductId);

            if (!alreadyProcessed)
            {
                // A missing callback fails only purchases not yet processed. Purchases already
                // processed skip this block and are still consumed.
                if (grant == null)
                {
                    return StoreOperationResult<bool>.Fail(StoreError.From(
                        StoreErrorCode.GrantFailed, "Grant callback is null", null));
                }

                bool ok;
                try
                {
                    // The grant is given 60 seconds through StoreTask.WaitWithTimeout. An
                    // exception from the callback or from the wait is reported as GrantFailed, and
                    // nothing is consumed.
                    ok = await StoreTask.WaitWithTimeout(
                        grant(purchase),
                        TimeSpan.FromSeconds(60),
                        "Grant callback timed out");
                }
                catch (Exception ex)
                {
                    return StoreOperationResult<bool>.Fail(StoreError.From(StoreErrorCode.GrantFailed,
                        "Grant callback threw an exception", ex.ToString()));
                }

                if (!ok)
                {
                    // Do NOT consume: the purchase stays owned in the store so a later
                    // verify/grant attempt (or the startup recover pass) can finish it.
                    // Consuming here would destroy the user's token / leave them with
                    // an item in their account that the app never gave them.
                    StoreLog.Warning("Consume skipped (grant failed): id=" +
                                     purchase.UnifiedProductId +
                                     ", purchase stays owned until verify succeeds.");
                    return StoreOperationResult<bool>.Fail(StoreError.From(
                        StoreErrorCode.GrantFailed, "Grant callback returned false", null));
                }

                // The ledger is updated after a successful grant and before consume. If consume
                // then fails, a later pass finds the transaction processed and only consumes, so
                // the grant is not given a second time.
                if (isConsumable)
                {
                    entitlements.MarkTransactionProcessed(purchase.OrderId, purchase.PurchaseToken);
                }
                else
                {
                    entitlements.TryMarkGranted(purchase.UnifiedProductId, purchase.OrderId, purchase.PurchaseToken);
                }
            }
            else
            {
                StoreLog.Info("Grant skipped (already processed): " + purchase.UnifiedProductId);
            }

            // Non-consumables are never consumed here. They stay owned in the store and are
            // tracked through the ledger alone.
            if (isConsumable)
            {
                // The purchase's own Sku takes priority over the resolved one, so recovered
                // purchases are consumed under the SKU the store reported.
                var sku = string.IsNullOrEmpty(purchase.Sku) ? resolvedSku : purchase.Sku;
                var tokenLen = purchase.PurchaseToken?.Length ?? 0;
                StoreLog.Info($"Consume start: sku={sku}, tokenLen={tokenLen}");
                StoreOperationResult<bool> consume;
                try
                {
                    consume = await provider.ConsumeAsync(sku, purchase.PurchaseToken);
                }
                catch (Exception ex)
                {
                    // A throw is turned into an Adapter failure, so both outcomes go through the
                    // failure branch below.
                    consume = StoreOperationResult<bool>.Fail(StoreError.From(StoreErrorCode.Adapter,
                        "Consume failed unexpectedly", ex.ToString()));
                }

                if (!consume.Success)
                {
                    StoreLog.Warning($"Consume failed: sku={sku}, {consume.Error} " +
                                     "(purchase stays owned; recovery will retry consume)");
                    // Returning the consume failure leaves the grant recorded in the ledger; the
                    // grant is not undone.
                    return consume;
                }
                StoreLog.Info("Consumed: " + sku);
            }

            return StoreOperationResult<bool>.Ok(true);
        }

        public Task<StoreOperationResult<IReadOnlyList<PurchaseResult>>> GetPurchasesAsync()
        {
            // A null product list means the whole catalog is queried.
            return GetPurchasesAsync(null);
        }

        public Task<StoreOperationResult<IReadOnlyList<PurchaseResult>>> GetPurchasesAsync(
            IReadOnlyList<StoreProduct> products)
        {
            return RunExclusiveAsync(() => GetPurchasesUnlockedAsync(products));
        }

        private async Task<StoreOperationResult<IReadOnlyList<PurchaseResult>>> GetPurchasesUnlockedAsync(
            IReadOnlyList<StoreProduct> products)
        {
            // Initialization failure is returned as a failed list result before the provider is
            // queried.
            var initResult = await InitializeUnlockedAsync();
            if (!initResult.Success)
            {
                return StoreOperationResult<IReadOnlyList<PurchaseResult>>.Fail(initResult.Error);
            }

            // Same fallback as the product query: a null argument means catalog products, and with
            // no catalog an empty array is used.
            var queryProducts = products ?? (catalog != null ? catalog.Products : Array.Empty<StoreProduct>());
            StoreLog.Info($"GetPurchases start: count={(queryProducts != null ? queryProducts.Count : 0)}");
            StoreOperationResult<IReadOnlyList<PurchaseResult>> result;
            try
            {
                result = await provider.GetPurchasesAsync(queryProducts);
            }
            catch (Exception ex)
            {
                return StoreOperationResult<IReadOnlyList<PurchaseResult>>.Fail(StoreError.From(
                    StoreErrorCode.Adapter, "Purchase history failed unexpectedly", ex.ToString()));
            }
            // A provider failure is passed back unchanged, and the ledger is not touched.
            if (!result.Success)
            {
                return result;
            }

            // Each returned purchase that has a product id is written to the ledger. Purchases
            // without one are still returned but are not recorded. The original result is
            // returned, so its Data can still be null.
            var purchases = result.Data ?? Array.Empty<PurchaseResult>();
            foreach (var purchase in purchases)
            {
                if (!string.IsNullOrEmpty(purchase.UnifiedProductId))
                {
                    entitlements.StoreTransaction(purchase.UnifiedProductId, purchase.OrderId, purchase.PurchaseToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the purchase the store reports as owned for this product and runs it through
        /// CompletePurchaseUnlockedAsync. The stuck item is granted, unless already processed, and
        /// consumed if consumable, before the caller retries the purchase.
        /// </summary>
        private async Task<StoreOperationResult<PurchaseResult>> RecoverAlreadyOwnedUnlockedAsync(
            string unifiedOrServerProductId,
            Func<PurchaseResult, Task<bool>> grant)
        {
            // A grant callback is required up front, because completing an unprocessed owned
            // purchase needs one.
            if (grant == null)
            {
                return StoreOperationResult<PurchaseResult>.Fail(StoreError.From(
                    StoreErrorCode.RecoveryFailed, "AlreadyOwned recovery needs a grant callback", null));
            }

            // Resolution falls back to the raw id. For example, if coins_big has no catalog match,
            // coins_big itself is used as the SKU and a consumable product is built from it, so
            // the query asks for a single product. A resolution with a null Product gives an empty
            // query list.
            var resolution = ProductResolver.Resolve(catalog, unifiedOrServerProductId, StoreKind);
            var sku = resolution != null && !string.IsNullOrEmpty(resolution.Sku)
                ? resolution.Sku
                : unifiedOrServerProductId;
            var product = resolution != null
                ? resolution.Product
                : StoreProduct.FromServerSku(sku, StoreKind, StoreProductType.Consumable);
            IReadOnlyList<StoreProduct> queryProducts = product != null
                ? new[] { product }
                : Array.Empty<StoreProduct>();

            // Uses the unlocked query, which also writes the returned purchases to the ledger.
            var purchasesResult = await GetPurchasesUnlockedAsync(queryProducts);
            if (!purchasesResult.Success)
            {
                return StoreOperationResult<PurchaseResult>.Fail(StoreError.From(
                    StoreErrorCode.RecoveryFailed, "Could not query the owned purchase",
                    purchasesResult.Error?.ToString()));
            }

            PurchaseResult match = null;
            var purchases = purchasesResult.Data ?? Array.Empty<PurchaseResult>();
            foreach (var purchase in purchases)
            {
                if (purchase == null)
                {
                    continue;
                }
                // The first purchase that matches on either field, against either the resolved SKU
                // or the caller's id, wins. For example, if id coins_big resolves to SKU
                // store_coins_2, a purchase whose Sku is store_coins_2 matches on the first test
                // even when its UnifiedProductId is empty.
                if (SameSku(purchase.Sku, sku) || SameSku(purchase.Sku, unifiedOrServerProductId) ||
                    SameSku(purchase.UnifiedProductId, unifiedOrServerProductId) ||
                    SameSku(purchase.UnifiedProductId, sku))
                {
                    match = purchase;
                    break;
                }
            }

            if (match == null)
            {
                return StoreOperationResult<PurchaseResult>.Fail(StoreError.From(
                    StoreErrorCode.RecoveryFailed, "No owned purchase found for this product", null));
            }

            // The match is prepared like a fresh purchase so completion accepts it. It is marked
            // successful, given the caller's id (or its own Sku when that id is empty), and given
            // the resolved SKU if the store sent none.
            match.Success = true;
            match.UnifiedProductId = string.IsNullOrEmpty(unifiedOrServerProductId) ? match.Sku : unifiedOrServerProductId;
            if (string.IsNullOrEmpty(match.Sku))
            {
                match.Sku = sku;
            }

            StoreOperationResult<bool> complete;
            try
            {
                complete = await CompletePurchaseUnlockedAsync(match, grant);
            }
            catch (Exception ex)
            {
                return StoreOperationResult<PurchaseResult>.Fail(StoreError.From(
                    StoreErrorCode.RecoveryFailed, "Owned purchase recovery threw", ex.ToString()));
            }
            if (!complete.Success)
            {
                // Both grant failures and consume failures are reported here as RecoveryFailed,
                // with the inner error text as details.
                return StoreOperationResult<PurchaseResult>.Fail(StoreError.From(
                    StoreErrorCode.RecoveryFailed, "Owned purchase could not be verified and consumed",
                    complete.Error?.ToString()));
            }

            StoreLog.Info("AlreadyOwned recovered: sku=" + match.Sku + ", " +
                          $"hasToken={!string.IsNullOrEmpty(match.PurchaseToken)}");
            // PurchaseAndCompleteUnlockedAsync reads only Success and Error from this result, not
            // the returned purchase.
            return StoreOperationResult<PurchaseResult>.Ok(match);
        }

        private static bool SameSku(string left, string right)
        {
            // Empty or null values never match, not even each other. A purchase with no Sku
            // therefore cannot match an empty id.
            return !string.IsNullOrEmpty(left) && !string.IsNullOrEmpty(right) &&
                   string.Equals(left, right, StringComparison.Ordinal);
        }

        public Task<StoreOperationResult<int>> RecoverPendingConsumablesAsync(
            Func<PurchaseResult, Task<bool>> grant,
            IReadOnlyList<StoreProduct> products = null)
        {
            return RunExclusiveAsync<StoreOperationResult<int>>(async () =>
            {
                // The flag is read after the lock is taken. A purchase sets it before queuing for
                // the lock, so a recovery that wins the lock while a purchase is waiting still
                // steps aside and reports zero.
                if (purchaseInProgress)
                {
                    StoreLog.Info("Skip pending recover (purchase in progress)");
                    return StoreOperationResult<int>.Ok(0);
                }

                return await RecoverPendingUnlockedAsync(grant, products);
            });
        }

        private async Task<StoreOperationResult<int>> RecoverPendingUnlockedAsync(
            Func<PurchaseResult, Task<bool>> grant,
            IReadOnlyList<StoreProduct> products)
        {
            // A null list queries the whole catalog through GetPurchasesUnlockedAsync, which also
            // records every returned transaction in the ledger.
            var purchasesResult = await GetPurchasesUnlockedAsync(products);
            if (!purchasesResult.Success)
            {
                return StoreOperationResult<int>.Fail(purchasesResult.Error);
            }

            var recovered = 0;
            var purchases = purchasesResult.Data ?? Array.Empty<PurchaseResult>();
            foreach (var purchase in purchases)
            {
                // Null entries and entries with neither a SKU nor a product id cannot be resolved
                // or completed, so they are skipped.
                if (purchase == null || (string.IsNullOrEmpty(purchase.Sku) &&
                    string.IsNullOrEmpty(purchase.UnifiedProductId)))
                {
                    continue;
                }
                // UnifiedProductId is preferred as the lookup key, with Sku as the fallback.
                var key = purchase.UnifiedProductId ?? purchase.Sku;
                var resolution = ProductResolver.Resolve(catalog, key, StoreKind);
                // Everything not resolved as NonConsumable is completed, including purchases the
                // catalog does not resolve at all. Non-consumables are left to
                // RestoreNonConsumablesAsync.
                if (resolution == null ||
                    resolution.Product.ProductType != StoreProductType.NonConsumable)
                {
                    // Fields are filled in so that CompletePurchaseUnlockedAsync accepts the entry
                    // as a successful purchase keyed by the same id.
                    purchase.Success = true;
                    purchase.UnifiedProductId = key;
                    if (string.IsNullOrEmpty(purchase.Sku))
                    {
                        purchase.Sku = key;
                    }
                    StoreOperationResult<bool> complete;
                    try
                    {
                        // grant is not checked here. With a null callback,
                        // CompletePurchaseUnlockedAsync fails unprocessed purchases with
                        // GrantFailed, and only already processed ones get consumed.
                        complete = await CompletePurchaseUnlockedAsync(purchase, grant);
                    }
                    catch (Exception ex)
                    {
                        StoreLog.Warning("Pending consume recover failed: " + ex.Message);
                        // One failing purchase is logged and skipped so the rest are still tried.
                        continue;
                    }
                    if (complete.Success)
                    {
                        recovered++;
                    }
                    else
                    {
                        StoreLog.Warning($"Pending consume recover skipped: {complete.Error}");
                    }
                }
            }

            StoreLog.Info($"Recovered pending consumables: {recovered}");
            // Returns Ok even when some items failed, with the count of completions that
            // succeeded. For example, it returns 2 of 3 when one grant returns false. It fails
            // only when the purchase query fails.
            return StoreOperationResult<int>.Ok(recovered);
        }

        public Task<StoreOperationResult<int>> RestoreNonConsumablesAsync(
            Func<PurchaseResult, Task<bool>> grant)
        {
            return RunExclusiveAsync(() => RestoreNonConsumablesUnlockedAsync(grant));
        }

        private async Task<StoreOperationResult<int>> RestoreNonConsumablesUnlockedAsync(
            Func<PurchaseResult, Task<bool>> grant)
        {
            // Always queries the whole catalog, so purchases outside the catalog are not returned
            // here.
            var purchasesResult = await GetPurchasesUnlockedAsync(null);
            if (!purchasesResult.Success)
            {
                return StoreOperationResult<int>.Fail(purchasesResult.Error);
            }

            var restored = 0;
            var purchases = purchasesResult.Data ?? Array.Empty<PurchaseResult>();
            foreach (var purchase in purchases)
            {
                var resolution = ProductResolver.Resolve(catalog, purchase.UnifiedProductId ?? purchase.Sku, StoreKind);
                // Only catalog products of type NonConsumable are restored; everything else is
                // left to pending recovery.
                if (resolution == null || resolution.Product.ProductType != StoreProductType.NonConsumable)
                {
                    continue;
                }
                // Products the ledger already marks as granted are skipped, so repeated restores
                // call grant only for new ones.
                if (entitlements.IsGranted(resolution.Product.UnifiedProductId))
                {
                    continue;
                }

                // The purchase is relabelled with the catalog's unified id, so the grant callback
                // and the ledger use the same id as the other paths.
                purchase.UnifiedProductId = resolution.Product.UnifiedProductId;
                // A null callback counts as not granted. Nothing is consumed here; restore only
                // grants and records.
                var ok = grant != null && await grant(purchase);
                if (ok)
                {
                    entitlements.TryMarkGranted(purchase.UnifiedProductId, purchase.OrderId, purchase.PurchaseToken);
                    restored++;
                }
            }

            StoreLog.Info($"Restored non-consumables: {restored}");
            return StoreOperationResult<int>.Ok(restored);
        }

        public Task<StoreOperationResult<bool>> ConsumeAsync(string unifiedOrServerProductId, string purchaseToken)
        {
            // A direct consume that bypasses the ledger. There is no grant check and no processed
            // mark, only SKU resolution and the provider call.
            return RunExclusiveAsync(() => ConsumeUnlockedAsync(unifiedOrServerProductId, purchaseToken));
        }

        private async Task<StoreOperationResult<bool>> ConsumeUnlockedAsync(
            string unifiedOrServerProductId, string purchaseToken)
        {
            var initResult = await InitializeUnlockedAsync();
            if (!initResult.Success)
            {
                // The initialization result already has the bool result type, so it is returned
                // unchanged.
                return initResult;
            }

            var resolution = ProductResolver.Resolve(catalog, unifiedOrServerProductId, StoreKind);
            if (resolution == null || string.IsNullOrEmpty(resolution.Sku))
            {
                return StoreOperationResult<bool>.Fail(StoreError.From(StoreErrorCode.InvalidProduct,
                    "Cannot resolve SKU", null));
            }

            try
            {
                // The token is passed through as given. The SKU always comes from the catalog
                // resolution, not from the caller's id.
                return await provider.ConsumeAsync(resolution.Sku, purchaseToken);
            }
            catch (Exception ex)
            {
                return StoreOperationResult<bool>.Fail(StoreError.From(StoreErrorCode.Adapter,
                    "Consume failed unexpectedly", ex.ToString()));
            }
        }

        private void OnDestroy()
        {
            // Only the registered instance shuts down the shared provider and clears the
            // singleton. A duplicate destroyed in Awake returns here.
            if (instance != this)
            {
                return;
            }
            provider?.Dispose();
            provider = null;
            // Clearing the static reference lets the next Instance access create a fresh component
            // with a new provider.
            instance = null;
            billingLock.Dispose();
        }
    }
}
