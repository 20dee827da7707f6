/*
 * Coordinates a set of attribution provider adapters. The constructor pairs each configured
 * provider entry with a registered adapter by trimmed, case-insensitive name and fixes its
 * starting state. InitializeAsync brings eligible providers to Ready behind consent and identity
 * gates. The Track methods validate input, route the event, save one pending delivery per selected
 * provider to an outbox store and then flush. FlushAsync, run one pass at a time, hands due
 * deliveries to their adapters through the dispatcher, writes each outcome back to the store and
 * schedules a single wake-up that runs maintenance and flushes again. Per-provider state is
 * guarded by one lock, and ShutdownAsync cancels the shared lifetime token that ends timers and
 * in-flight provider calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution
{
    /// <summary>
    /// Unity-compatible public facade over the registered attribution providers.
    /// </summary>
    public sealed class SelvoroAttributionManager
    {
        /// <summary>
        /// Mutable runtime record pairing a configured entry with its adapter, which is null when
        /// no adapter of that name was registered. Provider, Config, Capabilities, Mapper,
        /// RetryPolicy and ConfigurationFaulted are set once in the constructor. After
        /// construction, State, the counters, InitializationTask and the Last* fields are written
        /// under stateGate.
        /// </summary>
        private sealed class RuntimeProvider
        {
            public IAttributionProvider Provider;
            public AttributionProviderConfig Config;
            /// <summary>
            /// Lifecycle state. Reads go through StateOf, and every write after construction
            /// happens under stateGate.
            /// </summary>
            public ProviderState State;
            public ProviderCapabilities Capabilities;
            public AttributionEventMapper Mapper;
            public AttributionRetryPolicy RetryPolicy;
            public string LastFailureType;
            public string LastMessage;
            public DateTime? LastInitializationUtc;
            public DateTime? LastSuccessfulDispatchUtc;
            public DateTime? LastFailureUtc;
            /// <summary>
            /// Counts retries scheduled by dispatch, plus manual retries of a Failed provider.
            /// Reset to zero when an initialization attempt reaches Ready.
            /// </summary>
            public int RetryCount;
            /// <summary>
            /// Deliveries for this provider that were saved and not yet accepted. It is incremented
            /// after each successful save and decremented only on AcceptedBySdk, never below zero.
            /// </summary>
            public int PendingDeliveries;
            /// <summary>
            /// The in-flight initialization attempt that concurrent callers share. It is cleared in
            /// the attempt's finally block and by RetryProvider.
            /// </summary>
            public Task InitializationTask;
            /// <summary>
            /// Set only when the constructor finds a capability mismatch. Such a provider never
            /// starts an initialization attempt, and its deliveries become FailedPermanent.
            /// </summary>
            public bool ConfigurationFaulted;
        }

        private readonly AttributionConfig config;
        private readonly IAttributionEventStore eventStore;
        private readonly IAttributionDispatcher dispatcher;
        private readonly IAttributionLogger logger;
        private readonly AttributionRouter router;
        private readonly AttributionRetryPolicy retryPolicy;
        private readonly AttributionDiagnostics diagnostics;
        /// <summary>
        /// Keyed by trimmed provider name, case-insensitively, so a lookup of "alpha" finds an
        /// entry configured as "Alpha". It is filled only by the constructor, which is why other
        /// methods enumerate it without taking the lock.
        /// </summary>
        private readonly Dictionary<string, RuntimeProvider> providers = new Dictionary<string, RuntimeProvider>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards provider runtime fields, initializationTask and the wakeup source.
        /// </summary>
        private readonly object stateGate = new object();
        /// <summary>
        /// One-slot semaphore that makes FlushAsync passes run one at a time. A second caller waits
        /// until the first pass releases it.
        /// </summary>
        private readonly SemaphoreSlim flushGate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Cancelled by ShutdownAsync. Every provider timeout source and wake-up source is linked
        /// to it, so shutdown ends pending delays and in-flight provider calls.
        /// </summary>
        private readonly CancellationTokenSource lifetime = new CancellationTokenSource();

        /// <summary>
        /// The currently scheduled wake-up. Replacing it cancels and disposes the previous source,
        /// so at most one delay is live.
        /// </summary>
        private CancellationTokenSource wakeup;
        /// <summary>
        /// The single initialization run that every InitializeAsync call awaits.
        /// </summary>
        private Task initializationTask;
        private volatile string userId;
        /// <summary>
        /// True from the first InitializeAsync call, before any provider finishes. From that point
        /// tracking and flushing are accepted.
        /// </summary>
        private volatile bool initialized;
        /// <summary>
        /// Set once the provider initialization pass ends, successfully or not. ComputeSystemState
        /// uses it to stop reporting Initializing.
        /// </summary>
        private volatile bool initializationCompleted;
        private volatile bool shuttingDown;
        /// <summary>
        /// Replaced as a whole snapshot by InitializeAsync and SetConsent instead of being mutated
        /// in place.
        /// </summary>
        private ConsentSettings consent = new ConsentSettings();
        /// <summary>
        /// Outbox counts cached from the last store stats read. The synchronous GetStatus reports
        /// them, and FlushAsync uses the pending count to decide on the fallback wake-up.
        /// </summary>
        private int lastKnownPendingCount;
        private int lastKnownStoredCount;
        /// <summary>
        /// Unix milliseconds of the last prune. Because it starts at zero, the first maintenance
        /// pass always prunes.
        /// </summary>
        private long lastPruneUnixMilliseconds;

        /// <summary>
        /// Builds the collaborators, using defaults for any omitted store, dispatcher or logger,
        /// then creates one runtime record per distinct configured provider name. A null config
        /// throws. A null provider list leaves every enabled configured entry NotRegistered.
        /// </summary>
        public SelvoroAttributionManager(AttributionConfig config, IEnumerable<IAttributionProvider> registeredProviders, IAttributionEventStore eventStore = null, IAttributionDispatcher dispatcher = null, IAttributionLogger logger = null, SynchronizationContext synchronizationContext = null)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            this.config = config;
            this.logger = logger ?? new UnityAttributionLogger(config.debugLogging);
            this.diagnostics = new AttributionDiagnostics(config.diagnosticsHistorySize);

            // The default file-backed outbox takes its size, idempotency and retention limits from
            // config.
            this.eventStore = eventStore ?? new FileAttributionEventStore(
                config.maximumStoredEvents,
                config.maximumOutboxBytes,
                config.maximumIdempotencyKeys,
                config.terminalRecordRetentionHours,
                config.idempotencyRetentionDays,
                this.logger);

            // Without an explicit context, this uses the SynchronizationContext current on the
            // constructing thread, so the thread the manager is built on matters.
            this.dispatcher = dispatcher ?? new SynchronizationContextAttributionDispatcher(synchronizationContext ?? SynchronizationContext.Current);
            this.router = new AttributionRouter(config);
            // Manager-wide retry schedule. Each provider receives a derived policy through
            // ForProvider further down.
            this.retryPolicy = new AttributionRetryPolicy(
                config.maximumRetryAttempts,
                config.retryBaseSeconds,
                config.retryMaximumSeconds,
                config.retryJitterRatio);

            // The first pass indexes registered adapters by trimmed, case-insensitive name. An
            // adapter with no matching config entry never gets a runtime record, so it is never
            // used.
            Dictionary<string, IAttributionProvider> runtimeByName = new Dictionary<string, IAttributionProvider>(StringComparer.OrdinalIgnoreCase);
            if (registeredProviders != null)
            {
                foreach (IAttributionProvider provider in registeredProviders)
                {
                    // Null adapters and blank names are skipped silently. Two adapters whose names
                    // differ only by case or surrounding spaces, such as "Alpha" and " alpha",
                    // throw.
                    if (provider == null || string.IsNullOrWhiteSpace(provider.Name))
                        continue;
                    string name = provider.Name.Trim();
                    if (runtimeByName.ContainsKey(name))
                        throw new ArgumentException("Duplicate attribution provider name: " + name, "registeredProviders");
                    runtimeByName.Add(name, provider);
                }
            }

            if (config.providers != null)
            {
                // The second pass creates the runtime records, driven by config order rather than
                // by the adapter list.
                foreach (AttributionProviderConfig providerConfig in config.providers)
                {
                    if (providerConfig == null || string.IsNullOrWhiteSpace(providerConfig.providerName))
                        continue;
                    string name = providerConfig.providerName.Trim();
                    // A repeated configured name keeps the first entry; later duplicates are
                    // ignored rather than rejected.
                    if (providers.ContainsKey(name))
                        continue;

                    IAttributionProvider provider;
                    // A miss leaves provider null, which the state selection below turns into
                    // NotRegistered for an enabled entry.
                    runtimeByName.TryGetValue(name, out provider);

                    RuntimeProvider record = new RuntimeProvider
                    {
                        Provider = provider,
                        Config = providerConfig,
                        Capabilities = provider != null ? InferCapabilities(provider) : ProviderCapabilities.None,
                        Mapper = new AttributionEventMapper(name, providerConfig.eventMappings, providerConfig.parameterMappings),
                        RetryPolicy = retryPolicy.ForProvider(providerConfig)
                    };

                    // Starting state precedence: a disabled entry is Disabled even when its
                    // adapter is missing or mismatched. An enabled entry without an adapter is
                    // NotRegistered. Otherwise the entry is Registered, or Failed with
                    // ConfigurationFaulted when validation returns an error.
                    if (!providerConfig.enabled)
                    {
                        record.State = ProviderState.Disabled;
                    }
                    else if (provider == null)
                    {
                        record.State = ProviderState.NotRegistered;
                    }
                    else
                    {
                        record.State = ProviderState.Registered;
                        // A capability mismatch is permanent for this instance.
                        // InitializeProviderAsync stops at ConfigurationFaulted, and
                        // DispatchOneAsync fails the provider's deliveries permanently.
                        string validationError = ValidateCapabilities(provider, providerConfig, record.Capabilities);
                        if (validationError != null)
                        {
                            record.State = ProviderState.Failed;
                            record.ConfigurationFaulted = true;
                            record.LastFailureType = "CapabilityMismatch";
                            record.LastMessage = validationError;
                            record.LastFailureUtc = DateTime.UtcNow;
                            this.logger.Log(AttributionLogLevel.Error, "Provider=" + name + " Operation=Configure Error=CapabilityMismatch " + validationError);
                        }
                    }

                    // The warning is only for entries that are switched on; a disabled entry
                    // without an adapter is silent.
                    if (provider == null && providerConfig.enabled)
                        this.logger.Log(AttributionLogLevel.Warning, "Provider=" + name + " is configured but no adapter was registered for it.");

                    providers.Add(name, record);
                }
            }
        }

        /// <summary>
        /// Computed from a fresh provider snapshot on every read, so it reflects the latest
        /// provider states.
        /// </summary>
        public AttributionSystemState State
        {
            get { return ComputeSystemState(SnapshotProviderStatus()); }
        }

        public AttributionDiagnostics Diagnostics
        {
            get { return diagnostics; }
        }

        /// <summary>
        /// Settings of the named provider; settings without a configuration when
        /// the provider is unknown.
        /// </summary>
        public AttributionProviderSettings GetProviderSettings(string providerName)
        {
            RuntimeProvider runtime;
            if (!string.IsNullOrWhiteSpace(providerName) && providers.TryGetValue(providerName.Trim(), out runtime))
                return new AttributionProviderSettings(runtime.Config);
            return new AttributionProviderSettings(null);
        }

        /// <summary>
        /// Idempotent start: only the first call records initialConsent and starts the run with its
        /// token. Later calls ignore both and await the same run before returning a status
        /// snapshot. A null initialConsent keeps the current consent settings.
        /// </summary>
        public Task<AttributionStatusSnapshot> InitializeAsync(ConsentSettings initialConsent = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (stateGate)
            {
                if (initializationTask == null)
                {
                    if (initialConsent != null)
                        consent = initialConsent.Snapshot();
                    // Set before the run finishes, so events tracked during initialization are
                    // stored and wait in the outbox until their providers are Ready.
                    initialized = true;
                    initializationTask = InitializeCoreAsync(cancellationToken);
                }
            }
            // Awaited outside the lock. The caller's token does not shorten the wait for the
            // shared run; it is passed only to the status read that follows.
            return AwaitInitializationAsync(initializationTask, cancellationToken);
        }

        private async Task<AttributionStatusSnapshot> AwaitInitializationAsync(Task task, CancellationToken cancellationToken)
        {
            await task.ConfigureAwait(false);
            return await GetStatusAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Initializes all providers concurrently, marks initialization complete, runs one
        /// maintenance pass (prune plus flush) and logs a provider summary. Every exception is
        /// caught here, so the shared task does not fault. A cancellation during shutdown is
        /// ignored without logging.
        /// </summary>
        private async Task InitializeCoreAsync(CancellationToken cancellationToken)
        {
            try
            {
                logger.Log(AttributionLogLevel.Info, "Initializing with consent (" + consent?.ToString() + ").");
                List<RuntimeProvider> snapshot = SnapshotProviders();
                List<Task> tasks = new List<Task>(snapshot.Count);
                for (int i = 0; i < snapshot.Count; i++)
                    tasks.Add(SafeInitializeProviderAsync(snapshot[i], cancellationToken));

                await Task.WhenAll(tasks).ConfigureAwait(false);
                // Set before maintenance so ComputeSystemState stops reporting Initializing while
                // the first flush runs. The finally block sets it again for paths that threw.
                initializationCompleted = true;
                await RunMaintenanceAsync(cancellationToken).ConfigureAwait(false);
                LogProviderSummary();
            }
            catch (OperationCanceledException) when (shuttingDown)
            {
            }
            catch (Exception exception)
            {
                logger.Log(AttributionLogLevel.Error, "Initialization failed (" + exception.GetType().Name + ").");
            }
            finally
            {
                initializationCompleted = true;
            }
        }

        /// <summary>
        /// Wrapper that does not throw, so one provider's failure cannot fault the Task.WhenAll
        /// over all providers. A cancellation leaves the provider RetryPending with the message
        /// Cancelled.
        /// </summary>
        private async Task SafeInitializeProviderAsync(RuntimeProvider runtime, CancellationToken cancellationToken)
        {
            try
            {
                await InitializeProviderAsync(runtime, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                SetProviderState(runtime, ProviderState.RetryPending, "Cancelled");
            }
            catch (Exception exception)
            {
                SetProviderFailure(runtime, ProviderState.RetryPending, exception.GetType().Name, exception.Message);
                logger.Log(AttributionLogLevel.Error, "Provider=" + NameOf(runtime) + " Operation=Initialize Error=" + exception.GetType().Name);
            }
        }

        /// <summary>
        /// Applies gates in a fixed order and stops at the first one that holds: disabled in
        /// config, shutting down, no adapter, faulted configuration, consent denied (Disabled),
        /// consent unknown (WaitingForConsent), adapter gate closed (WaitingForIdentity). Only
        /// after all of them does it start or join an attempt. A provider held back by a gate is
        /// tried again on the next call, for example from SetConsent or SetUserId.
        /// </summary>
        private async Task InitializeProviderAsync(RuntimeProvider runtime, CancellationToken cancellationToken)
        {
            if (runtime == null)
                return;
            if (!runtime.Config.enabled)
            {
                SetProviderState(runtime, ProviderState.Disabled, null);
                return;
            }
            if (shuttingDown)
            {
                SetProviderState(runtime, ProviderState.Disabled, "ShuttingDown");
                return;
            }
            if (runtime.Provider == null)
            {
                SetProviderState(runtime, ProviderState.NotRegistered, "NoAdapter");
                return;
            }
            if (runtime.ConfigurationFaulted)
            {
                SetProviderState(runtime, ProviderState.Failed, runtime.LastFailureType);
                return;
            }

            // The consent for the provider's own required purpose decides here. Denied disables
            // the provider, while Unknown parks it so that a later grant through SetConsent can
            // bring it up.
            ConsentState consentState = consent.Get(runtime.Config.requiredConsent);
            if (consentState == ConsentState.Denied)
            {
                SetProviderState(runtime, ProviderState.Disabled, "ConsentDenied");
                return;
            }
            if (consentState == ConsentState.Unknown)
            {
                SetProviderState(runtime, ProviderState.WaitingForConsent, "ConsentUnknown");
                return;
            }

            // An adapter implementing the initialization gate can hold the attempt back. The
            // provider then waits in WaitingForIdentity with the gate's reason as its message.
            IProviderInitializationGate gate = runtime.Provider as IProviderInitializationGate;
            if (gate != null && !gate.CanInitialize)
            {
                SetProviderState(runtime, ProviderState.WaitingForIdentity, gate.WaitingReason);
                return;
            }

            Task inFlight;
            // The Ready check and the start of a new attempt sit under one lock, so concurrent
            // callers for the same provider share a single attempt. A provider that is already
            // Ready returns without initializing again.
            lock (stateGate)
            {
                if (runtime.State == ProviderState.Ready)
                    return;
                inFlight = runtime.InitializationTask;
                if (inFlight == null)
                {
                    runtime.State = ProviderState.Initializing;
                    inFlight = InitializeProviderCoreAsync(runtime, cancellationToken);
                    // An attempt that finished synchronously has already run its finally block.
                    if (!inFlight.IsCompleted) runtime.InitializationTask = inFlight;
                }
            }

            try
            {
                await inFlight.ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // The failure state is already recorded by the attempt itself.
                logger.Log(AttributionLogLevel.Error, "Provider=" + NameOf(runtime) + " Operation=Initialize Error=" + exception.GetType().Name);
            }
        }

        /// <summary>
        /// Runs one initialization attempt, bounded by a timeout linked to the caller's token and
        /// the manager lifetime, with a floor of one second (a configured 0 becomes 1 s). The
        /// adapter receives consent first, then the current user id if there is one, then
        /// InitializeAsync, each through the dispatcher. Reaching the end marks the provider Ready
        /// and clears earlier failure data and the retry count.
        /// </summary>
        private async Task InitializeProviderCoreAsync(RuntimeProvider runtime, CancellationToken cancellationToken)
        {
            using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, lifetime.Token))
            {
                timeout.CancelAfter(TimeSpan.FromSeconds(Math.Max(1, config.providerInitializationTimeoutSeconds)));
                try
                {
                    IConsentProvider consentProvider = runtime.Provider as IConsentProvider;
                    if (consentProvider != null)
                    {
                        ConsentSettings snapshot = ConsentOf(runtime);
                        await dispatcher.InvokeAsync(() => consentProvider.ApplyConsentAsync(snapshot, timeout.Token), timeout.Token).ConfigureAwait(false);
                    }

                    IIdentityProvider identity = runtime.Provider as IIdentityProvider;
                    string currentUser = userId;
                    if (identity != null && !string.IsNullOrEmpty(currentUser))
                        await dispatcher.InvokeAsync(() => identity.SetUserIdAsync(currentUser, timeout.Token), timeout.Token).ConfigureAwait(false);

                    await dispatcher.InvokeAsync(() => runtime.Provider.InitializeAsync(timeout.Token), timeout.Token).ConfigureAwait(false);

                    lock (stateGate)
                    {
                        runtime.State = ProviderState.Ready;
                        runtime.LastFailureType = null;
                        runtime.LastMessage = null;
                        runtime.LastInitializationUtc = DateTime.UtcNow;
                        runtime.RetryCount = 0;
                    }
                    logger.Log(AttributionLogLevel.Info, "Provider=" + NameOf(runtime) + " Operation=Initialize Result=Ready");
                }
                catch (ProviderInitializationException exception)
                {
                    // An adapter-reported initialization error makes the provider Failed rather
                    // than RetryPending. A later RetryProvider call, consent change or user id
                    // change starts a new attempt, because only ConfigurationFaulted blocks
                    // attempts.
                    SetProviderFailure(runtime, ProviderState.Failed, exception.ErrorType, exception.Message);
                    logger.Log(AttributionLogLevel.Error, "Provider=" + NameOf(runtime) + " Operation=Initialize Error=" + exception.ErrorType);
                }
                catch (OperationCanceledException)
                {
                    // A cancellation caused by shutdown disables the provider. Any other
                    // cancellation, whether from the caller's token or the timeout, is recorded as
                    // a retryable Timeout.
                    if (shuttingDown || lifetime.IsCancellationRequested)
                    {
                        SetProviderState(runtime, ProviderState.Disabled, "Shutdown");
                        return;
                    }
                    SetProviderFailure(runtime, ProviderState.RetryPending, "Timeout", null);
                }
                catch (Exception exception)
                {
                    // Unexpected adapter exceptions leave the provider RetryPending with the
                    // exception type as its failure type.
                    SetProviderFailure(runtime, ProviderState.RetryPending, exception.GetType().Name, exception.Message);
                    logger.Log(AttributionLogLevel.Warning, "Provider=" + NameOf(runtime) + " Operation=Initialize Error=" + exception.GetType().Name);
                }
                finally
                {
                    // Clearing under the lock lets the next InitializeProviderAsync call start a
                    // fresh attempt.
                    lock (stateGate)
                        runtime.InitializationTask = null;
                }
            }
        }

        /// <summary>
        /// Manual retry for an enabled provider that has an adapter. It clears the stored attempt,
        /// counts the retry only when the provider was Failed, reruns the gated initialization and
        /// then flushes, so queued deliveries go out if the provider became Ready. Blank, unknown
        /// or disabled names return without effect.
        /// </summary>
        public async Task RetryProvider(string providerName, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(providerName))
                return;
            RuntimeProvider runtime;
            if (!providers.TryGetValue(providerName.Trim(), out runtime))
                return;
            if (runtime.Provider == null || runtime.Config == null || !runtime.Config.enabled)
                return;

            lock (stateGate)
            {
                runtime.InitializationTask = null;
                if (runtime.State == ProviderState.Failed)
                    runtime.RetryCount++;
            }

            await SafeInitializeProviderAsync(runtime, cancellationToken).ConfigureAwait(false);
            await FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the shutdown flag first so Track, Flush and maintenance calls return early. It then
        /// cancels the wake-up and lifetime tokens to end delays and in-flight provider calls, and
        /// finally commits the store. A second call returns at once, and the flag is never reset.
        /// </summary>
        public async Task ShutdownAsync()
        {
            if (shuttingDown)
                return;
            shuttingDown = true;
            logger.Log(AttributionLogLevel.Info, "Shutting down.");
            lock (stateGate)
            {
                try { wakeup?.Cancel(); } catch (ObjectDisposedException) { }
            }
            try { lifetime.Cancel(); } catch (ObjectDisposedException) { }

            try
            {
                // Uses CancellationToken.None so the final commit is not aborted by the lifetime
                // token that was just cancelled.
                await eventStore.CommitAsync(CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                logger.Log(AttributionLogLevel.Warning, "Shutdown commit failed (" + exception.GetType().Name + ").");
            }
        }

        /// <summary>
        /// Persists tracking data first and then attempts immediate dispatch when the
        /// current consent snapshot permits transmission.
        /// </summary>
        public async Task<TrackingReceipt> TrackEvent(string eventName, IDictionary<string, object> sourceParameters = null, string idempotencyKey = null, ConsentPurpose purpose = ConsentPurpose.Analytics, TrackingPriority priority = TrackingPriority.Normal, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!initialized || shuttingDown)
                return Receipt(TrackingReceiptState.NotInitialized, null, "Attribution Hub is not initialized.");
            if (string.IsNullOrWhiteSpace(eventName))
                return Receipt(TrackingReceiptState.Rejected, null, "Event name is empty.");
            // The length limit applies after trimming, so "  open  " counts as 4 characters.
            string name = eventName.Trim();
            if (name.Length > config.maximumEventNameLength)
                return Receipt(TrackingReceiptState.Rejected, null, "Event name exceeds the configured maximum length.");
            // A control character anywhere in the trimmed name, such as a tab or newline, rejects
            // the event.
            if (ContainsControl(name))
                return Receipt(TrackingReceiptState.Rejected, null, "Event name contains control characters.");

            TrackingParameters parameters;
            string parameterError;
            // Parameter checks against the configured count and value-length limits are delegated
            // to TrackingParameters, and its error text becomes the receipt message.
            if (!TrackingParameters.TryFrom(sourceParameters, config.maximumParametersPerEvent, out parameters, out parameterError, config.maximumParameterValueLength))
                return Receipt(TrackingReceiptState.Rejected, null, parameterError);

            // Plain events use the caller's idempotency key, purpose and priority; the delegate
            // only sets the kind.
            return await TrackCoreAsync(name, parameters, idempotencyKey, purpose, priority,
                delegate(TrackingEvent trackingEvent)
                {
                    trackingEvent.kind = TrackingEventKind.Event;
                }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Tracks a completed revenue transaction (one-time or recurring purchase).
        /// </summary>
        public async Task<TrackingReceipt> TrackPurchase(PurchaseEvent purchase, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Input checks run before the initialization check, so an invalid purchase is Rejected
            // even on an uninitialized manager. A price of 0 passes, but a quantity of 0 does not.
            if (purchase == null)
                return Receipt(TrackingReceiptState.Rejected, null, "Purchase is null.");
            if (string.IsNullOrWhiteSpace(purchase.transactionId) || string.IsNullOrWhiteSpace(purchase.productId))
                return Receipt(TrackingReceiptState.Rejected, null, "Purchase transactionId and productId are required.");
            if (purchase.price < 0)
                return Receipt(TrackingReceiptState.Rejected, null, "Purchase price must not be negative.");
            if (purchase.quantity < 1)
                return Receipt(TrackingReceiptState.Rejected, null, "Purchase quantity must be at least 1.");
            if (!IsCurrencyCode(purchase.currency))
                return Receipt(TrackingReceiptState.Rejected, null, "Purchase currency must be a 3 letter ISO code.");
            if (!initialized || shuttingDown)
                return Receipt(TrackingReceiptState.NotInitialized, null, "Attribution Hub is not initialized.");

            TrackingParameters parameters = purchase.additionalParameters;
            // The idempotency key is derived from the trimmed transaction id, so transaction ids
            // "T1" and " T1 " both produce the key "purchase:T1".
            string key = "purchase:" + purchase.transactionId.Trim();

            // Purchases always use the Analytics purpose and Critical priority, whatever the
            // additional parameters contain.
            return await TrackCoreAsync("purchase_completed", parameters, key, ConsentPurpose.Analytics, TrackingPriority.Critical,
                delegate(TrackingEvent trackingEvent)
                {
                    trackingEvent.kind = TrackingEventKind.Purchase;
                    trackingEvent.transactionId = purchase.transactionId.Trim();
                    trackingEvent.productId = purchase.productId.Trim();
                    trackingEvent.Amount = purchase.price;
                    // The currency was checked as three letters before trimming and is stored
                    // upper-cased, so "usd" becomes "USD".
                    trackingEvent.currency = purchase.currency.Trim().ToUpperInvariant();
                    trackingEvent.quantity = purchase.quantity;
                }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Tracks advertising revenue.
        /// </summary>
        public async Task<TrackingReceipt> TrackAdRevenue(AdRevenueEvent revenue, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (revenue == null)
                return Receipt(TrackingReceiptState.Rejected, null, "Ad revenue is null.");
            if (revenue.revenue < 0)
                return Receipt(TrackingReceiptState.Rejected, null, "Ad revenue must not be negative.");
            if (!IsCurrencyCode(revenue.currency))
                return Receipt(TrackingReceiptState.Rejected, null, "Ad revenue currency must be a 3 letter ISO code.");
            if (string.IsNullOrWhiteSpace(revenue.adNetwork))
                return Receipt(TrackingReceiptState.Rejected, null, "Ad revenue requires an ad network.");
            if (!initialized || shuttingDown)
                return Receipt(TrackingReceiptState.NotInitialized, null, "Attribution Hub is not initialized.");

            // Ad revenue uses the Advertising purpose and passes no idempotency key. Each call
            // therefore creates an event with a fresh id, and revenue of 0 is accepted.
            return await TrackCoreAsync("ad_revenue", revenue.additionalParameters, null, ConsentPurpose.Advertising, TrackingPriority.Normal,
                delegate(TrackingEvent trackingEvent)
                {
                    trackingEvent.kind = TrackingEventKind.AdRevenue;
                    trackingEvent.Amount = revenue.revenue;
                    trackingEvent.currency = revenue.currency.Trim().ToUpperInvariant();
                    trackingEvent.adNetwork = revenue.adNetwork.Trim();
                    trackingEvent.adUnit = revenue.adUnit;
                    trackingEvent.adFormat = revenue.adFormat;
                    trackingEvent.placement = revenue.placement;
                    trackingEvent.precision = revenue.precision;
                }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared pipeline: consent gate, event creation, routing, outbox save, diagnostics and a
        /// flush. The receipt reports persistence, not delivery; delivery happens in the flush
        /// awaited at the end or in later wake-ups.
        /// </summary>
        private async Task<TrackingReceipt> TrackCoreAsync(string eventName, TrackingParameters parameters, string idempotencyKey, ConsentPurpose purpose, TrackingPriority priority, Action<TrackingEvent> decorate, CancellationToken cancellationToken)
        {
            ConsentSettings consentSnapshot = ConsentOf(null);
            // Consent is judged by the event's purpose at tracking time. Denied rejects outright.
            // Unknown rejects only under the RejectEvent policy; otherwise the event is stored in
            // queue-only mode until consent is decided.
            ConsentState allowed = consentSnapshot.Get(purpose);
            bool queueOnly = false;
            if (allowed == ConsentState.Denied)
                return Receipt(TrackingReceiptState.Rejected, null, "Consent for purpose " + purpose + " is denied; nothing was stored.");
            if (allowed != ConsentState.Granted)
            {
                if (config.unknownConsentPolicy == ConsentUnknownPolicy.RejectEvent)
                    return Receipt(TrackingReceiptState.Rejected, null, "Consent for purpose " + purpose + " is unknown; nothing was stored (policy=RejectEvent).");
                queueOnly = true;
            }

            TrackingEvent trackingEvent = CreateEvent(eventName, parameters, idempotencyKey, purpose, priority);
            decorate(trackingEvent);
            // The event is decorated first and snapshotted afterwards, so the kind and revenue
            // fields set by the delegate are part of what is routed and stored.
            trackingEvent = trackingEvent.Snapshot();

            RoutingDecision decision = ResolveTargets(trackingEvent, queueOnly);
            // With no target, nothing is stored. The message tells an unmatched route apart from
            // targets excluded for registration, capability or consent reasons.
            if (decision.SelectedProviders.Count == 0)
            {
                string detail = decision.Excluded.Count == 0 ? "no provider matched the route" : "no eligible target (" + string.Join(", ", ToStrings(decision.Excluded)) + ")";
                return Receipt(TrackingReceiptState.Rejected, null, "Event was not stored: " + detail + ".", decision.SelectedProviders);
            }

            AttributionRecord record = new AttributionRecord { trackingEvent = trackingEvent };
            string now = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            // Each target gets one Pending delivery with a next attempt time of 0. That time is
            // always in the past, so the flush below treats every delivery as due immediately.
            for (int i = 0; i < decision.SelectedProviders.Count; i++)
            {
                record.deliveries.Add(new ProviderDeliveryRecord
                {
                    providerName = decision.SelectedProviders[i],
                    state = ProviderDeliveryState.Pending,
                    nextAttemptUnixMilliseconds = 0,
                    lastUpdatedAtUtc = now
                });
            }

            try
            {
                EventStoreSaveResult saveResult = await eventStore.SaveAsync(record, cancellationToken).ConfigureAwait(false);
                // Duplicate and full-outbox results still return the event id and targets, and
                // neither one changes the pending counters.
                if (saveResult == EventStoreSaveResult.Duplicate)
                    return Receipt(TrackingReceiptState.Duplicate, trackingEvent.eventId, "Event id or idempotency key already exists; it was not stored twice.", decision.SelectedProviders);
                if (saveResult == EventStoreSaveResult.CapacityExceeded)
                    return Receipt(TrackingReceiptState.StorageFailure, trackingEvent.eventId, "The outbox is full; the event was not stored.", decision.SelectedProviders);
                // Pending counters grow only after a successful save, matching the decrement on
                // AcceptedBySdk in DispatchOneAsync.
                for (int i = 0; i < decision.SelectedProviders.Count; i++)
                {
                    RuntimeProvider runtime;
                    if (providers.TryGetValue(decision.SelectedProviders[i], out runtime))
                        lock (stateGate)
                            runtime.PendingDeliveries++;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates to the caller instead of becoming a StorageFailure
                // receipt.
                throw;
            }
            catch (Exception exception)
            {
                logger.Log(AttributionLogLevel.Error, "Outbox save failed (" + exception.GetType().Name + ").");
                return Receipt(TrackingReceiptState.StorageFailure, trackingEvent.eventId, "The event could not be persisted.", decision.SelectedProviders);
            }

            diagnostics.Record(trackingEvent, decision, consentSnapshot);
            if (config.debugLogging || config.logEventNames)
                logger.Log(AttributionLogLevel.Info, "Queued " + trackingEvent.kind + " '" + eventName + "' [" + trackingEvent.eventId + "] -> " + string.Join(",", decision.SelectedProviders) + (queueOnly ? " (queued until consent decision)" : null));

            // The event is already saved at this point. The caller's token bounds only this flush
            // pass, which returns quietly if it is cancelled while waiting for the flush gate.
            await FlushAsync(cancellationToken).ConfigureAwait(false);
            return Receipt(TrackingReceiptState.Persisted, trackingEvent.eventId, queueOnly ? "Persisted; waiting for a consent decision." : "Persisted to the local outbox.", decision.SelectedProviders);
        }

        /// <summary>
        /// Assigns a fresh 32-character hex id (Guid format N), the current user id and an expiry
        /// of eventLifetimeHours, at least 1. For example, 24 hours adds 86,400,000 ms to the
        /// creation time in Unix milliseconds. A blank idempotency key becomes null.
        /// </summary>
        private TrackingEvent CreateEvent(string name, TrackingParameters parameters, string idempotencyKey, ConsentPurpose purpose, TrackingPriority priority)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return new TrackingEvent
            {
                eventId = Guid.NewGuid().ToString("N"),
                eventName = name,
                idempotencyKey = string.IsNullOrWhiteSpace(idempotencyKey) ? null : idempotencyKey.Trim(),
                userId = userId,
                createdAtUtc = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                expiresAtUnixMilliseconds = now + TimeSpan.FromHours(Math.Max(1, config.eventLifetimeHours)).Ticks / TimeSpan.TicksPerMillisecond,
                priority = priority,
                purpose = purpose,
                parameters = parameters != null ? parameters.Snapshot() : new List<TrackingParameter>()
            };
        }

        /// <summary>
        /// Only configured entries with a registered adapter are offered to the router. Each name
        /// the router selects must then have an adapter that supports the event kind, and the
        /// consent for the provider's required purpose must be Granted, or Unknown when the event
        /// itself is queue-only. Example: an Analytics event with Analytics granted reaches a
        /// provider requiring Analytics, but a provider requiring Advertising that is still Unknown
        /// is excluded with ConsentNotGranted.
        /// </summary>
        private RoutingDecision ResolveTargets(TrackingEvent trackingEvent, bool queueOnly)
        {
            List<AttributionProviderConfig> candidates = new List<AttributionProviderConfig>(providers.Count);
            foreach (KeyValuePair<string, RuntimeProvider> pair in providers)
                if (pair.Value.Config != null && pair.Value.Provider != null)
                    candidates.Add(pair.Value.Config);

            RoutingDecision decision = router.Resolve(trackingEvent.eventName, candidates);
            List<string> targets = new List<string>(decision.SelectedProviders.Count);
            List<RoutingExclusion> exclusions = new List<RoutingExclusion>(decision.Excluded);
            for (int i = 0; i < decision.SelectedProviders.Count; i++)
            {
                string name = decision.SelectedProviders[i];
                RuntimeProvider runtime;
                if (!providers.TryGetValue(name, out runtime) || runtime.Provider == null)
                {
                    exclusions.Add(new RoutingExclusion(name, RoutingExclusionReason.ProviderNotRegistered));
                    continue;
                }
                if (!SupportsKind(runtime.Provider, trackingEvent.kind))
                {
                    exclusions.Add(new RoutingExclusion(name, RoutingExclusionReason.MissingCapability));
                    continue;
                }

                ConsentState state = ConsentOf(runtime).Get(runtime.Config.requiredConsent);
                if (state == ConsentState.Granted)
                    targets.Add(name);
                else if (queueOnly && state == ConsentState.Unknown)
                    targets.Add(name);
                else
                    exclusions.Add(new RoutingExclusion(name, RoutingExclusionReason.ConsentNotGranted));
            }
            // The rebuilt decision keeps the router's route count and default-policy flag but
            // replaces its target and exclusion lists.
            return new RoutingDecision(trackingEvent.eventName, targets, exclusions, decision.MatchedRouteCount, decision.UsedDefaultPolicy);
        }

        /// <summary>
        /// A blank id is treated as a request to clear the id. Otherwise the trimmed id is stored
        /// and pushed to every adapter implementing IIdentityProvider, whatever its state.
        /// </summary>
        public async Task SetUserId(string newUserId, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(newUserId))
            {
                await ClearUserId(cancellationToken).ConfigureAwait(false);
                return;
            }
            string trimmed = newUserId.Trim();
            // Stored before the adapters are notified, so events created in the meantime already
            // carry the new id.
            userId = trimmed;
            List<RuntimeProvider> snapshot = SnapshotProviders();
            for (int i = 0; i < snapshot.Count; i++)
            {
                RuntimeProvider runtime = snapshot[i];
                IIdentityProvider identity = runtime.Provider as IIdentityProvider;
                if (identity == null)
                    continue;
                try
                {
                    // Adapters are called one by one in name order. A failure is logged, and the
                    // loop continues with the next adapter.
                    await dispatcher.InvokeAsync(() => identity.SetUserIdAsync(trimmed, cancellationToken), cancellationToken).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    logger.Log(AttributionLogLevel.Warning, "Provider=" + NameOf(runtime) + " Operation=SetUserId Error=" + exception.GetType().Name);
                }
            }

            // Running initialization again lets providers that were held back by an identity gate
            // become Ready, and the flush then sends what they had queued.
            if (initialized)
            {
                await InitializeEligibleProvidersAsync(cancellationToken).ConfigureAwait(false);
                await FlushAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Clears the stored id and notifies every identity-capable adapter, logging failures only.
        /// Unlike SetUserId, it neither initializes providers again nor flushes.
        /// </summary>
        public async Task ClearUserId(CancellationToken cancellationToken = default(CancellationToken))
        {
            userId = null;
            List<RuntimeProvider> snapshot = SnapshotProviders();
            for (int i = 0; i < snapshot.Count; i++)
            {
                RuntimeProvider runtime = snapshot[i];
                IIdentityProvider identity = runtime.Provider as IIdentityProvider;
                if (identity == null)
                    continue;
                try
                {
                    await dispatcher.InvokeAsync(() => identity.ClearUserIdAsync(cancellationToken), cancellationToken).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    logger.Log(AttributionLogLevel.Warning, "Provider=" + NameOf(runtime) + " Operation=ClearUserId Error=" + exception.GetType().Name);
                }
            }
        }

        /// <summary>
        /// Replaces consent, pushes it to every consent-capable adapter and applies the configured
        /// handling of pending events for purposes that became denied. If the manager is running,
        /// it then initializes providers again and flushes. A null argument throws.
        /// </summary>
        public async Task SetConsent(ConsentSettings settings, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (settings == null)
                throw new ArgumentNullException("settings");
            ConsentSettings previous = consent;
            ConsentSettings next = settings.Snapshot();
            consent = next;
            logger.Log(AttributionLogLevel.Info, "Consent changed (" + previous?.ToString() + " -> " + next + ").");

            List<RuntimeProvider> snapshot = SnapshotProviders();
            for (int i = 0; i < snapshot.Count; i++)
            {
                RuntimeProvider runtime = snapshot[i];
                IConsentProvider consentProvider = runtime.Provider as IConsentProvider;
                if (consentProvider != null)
                {
                    try
                    {
                        ConsentSettings providerConsent = ConsentOf(runtime);
                        // Uses the same timeout rule as initialization: linked to the caller and
                        // the lifetime token, with a minimum of one second.
                        using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, lifetime.Token))
                        {
                            timeout.CancelAfter(TimeSpan.FromSeconds(Math.Max(1, config.providerInitializationTimeoutSeconds)));
                            await dispatcher.InvokeAsync(() => consentProvider.ApplyConsentAsync(providerConsent, timeout.Token), timeout.Token).ConfigureAwait(false);
                        }
                    }
                    catch (Exception exception)
                    {
                        // A provider whose consent push fails is marked Failed. Since that is not
                        // Ready, the initialization pass at the end starts a fresh attempt for it
                        // unless a consent gate stops it first.
                        SetProviderFailure(runtime, ProviderState.Failed, "ConsentApplyFailed", exception.Message);
                        logger.Log(AttributionLogLevel.Warning, "Provider=" + NameOf(runtime) + " Operation=ApplyConsent Error=" + exception.GetType().Name);
                    }
                }

                // Per-provider suppression applies only when deletion is off and suppression is
                // on, and only when the provider's required purpose moves into Denied. Denied to
                // Denied does nothing.
                if (!config.deletePendingOnConsentRevoked && config.suppressPendingOnConsentRevoked
                    && next.Get(runtime.Config.requiredConsent) == ConsentState.Denied
                    && previous.Get(runtime.Config.requiredConsent) != ConsentState.Denied)
                {
                    await eventStore.SuppressForProviderAsync(NameOf(runtime), cancellationToken).ConfigureAwait(false);
                }
            }

            // Walks purposes 0 to 3 by casting. When deletePendingOnConsentRevoked is set, each
            // purpose that became Denied has its pending events handled by
            // SuppressForPurposeAsync, and the returned count is logged as deleted.
            for (int i = 0; i < 4; i++)
            {
                ConsentPurpose purpose = (ConsentPurpose)i;
                if (next.Get(purpose) == ConsentState.Denied
                    && previous.Get(purpose) != ConsentState.Denied
                    && config.deletePendingOnConsentRevoked)
                {
                    int deleted = await eventStore.SuppressForPurposeAsync(purpose, cancellationToken).ConfigureAwait(false);
                    logger.Log(AttributionLogLevel.Info, "Deleted " + deleted + " pending event(s) for revoked purpose " + purpose + ".");
                }
            }

            if (initialized && !shuttingDown)
            {
                await InitializeEligibleProvidersAsync(cancellationToken).ConfigureAwait(false);
                await FlushAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs the gated initialization again for all providers concurrently. Ready providers
        /// return immediately, and providers with an attempt in flight join it.
        /// </summary>
        private async Task InitializeEligibleProvidersAsync(CancellationToken cancellationToken)
        {
            List<RuntimeProvider> snapshot = SnapshotProviders();
            List<Task> tasks = new List<Task>(snapshot.Count);
            for (int i = 0; i < snapshot.Count; i++)
                tasks.Add(SafeInitializeProviderAsync(snapshot[i], cancellationToken));
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// One bounded pass over the outbox: drop expired records, load up to
        /// maximumPendingEventsPerFlush pending records, dispatch each due Pending or RetryPending
        /// delivery until the time budget runs out, commit, refresh cached counts and schedule the
        /// next wake-up. Errors are logged and rescheduled rather than thrown.
        /// </summary>
        public async Task FlushAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!initialized || shuttingDown)
                return;
            try
            {
                // Waiting for the gate can be cancelled; a cancelled wait returns without
                // flushing.
                await flushGate.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            try
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                await eventStore.RemoveExpiredAsync(now, cancellationToken).ConfigureAwait(false);
                IReadOnlyList<AttributionRecord> records = await eventStore.GetPendingAsync(config.maximumPendingEventsPerFlush, cancellationToken).ConfigureAwait(false);

                Stopwatch stopwatch = Stopwatch.StartNew();
                // Tracks the soonest time at which any skipped or retried delivery becomes due;
                // null means nothing is scheduled.
                long? earliestNextAttempt = null;
                bool budgetExceeded = false;
                for (int r = 0; r < records.Count && !budgetExceeded; r++)
                {
                    AttributionRecord record = records[r];
                    if (record == null || record.trackingEvent == null || record.deliveries == null)
                        continue;
                    for (int d = 0; d < record.deliveries.Count; d++)
                    {
                        ProviderDeliveryRecord delivery = record.deliveries[d];
                        if (delivery.state != ProviderDeliveryState.Pending && delivery.state != ProviderDeliveryState.RetryPending)
                            continue;
                        now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                        // A delivery still in back-off is skipped, but its due time feeds the
                        // wake-up schedule.
                        if (delivery.nextAttemptUnixMilliseconds > now)
                        {
                            earliestNextAttempt = Min(earliestNextAttempt, delivery.nextAttemptUnixMilliseconds);
                            continue;
                        }
                        // The budget is checked before each dispatch, not during one. Example:
                        // with a 50 ms budget and 30 ms calls, the first runs at 0 ms, the second
                        // at 30 ms, and the third stops at 60 ms because 60 ≥ 50. The remaining
                        // deliveries then wait for a wake-up 1 ms later.
                        if (stopwatch.ElapsedMilliseconds >= config.flushBudgetMilliseconds)
                        {
                            budgetExceeded = true;
                            earliestNextAttempt = Min(earliestNextAttempt, now + 1);
                            break;
                        }
                        // DispatchOneAsync returns a due time only when it scheduled a retry.
                        long? nextAttempt = await DispatchOneAsync(record, delivery, cancellationToken).ConfigureAwait(false);
                        if (nextAttempt.HasValue)
                            earliestNextAttempt = Min(earliestNextAttempt, nextAttempt.Value);
                    }
                }

                // One commit per pass persists the delivery updates written above.
                await eventStore.CommitAsync(cancellationToken).ConfigureAwait(false);

                try
                {
                    AttributionStoreStats stats = await eventStore.GetStatsAsync(cancellationToken).ConfigureAwait(false);
                    lastKnownPendingCount = stats.PendingRecords;
                    lastKnownStoredCount = stats.StoredRecords;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    logger.Log(AttributionLogLevel.Warning, "Outbox status read failed (" + exception.GetType().Name + ").");
                }

                // Guaranteed bounded wake-up: either the earliest retry is scheduled or,
                // while pending records remain, the fallback interval re-checks them.
                if (earliestNextAttempt.HasValue)
                {
                    // Example: an earliest due time 5,000 ms from now schedules a 5 s wake-up. A
                    // due time already past clamps to 1 ms, and an exceeded budget always uses 1
                    // ms.
                    long delayMilliseconds = Math.Max(1, earliestNextAttempt.Value - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                    ScheduleWakeup(TimeSpan.FromMilliseconds(budgetExceeded ? 1 : delayMilliseconds));
                }
                else if (lastKnownPendingCount > 0 && !budgetExceeded)
                {
                    // Deliveries left pending without a due time, such as those waiting for
                    // consent or for a provider to become Ready, are checked again every
                    // maintenanceIntervalSeconds, with a minimum of 10 s.
                    ScheduleWakeup(TimeSpan.FromSeconds(Math.Max(10, config.maintenanceIntervalSeconds)));
                }
            }
            catch (OperationCanceledException) when (shuttingDown || cancellationToken.IsCancellationRequested)
            {
            }
            catch (Exception exception)
            {
                logger.Log(AttributionLogLevel.Error, "Flush failed (" + exception.GetType().Name + "); will retry later.");
                // Any other failure still schedules the fallback check, so remaining records are
                // looked at again later.
                ScheduleWakeup(TimeSpan.FromSeconds(Math.Max(10, config.maintenanceIntervalSeconds)));
            }
            finally
            {
                // Released on every path after a successful wait, including errors, so later
                // flushes can run.
                flushGate.Release();
            }
        }

        /// <summary>
        /// Decides and records one delivery's fate. A missing adapter or faulted configuration
        /// writes FailedPermanent, and denied consent writes Suppressed. Unknown consent or a
        /// provider that is not Ready returns without any write, leaving the delivery pending for
        /// the fallback check. Otherwise the method calls the adapter and maps its result.
        /// </summary>
        private async Task<long?> DispatchOneAsync(AttributionRecord record, ProviderDeliveryRecord delivery, CancellationToken cancellationToken)
        {
            string providerName = delivery.providerName;
            RuntimeProvider runtime;
            if (!providers.TryGetValue(providerName, out runtime) || runtime.Provider == null)
            {
                delivery.state = ProviderDeliveryState.FailedPermanent;
                delivery.lastErrorType = "ProviderNotRegistered";
                delivery.lastUpdatedAtUtc = Stamp();
                await UpdateDeliveryAsync(record, delivery, cancellationToken).ConfigureAwait(false);
                return null;
            }

            // Consent may have changed after routing and before dispatch.
            ConsentState state = ConsentOf(runtime).Get(runtime.Config.requiredConsent);
            if (state == ConsentState.Denied)
            {
                delivery.state = ProviderDeliveryState.Suppressed;
                delivery.lastErrorType = "ConsentDenied";
                delivery.lastUpdatedAtUtc = Stamp();
                await UpdateDeliveryAsync(record, delivery, cancellationToken).ConfigureAwait(false);
                return null;
            }
            if (state != ConsentState.Granted)
                return null; // Kept pending until a decision or retention expiry.

            if (runtime.ConfigurationFaulted)
            {
                delivery.state = ProviderDeliveryState.FailedPermanent;
                delivery.lastErrorType = "ProviderConfigurationFaulted";
                delivery.lastUpdatedAtUtc = Stamp();
                await UpdateDeliveryAsync(record, delivery, cancellationToken).ConfigureAwait(false);
                return null;
            }
            if (StateOf(runtime) != ProviderState.Ready)
                return null;

            // Written before the adapter is called. Every path after the call overwrites this
            // state with a final or retry state.
            delivery.state = ProviderDeliveryState.Dispatching;
            delivery.lastUpdatedAtUtc = Stamp();
            await UpdateDeliveryAsync(record, delivery, cancellationToken).ConfigureAwait(false);

            ProviderDispatchResult result;
            try
            {
                using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, lifetime.Token))
                {
                    // The dispatch timeout has a floor of one second and is linked to the caller
                    // and the lifetime token.
                    timeout.CancelAfter(TimeSpan.FromSeconds(Math.Max(1, config.dispatchTimeoutSeconds)));
                    result = await DispatchToProviderAsync(runtime.Provider, record.trackingEvent, timeout.Token).ConfigureAwait(false);
                }
                // A null result counts as a permanent failure rather than a retry.
                if (result == null)
                    result = ProviderDispatchResult.Permanent("NullResult", "Provider returned no result.");
            }
            catch (OperationCanceledException)
            {
                // Cancellation during shutdown returns the delivery to RetryPending without
                // counting an attempt. Any other cancellation, such as the dispatch timeout,
                // counts as a retryable Timeout.
                if (shuttingDown)
                {
                    delivery.state = ProviderDeliveryState.RetryPending;
                    delivery.lastErrorType = "Shutdown";
                    delivery.lastUpdatedAtUtc = Stamp();
                    await UpdateDeliveryAsync(record, delivery, cancellationToken).ConfigureAwait(false);
                    return null;
                }
                result = ProviderDispatchResult.Retryable("Timeout", null);
            }
            catch (Exception exception)
            {
                result = ProviderDispatchResult.Retryable(exception.GetType().Name, null);
                logger.Log(AttributionLogLevel.Warning, "Provider=" + providerName + " EventId=" + record.trackingEvent.eventId + " Operation=Dispatch Error=" + exception.GetType().Name);
            }

            // The attempt count includes this call, so the first failure asks CanRetry(1) and
            // GetDelay(1).
            delivery.attemptCount++;
            delivery.lastErrorType = result.ErrorType;
            delivery.lastUpdatedAtUtc = Stamp();
            long? nextAttempt = null;

            switch (result.Kind)
            {
                // Only acceptance updates the success time and lowers the provider's pending
                // counter.
                case ProviderResultKind.AcceptedBySdk:
                    delivery.state = ProviderDeliveryState.AcceptedBySdk;
                    delivery.nextAttemptUnixMilliseconds = 0;
                    lock (stateGate)
                    {
                        runtime.LastSuccessfulDispatchUtc = DateTime.UtcNow;
                        runtime.LastMessage = result.Message;
                        if (runtime.PendingDeliveries > 0)
                            runtime.PendingDeliveries--;
                    }
                    if (config.debugLogging)
                        logger.Log(AttributionLogLevel.Debug, "Provider=" + providerName + " EventId=" + record.trackingEvent.eventId + " Operation=Dispatch Result=AcceptedBySdk");
                    break;
                // Unsupported is terminal for the delivery but leaves the provider's state and
                // failure fields untouched.
                case ProviderResultKind.Unsupported:
                    delivery.state = ProviderDeliveryState.Unsupported;
                    delivery.nextAttemptUnixMilliseconds = 0;
                    logger.Log(AttributionLogLevel.Info, "Provider=" + providerName + " EventId=" + record.trackingEvent.eventId + " Operation=Dispatch Result=Unsupported " + result.Message);
                    break;
                case ProviderResultKind.PermanentFailure:
                    delivery.state = ProviderDeliveryState.FailedPermanent;
                    delivery.nextAttemptUnixMilliseconds = 0;
                    // Recorded with the provider's current state, so the failure details are
                    // stored while a Ready provider stays Ready and keeps receiving other
                    // deliveries.
                    SetProviderFailure(runtime, StateOf(runtime), result.ErrorType, result.Message);
                    logger.Log(AttributionLogLevel.Warning, "Provider=" + providerName + " EventId=" + record.trackingEvent.eventId + " Operation=Dispatch Result=PermanentFailure Error=" + result.ErrorType);
                    break;
                default:
                    // Every other result kind goes through the provider's retry policy. While
                    // retries remain, the delivery is rescheduled at now plus the policy delay,
                    // and that due time is returned for wake-up scheduling.
                    if (runtime.RetryPolicy.CanRetry(delivery.attemptCount))
                    {
                        delivery.state = ProviderDeliveryState.RetryPending;
                        TimeSpan delay = runtime.RetryPolicy.GetDelay(delivery.attemptCount);
                        delivery.nextAttemptUnixMilliseconds = DateTimeOffset.UtcNow.Add(delay).ToUnixTimeMilliseconds();
                        nextAttempt = delivery.nextAttemptUnixMilliseconds;
                        lock (stateGate)
                            runtime.RetryCount++;
                        if (config.debugLogging)
                            logger.Log(AttributionLogLevel.Debug, "Provider=" + providerName + " EventId=" + record.trackingEvent.eventId + " Operation=Dispatch Result=RetryPending attempt=" + delivery.attemptCount);
                    }
                    else
                    {
                        // Exhaustion is permanent for the delivery. As with other permanent
                        // failures, it records the failure details without changing the provider
                        // state, and an empty error type becomes RetryExhausted.
                        delivery.state = ProviderDeliveryState.FailedPermanent;
                        delivery.nextAttemptUnixMilliseconds = 0;
                        SetProviderFailure(runtime, StateOf(runtime), string.IsNullOrEmpty(result.ErrorType) ? "RetryExhausted" : result.ErrorType, "Retry attempts exhausted after " + delivery.attemptCount + "." + (string.IsNullOrEmpty(result.Message) ? string.Empty : " " + result.Message));
                        logger.Log(AttributionLogLevel.Warning, "Provider=" + providerName + " EventId=" + record.trackingEvent.eventId + " Operation=Dispatch Result=RetryExhausted attempts=" + delivery.attemptCount);
                    }
                    break;
            }

            await UpdateDeliveryAsync(record, delivery, cancellationToken).ConfigureAwait(false);
            return nextAttempt;
        }

        private Task UpdateDeliveryAsync(AttributionRecord record, ProviderDeliveryRecord delivery, CancellationToken cancellationToken)
        {
            return eventStore.UpdateDeliveryAsync(record.trackingEvent.eventId, delivery.providerName, delivery, cancellationToken);
        }

        /// <summary>
        /// Chooses the adapter interface by event kind, and each call receives
        /// trackingEvent.Snapshot() rather than the stored event object. A missing interface yields
        /// Unsupported without calling the adapter.
        /// </summary>
        private Task<ProviderDispatchResult> DispatchToProviderAsync(IAttributionProvider provider, TrackingEvent trackingEvent, CancellationToken cancellationToken)
        {
            switch (trackingEvent.kind)
            {
                case TrackingEventKind.Purchase:
                    IPurchaseTrackingProvider purchaseProvider = provider as IPurchaseTrackingProvider;
                    if (purchaseProvider == null)
                        return Task.FromResult(ProviderDispatchResult.Unsupported("Purchase tracking is not supported."));
                    return dispatcher.InvokeAsync(() => purchaseProvider.TrackPurchaseAsync(trackingEvent.Snapshot(), cancellationToken), cancellationToken);
                case TrackingEventKind.AdRevenue:
                    IAdRevenueProvider revenueProvider = provider as IAdRevenueProvider;
                    if (revenueProvider == null)
                        return Task.FromResult(ProviderDispatchResult.Unsupported("Ad revenue tracking is not supported."));
                    return dispatcher.InvokeAsync(() => revenueProvider.TrackAdRevenueAsync(trackingEvent.Snapshot(), cancellationToken), cancellationToken);
                default:
                    ITrackingProvider eventProvider = provider as ITrackingProvider;
                    if (eventProvider == null)
                        return Task.FromResult(ProviderDispatchResult.Unsupported("Event tracking is not supported."));
                    return dispatcher.InvokeAsync(() => eventProvider.TrackEventAsync(trackingEvent.Snapshot(), cancellationToken), cancellationToken);
            }
        }

        /// <summary>
        /// Returns null unless a primary provider name is configured, found, Ready and able to
        /// supply attribution data. An adapter exception, including cancellation, is logged and
        /// also yields null.
        /// </summary>
        public async Task<AttributionData> GetPrimaryAttributionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(config.primaryProviderName))
                return null;
            RuntimeProvider runtime;
            if (!providers.TryGetValue(config.primaryProviderName.Trim(), out runtime))
                return null;
            if (runtime.Provider == null || StateOf(runtime) != ProviderState.Ready)
                return null;
            IAttributionDataProvider dataProvider = runtime.Provider as IAttributionDataProvider;
            if (dataProvider == null)
                return null;
            try
            {
                AttributionData data = await dispatcher.InvokeAsync(() => dataProvider.GetAttributionAsync(cancellationToken), cancellationToken).ConfigureAwait(false);
                return Normalize(data, NameOf(runtime));
            }
            catch (Exception exception)
            {
                logger.Log(AttributionLogLevel.Warning, "Provider=" + NameOf(runtime) + " Operation=GetAttribution Error=" + exception.GetType().Name);
                return null;
            }
        }

        /// <summary>
        /// Queries each Ready, data-capable provider one after another in name order. Failing
        /// providers are logged and left out, so the list may be empty but is not null.
        /// </summary>
        public async Task<IReadOnlyList<AttributionData>> GetAllAttributionDataAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            List<AttributionData> result = new List<AttributionData>();
            List<RuntimeProvider> snapshot = SnapshotProviders();
            for (int i = 0; i < snapshot.Count; i++)
            {
                RuntimeProvider runtime = snapshot[i];
                if (runtime.Provider == null || StateOf(runtime) != ProviderState.Ready)
                    continue;
                IAttributionDataProvider dataProvider = runtime.Provider as IAttributionDataProvider;
                if (dataProvider == null)
                    continue;
                try
                {
                    AttributionData data = await dispatcher.InvokeAsync(() => dataProvider.GetAttributionAsync(cancellationToken), cancellationToken).ConfigureAwait(false);
                    data = Normalize(data, NameOf(runtime));
                    if (data != null)
                        result.Add(data);
                }
                catch (Exception exception)
                {
                    logger.Log(AttributionLogLevel.Warning, "Provider=" + NameOf(runtime) + " Operation=GetAttribution Error=" + exception.GetType().Name);
                }
            }
            return result;
        }

        /// <summary>
        /// Fills a blank provider name and received time on the returned object itself; existing
        /// values are kept.
        /// </summary>
        private static AttributionData Normalize(AttributionData data, string providerName)
        {
            if (data == null)
                return null;
            if (string.IsNullOrEmpty(data.providerName))
                data.providerName = providerName;
            if (string.IsNullOrEmpty(data.receivedAtUtc))
                data.receivedAtUtc = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            return data;
        }

        /// <summary>
        /// Synchronous status that does no store I/O. Pending and stored counts come from the last
        /// cached stats.
        /// </summary>
        public AttributionStatusSnapshot GetStatus()
        {
            List<ProviderStatusSnapshot> snapshot = SnapshotProviderStatus();
            return new AttributionStatusSnapshot(ComputeSystemState(snapshot), snapshot, lastKnownPendingCount, 0, lastKnownStoredCount, config.maximumStoredEvents, ConsentOf(null));
        }

        /// <summary>
        /// Reads fresh store stats and refreshes the cache. A read failure is logged and reported
        /// as AttributionStoreStats.Empty, while cancellation propagates.
        /// </summary>
        public async Task<AttributionStatusSnapshot> GetStatusAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            AttributionStoreStats stats = AttributionStoreStats.Empty;
            try
            {
                stats = await eventStore.GetStatsAsync(cancellationToken).ConfigureAwait(false);
                lastKnownPendingCount = stats.PendingRecords;
                lastKnownStoredCount = stats.StoredRecords;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                logger.Log(AttributionLogLevel.Warning, "Status read failed (" + exception.GetType().Name + ").");
            }
            List<ProviderStatusSnapshot> snapshot = SnapshotProviderStatus();
            return new AttributionStatusSnapshot(ComputeSystemState(snapshot), snapshot, stats.PendingRecords, stats.FailedRecords, stats.StoredRecords, config.maximumStoredEvents, ConsentOf(null));
        }

        public IReadOnlyList<AttributionDiagnosticEntry> GetRecentDiagnostics()
        {
            return diagnostics.Snapshot();
        }

        /// <summary>
        /// Example output: "Alpha=Ready | Beta=RetryPending (Timeout) retries=2 queued=5". Failure
        /// type, retries and queue size appear only when set or above zero.
        /// </summary>
        public string DescribeProviders()
        {
            StringBuilder builder = new StringBuilder();
            List<ProviderStatusSnapshot> snapshot = SnapshotProviderStatus();
            for (int i = 0; i < snapshot.Count; i++)
            {
                ProviderStatusSnapshot status = snapshot[i];
                builder.Append(status.Name).Append("=").Append(status.State);
                if (!string.IsNullOrEmpty(status.LastFailureType))
                    builder.Append(" (").Append(status.LastFailureType).Append(")");
                if (status.RetryCount > 0)
                    builder.Append(" retries=").Append(status.RetryCount);
                if (status.PendingDeliveries > 0)
                    builder.Append(" queued=").Append(status.PendingDeliveries);
                if (i < snapshot.Count - 1)
                    builder.Append(" | ");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Builds status rows in name order. An adapter's own DescribeState text replaces
        /// LastMessage when it is non-null, and an exception from it shows its type name instead.
        /// </summary>
        private List<ProviderStatusSnapshot> SnapshotProviderStatus()
        {
            List<RuntimeProvider> runtimes = SnapshotProviders();
            List<ProviderStatusSnapshot> result = new List<ProviderStatusSnapshot>(runtimes.Count);
            for (int i = 0; i < runtimes.Count; i++)
            {
                RuntimeProvider runtime = runtimes[i];
                string description = runtime.LastMessage;
                IProviderDiagnostics diagnostics = runtime.Provider as IProviderDiagnostics;
                if (diagnostics != null)
                {
                    try { description = diagnostics.DescribeState() ?? description; }
                    catch (Exception exception) { description = exception.GetType().Name; }
                }
                result.Add(new ProviderStatusSnapshot(NameOf(runtime), StateOf(runtime), runtime.Capabilities, runtime.LastFailureType, runtime.LastInitializationUtc, runtime.LastSuccessfulDispatchUtc, runtime.LastFailureUtc, runtime.RetryCount, runtime.PendingDeliveries, description));
            }
            return result;
        }

        /// <summary>
        /// Lifecycle flags win first: ShuttingDown, then Uninitialized, then Initializing while the
        /// shared run is unfinished. Otherwise every provider row is counted: all Ready gives
        /// Ready, some Ready gives PartiallyReady, then WaitingForConsent, then Faulted. Example:
        /// rows Ready, Disabled and Failed give PartiallyReady, and rows Failed and
        /// WaitingForConsent give WaitingForConsent. No rows, or rows only in other states, give
        /// Disabled.
        /// </summary>
        private AttributionSystemState ComputeSystemState(IReadOnlyList<ProviderStatusSnapshot> snapshot)
        {
            if (shuttingDown)
                return AttributionSystemState.ShuttingDown;
            if (!initialized)
                return AttributionSystemState.Uninitialized;
            if (!initializationCompleted && initializationTask != null && !initializationTask.IsCompleted)
                return AttributionSystemState.Initializing;

            int enabled = 0;
            int ready = 0;
            int waiting = 0;
            int faulted = 0;
            for (int i = 0; i < snapshot.Count; i++)
            {
                ProviderStatusSnapshot status = snapshot[i];
                enabled++;
                if (status.State == ProviderState.Ready)
                    ready++;
                else if (status.State == ProviderState.WaitingForConsent)
                    waiting++;
                else if (status.State == ProviderState.Failed || status.State == ProviderState.RetryPending || status.State == ProviderState.Initializing)
                    faulted++;
            }
            if (enabled == 0)
                return AttributionSystemState.Disabled;
            if (ready == enabled)
                return AttributionSystemState.Ready;
            if (ready > 0)
                return AttributionSystemState.PartiallyReady;
            if (waiting > 0)
                return AttributionSystemState.WaitingForConsent;
            if (faulted > 0)
                return AttributionSystemState.Faulted;
            return AttributionSystemState.Disabled;
        }

        /// <summary>
        /// Replaces any scheduled wake-up with a new one linked to the lifetime token, so shutdown
        /// also ends it. Nothing is scheduled once shutdown has begun.
        /// </summary>
        private void ScheduleWakeup(TimeSpan delay)
        {
            if (shuttingDown)
                return;
            CancellationToken token;
            lock (stateGate)
            {
                CancellationTokenSource previous = wakeup;
                wakeup = CancellationTokenSource.CreateLinkedTokenSource(lifetime.Token);
                token = wakeup.Token;
                if (previous != null)
                {
                    try { previous.Cancel(); } catch (ObjectDisposedException) { }
                    previous.Dispose();
                }
            }
            // Not awaited: the caller continues at once, and WakeupAsync handles its own
            // exceptions.
            WakeupAsync(delay, token);
        }

        /// <summary>
        /// Sleeps, then runs maintenance, which flushes and may schedule the next wake-up; this is
        /// what keeps retries going. Cancellation by a newer wake-up or by shutdown ends it
        /// quietly.
        /// </summary>
        private async Task WakeupAsync(TimeSpan delay, CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                await RunMaintenanceAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception exception)
            {
                logger.Log(AttributionLogLevel.Warning, "Scheduled maintenance failed (" + exception.GetType().Name + ").");
            }
        }

        /// <summary>
        /// Prunes terminal outbox records at most once per interval, then flushes. It does nothing
        /// before initialization or during shutdown.
        /// </summary>
        private async Task RunMaintenanceAsync(CancellationToken cancellationToken)
        {
            if (!initialized || shuttingDown)
                return;
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long retention = TimeSpan.FromHours(Math.Max(1, config.terminalRecordRetentionHours)).Ticks / TimeSpan.TicksPerMillisecond;
            // Because retention is at least one hour, the interval works out to one hour. Example:
            // terminalRecordRetentionHours 72 gives 259,200,000 ms, and the minimum with 3,600,000
            // ms is 3,600,000, so pruning runs at most hourly.
            if (now - lastPruneUnixMilliseconds >= Math.Min(retention, TimeSpan.FromHours(1).Ticks / TimeSpan.TicksPerMillisecond))
            {
                // The timestamp is updated before pruning, so a failed prune waits a full interval
                // before it is tried again.
                lastPruneUnixMilliseconds = now;
                try
                {
                    int pruned = await eventStore.PruneAsync(now, cancellationToken).ConfigureAwait(false);
                    if (pruned > 0 && config.debugLogging)
                        logger.Log(AttributionLogLevel.Debug, "Pruned " + pruned + " terminal outbox record(s).");
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    logger.Log(AttributionLogLevel.Warning, "Outbox prune failed (" + exception.GetType().Name + ").");
                }
            }
            await FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sorted by ordinal name, so initialization, identity updates, consent pushes and status
        /// output follow a stable order in which "Beta" sorts before "alpha". The dictionary is not
        /// changed after construction, so enumerating it without the lock is consistent.
        /// </summary>
        private List<RuntimeProvider> SnapshotProviders()
        {
            List<RuntimeProvider> result = new List<RuntimeProvider>(providers.Count);
            foreach (KeyValuePair<string, RuntimeProvider> pair in providers)
                result.Add(pair.Value);
            result.Sort(delegate(RuntimeProvider left, RuntimeProvider right) { return string.CompareOrdinal(NameOf(left), NameOf(right)); });
            return result;
        }

        /// <summary>
        /// Returns the manager-wide consent settings, or default settings when none are set.
        /// </summary>
        private ConsentSettings ConsentOf(RuntimeProvider runtime)
        {
            return consent != null ? consent : new ConsentSettings();
        }

        /// <summary>
        /// A null runtime reports NotRegistered.
        /// </summary>
        private ProviderState StateOf(RuntimeProvider runtime)
        {
            if (runtime == null)
                return ProviderState.NotRegistered;
            lock (stateGate)
                return runtime.State;
        }

        /// <summary>
        /// A null message keeps the previous LastMessage, and LastFailureType is left unchanged.
        /// Failed and RetryPending also stamp LastFailureUtc.
        /// </summary>
        private void SetProviderState(RuntimeProvider runtime, ProviderState state, string message)
        {
            if (runtime == null)
                return;
            lock (stateGate)
            {
                runtime.State = state;
                if (message != null)
                    runtime.LastMessage = message;
                if (state == ProviderState.Failed || state == ProviderState.RetryPending)
                    runtime.LastFailureUtc = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Unlike SetProviderState, this overwrites the failure type and message even with null and
        /// always stamps the failure time.
        /// </summary>
        private void SetProviderFailure(RuntimeProvider runtime, ProviderState state, string errorType, string message)
        {
            if (runtime == null)
                return;
            lock (stateGate)
            {
                runtime.State = state;
                runtime.LastFailureType = errorType;
                runtime.LastMessage = message;
                runtime.LastFailureUtc = DateTime.UtcNow;
            }
        }

        private void LogProviderSummary()
        {
            if (!logger.IsEnabled(AttributionLogLevel.Info))
                return;
            logger.Log(AttributionLogLevel.Info, "Provider states: " + DescribeProviders());
        }

        /// <summary>
        /// Returns the configured name as written, or "unknown" when there is no record or config.
        /// </summary>
        private static string NameOf(RuntimeProvider runtime)
        {
            return runtime != null && runtime.Config != null ? runtime.Config.providerName : "unknown";
        }

        private static string Stamp()
        {
            return DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Nullable minimum: Min(null, 500) is 500, and Min(300, 500) is 300.
        /// </summary>
        private static long? Min(long? current, long candidate)
        {
            if (!current.HasValue || current.Value > candidate)
                return candidate;
            return current;
        }

        /// <summary>
        /// Capability flags are derived from the interfaces the adapter actually implements.
        /// </summary>
        private static ProviderCapabilities InferCapabilities(IAttributionProvider provider)
        {
            ProviderCapabilities capabilities = ProviderCapabilities.None;
            if (provider is ITrackingProvider) capabilities |= ProviderCapabilities.EventTracking;
            if (provider is IPurchaseTrackingProvider) capabilities |= ProviderCapabilities.PurchaseTracking;
            if (provider is IAdRevenueProvider) capabilities |= ProviderCapabilities.AdRevenue;
            if (provider is IIdentityProvider) capabilities |= ProviderCapabilities.Identity;
            if (provider is IConsentProvider) capabilities |= ProviderCapabilities.Consent;
            if (provider is IAttributionDataProvider) capabilities |= ProviderCapabilities.AttributionData;
            return capabilities;
        }

        /// <summary>
        /// Declared flags must be a subset of the implemented ones, and required flags must all be
        /// implemented. Example: an adapter declaring EventTracking and Identity but implementing
        /// only EventTracking yields "declares unimplemented capability: Identity". An adapter
        /// without a declaration uses its implemented set, so only required flags can fail it.
        /// </summary>
        private static string ValidateCapabilities(IAttributionProvider provider, AttributionProviderConfig providerConfig, ProviderCapabilities implemented)
        {
            IProviderCapabilities declared = provider as IProviderCapabilities;
            ProviderCapabilities exaggerated = (declared != null ? declared.Capabilities : implemented) & ~implemented;
            if (exaggerated != ProviderCapabilities.None)
                return "Adapter declares unimplemented capability: " + exaggerated + ".";
            ProviderCapabilities missing = providerConfig.requiredCapabilities & ~implemented;
            if (missing != ProviderCapabilities.None)
                return "Adapter lacks required capability: " + missing + ".";
            return null;
        }

        /// <summary>
        /// Event kinds other than Purchase and AdRevenue need ITrackingProvider.
        /// </summary>
        private static bool SupportsKind(IAttributionProvider provider, TrackingEventKind kind)
        {
            switch (kind)
            {
                case TrackingEventKind.Purchase: return provider is IPurchaseTrackingProvider;
                case TrackingEventKind.AdRevenue: return provider is IAdRevenueProvider;
                default: return provider is ITrackingProvider;
            }
        }

        private static bool ContainsControl(string value)
        {
            for (int i = 0; i < value.Length; i++)
                if (char.IsControl(value[i]))
                    return true;
            return false;
        }

        /// <summary>
        /// Accepts exactly three characters that are letters of any case; "usd" passes, while "US1"
        /// and " usd" do not.
        /// </summary>
        private static bool IsCurrencyCode(string currency)
        {
            if (string.IsNullOrWhiteSpace(currency) || currency.Length != 3)
                return false;
            for (int i = 0; i < 3; i++)
                if (!char.IsLetter(currency[i]))
                    return false;
            return true;
        }

        private static List<string> ToStrings(IReadOnlyList<RoutingExclusion> exclusions)
        {
            List<string> result = new List<string>(exclusions.Count);
            for (int i = 0; i < exclusions.Count; i++)
                result.Add(exclusions[i].ToString());
            return result;
        }

        private static TrackingReceipt Receipt(TrackingReceiptState state, string eventId, string message)
        {
            return new TrackingReceipt(state, eventId, message);
        }

        private static TrackingReceipt Receipt(TrackingReceiptState state, string eventId, string message, IReadOnlyList<string> targets)
        {
            return new TrackingReceipt(state, eventId, message, targets);
        }
    }
}
