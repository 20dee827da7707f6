using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelteRex.Domain.Attribution;
using PelteRex.Domain.Attribution.Testing;
using UnityEngine;
using Xunit;

namespace Program.Tests.Attribution
{
    // The rules E7 rests on, each on its own hub (file outbox in a temp folder, one "mock" provider
    // needing Analytics consent, retry base 1 s without jitter).
    public sealed class AttributionRulesTests : IAsyncLifetime
    {
        readonly string dir = Directory.CreateTempSubdirectory("h6-attr-").FullName;
        readonly List<SelvoroAttributionManager> hubs = new List<SelvoroAttributionManager>();

        public Task InitializeAsync() { return Task.CompletedTask; }

        public async Task DisposeAsync()
        {
            foreach (SelvoroAttributionManager hub in hubs) await hub.ShutdownAsync();
            Directory.Delete(dir, true);
        }

        static AttributionConfig Config()
        {
            AttributionConfig config = ScriptableObject.CreateInstance<AttributionConfig>();
            config.providers.Add(new AttributionProviderConfig { providerName = "mock", requiredConsent = ConsentPurpose.Analytics });
            config.retryBaseSeconds = 1;
            config.retryJitterRatio = 0f;
            return config;
        }

        static ConsentSettings Analytics(ConsentState state) { return new ConsentSettings { analytics = state }; }

        static MockAttributionProvider Mock(MockProviderBehavior dispatch, MockProviderBehavior initialize)
        {
            return new MockAttributionProvider("mock", dispatch, initialize, ProviderCapabilities.None);
        }

        // A new store instance on the test's outbox file each time, as after a restart.
        async Task<(SelvoroAttributionManager, FileAttributionEventStore)> Start(AttributionConfig config, MockAttributionProvider mock, ConsentSettings consent)
        {
            var store = new FileAttributionEventStore(Path.Combine(dir, "outbox.json"), 100, 1 << 20);
            var hub = new SelvoroAttributionManager(config, new[] { mock }, store, new InlineAttributionDispatcher(), NullAttributionLogger.Instance);
            hubs.Add(hub);
            await hub.InitializeAsync(consent);
            return (hub, store);
        }

        static async Task<(int stored, int pending, int failed)> Stats(FileAttributionEventStore store)
        {
            AttributionStoreStats stats = await store.GetStatsAsync(default);
            return (stats.StoredRecords, stats.PendingRecords, stats.FailedRecords);
        }

        static AttributionEventRoute Route(string pattern, EventRouteMatchType type, int priority, string provider)
        {
            return new AttributionEventRoute { eventPattern = pattern, matchType = type, priority = priority, providerNames = { provider } };
        }

        // Routes: "shop_*"(prio 1)->a, "shop_buy"(prio 5)->b, "shop"(prio 5, listed later)->c; provider c has priority 10.
        // FirstMatch takes the highest-priority route (ties: configuration order), not the first listed;
        // Additive unions all matches, ordered by provider priority then name; no match uses the defaults.
        [Theory]
        [InlineData("shop_buy", EventRouteMergePolicy.FirstMatch, "b")]
        [InlineData("shop_buy", EventRouteMergePolicy.Additive, "c,a,b")]
        [InlineData("level_up", EventRouteMergePolicy.Additive, "a")]
        public void Router_SelectsProvidersByMergePolicyAndRoutePriority(string eventName, EventRouteMergePolicy policy, string expected)
        {
            AttributionConfig config = ScriptableObject.CreateInstance<AttributionConfig>();
            config.routeMergePolicy = policy;
            config.defaultToAllEnabledProviders = false;
            config.defaultProviderNames.Add("a");
            config.eventRoutes.Add(Route("shop_*", EventRouteMatchType.Wildcard, 1, "a"));
            config.eventRoutes.Add(Route("shop_buy", EventRouteMatchType.Exact, 5, "b"));
            config.eventRoutes.Add(Route("shop", EventRouteMatchType.Prefix, 5, "c"));
            var providers = new[] { "a", "b", "c" }.Select(n => new AttributionProviderConfig { providerName = n, priority = n == "c" ? 10 : 0 });
            RoutingDecision decision = new AttributionRouter(config).Resolve(eventName, providers);
            Assert.Equal(expected, string.Join(",", decision.SelectedProviders));
        }

        // Unknown consent: RejectEvent stores nothing (so a later grant sends nothing); QueueUntilDecision
        // holds the event in the outbox and releases it when consent is granted.
        [Theory]
        [InlineData(ConsentUnknownPolicy.RejectEvent, TrackingReceiptState.Rejected, 0)]
        [InlineData(ConsentUnknownPolicy.QueueUntilDecision, TrackingReceiptState.Persisted, 1)]
        public async Task UnknownConsent_RejectsOrHoldsEventUntilGranted(ConsentUnknownPolicy policy, TrackingReceiptState expected, int held)
        {
            AttributionConfig config = Config();
            config.unknownConsentPolicy = policy;
            MockAttributionProvider mock = Mock(MockProviderBehavior.Accept, MockProviderBehavior.Accept);
            var (hub, store) = await Start(config, mock, new ConsentSettings());

            Assert.Equal(expected, (await hub.TrackEvent("level_complete")).State);
            Assert.Equal((held, held, 0), await Stats(store));
            Assert.Equal(0, mock.EventCount);

            await hub.SetConsent(Analytics(ConsentState.Granted));
            Assert.Equal(held, mock.EventCount);
            Assert.Equal((held, 0, 0), await Stats(store));
        }

