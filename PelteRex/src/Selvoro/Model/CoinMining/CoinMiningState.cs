/*
 * Holds the coin-mining status sent by the server, plus a few read-only helpers for display.
 * FillRatio turns the current coins and cap into a 0 to 1 fraction for a progress bar.
 */
using System;

namespace Selvoro.Model.CoinMining
{
    [Serializable]
    public class CoinMiningState
    {
        public int cap;
        public int rateCoinsPerHour;
        public int effectiveRateCoinsPerHour;
        public int boostExtraRate;
        public string boostStartedAt;
        public string boostExpiresAt;
        public long currentCoins;
        public bool canClaim;
        public bool isFull;
        public string lastClaimAt;
        public int secondsToNextCoin;
        public int secondsToFull;
        public string serverUtcNow;
        public long? claimedAmount;

        /// <summary>
        /// A claimed amount of zero or less counts as no claim.
        /// </summary>
        public bool HasClaimedAmount => claimedAmount.HasValue && claimedAmount.Value > 0;
        /// <summary>
        /// A boost needs both an expiry time and a positive extra rate.
        /// </summary>
        public bool HasBoostWindow => !string.IsNullOrEmpty(boostExpiresAt) && boostExtraRate > 0;
        public float FillRatio
        {
            get
            {
                // A zero or negative cap gives an empty bar instead of dividing by zero.
                if (cap <= 0)
                    return 0f;
                var r = (float)currentCoins / cap;
                // Clamped to 0..1, e.g. 150 coins with a cap of 100 gives 1.5, shown as 1.
                return r < 0f ? 0f : (r > 1f ? 1f : r);
            }
        }
    }
}
