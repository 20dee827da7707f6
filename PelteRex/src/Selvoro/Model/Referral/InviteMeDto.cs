/*
 * Referral summary with invite counts, earnings and per-level entries, read through
 * GetAmountForLevel.
 */
using System;
using System.Collections.Generic;

namespace Selvoro.Model.Referral
{
    [Serializable]
    public class InviteMeDto
    {
        public string referralCode;
        public int confirmedCount;
        public int pendingCount;
        public int totalInvited;
        public long totalCoinsEarned;
        public List<InviteLevelDto> levels;

        /// <summary>
        /// Returns the first matching entry's amount, or 0 when levels is null or nothing matches.
        /// </summary>
        public long GetAmountForLevel(int level)
        {
            if (levels == null) return 0;
            for (int i = 0; i < levels.Count; i++)
            {
                var item = levels[i];
                if (item != null && item.level == level)
                    return item.amount;
            }

            return 0;
        }
    }
}
