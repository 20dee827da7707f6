/*
 * Runs one end-to-end pass through the process-wide SelvoroTracker hub. It is set up with a
 * temp-file outbox, one "mock" provider that needs Analytics consent and three routes, and starts
 * with all consent granted. It then tracks an event, a purchase and ad revenue and checks the
 * receipts against what the mock received. Next it denies consent and checks that nothing more is
 * stored or sent. Finally it reads the outbox file through a new store instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelteRex.Domain.Attribution;
using PelteRex.Domain.Attribution.Testing;
using UnityEngine;
using Xunit;

namespace Program.Tests.Attribution
{
    // SelvoroTracker is one hub per process: tests that use it run in this collection, alone.
    [CollectionDefinition("SelvoroTracker", DisableParallelization = true)]
    public sealed class SelvoroTrackerCollection { }

    [Collection("SelvoroTracker")]
    public sealed class AttributionHubJobTests
    {
        /// <summary>
        /// The collection initializer on providerNames adds "mock" to the list the route already
        /// holds, so every route built here targets only the mock provider.
        /// </summary>
        static AttributionEventRoute Route(string pattern, EventRouteMatchType type)
        {
            return new AttributionEventRoute { eventPattern = pattern, matchType = type, providerNames = { "mock" } };
        }

        // E7: events, purchases and ad revenue pass the consent gate into the file outbox and reach the
        // provider; with consent denied nothing is stored and the provider gets nothing.
        [Fact]
        public async Task E7_TrackedItemsPassConsentGateIntoFileOutboxAndReachProvider_DeniedConsentStoresAndSendsNothing()
        {
            // A fresh temp folder per run, so the outbox file starts absent; the finally block
            // deletes it with everything in it.
            string dir = Directory.CreateTempSubdirectory("h6-attr-").FullName;
            string outbox = Path.Combine(dir, "outbox.json");
            AttributionConfig config = ScriptableObject.CreateInstance<AttributionConfig>();
            config.providers.Add(new AttributionProviderConfig { providerName = "mock", requiredConsent = ConsentPurpose.Analytics });
            // With the defaults off, an item reaches the mock only through a matching route, so
            // each receipt targeting "mock" shows that its item was routed.
            config.defaultToAllEnabledProviders = false;
            config.eventRoutes.Add(Route("level_", EventRouteMatchType.Prefix));
            config.eventRoutes.Add(Route("purchase_completed", EventRouteMatchType.Exact));
            config.eventRoutes.Add(Route("ad_*", EventRouteMatchType.Wildcard));
            var mock = new MockAttributionProvider("mock");
            // Another test may have left a hub behind; this collection runs alone, so it is safe to stop it.
            await SelvoroTracker.ShutdownAsync();
            try
            {
                // The checks that follow each awaited Track call expect its delivery to the mock
                // to have finished by the time the call returns.
                AttributionStatusSnapshot status = await SelvoroTracker.InitializeAsync(config, new[] { mock },
                    SelvoroAttributionConsentGate.AllGranted(), new FileAttributionEventStore(outbox, 100, 1 << 20),
                    new InlineAttributionDispatcher(), NullAttributionLogger.Instance);
                Assert.Equal(AttributionSystemState.Ready, status.State);

                // The currency goes in as "usd" and the mock's copy is checked as "USD" below, so
                // it is upper-cased on the way.
                var purchase = new PurchaseEvent { transactionId = "T-1", productId = "coins_100", price = 1.99m, currency = "usd" };
                TrackingReceipt[] receipts =
                {
                    await SelvoroTracker.TrackEvent("level_complete", new Dictionary<string, object> { { "level", 3 } }),
                    await SelvoroTracker.TrackPurchase(purchase),
                    await SelvoroTracker.TrackAdRevenue(new AdRevenueEvent { revenue = 0.02m, currency = "EUR", adNetwork = "net" }),
                };
                foreach (TrackingReceipt receipt in receipts)
                {
                    Assert.Equal(TrackingReceiptState.Persisted, receipt.State);
                    Assert.Equal(new[] { "mock" }, receipt.Targets);
                }
                IReadOnlyList<TrackingEvent> got = mock.ReceivedEvents;
                // Received order matches tracking order: the level event, then the purchase, then
                // the ad revenue.
                Assert.Equal(receipts.Select(r => r.EventId), got.Select(e => e.eventId));
                // The int 3 given as "level" arrives as a long parameter value.
                Assert.Equal(3L, got[0].parameters.Single(p => p.key == "level").longValue);
                Assert.Equal(("T-1", 1.99m, "USD"), (got[1].transactionId, got[1].Amount, got[1].currency));
                Assert.Equal((TrackingEventKind.AdRevenue, "net"), (got[2].kind, got[2].adNetwork));
                Assert.Equal((1, 1, 1), (mock.EventCount, mock.PurchaseCount, mock.AdRevenueCount));
                // The same store transaction again is not counted twice.
                Assert.Equal(TrackingReceiptState.Duplicate, (await SelvoroTracker.TrackPurchase(purchase)).State);

                // Denying consent makes the next event Rejected with no event id, and the flush
                // after it delivers nothing, so the mock stays at 3.
                await SelvoroTracker.SetConsent(SelvoroAttributionConsentGate.AllDenied());
                TrackingReceipt denied = await SelvoroTracker.TrackEvent("level_complete");
                Assert.Equal(TrackingReceiptState.Rejected, denied.State);
                Assert.Null(denied.EventId);
                await SelvoroTracker.FlushAsync();
                Assert.Equal(3, mock.ReceivedEvents.Count);

                // The outbox file, read by a fresh store: the three records, all delivered, nothing more.
                AttributionStoreStats stats = await new FileAttributionEventStore(outbox, 100, 1 << 20).GetStatsAsync(default);
                // The expected (3, 0, 0) means 3 stored records, none pending and none failed: the
                // Duplicate and the Rejected calls left no record.
                Assert.Equal((3, 0, 0), (stats.StoredRecords, stats.PendingRecords, stats.FailedRecords));
            }
            finally
            {
                await SelvoroTracker.ShutdownAsync();
                Directory.Delete(dir, true);
            }
        }
    }
}
