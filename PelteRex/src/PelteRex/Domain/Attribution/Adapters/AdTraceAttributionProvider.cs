/*
 * Adapts the hub's provider interfaces to the AdTrace Unity SDK. Settings are read once in the
 * constructor into readonly fields, while a lock-guarded set of mutable fields holds consent, the
 * external device id, cached attribution and callback counters. Tracking calls first pass
 * CheckAvailable, then map the internal event name to an AdTrace token, validate revenue, copy
 * parameters and hand the event to the SDK. SDK callbacks update the counters and the attribution
 * cache under the same lock, and DescribeState and GetAttributionAsync read them there.
 * InitializeAsync, as written, marks the platform unsupported, so later dispatches return
 * Unsupported instead of reaching the SDK.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using io.adtrace.sdk;
using UnityEngine;

namespace PelteRex.Domain.Attribution.Adapters
{
    /// <summary>
    /// Reference adapter for AdTrace's Unity SDK. Every SDK call is confined to this
    /// file; the hub core, the other adapters and all game code stay SDK-agnostic.
    ///
    /// The vendored SDK is an Android/iOS UnityPackage; on any other platform the
    /// adapter reports <see cref="ProviderDispatchResult.Unsupported"/> instead of guessing.
    /// </summary>
    public sealed class AdTraceAttributionProvider :
        IAttributionProvider,
        IProviderCapabilities,
        ITrackingProvider,
        IPurchaseTrackingProvider,
        IAdRevenueProvider,
        IIdentityProvider,
        IConsentProvider,
        IAttributionDataProvider,
        IProviderInitializationGate,
        IProviderDiagnostics
    {
        /// <summary>
        /// Name given to the GameObject that EnsureBridgeName creates when the scene has no AdTrace
        /// component; the SDK routes its callbacks to this object by name.
        /// </summary>
        private const string DefaultBridgeName = "SelvoroAdTraceBridge";
        /// <summary>
        /// Source reported with ad revenue when the adtraceAdRevenueSource setting returns null.
        /// </summary>
        private const string DefaultAdRevenueSource = "unity_sdk";
        private const bool EditorBuild = false;
        private const bool PlatformSupported = false;

        private readonly AttributionProviderSettings settings;
        private readonly IAttributionLogger logger;
        private readonly AttributionEventMapper mapper;
        private readonly string appToken;
        private readonly AdTraceEnvironment environment;
        private readonly AdTraceLogLevel logLevel;
        private readonly bool sendInBackground;
        private readonly bool eventBuffering;
        private readonly bool launchDeferredDeeplink;
        private readonly bool requireUserId;
        private readonly bool attributionCallbackEnabled;
        private readonly bool eventCallbacksEnabled;
        private readonly bool sessionCallbacksEnabled;
        private readonly bool sendValueParameters;
        /// <summary>
        /// When true and the SDK has started, ApplyConsentToSdk also enables or disables the whole
        /// SDK according to the consent plan's disableSdk flag.
        /// </summary>
        private readonly bool disableSdkWhenDenied;
        private readonly string adRevenueSource;
        /// <summary>
        /// Length limit handed to parameter building for each value; it falls back to 512 when the
        /// setting is absent.
        /// </summary>
        private readonly int maximumParameterValueLength;

        /// <summary>
        /// Lock for consent, the external device id, the attribution cache and the callback
        /// counters, which public calls and SDK callbacks both touch; SDK calls themselves are made
        /// with the lock released.
        /// </summary>
        private readonly object gate = new object();
        /// <summary>
        /// Latest consent from the hub, stored as a snapshot; it starts as a default
        /// ConsentSettings, so ApplyConsentToSdk can snapshot it without a null check.
        /// </summary>
        private ConsentSettings consent = new ConsentSettings();
        /// <summary>
        /// Consent last pushed to the SDK; together with consentAppliedToSdk it lets
        /// ApplyConsentToSdk skip pushing the same four flags twice.
        /// </summary>
        private ConsentSettings appliedConsent;
        private bool consentAppliedToSdk;
        /// <summary>
        /// Trimmed user id from SetUserIdAsync; CanInitialize depends on it when requireUserId is
        /// on.
        /// </summary>
        private string externalDeviceId;
        private string lastDeeplinkHost;
        /// <summary>
        /// Latest attribution from the SDK callback or the live getter; GetAttributionAsync hands
        /// out its Snapshot() rather than the cached instance.
        /// </summary>
        private AttributionData cachedAttribution;
        /// <summary>
        /// GameObject that receives SDK callbacks, either a reused scene component's object or the
        /// one EnsureBridgeName creates.
        /// </summary>
        private GameObject bridge;
        private bool started;
        private bool editorUnsupported;
        private bool platformUnsupported;
        private bool sessionEstablished;
        /// <summary>
        /// These counters feed DescribeState; they are only incremented, by the SDK callbacks, and
        /// only when the matching callback setting registered those delegates.
        /// </summary>
        private int eventAcknowledgements;
        private int eventFailures;
        private int sessionSuccesses;
        private int sessionFailures;
        private int attributionUpdates;
        /// <summary>
        /// Timestamps and the last acknowledged token are written by the callbacks under the lock.
        /// </summary>
        private DateTime? lastEventAcknowledgementUtc;
        private DateTime? lastEventFailureUtc;
        private DateTime? lastSessionUtc;
        private bool lastFailureWillRetry;
        private string lastAcknowledgedToken;

        /// <summary>
        /// Throws on null settings and replaces a null logger with NullAttributionLogger.Instance.
        /// Boolean and integer settings fall back to the defaults written here; the mapper is built
        /// from settings.EventMappings under this provider's Name.
        /// </summary>
        public AdTraceAttributionProvider(AttributionProviderSettings settings, IAttributionLogger logger = null)
        {
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.logger = logger ?? NullAttributionLogger.Instance;
            appToken = this.settings.Get("adtraceAppToken");
            // Any value containing "production", in any letter case, selects Production; null,
            // empty or anything else selects Sandbox.
            environment = ParseEnvironment(this.settings.Get("adtraceEnvironment"));
            // The logger is passed in so that an unknown level name can be reported while the
            // fields are still being filled.
            logLevel = ParseLogLevel(this.settings.Get("adtraceLogLevel"), this.logger);
            sendInBackground = this.settings.GetBool("adtraceSendInBackground", false);
            eventBuffering = this.settings.GetBool("adtraceEventBuffering", false);
            launchDeferredDeeplink = this.settings.GetBool("adtraceLaunchDeferredDeeplink", true);
            requireUserId = this.settings.GetBool("adtraceRequireUserId", false);
            attributionCallbackEnabled = this.settings.GetBool("adtraceAttributionCallback", true);
            eventCallbacksEnabled = this.settings.GetBool("adtraceEventCallbacks", true);
            sessionCallbacksEnabled = this.settings.GetBool("adtraceSessionCallbacks", true);
            sendValueParameters = this.settings.GetBool("adtraceSendValueParameters", false);
            disableSdkWhenDenied = this.settings.GetBool("adtraceDisableSdkOnDenied", true);
            adRevenueSource = this.settings.Get("adtraceAdRevenueSource") ?? DefaultAdRevenueSource;
            maximumParameterValueLength = this.settings.GetInt("adtraceMaximumParameterLength", 512);
            mapper = new AttributionEventMapper(Name, this.settings.EventMappings, null, null);
        }

        public string Name => "AdTrace";

        /// <summary>
        /// Six capability flags describe what the hub may route to this adapter.
        /// </summary>
        public ProviderCapabilities Capabilities =>
            ProviderCapabilities.Identity
            | ProviderCapabilities.EventTracking
            | ProviderCapabilities.PurchaseTracking
            | ProviderCapabilities.AdRevenue
            | ProviderCapabilities.Consent
            | ProviderCapabilities.AttributionData;

        /// <summary>
        /// True unless requireUserId is set and no id is stored yet.
        /// </summary>
        public bool CanInitialize
        {
            get
            {
                // The id is copied under the lock because SetUserIdAsync and ClearUserIdAsync
                // write it from other calls.
                string id;
                lock (gate)
                {
                    id = externalDeviceId;
                }
                return !requireUserId || !string.IsNullOrEmpty(id);
            }
        }

        /// <summary>
        /// Null whenever initialization may proceed; otherwise a message telling the caller to set
        /// a user id first.
        /// </summary>
        public string WaitingReason =>
            CanInitialize
                ? null
                : "AdTrace is configured with adtraceRequireUserId; call SelvoroTracker.SetUserId before it can start.";

        /// <summary>
        /// Read without the lock; null until EnsureBridgeName has assigned a bridge.
        /// </summary>
        public string BridgeObjectName => bridge != null ? bridge.name : null;

        /// <summary>
        /// Start flags and callback counters, the last deeplink host and the bridge object; no ids
        /// or tokens.
        /// </summary>
        public string DescribeState()
        {
            // Holding the lock makes the flags and counters come from one moment relative to the
            // callbacks that change them.
            lock (gate)
            {
                return "started=" + started + " platformUnsupported=" + platformUnsupported
                    + " editorUnsupported=" + editorUnsupported + " session=" + sessionEstablished
                    + " eventsAcked=" + eventAcknowledgements + " eventsFailed=" + eventFailures
                    + " lastFailureWillRetry=" + lastFailureWillRetry
                    + " sessions=" + sessionSuccesses + " sessionFailures=" + sessionFailures
                    + " attributionUpdates=" + attributionUpdates
                    + " deeplinkHost=" + (lastDeeplinkHost ?? "none") + " bridge=" + (BridgeObjectName ?? "none");
            }
        }

        /// <summary>
        /// Throws if the token is already cancelled, then sets platformUnsupported and logs a
        /// warning. It does not set started, so CheckAvailable afterwards returns Unsupported and
        /// ApplyConsentAsync only stores consent locally.
        /// </summary>
        public Task InitializeAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            platformUnsupported = true;
            logger.Log(AttributionLogLevel.Warning,
                "Provider=AdTrace Operation=Initialize: the vendored SDK only supports Android/iOS; events are reported as Unsupported on this platform.");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Turns the parsed settings into an SDK config and wires each callback group to the bridge
        /// object, registering a group only when its setting is on.
        /// </summary>
        private AdTraceConfig BuildConfig()
        {
            // The SDK constructor's third argument allows Suppress as a log level; it is true only
            // when Suppress was the parsed level.
            bool allowSuppressLogLevel = logLevel == AdTraceLogLevel.Suppress;
            var config = new AdTraceConfig(appToken, environment, allowSuppressLogLevel);
            config.setLogLevel(logLevel);
            config.setEventBufferingEnabled(eventBuffering);
            config.setSendInBackground(sendInBackground);
            config.setLaunchDeferredDeeplink(launchDeferredDeeplink);

            // AdTrace invokes these delegates by name on the given GameObject; the only
            // reachable object is the SDK's own tracker component, found or created here.
            string bridgeName = EnsureBridgeName();
            // With this setting off, OnAttributionChanged never runs and the cache fills only
            // through GetAttributionAsync's live query.
            if (attributionCallbackEnabled)
            {
                config.setAttributionChangedDelegate(OnAttributionChanged, bridgeName);
            }

            // Success and failure delegates share one setting; with it off, eventAcknowledgements
            // and eventFailures stay at zero.
            if (eventCallbacksEnabled)
            {
                config.setEventSuccessDelegate(OnEventTracked, bridgeName);
                config.setEventFailureDelegate(OnEventTrackingFailed, bridgeName);
            }

            // With session callbacks off, sessionEstablished stays false and the session counters
            // stay at zero.
            if (sessionCallbacksEnabled)
            {
                config.setSessionSuccessDelegate(OnSessionTracked, bridgeName);
                config.setSessionFailureDelegate(OnSessionTrackingFailed, bridgeName);
            }

            // Always registered: only the host is recorded. The deeplink is never
            // forwarded to game URL handling from here.
            config.setDeferredDeeplinkDelegate(OnDeferredDeeplink, bridgeName);
            return config;
        }

        /// <summary>
        /// Returns the cached bridge name on repeat calls. Otherwise it reuses the first AdTrace
        /// component in the scene or creates a dedicated object carrying one, and in both cases
        /// sets startManually to true.
        /// </summary>
        private string EnsureBridgeName()
        {
            if (bridge != null)
            {
                return bridge.name;
            }

            AdTrace existing = FindExistingComponent();
            if (existing != null)
            {
                bridge = existing.gameObject;
                // Setting the flag here cannot undo a session that the reused component already
                // started, which is what the warning below tells the developer.
                existing.startManually = true;
                if (logger.IsEnabled(AttributionLogLevel.Warning))
                {
                    logger.Log(AttributionLogLevel.Warning,
                        "Provider=AdTrace Operation=Initialize Result=ReusedSceneComponent(" + bridge.name + "): the hub reuses an AdTrace component that already exists. Ensure its 'Start Manually' option is enabled so no session starts before consent; the hub cannot retract an earlier start.");
                }

                return bridge.name;
            }

            bridge = new GameObject(DefaultBridgeName);
            // DontDestroyOnLoad is only valid in play mode; there it keeps the bridge alive across
            // scene loads so callbacks keep finding their target by name.
            if (Application.isPlaying)
            {
                UnityEngine.Object.DontDestroyOnLoad(bridge);
            }

            var tracker = bridge.AddComponent<AdTrace>();
            tracker.startManually = true;
            return bridge.name;
        }

        private static AdTrace FindExistingComponent()
        {
            // Returns null when no AdTrace component is found, which sends EnsureBridgeName down
            // the create path; inactive objects are not searched by default.
            return UnityEngine.Object.FindFirstObjectByType<AdTrace>();
        }

        /// <summary>
        /// Counts mappings by walking the enumerable, because EventMappings is only used as an
        /// IEnumerable here. It returns a warning text when the count is zero, including a null
        /// collection, and null otherwise. Example: two mappings give count 2 and a null result.
        /// </summary>
        private string DescribeMissingTokenRisk()
        {
            int count = 0;
            IEnumerable<AttributionEventMapping> mappings = settings.EventMappings;
            if (mappings != null)
            {
                foreach (AttributionEventMapping mapping in mappings)
                {
                    count++;
                }
            }

            return count == 0
                ? "Provider=AdTrace is enabled without any eventMappings entry. Attribution and ad revenue still work, but every custom event will be reported Unsupported until internal events are mapped to AdTrace panel tokens."
                : null;
        }

        /// <summary>
        /// A null argument resets stored consent to defaults; otherwise a snapshot is kept, so
        /// later changes to the caller's object do not reach this provider.
        /// </summary>
        public Task ApplyConsentAsync(ConsentSettings newConsent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (gate)
            {
                consent = newConsent != null ? newConsent.Snapshot() : new ConsentSettings();
            }

            // Consent reaches the SDK only after start; before that it is held in the consent
            // field.
            if (started)
            {
                ApplyConsentToSdk();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Takes a fresh snapshot, derives a plan, and skips every SDK call if the same flags were
        /// already pushed. Measurement consent is always sent on a push, third-party sharing only
        /// when the plan carries a value.
        /// </summary>
        private void ApplyConsentToSdk()
        {
            ConsentSettings snapshot;
            lock (gate)
            {
                snapshot = consent.Snapshot();
            }

            // The plan is computed outside the lock from the private snapshot, so other callers
            // are not blocked while it is derived.
            AdTraceConsentPlan plan = AdTraceEventMapping.PlanConsent(snapshot);
            lock (gate)
            {
                // Example: if analytics, attribution, advertising and personalization all match
                // the last push, this returns with no SDK calls; changing any one of them forces a
                // full push.
                if (consentAppliedToSdk && ConsentSettingsEqual(appliedConsent, snapshot))
                {
                    return;
                }
            }

            AdTrace.trackMeasurementConsent(plan.measurementConsent);
            if (plan.thirdPartySharing.HasValue)
            {
                AdTrace.trackThirdPartySharing(new AdTraceThirdPartySharing(plan.thirdPartySharing.Value));
            }

            // With the option off, denied consent reaches the SDK only through the measurement and
            // sharing calls above.
            if (disableSdkWhenDenied && started)
            {
                AdTrace.setEnabled(!plan.disableSdk);
            }

            // The applied state is recorded only after the SDK calls return, so if one of them
            // throws, the next call retries the whole push.
            lock (gate)
            {
                appliedConsent = snapshot;
                consentAppliedToSdk = true;
            }
        }

        /// <summary>
        /// Compares only the four consent flags. The same reference, or two nulls, count as equal;
        /// exactly one null counts as unequal.
        /// </summary>
        private static bool ConsentSettingsEqual(ConsentSettings left, ConsentSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left == null || right == null)
            {
                return false;
            }

            return left.analytics == right.analytics
                && left.attribution == right.attribution
                && left.advertising == right.advertising
                && left.personalization == right.personalization;
        }

        /// <summary>
        /// Null, empty or whitespace ids are treated as a clear. Other ids are trimmed and stored.
        /// After start, changing to a different id throws, while re-sending the same id is allowed:
        /// with "p1" stored, " p1 " trims to "p1" and passes.
        /// </summary>
        public Task SetUserIdAsync(string userId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (string.IsNullOrWhiteSpace(userId))
            {
                return ClearUserIdAsync(cancellationToken);
            }

            string trimmed = userId.Trim();
            string previous;
            lock (gate)
            {
                previous = externalDeviceId;
            }

            if (started && !string.Equals(previous, trimmed, StringComparison.Ordinal))
            {
                // The vendored SDK exposes no way to retract an external device id once
                // started; pretending it did would keep attributing under the old id while
                // this provider claimed otherwise.
                throw new NotSupportedException(
                    "AdTrace sets its external device id at SDK start; switching accounts needs an SDK restart policy that the hub does not fake. The previous id stays active for this session.");
            }

            // The new id is stored only after the check, so a rejected change leaves the old id in
            // place.
            lock (gate)
            {
                externalDeviceId = trimmed;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The field is cleared before the started check, so even when this throws, CanInitialize
        /// and later SetUserIdAsync calls see no stored id.
        /// </summary>
        public Task ClearUserIdAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            bool hadId;
            lock (gate)
            {
                hadId = !string.IsNullOrEmpty(externalDeviceId);
                externalDeviceId = null;
            }

            if (started && hadId)
            {
                throw new NotSupportedException(
                    "AdTrace has no API to clear the external device id after start; restart the app (or the SDK) to drop it. The hub reports this instead of pretending the id was cleared.");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Plain events and purchases share SendAsync; the boolean adds revenue and transaction id
        /// handling.
        /// </summary>
        public Task<ProviderDispatchResult> TrackEventAsync(TrackingEvent trackingEvent, CancellationToken cancellationToken)
        {
            return SendAsync(trackingEvent, false, cancellationToken);
        }

        public Task<ProviderDispatchResult> TrackPurchaseAsync(TrackingEvent purchase, CancellationToken cancellationToken)
        {
            return SendAsync(purchase, true, cancellationToken);
        }

        /// <summary>
        /// Steps run in order: cancellation, availability, null event, token lookup, revenue check,
        /// parameters, SDK call. Accepted means only that the SDK took the event; the server's
        /// verdict arrives later through OnEventTracked or OnEventTrackingFailed.
        /// </summary>
        private Task<ProviderDispatchResult> SendAsync(
            TrackingEvent trackingEvent,
            bool isPurchase,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Availability is checked before the null test, so a null event on an unsupported
            // platform reports Unsupported, not NullEvent.
            ProviderDispatchResult unavailable = CheckAvailable();
            if (unavailable != null)
            {
                return Task.FromResult(unavailable);
            }

            if (trackingEvent == null)
            {
                return Task.FromResult(ProviderDispatchResult.Permanent("NullEvent"));
            }

            // A failure reason starting with "AdTrace event token" becomes a Permanent
            // InvalidEventToken result. Any other reason, including null, becomes Unsupported.
            if (!AdTraceEventMapping.TryGetEventToken(mapper, trackingEvent.eventName, out string token, out string reason))
            {
                return Task.FromResult(reason != null && reason.StartsWith("AdTrace event token", StringComparison.Ordinal)
                    ? ProviderDispatchResult.Permanent("InvalidEventToken", reason)
                    : ProviderDispatchResult.Unsupported(reason));
            }

            var adTraceEvent = new AdTraceEvent(token);
            // The hub's eventId returns as CallbackId on the success and failure callbacks, which
            // is how their log lines are matched to this dispatch.
            adTraceEvent.setCallbackId(trackingEvent.eventId);

            if (isPurchase)
            {
                // Negative, NaN or infinite amounts are rejected as Permanent and zero is allowed.
                // Example: -1 gives InvalidRevenue, and 0 is sent as revenue 0.
                double amount = (double)trackingEvent.Amount;
                if (double.IsNaN(amount) || double.IsInfinity(amount) || amount < 0)
                {
                    return Task.FromResult(ProviderDispatchResult.Permanent(
                        "InvalidRevenue",
                        "Purchase revenue is not a finite non-negative number."));
                }

                // Null or empty currency is sent as USD.
                adTraceEvent.setRevenue(amount, string.IsNullOrEmpty(trackingEvent.currency) ? "USD" : trackingEvent.currency);
                if (!string.IsNullOrEmpty(trackingEvent.transactionId))
                {
                    adTraceEvent.setTransactionId(trackingEvent.transactionId);
                }
            }

            // Both output dictionaries are iterated below, so BuildEventParameters must return
            // them non-null.
            AdTraceEventMapping.BuildEventParameters(
                trackingEvent,
                mapper,
                maximumParameterValueLength,
                sendValueParameters,
                out Dictionary<string, string> callback,
                out Dictionary<string, string> value);

            foreach (KeyValuePair<string, string> entry in callback)
            {
                adTraceEvent.addCallbackParameter(entry.Key, entry.Value);
            }

            foreach (KeyValuePair<string, string> entry in value)
            {
                adTraceEvent.addValueParameter(entry.Key, entry.Value);
            }

            AdTrace.trackEvent(adTraceEvent);
            // The debug line carries the token and the count of callback parameters, not their
            // values.
            if (logger.IsEnabled(AttributionLogLevel.Debug))
            {
                logger.Log(AttributionLogLevel.Debug,
                    "Provider=AdTrace EventId=" + trackingEvent.eventId
                    + " Operation=trackEvent Token=" + token
                    + " Parameters=" + callback.Count);
            }

            return Task.FromResult(ProviderDispatchResult.Accepted());
        }

        /// <summary>
        /// Uses the same availability gate as SendAsync, then accepts only AdRevenue-kind events; a
        /// null or wrong-kind event is reported Unsupported rather than Permanent.
        /// </summary>
        public Task<ProviderDispatchResult> TrackAdRevenueAsync(TrackingEvent adRevenue, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ProviderDispatchResult unavailable = CheckAvailable();
            if (unavailable != null)
            {
                return Task.FromResult(unavailable);
            }

            if (adRevenue == null || adRevenue.kind != TrackingEventKind.AdRevenue)
            {
                return Task.FromResult(ProviderDispatchResult.Unsupported("Expected an ad revenue event."));
            }

            // Validated like purchase revenue: negative, NaN or infinite amounts give a Permanent
            // InvalidRevenue result.
            double amount = (double)adRevenue.Amount;
            if (double.IsNaN(amount) || double.IsInfinity(amount) || amount < 0)
            {
                return Task.FromResult(ProviderDispatchResult.Permanent(
                    "InvalidRevenue",
                    "Ad revenue is not a finite non-negative number."));
            }

            var revenue = new AdTraceAdRevenue(adRevenueSource);
            revenue.setRevenue(amount, string.IsNullOrEmpty(adRevenue.currency) ? "USD" : adRevenue.currency);
            // Each optional field is set only when non-empty; ad format and precision are sent as
            // callback parameters.
            if (!string.IsNullOrEmpty(adRevenue.adNetwork))
            {
                revenue.setAdRevenueNetwork(adRevenue.adNetwork);
            }

            if (!string.IsNullOrEmpty(adRevenue.adUnit))
            {
                revenue.setAdRevenueUnit(adRevenue.adUnit);
            }

            if (!string.IsNullOrEmpty(adRevenue.placement))
            {
                revenue.setAdRevenuePlacement(adRevenue.placement);
            }

            if (!string.IsNullOrEmpty(adRevenue.adFormat))
            {
                revenue.addCallbackParameter("ad_format", adRevenue.adFormat);
            }

            if (!string.IsNullOrEmpty(adRevenue.precision))
            {
                revenue.addCallbackParameter("precision", adRevenue.precision);
            }

            AdTrace.trackAdRevenue(revenue);
            if (logger.IsEnabled(AttributionLogLevel.Debug))
            {
                logger.Log(AttributionLogLevel.Debug,
                    "Provider=AdTrace EventId=" + adRevenue.eventId
                    + " Operation=trackAdRevenue Source=" + adRevenueSource
                    + " Network=" + (adRevenue.adNetwork ?? "unknown"));
            }

            return Task.FromResult(ProviderDispatchResult.Accepted());
        }

        /// <summary>
        /// Checks the editor flag first, then the platform flag, then started. It returns null only
        /// once started; before start the hub gets Retryable("NotStarted") rather than Unsupported.
        /// </summary>
        private ProviderDispatchResult CheckAvailable()
        {
            if (editorUnsupported)
            {
                return ProviderDispatchResult.Unsupported(
                    "AdTrace does not run in the Unity Editor; use the Mock provider for editor flows.");
            }

            if (platformUnsupported)
            {
                return ProviderDispatchResult.Unsupported(
                    "The vendored AdTrace SDK does not support this platform (Android/iOS only).");
            }

            return started ? null : ProviderDispatchResult.Retryable("NotStarted");
        }

        /// <summary>
        /// A cached value wins. Otherwise the SDK is queried only when supported and started, and a
        /// non-null result is cached. Null means unsupported, not started, or no attribution yet.
        /// </summary>
        public Task<AttributionData> GetAttributionAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            AttributionData cached;
            lock (gate)
            {
                cached = cachedAttribution;
            }

            if (cached != null)
            {
                return Task.FromResult(cached.Snapshot());
            }

            if (editorUnsupported || platformUnsupported || !started)
            {
                return Task.FromResult<AttributionData>(null);
            }

            AdTraceAttribution attribution = AdTrace.getAttribution();
            if (attribution == null)
            {
                return Task.FromResult<AttributionData>(null);
            }

            AttributionData data = ToData(attribution);
            if (data == null)
            {
                return Task.FromResult<AttributionData>(null);
            }

            lock (gate)
            {
                cachedAttribution = data;
            }

            return Task.FromResult(data.Snapshot());
        }

        /// <summary>
        /// Copies the SDK's fields into a neutral snapshot and converts it with this provider's
        /// name and the current UTC time.
        /// </summary>
        private AttributionData ToData(AdTraceAttribution attribution)
        {
            var snapshot = new AdTraceAttributionSnapshot
            {
                adid = attribution.adid,
                network = attribution.network,
                campaign = attribution.campaign,
                adgroup = attribution.adgroup,
                creative = attribution.creative,
                clickLabel = attribution.clickLabel,
                trackerName = attribution.trackerName,
                trackerToken = attribution.trackerToken,
                costType = attribution.costType,
                costCurrency = attribution.costCurrency,
                costAmount = attribution.costAmount
            };

            AttributionData data = AdTraceEventMapping.ToAttributionData(snapshot, Name, DateTime.UtcNow);
            // When the converted data has no adid, SafeAdid is asked; a null or empty answer
            // leaves the field as it was.
            if (data != null && string.IsNullOrEmpty(data.adid))
            {
                // Fall back to the live getter when the attribution carries no adid.
                string liveAdid = SafeAdid();
                if (!string.IsNullOrEmpty(liveAdid))
                {
                    data.adid = liveAdid;
                }
            }

            return data;
        }

        /// <summary>
        /// Null or unconvertible attribution is ignored. Otherwise the cache is replaced and the
        /// update counter grows; the log line reports only whether an adid exists, never its value.
        /// </summary>
        private void OnAttributionChanged(AdTraceAttribution attribution)
        {
            if (attribution == null)
            {
                return;
            }

            AttributionData data = ToData(attribution);
            if (data == null)
            {
                return;
            }

            lock (gate)
            {
                cachedAttribution = data;
                attributionUpdates++;
            }

            logger.Log(AttributionLogLevel.Info,
                "Provider=AdTrace Operation=Attribution network=" + (data.network ?? "unknown")
                + " campaign=" + (data.campaign ?? "unknown")
                + " hasAdid=" + (!string.IsNullOrEmpty(data.adid)).ToString());
        }

        /// <summary>
        /// A missing callback id is logged as "unknown". A null success still counts as an
        /// acknowledgement and stores a null token.
        /// </summary>
        private void OnEventTracked(AdTraceEventSuccess success)
        {
            string callbackId = success != null && !string.IsNullOrEmpty(success.CallbackId) ? success.CallbackId : "unknown";
            lock (gate)
            {
                eventAcknowledgements++;
                lastEventAcknowledgementUtc = DateTime.UtcNow;
                lastAcknowledgedToken = success?.EventToken;
            }

            if (logger.IsEnabled(AttributionLogLevel.Debug))
            {
                logger.Log(AttributionLogLevel.Debug,
                    "Provider=AdTrace EventId=" + callbackId
                    + " Operation=trackEvent Result=ServerAcknowledged Token="
                    + (success != null ? success.EventToken : "unknown"));
            }
        }

        /// <summary>
        /// Counts the failure and records whether the SDK will retry, treating a null failure as no
        /// retry. The warning is logged without checking the level first and says only whether a
        /// message exists, not what it is.
        /// </summary>
        private void OnEventTrackingFailed(AdTraceEventFailure failure)
        {
            string callbackId = failure != null && !string.IsNullOrEmpty(failure.CallbackId) ? failure.CallbackId : "unknown";
            lock (gate)
            {
                eventFailures++;
                lastEventFailureUtc = DateTime.UtcNow;
                lastFailureWillRetry = failure != null && failure.WillRetry;
            }

            logger.Log(AttributionLogLevel.Warning,
                "Provider=AdTrace EventId=" + callbackId
                + " Operation=trackEvent Result=ServerRejected Token=" + (failure != null ? failure.EventToken : "unknown")
                + " WillRetry=" + (failure != null && failure.WillRetry).ToString()
                + " HasMessage=" + (failure != null && !string.IsNullOrEmpty(failure.Message)).ToString());
        }

        /// <summary>
        /// sessionEstablished is set on the first success; the failure path does not reset it.
        /// </summary>
        private void OnSessionTracked(AdTraceSessionSuccess success)
        {
            lock (gate)
            {
                sessionEstablished = true;
                sessionSuccesses++;
                lastSessionUtc = DateTime.UtcNow;
            }

            if (logger.IsEnabled(AttributionLogLevel.Debug))
            {
                logger.Log(AttributionLogLevel.Debug, "Provider=AdTrace Operation=Session Result=Acknowledged");
            }
        }

        /// <summary>
        /// A failed session still updates lastSessionUtc, so that time alone does not show whether
        /// the last session succeeded.
        /// </summary>
        private void OnSessionTrackingFailed(AdTraceSessionFailure failure)
        {
            lock (gate)
            {
                sessionFailures++;
                lastSessionUtc = DateTime.UtcNow;
            }

            logger.Log(AttributionLogLevel.Warning,
                "Provider=AdTrace Operation=Session Result=Failed WillRetry="
                + (failure != null && failure.WillRetry).ToString()
                + " HasMessage=" + (failure != null && !string.IsNullOrEmpty(failure.Message)).ToString());
        }

        /// <summary>
        /// Only the host derived by DeferredDeeplinkHost is kept and logged; the full deeplink is
        /// neither stored nor logged here.
        /// </summary>
        private void OnDeferredDeeplink(string deeplink)
        {
            string host = AdTraceEventMapping.DeferredDeeplinkHost(deeplink);
            lock (gate)
            {
                lastDeeplinkHost = host;
            }

            if (logger.IsEnabled(AttributionLogLevel.Info))
            {
                logger.Log(AttributionLogLevel.Info,
                    "Provider=AdTrace Operation=DeferredDeeplink Host=" + (host ?? "none"));
            }
        }

        /// <summary>
        /// Any exception from the SDK getter becomes null, and only the exception's type name is
        /// logged at Debug.
        /// </summary>
        private string SafeAdid()
        {
            try
            {
                return AdTrace.getAdid();
            }
            catch (Exception exception)
            {
                if (logger.IsEnabled(AttributionLogLevel.Debug))
                {
                    logger.Log(AttributionLogLevel.Debug,
                        "Provider=AdTrace Operation=getAdid Error=" + exception.GetType().Name);
                }

                return null;
            }
        }

        /// <summary>
        /// Example: "production" or "PRODUCTION" gives Production, "prod" gives Sandbox, and null
        /// gives Sandbox.
        /// </summary>
        private static AdTraceEnvironment ParseEnvironment(string value)
        {
            return !string.IsNullOrEmpty(value)
                   && value.IndexOf("production", StringComparison.OrdinalIgnoreCase) >= 0
                ? AdTraceEnvironment.Production
                : AdTraceEnvironment.Sandbox;
        }

        /// <summary>
        /// Level names are matched case-insensitively and an unknown name falls back to Info with a
        /// warning. With no value set, the SDK's level follows the hub logger: Verbose when Debug
        /// is enabled, Info otherwise.
        /// </summary>
        private static AdTraceLogLevel ParseLogLevel(string value, IAttributionLogger logger)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (Enum.TryParse(value, true, out AdTraceLogLevel parsed))
                {
                    return parsed;
                }

                logger.Log(AttributionLogLevel.Warning,
                    "Provider=AdTrace adtraceLogLevel '" + value + "' is not a known level; using Info.");
                return AdTraceLogLevel.Info;
            }

            return logger.IsEnabled(AttributionLogLevel.Debug) ? AdTraceLogLevel.Verbose : AdTraceLogLevel.Info;
        }

    }
}
