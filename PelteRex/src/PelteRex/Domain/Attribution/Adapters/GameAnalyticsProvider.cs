/*
 * Connects the app's attribution, tracking, purchase and identity interfaces to the GameAnalytics
 * SDK, which is initialized elsewhere. InitializeAsync and CanInitialize only report whether the
 * SDK is already up. Before that point, SetUserIdAsync throws, ClearUserIdAsync does nothing, and
 * the two track methods return a retryable result. Events go out as design events with converted
 * fields, and purchases go out as business events in integer minor units.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using GameAnalyticsSDK;

namespace PelteRex.Domain.Attribution.Adapters
{
    public sealed class GameAnalyticsProvider : IAttributionProvider, ITrackingProvider, IPurchaseTrackingProvider, IIdentityProvider, IProviderInitializationGate
    {
        public string Name { get { return "GameAnalytics"; } }

        public bool CanInitialize { get { return GameAnalytics.Initialized; } }

        public string WaitingReason
        {
            get { return CanInitialize ? null : "GameAnalytics is initialized by the existing Selvoro bootstrap."; }
        }

        public Task InitializeAsync(CancellationToken cancellationToken)
        {
            // Also throws when the SDK is not yet initialized, and so acts as a gate until
            // external setup finishes.
            cancellationToken.ThrowIfCancellationRequested();
            if (!GameAnalytics.Initialized)
                throw new InvalidOperationException(WaitingReason);
            return Task.CompletedTask;
        }

        public Task SetUserIdAsync(string userId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!GameAnalytics.Initialized)
                throw new InvalidOperationException(WaitingReason);
            GameAnalytics.SetCustomId(userId);
            return Task.CompletedTask;
        }

        public Task ClearUserIdAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!GameAnalytics.Initialized)
                return Task.CompletedTask;
            // Passing null to SetCustomId clears the custom id, so sign-out works through the same
            // SDK call.
            GameAnalytics.SetCustomId(null);
            return Task.CompletedTask;
        }

        public Task<ProviderDispatchResult> TrackEventAsync(TrackingEvent trackingEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!GameAnalytics.Initialized)
                return Task.FromResult(ProviderDispatchResult.Retryable("NotInitialized"));

            IDictionary<string, object> fields = ToFields(trackingEvent.parameters);
            if (fields == null)
                return Task.FromResult(ProviderDispatchResult.Permanent("InvalidParameters"));

            GameAnalytics.NewDesignEvent(trackingEvent.eventName, fields, false);
            return Task.FromResult(ProviderDispatchResult.Accepted());
        }

        public Task<ProviderDispatchResult> TrackPurchaseAsync(TrackingEvent purchase, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!GameAnalytics.Initialized)
                return Task.FromResult(ProviderDispatchResult.Retryable("NotInitialized"));
            // These limits equal int.MinValue and int.MaxValue divided by 100, so the cent amount
            // computed below fits in an int. A blank currency is reported as unsupported, not
            // retried.
            if (purchase.Amount > 21474836.47m || purchase.Amount < -21474836.48m || string.IsNullOrWhiteSpace(purchase.currency))
                return Task.FromResult(ProviderDispatchResult.Unsupported("GameAnalytics business event supports integer minor units and a currency code."));

            // Converts the amount to minor units, rounding halves away from zero. For example,
            // 12.345 becomes 1234.5, which rounds to 1235.
            int amount = (int)Math.Round((double)purchase.Amount * 100d, MidpointRounding.AwayFromZero);
            GameAnalytics.NewBusinessEvent(purchase.currency, amount, "purchase", purchase.productId, "Selvoro");
            return Task.FromResult(ProviderDispatchResult.Accepted());
        }

        /// <summary>
        /// A null list gives an empty dictionary. Any value that is not a string, bool, int, long,
        /// float or double becomes an invariant-culture string, so a decimal 1.5 becomes "1.5". If
        /// a key appears twice, the later value wins.
        /// </summary>
        private static IDictionary<string, object> ToFields(List<TrackingParameter> parameters)
        {
            var result = new Dictionary<string, object>();
            if (parameters == null)
                return result;
            foreach (TrackingParameter parameter in parameters)
            {
                object value = parameter.ToObject();
                if (!(value is string) && !(value is bool) && !(value is int) && !(value is long) && !(value is float) && !(value is double))
                    value = Convert.ToString(value, CultureInfo.InvariantCulture);
                result[parameter.key] = value;
            }
            return result;
        }
    }
}
