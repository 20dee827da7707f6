/*
 * Defines the invite and referral data exchanged with the server, together with helpers that
 * derive display text from it. InviteCode.Normalize cleans a code a user types before it is sent
 * or shared, and ReferralShareCopy puts a code into the share message.
 */
using System;
using System.Collections.Generic;

namespace Selvoro.Model.Referral
{
    [Serializable]
    public class InviteLevelDto
    {
        public int level;
        public long amount;
    }

    [Serializable]
    public class InviteHistoryDto
    {
        public long claimableSum;
        public bool claimableHasMore;
        public List<InvitePayoutItemDto> claimables;
        public List<InvitePayoutItemDto> history;

        /// <summary>
        /// Based only on the sum, so a non-empty claimables list with a zero sum is not claimable.
        /// </summary>
        public bool HasClaimable => claimableSum > 0;
    }

    [Serializable]
    public class InvitePayoutItemDto
    {
        public long id;
        public int level;
        public long amount;
        public InviteUserDto user;
        public string claimableAt;
        public string claimedAt;

        /// <summary>
        /// Level 1 marks a player the user invited directly.
        /// </summary>
        public bool IsDirectInvite => level == 1;
        public string DisplayName
        {
            get
            {
                // Falls back from the display name to the username, then to an empty string, so
                // the result is never null.
                if (user == null) return string.Empty;
                if (!string.IsNullOrEmpty(user.name)) return user.name;
                return user.username ?? string.Empty;
            }
        }

        public string DisplayUsername
        {
            get
            {
                // An empty string, never null, when there is no user or username.
                if (user == null || string.IsNullOrEmpty(user.username)) return string.Empty;
                return user.username;
            }
        }
    }

    [Serializable]
    public class InviteUserDto
    {
        public int userId;
        public string username;
        public string name;
        public string avatar;
    }

    [Serializable]
    public class InviteClaimResultDto
    {
        public long claimedSum;
        public int claimedCount;
    }

    [Serializable]
    public class InviteApplyRequest
    {
        public string code;
    }

    public static class InviteCode
    {
        public static string Normalize(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            // Only space characters are removed; tabs or line breaks inside the code stay, e.g. "
            // ab c12 " becomes "ABC12".
            var s = raw.Trim().Replace(" ", "");
            // Codes longer than 32 characters after cleaning are rejected with null, like blank
            // input.
            if (s.Length == 0 || s.Length > 32) return null;
            return s.ToUpperInvariant();
        }
    }

    public static class ReferralShareCopy
    {
        /// <summary>
        /// The code replaces {0}; the template contains a line break.
        /// </summary>
        public const string MessageTemplate = "کد معرف من در بازی: {0}\nهمین حالا وارد شو و جایزه بگیر!";

        public const string Subject = "دعوت به بازی";

        public static string FormatMessage(string referralCode)
        {
            // A code that fails normalization is used trimmed with its case unchanged, and null
            // becomes an empty string.
            var code = InviteCode.Normalize(referralCode) ?? referralCode?.Trim() ?? "";
            return string.Format(MessageTemplate, code);
        }
    }
}
