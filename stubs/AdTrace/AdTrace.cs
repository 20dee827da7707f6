// Stand-in for the AdTrace attribution SDK (io.adtrace.sdk): no network. start keeps the config and reports
// a tracked session; tracked events and ad revenues are kept in lists and each event is acknowledged through
// the config's event-success delegate on the next frame. The attribution is organic with empty values.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace io.adtrace.sdk
{
    public enum AdTraceEnvironment { Sandbox, Production }
    public enum AdTraceLogLevel { Verbose = 1, Debug, Info, Warn, Error, Assert, Suppress }

    public class AdTrace : MonoBehaviour
    {
        public bool startManually = true;

        static AdTraceConfig config;
        static bool sdkEnabled = true;
        static string adid;
        static readonly List<AdTraceEvent> events = new List<AdTraceEvent>();
        static readonly List<AdTraceAdRevenue> adRevenues = new List<AdTraceAdRevenue>();
        static int acknowledged;

        public static IReadOnlyList<AdTraceEvent> TrackedEvents => events;
        public static IReadOnlyList<AdTraceAdRevenue> TrackedAdRevenues => adRevenues;
        public static bool? MeasurementConsent { get; private set; }
        public static bool? ThirdPartySharing { get; private set; }

        public static void start(AdTraceConfig adTraceConfig)
        {
            if (config != null || adTraceConfig == null) return;
            config = adTraceConfig;
            // The adid is made here from a new random GUID as 32 hex digits, while the SDK's adid
            // is assigned by its backend once the install is tracked.
            adid = Guid.NewGuid().ToString("N");
            EngineHost.Post(() =>
            {
                config.sessionSuccess?.Invoke(new AdTraceSessionSuccess());
                config.attributionChanged?.Invoke(getAttribution());
            });
            Acknowledge();
        }

        public static void trackEvent(AdTraceEvent adTraceEvent)
        {
            if (adTraceEvent == null || !sdkEnabled) return;
            events.Add(adTraceEvent);
            Acknowledge();
        }

        public static void trackAdRevenue(AdTraceAdRevenue adRevenue) { if (adRevenue != null && sdkEnabled) adRevenues.Add(adRevenue); }
        public static void trackMeasurementConsent(bool measurementConsent) { MeasurementConsent = measurementConsent; }
        public static void trackThirdPartySharing(AdTraceThirdPartySharing thirdPartySharing) { ThirdPartySharing = thirdPartySharing?.IsEnabled; }
        public static void setEnabled(bool isEnabled) { sdkEnabled = isEnabled; }

        public static AdTraceAttribution getAttribution()
            => config == null ? null : new AdTraceAttribution { adid = adid, network = "Organic", trackerName = "Organic" };

        public static string getAdid() => adid;

        // Events tracked before start are acknowledged once it has run.
        static void Acknowledge()
        {
            if (config == null) return;
            while (acknowledged < events.Count)
            {
                AdTraceEvent e = events[acknowledged++];
                EngineHost.Post(() => config.eventSuccess?.Invoke(new AdTraceEventSuccess { EventToken = e.EventToken, CallbackId = e.CallbackId, Adid = adid, Message = "Event tracked" }));
            }
        }
    }

    public class AdTraceConfig
    {
        internal readonly string appToken;
        internal readonly AdTraceEnvironment environment;
        internal readonly bool allowSuppressLogLevel;
        internal AdTraceLogLevel logLevel = AdTraceLogLevel.Info;
        internal bool eventBuffering, sendInBackground, launchDeferredDeeplink = true;
        internal Action<AdTraceAttribution> attributionChanged;
        internal Action<AdTraceEventSuccess> eventSuccess;
        /// <summary>
        /// The two failure delegates and the deferred-deeplink delegate are stored but never
        /// invoked in this stub, whereas the SDK calls them when a send fails or a deferred link
        /// arrives.
        /// </summary>
        internal Action<AdTraceEventFailure> eventFailure;
        internal Action<AdTraceSessionSuccess> sessionSuccess;
        internal Action<AdTraceSessionFailure> sessionFailure;
        internal Action<string> deferredDeeplink;

        public AdTraceConfig(string appToken, AdTraceEnvironment environment, bool allowSuppressLogLevel)
        {
            this.appToken = appToken; this.environment = environment; this.allowSuppressLogLevel = allowSuppressLogLevel;
        }

        public void setLogLevel(AdTraceLogLevel level) { logLevel = level; }
        public void setEventBufferingEnabled(bool value) { eventBuffering = value; }
        public void setSendInBackground(bool value) { sendInBackground = value; }
        public void setLaunchDeferredDeeplink(bool value) { launchDeferredDeeplink = value; }
        // The second argument names the GameObject the SDK would call back on; the stand-in calls the delegate directly.
        public void setAttributionChangedDelegate(Action<AdTraceAttribution> d, string gameObjectName = "AdTrace") { attributionChanged = d; }
        public void setEventSuccessDelegate(Action<AdTraceEventSuccess> d, string gameObjectName = "AdTrace") { eventSuccess = d; }
        public void setEventFailureDelegate(Action<AdTraceEventFailure> d, string gameObjectName = "AdTrace") { eventFailure = d; }
        public void setSessionSuccessDelegate(Action<AdTraceSessionSuccess> d, string gameObjectName = "AdTrace") { sessionSuccess = d; }
        public void setSessionFailureDelegate(Action<AdTraceSessionFailure> d, string gameObjectName = "AdTrace") { sessionFailure = d; }
        public void setDeferredDeeplinkDelegate(Action<string> d, string gameObjectName = "AdTrace") { deferredDeeplink = d; }
    }

    public class AdTraceEvent
    {
        public string EventToken { get; }
        public string CallbackId { get; private set; }
        public double? Revenue { get; private set; }
        public string Currency { get; private set; }
        public string TransactionId { get; private set; }
        public Dictionary<string, string> CallbackParameters { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> ValueParameters { get; } = new Dictionary<string, string>();

        public AdTraceEvent(string eventToken) { EventToken = eventToken; }
        public void setCallbackId(string callbackId) { CallbackId = callbackId; }
        public void setRevenue(double amount, string currency) { Revenue = amount; Currency = currency; }
        public void setTransactionId(string transactionId) { TransactionId = transactionId; }
        public void addCallbackParameter(string key, string value) { CallbackParameters[key] = value; }
        public void addValueParameter(string key, string value) { ValueParameters[key] = value; }
    }

    public class AdTraceAdRevenue
    {
        public string Source { get; }
        public double? Revenue { get; private set; }
        public string Currency { get; private set; }
        public string Network { get; private set; }
        public string Unit { get; private set; }
        public string Placement { get; private set; }
        public Dictionary<string, string> CallbackParameters { get; } = new Dictionary<string, string>();

        public AdTraceAdRevenue(string source) { Source = source; }
        public void setRevenue(double amount, string currency) { Revenue = amount; Currency = currency; }
        public void setAdRevenueNetwork(string network) { Network = network; }
        public void setAdRevenueUnit(string unit) { Unit = unit; }
        public void setAdRevenuePlacement(string placement) { Placement = placement; }
        public void addCallbackParameter(string key, string value) { CallbackParameters[key] = value; }
    }

    public class AdTraceThirdPartySharing
    {
        public bool? IsEnabled { get; }
        public AdTraceThirdPartySharing(bool? isEnabled) { IsEnabled = isEnabled; }
    }

    public class AdTraceAttribution
    {
        public string adid, network, campaign, adgroup, creative, clickLabel, trackerName, trackerToken, costType, costCurrency;
        public double? costAmount;
    }

    public class AdTraceEventSuccess { public string EventToken, CallbackId, Adid, Message; }
    public class AdTraceEventFailure { public string EventToken, CallbackId, Message; public bool WillRetry; }
    public class AdTraceSessionSuccess { }
    public class AdTraceSessionFailure { public string Message; public bool WillRetry; }
}
