/*
 * Event and purchase tracking both run through one SendAsync and differ only in the isPurchase
 * flag. Purchases always use AppsFlyerEventMapping.PurchaseEventName. Other events are renamed
 * through AttributionEventMapper and checked with AppsFlyerEventMapping.IsValidEventName. Every
 * path returns an already completed task, and even a well-formed event ends as Unsupported.
 * InitializeAsync only logs a warning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution.Adapters
{
    /// <summary>
    /// Adapter for AppsFlyer. No AppsFlyer SDK ships with this build, so events are only mapped and
    /// checked against AppsFlyer's naming rules (AppsFlyerEventMapping), then reported Unsupported.
    /// </summary>
    public sealed class AppsFlyerAttributionProvider :
        IAttributionProvider,
        IProviderCapabilities,
        ITrackingProvider,
        IPurchaseTrackingProvider
    {
        private const string NoSdk = "This build has no AppsFlyer SDK; events are reported as Unsupported.";
        private readonly IAttributionLogger logger;
        private readonly AttributionEventMapper mapper;

        public AppsFlyerAttributionProvider(AttributionProviderSettings settings, IAttributionLogger logger = null)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            // A missing logger falls back to the shared null logger, so Log calls need no null
            // check.
            this.logger = logger ?? NullAttributionLogger.Instance;
            // Name returns a literal, so it can be read here during construction.
            mapper = new AttributionEventMapper(Name, settings.EventMappings, null);
        }

        public string Name => "AppsFlyer";

        public ProviderCapabilities Capabilities =>
            ProviderCapabilities.EventTracking | ProviderCapabilities.PurchaseTracking;

        public Task InitializeAsync(CancellationToken cancellationToken)
        {
            // Cancellation throws before the warning is logged.
            cancellationToken.ThrowIfCancellationRequested();
            logger.Log(AttributionLogLevel.Warning, "Provider=AppsFlyer Operation=Initialize: " + NoSdk);
            return Task.CompletedTask;
        }

        public Task<ProviderDispatchResult> TrackEventAsync(TrackingEvent trackingEvent, CancellationToken cancellationToken)
        {
            return SendAsync(trackingEvent, false, cancellationToken);
        }

        public Task<ProviderDispatchResult> TrackPurchaseAsync(TrackingEvent purchase, CancellationToken cancellationToken)
        {
            // The true flag makes the purchase skip name mapping and validation entirely.
            return SendAsync(purchase, true, cancellationToken);
        }

        /// <summary>
        /// Purchases go out under AppsFlyer's reserved purchase name; other events under their
        /// mapped name, which must fit AppsFlyer's rules or the event fails permanently.
        /// </summary>
        private Task<ProviderDispatchResult> SendAsync(TrackingEvent trackingEvent, bool isPurchase, CancellationToken cancellationToken)
        {
            // Cancellation surfaces as an exception, not as a dispatch result.
            cancellationToken.ThrowIfCancellationRequested();
            if (trackingEvent == null)
                return Task.FromResult(ProviderDispatchResult.Permanent("NullEvent"));

            // Starts as the reserved purchase name; for other events the out argument below
            // overwrites it.
            string name = AppsFlyerEventMapping.PurchaseEventName;
            // With isPurchase true the condition short-circuits, so neither the mapper nor the
            // validator runs. For other events, a missing mapping and a name breaking the rules
            // both give the same Permanent InvalidEventName, whereas the Adjust adapter reports a
            // missing mapping as Unsupported.
            if (!isPurchase && (!mapper.TryGetProviderEventName(trackingEvent.eventName, out name)
                                || !AppsFlyerEventMapping.IsValidEventName(name)))
                return Task.FromResult(ProviderDispatchResult.Permanent("InvalidEventName",
                    "AppsFlyer event name '" + name + "' is invalid: up to 45 letters, digits or '_'."));

            // Every purchase and every valid event arrives here, so the only non-failure outcome
            // is Unsupported.
            return Task.FromResult(ProviderDispatchResult.Unsupported(NoSdk));
        }
    }
}