        // A retryable failure waits out its backoff (an early flush sends nothing) and is then sent by
        // the hub's own scheduled wakeup, without another call.
        [Fact]
        public async Task RetryableFailure_IsResentAfterBackoffByScheduledWakeup()
        {
            MockAttributionProvider mock = Mock(MockProviderBehavior.Retryable, MockProviderBehavior.Accept);
            var (hub, store) = await Start(Config(), mock, Analytics(ConsentState.Granted));

            long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Assert.Equal(TrackingReceiptState.Persisted, (await hub.TrackEvent("level_complete")).State);
            long after = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            ProviderDeliveryRecord delivery = (await store.GetPendingAsync(10, default)).Single().deliveries.Single();
            Assert.Equal((ProviderDeliveryState.RetryPending, 1), (delivery.state, delivery.attemptCount));
            Assert.InRange(delivery.nextAttemptUnixMilliseconds, before + 1000, after + 1000);

            mock.DispatchBehavior = MockProviderBehavior.Accept;
            await hub.FlushAsync();
            Assert.Equal(0, mock.EventCount);

            var clock = Stopwatch.StartNew();
            while (mock.EventCount == 0 && clock.Elapsed < TimeSpan.FromSeconds(10)) await Task.Delay(20);
            Assert.Equal(1, mock.EventCount);
            await hub.FlushAsync(); // waits for the wakeup's flush to finish its commit
            Assert.Equal((1, 0, 0), await Stats(store));
        }

        // A permanent failure, or a retryable one with no retries left (provider limit 0), ends the
        // delivery as failed: not pending, never sent.
        [Theory]
        [InlineData(MockProviderBehavior.Permanent, -1)]
        [InlineData(MockProviderBehavior.Retryable, 0)]
        public async Task FailedDelivery_WithNoRetryLeft_IsFailedNotPending(MockProviderBehavior behavior, int providerRetries)
        {
            AttributionConfig config = Config();
            config.providers[0].maximumRetryAttempts = providerRetries;
            MockAttributionProvider mock = Mock(behavior, MockProviderBehavior.Accept);
            var (hub, store) = await Start(config, mock, Analytics(ConsentState.Granted));

            Assert.Equal(TrackingReceiptState.Persisted, (await hub.TrackEvent("level_complete")).State);
            mock.DispatchBehavior = MockProviderBehavior.Accept;
            await hub.FlushAsync();
            Assert.Equal(0, mock.EventCount);
            Assert.Equal((1, 0, 1), await Stats(store));
        }

        // The file outbox keeps a record the provider could not take (it failed to start); a new hub on
        // a new store instance over the same file delivers it once, and the same purchase again is Duplicate.
        [Fact]
        public async Task FileOutbox_PendingPurchaseSurvivesRestartIsDeliveredOnce_RepeatIsDuplicate()
        {
            AttributionConfig config = Config();
            var purchase = new PurchaseEvent { transactionId = "T-9", productId = "gems", price = 4.99m, currency = "EUR" };
            MockAttributionProvider down = Mock(MockProviderBehavior.Accept, MockProviderBehavior.Permanent);
            var (first, _) = await Start(config, down, Analytics(ConsentState.Granted));
            TrackingReceipt saved = await first.TrackPurchase(purchase);
            Assert.Equal(TrackingReceiptState.Persisted, saved.State);
            Assert.Equal(0, down.PurchaseCount);
            await first.ShutdownAsync();

            MockAttributionProvider mock = Mock(MockProviderBehavior.Accept, MockProviderBehavior.Accept);
            var (second, store) = await Start(config, mock, Analytics(ConsentState.Granted));
            TrackingEvent got = mock.ReceivedEvents.Single();
            Assert.Equal((saved.EventId, "T-9", 4.99m, TrackingEventKind.Purchase), (got.eventId, got.transactionId, got.Amount, got.kind));

            Assert.Equal(TrackingReceiptState.Duplicate, (await second.TrackPurchase(purchase)).State);
            Assert.Equal(1, mock.PurchaseCount);
            Assert.Equal((1, 0, 0), await Stats(store));
        }

        // Revoking consent drops the pending delivery (suppressed, or the record deleted when
        // deletePendingOnConsentRevoked), so granting again later sends nothing though the provider is Ready.
        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public async Task RevokedConsent_DropsPendingDelivery_NotSentWhenGrantedAgain(bool deletePending, int storedAfter)
        {
            AttributionConfig config = Config();
            config.deletePendingOnConsentRevoked = deletePending;
            MockAttributionProvider mock = Mock(MockProviderBehavior.Accept, MockProviderBehavior.Retryable);
            var (hub, store) = await Start(config, mock, Analytics(ConsentState.Granted));
            Assert.Equal(TrackingReceiptState.Persisted, (await hub.TrackEvent("level_complete")).State);
            Assert.Equal((1, 1, 0), await Stats(store));

            await hub.SetConsent(Analytics(ConsentState.Denied));
            Assert.Equal((storedAfter, 0, 0), await Stats(store));

            mock.InitializeBehavior = MockProviderBehavior.Accept;
            await hub.SetConsent(Analytics(ConsentState.Granted));
            Assert.Equal(ProviderState.Ready, hub.GetStatus().Providers.Single().State);
            Assert.Equal(0, mock.EventCount);
        }
    }
}
