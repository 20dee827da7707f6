/*
 * Both tracking entry points share one SendAsync path that never reaches a network. It checks
 * cancellation, rejects a null event, looks up an explicitly configured Adjust token for the event
 * name through AttributionEventMapper, validates the token and otherwise reports Unsupported.
 * Every outcome is an already completed task, so callers get the result at once. InitializeAsync
 * only logs a warning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PelteRex.Domain.Attribution.Adapters
{
    /// <summary>
    /// Adapter for Adjust. No Adjust SDK ships with this build, so events are only checked for a
    /// configured 12-character event token (AdjustEventMapping), then reported Unsupported.
    /// </summary>
    public sealed class AdjustAttributionProvider :
        IAttributionProvider,
        IProviderCapabilities,
        ITrackingProvider,
        IPurchaseTrackingProvider
    {
        private const string NoSdk = "This build has no Adjust SDK; events are reported as Unsupported.";
        private readonly IAttributionLogger logger;
        private readonly AttributionEventMapper mapper;

        public AdjustAttributionProvider(AttributionProviderSettings settings, IAttributionLogger logger = null)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            // A missing logger falls back to the shared null logger, so later Log calls need no
            // null check.
            this.logger = logger ?? NullAttributionLogger.Instance;
            // Name returns a constant, so it can be read here during construction.
            mapper = new AttributionEventMapper(Name, settings.EventMappings, null);
        }

        public string Name => "Adjust";

        public ProviderCapabilities Capabilities =>
            ProviderCapabilities.EventTracking | ProviderCapabilities.PurchaseTracking;

        public Task InitializeAsync(CancellationToken cancellationToken)
        {
            // A cancelled token throws instead of completing, so initialization never half-runs.
            cancellationToken.ThrowIfCancellationRequested();
            logger.Log(AttributionLogLevel.Warning, "Provider=Adjust Operation=Initialize: " + NoSdk);
            return Task.CompletedTask;
        }

        public Task<ProviderDispatchResult> TrackEventAsync(TrackingEvent trackingEvent, CancellationToken cancellationToken)
        {
            return SendAsync(trackingEvent, cancellationToken);
        }

        public Task<ProviderDispatchResult> TrackPurchaseAsync(TrackingEvent purchase, CancellationToken cancellationToken)
        {
            return SendAsync(purchase, cancellationToken);
        }

        /// <summary>
        /// An event without a mapping is Unsupported; a mapped token that is not 12 alphanumerics
        /// fails permanently.
        /// </summary>
        private Task<ProviderDispatchResult> SendAsync(TrackingEvent trackingEvent, CancellationToken cancellationToken)
        {
            // Cancellation surfaces as an exception, not as a dispatch result.
            cancellationToken.ThrowIfCancellationRequested();
            if (trackingEvent == null)
                return Task.FromResult(ProviderDispatchResult.Permanent("NullEvent"));
            // Uses the mapper's explicit lookup; when it finds no token the event ends as
            // Unsupported, not as a permanent failure.
            if (!mapper.TryGetExplicitProviderEventName(trackingEvent.eventName, out string token))
                return Task.FromResult(ProviderDispatchResult.Unsupported(
                    "No Adjust event token configured for '" + trackingEvent.eventName + "'."));
            // Example: a mapped token of 11 characters, or one with a symbol, stops here as
            // Permanent InvalidEventToken.
            if (!AdjustEventMapping.IsValidEventToken(token))
                return Task.FromResult(ProviderDispatchResult.Permanent("InvalidEventToken",
                    "Adjust event token '" + token + "' is invalid: expected 12 alphanumeric characters."));

            // Reached only with a well-formed token, yet still Unsupported, since nothing here can
            // send it.
            return Task.FromResult(ProviderDispatchResult.Unsupported(NoSdk));
        }
    }
}
