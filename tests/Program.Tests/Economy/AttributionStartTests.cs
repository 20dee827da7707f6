using System.IO;
using System.Linq;
using GameServer;
using PelteRex.Domain.Attribution;
using PelteRex.Domain.StoreCore;
using ProgramStart;
using UnityEngine;
using Xunit;

namespace Program.Tests.Economy
{
    // E7: the attribution hub as the program runs it: up from the settings asset at the start, fed by the shop,
    // and the player's consent decision kept across starts.
    public sealed class AttributionStartTests : EconomySession
    {
        [Fact]
        public void E7_the_hub_comes_up_at_the_start_takes_a_purchase_and_keeps_the_consent_decision()
        {
            Boot(Serve());
            PlayToMainMenu();
            Assert.True(EngineHost.RunUntil(() => Logged("Attribution hub: state=Ready"), Frames));
            Assert.True(SelvoroTracker.IsInitialized);
            Assert.Equal(new[] { "AdTrace", "GameAnalytics" }, SelvoroTracker.GetStatus().Providers.Select(p => p.Name).OrderBy(n => n));
            Assert.Equal(ConsentState.Granted, SelvoroTracker.GetStatus().Consent.analytics);

            // A purchase granted by the server reaches GameAnalytics through the hub's route, from the file outbox.
            BuyCoins();
            Assert.True(EngineHost.RunUntil(() => Logged("[GameAnalytics] business IRT"), Frames));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "selvoro-attribution-outbox.json")));

            // The player declines; the next start keeps that decision from its first frame, before any sign-in.
            SelvoroAttributionConsentGate.SetDecision(false);
            StandInServer s = server;
            GameStart.Unload();
            Boot(s);
            Assert.True(EngineHost.RunUntil(() => SelvoroTracker.IsInitialized && SelvoroTracker.GetStatus().State != AttributionSystemState.Initializing, Frames));
            Assert.Equal(ConsentState.Denied, SelvoroTracker.GetStatus().Consent.analytics);
            PlayToMainMenu();
            Assert.Equal(ConsentState.Denied, SelvoroTracker.GetStatus().Consent.analytics);
        }

        // The consent gate before the outbox, as the program feeds it: a rewarded ad's revenue needs the advertising
        // consent, which the default (no decision: analytics and attribution only) lacks; with the player's granted
        // decision it is stored and routed, while a denied decision denies the analytics too.
        [Theory]
        [InlineData(null, false, ConsentState.Granted)]
        [InlineData(true, true, ConsentState.Granted)]
        [InlineData(false, false, ConsentState.Denied)]
        public void A_rewarded_ads_revenue_passes_the_gate_only_with_advertising_consent(bool? decision, bool revenue, ConsentState analytics)
        {
            Boot(Serve());
            if (decision.HasValue) SelvoroAttributionConsentGate.SetDecision(decision.Value);
            PlayToMainMenu();
            Assert.True(EngineHost.RunUntil(() => Logged("Attribution hub: state="), Frames));
            OpenVideoAds().videoAdsElements[0].watchVideoAdsButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Wallet(7) == 1, Frames));
            EngineHost.RunUntil(() => false, 30);
            Assert.Equal(revenue, Logged("Queued AdRevenue 'ad_revenue'"));
            Assert.Equal(analytics, SelvoroTracker.GetStatus().Consent.analytics);
        }
    }
}
