/*
 * Implements every provider interface with configurable, deterministic outcomes for tests.
 * Initialization and dispatch each follow their own behavior setting, with optional delays. When
 * RequiresUserId is on, the user id stored by the identity calls decides whether initialization is
 * allowed. Accepted dispatches are counted and appended to a received-events list, while identity,
 * consent, initialization and attribution calls only bump counters. Counters and the list are read
 * and written under one lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution.Testing
{
    /// <summary>
    /// Deterministic provider for unit tests and samples. Dispatch and initialization can each be made to accept, fail retryably or permanently, report unsupported or throw; counters record how often each provider method was called.
    /// </summary>
    public sealed class MockAttributionProvider : IAttributionProvider, IProviderCapabilities, ITrackingProvider, IPurchaseTrackingProvider, IAdRevenueProvider, IIdentityProvider, IConsentProvider, IAttributionDataProvider, IProviderInitializationGate
    {
        private readonly object gate = new object();
        /// <summary>
        /// Events from accepted track calls of all three kinds, in the order they were accepted.
        /// </summary>
        private readonly List<TrackingEvent> receivedEvents = new List<TrackingEvent>();
        private readonly ProviderCapabilities declaredCapabilities;
        /// <summary>
        /// Set and cleared by the identity methods; also decides AllowInitialization.
        /// </summary>
        private string userId;
        private int initializeCount;
        private int eventCount;
        private int purchaseCount;
        private int adRevenueCount;
        private int consentCount;
        /// <summary>
        /// Counts both SetUserIdAsync and ClearUserIdAsync calls.
        /// </summary>
        private int identityCount;
        private int attributionCount;

        /// <summary>
        /// One behavior drives both dispatch and initialization, and None capabilities expand to
        /// all six.
        /// </summary>
        public MockAttributionProvider(string name, MockProviderBehavior behavior = MockProviderBehavior.Accept) : this(name, behavior, behavior, ProviderCapabilities.None) { }

        public MockAttributionProvider(string name, MockProviderBehavior dispatchBehavior, MockProviderBehavior initializeBehavior, ProviderCapabilities declaredCapabilities)
        {
            Name = name;
            DispatchBehavior = dispatchBehavior;
            InitializeBehavior = initializeBehavior;
            // None is treated as declaring every capability, so a mock cannot advertise zero
            // capabilities; any other combination is kept as given.
            this.declaredCapabilities = declaredCapabilities == ProviderCapabilities.None
                ? ProviderCapabilities.EventTracking | ProviderCapabilities.PurchaseTracking | ProviderCapabilities.AdRevenue | ProviderCapabilities.Identity | ProviderCapabilities.Consent | ProviderCapabilities.AttributionData
                : declaredCapabilities;
        }

        public string Name { get; private set; }
        public MockProviderBehavior DispatchBehavior { get; set; }
        public MockProviderBehavior InitializeBehavior { get; set; }
        public TimeSpan InitializeDelay { get; set; }
        public TimeSpan DispatchDelay { get; set; }
        public bool RequiresUserId { get; set; }
        /// <summary>
        /// True unless RequiresUserId is set and no non-empty id is stored. CanInitialize and
        /// WaitingReason derive from it, e.g. after ClearUserIdAsync a mock that requires an id
        /// reports "Waiting for a user id.".
        /// </summary>
        public bool AllowInitialization { get { return !RequiresUserId || !string.IsNullOrEmpty(userId); } }
        public bool CanInitialize { get { return AllowInitialization; } }
        public string WaitingReason { get { return CanInitialize ? null : "Waiting for a user id."; } }
        public AttributionData Attribution { get; set; }
        public int InitializeCount { get { lock (gate) return initializeCount; } }
        public int EventCount { get { lock (gate) return eventCount; } }
        public int PurchaseCount { get { lock (gate) return purchaseCount; } }
        public int AdRevenueCount { get { lock (gate) return adRevenueCount; } }
        public int ConsentCount { get { lock (gate) return consentCount; } }
        public int IdentityCount { get { lock (gate) return identityCount; } }
        public int AttributionFetchCount { get { lock (gate) return attributionCount; } }
        public string LastUserId { get { lock (gate) return userId; } }
        /// <summary>
        /// Returns a new list on each call, so callers can iterate while dispatches continue; the
        /// event objects themselves are shared.
        /// </summary>
        public IReadOnlyList<TrackingEvent> ReceivedEvents { get { lock (gate) return new List<TrackingEvent>(receivedEvents); } }
        public ProviderCapabilities Capabilities { get { return declaredCapabilities; } }

        /// <summary>
        /// The call is counted before any delay or failure, so cancelled and failing attempts raise
        /// InitializeCount too. Without a delay, a failing behavior throws straight out of this
        /// non-async method rather than returning a faulted task. With a delay, the same exception
        /// surfaces through the returned task.
        /// </summary>
        public Task InitializeAsync(CancellationToken cancellationToken)
        {
            lock (gate) initializeCount++;
            if (InitializeDelay > TimeSpan.Zero) return InitializeWithDelayAsync(cancellationToken);
            return CompleteInitialization();
        }

        private async Task InitializeWithDelayAsync(CancellationToken cancellationToken)
        {
            // A cancelled token ends the delay with a cancellation exception before the behavior
            // is applied.
            await Task.Delay(InitializeDelay, cancellationToken).ConfigureAwait(false);
            await CompleteInitialization().ConfigureAwait(false);
        }

        private Task CompleteInitialization()
        {
            // Throw, Permanent and Retryable raise InvalidOperationException,
            // ProviderInitializationException and TimeoutException respectively; every other
            // behavior, Unsupported included, completes successfully.
            switch (InitializeBehavior)
            {
                case MockProviderBehavior.Throw: throw new InvalidOperationException("Mock initialization failure.");
                case MockProviderBehavior.Permanent: throw new ProviderInitializationException("MockPermanent", "Mock permanent initialization failure.");
                case MockProviderBehavior.Retryable: throw new TimeoutException("Mock transient initialization failure.");
                default: return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Latency is simulated first and the behavior is checked afterwards. Counters and the
        /// received list change only on acceptance, so rejected or throwing dispatches leave them
        /// as they were. Because the method is async, the Throw behavior yields a faulted task
        /// rather than a synchronous exception.
        /// </summary>
        public async Task<ProviderDispatchResult> TrackEventAsync(TrackingEvent trackingEvent, CancellationToken cancellationToken)
        {
            await SimulateLatency(cancellationToken).ConfigureAwait(false);
            ProviderDispatchResult failure = FailureFor("TrackEventAsync");
            if (failure != null) return failure;
            lock (gate) { eventCount++; receivedEvents.Add(trackingEvent); }
            return ProviderDispatchResult.Accepted();
        }

        /// <summary>
        /// Follows the same order as TrackEventAsync; accepted purchases have their own counter but
        /// share the received-events list.
        /// </summary>
        public async Task<ProviderDispatchResult> TrackPurchaseAsync(TrackingEvent purchase, CancellationToken cancellationToken)
        {
            await SimulateLatency(cancellationToken).ConfigureAwait(false);
            ProviderDispatchResult failure = FailureFor("TrackPurchaseAsync");
            if (failure != null) return failure;
            lock (gate) { purchaseCount++; receivedEvents.Add(purchase); }
            return ProviderDispatchResult.Accepted();
        }

        /// <summary>
        /// Follows the same order as TrackEventAsync; accepted ad revenue has its own counter but
        /// shares the received-events list.
        /// </summary>
        public async Task<ProviderDispatchResult> TrackAdRevenueAsync(TrackingEvent adRevenue, CancellationToken cancellationToken)
        {
            await SimulateLatency(cancellationToken).ConfigureAwait(false);
            ProviderDispatchResult failure = FailureFor("TrackAdRevenueAsync");
            if (failure != null) return failure;
            lock (gate) { adRevenueCount++; receivedEvents.Add(adRevenue); }
            return ProviderDispatchResult.Accepted();
        }

        public Task SetUserIdAsync(string newUserId, CancellationToken cancellationToken)
        {
            // Cancellation is checked before the id changes, so a cancelled call leaves the stored
            // id and the identity count untouched.
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate) { userId = newUserId; identityCount++; }
            return Task.CompletedTask;
        }

        public Task ClearUserIdAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate) { userId = null; identityCount++; }
            return Task.CompletedTask;
        }

        public Task ApplyConsentAsync(ConsentSettings settings, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate) consentCount++;
            return Task.CompletedTask;
        }

        public Task<AttributionData> GetAttributionAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate) attributionCount++;
            // Returns the Attribution property as set, which stays null until a test assigns it.
            return Task.FromResult(Attribution);
        }

        private async Task SimulateLatency(CancellationToken cancellationToken)
        {
            // With no delay, Task.Yield still makes the rest of the call run as a continuation, so
            // the returned dispatch task is not already complete.
            if (DispatchDelay > TimeSpan.Zero) await Task.Delay(DispatchDelay, cancellationToken).ConfigureAwait(false);
            else await Task.Yield();
        }

        /// <summary>
        /// Returns null for behaviors that should succeed, Accept included, and the matching
        /// failure result otherwise; Throw raises an exception instead of returning.
        /// </summary>
        private ProviderDispatchResult FailureFor(string operation)
        {
            switch (DispatchBehavior)
            {
                case MockProviderBehavior.Retryable: return ProviderDispatchResult.Retryable("MockRetryable", operation + " simulated transient failure.");
                case MockProviderBehavior.Permanent: return ProviderDispatchResult.Permanent("MockPermanent", operation + " simulated permanent failure.");
                case MockProviderBehavior.Unsupported: return ProviderDispatchResult.Unsupported(operation + " is not supported by this mock.");
                case MockProviderBehavior.Throw: throw new InvalidOperationException(operation + " simulated exception.");
                default: return null;
            }
        }
    }
}
