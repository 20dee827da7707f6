/*
 * Prepares names for ByteBrew by turning common separators into underscores and truncating to 64
 * characters. It also maps neutral ad-format strings to ByteBrew's numeric ad types, reporting
 * failure for unknown formats.
 */
using System;
using System.Text;

namespace PelteRex.Domain.Attribution
{
    /// <summary>ByteBrew custom event / revenue / consent mapping (reusable, pure).</summary>
    public static class ByteBrewEventMapping
    {
        /// <summary>ByteBrew recommends underscore-normalized event names capped at 64 characters.</summary>
        public const int MaximumNameLength = 64;

        public const string RevenueCurrency = "USD";

        /// <summary>
        /// Null or empty input is returned unchanged. Space, '.', ':', '-', '/' and '\' become '_',
        /// so "level.up:2" becomes "level_up_2". Truncation happens after replacement and counts
        /// UTF-16 units.
        /// </summary>
        public static string SanitizeName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            var sb = new StringBuilder(name.Length);
            for (var i = 0; i < name.Length; i++)
            {
                var ch = name[i];
                sb.Append(ch == ' ' || ch == '.' || ch == ':' || ch == '-' || ch == '/' || ch == '\\' ? '_' : ch);
            }
            if (sb.Length > MaximumNameLength)
            {
                sb.Length = MaximumNameLength;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Neutral ad format -> documented ByteBrew ad_type(0/1/2). Unmapped/unknown formats are
        /// evidence-gated: the caller must drop the event instead of guessing (loud unsupported).
        /// </summary>
        public static bool TryMapAdType(string adFormat, out int byteBrewAdType)
        {
            // 0 is also the interstitial code, so the return value, not the out value, tells
            // success.
            byteBrewAdType = 0;
            if (string.IsNullOrWhiteSpace(adFormat))
            {
                return false;
            }
            // Matching uses the trimmed input and ignores case, so " Rewarded_Video " maps to 1.
            var normalized = adFormat.Trim();
            if (normalized.Equals("interstitial", StringComparison.OrdinalIgnoreCase))
            {
                byteBrewAdType = 0;
                return true;
            }
            if (normalized.Equals("rewarded", StringComparison.OrdinalIgnoreCase)
                || normalized.Equals("reward", StringComparison.OrdinalIgnoreCase)
                || normalized.Equals("rewardedvideo", StringComparison.OrdinalIgnoreCase)
                || normalized.Equals("rewarded_video", StringComparison.OrdinalIgnoreCase))
            {
                byteBrewAdType = 1;
                return true;
            }
            if (normalized.Equals("banner", StringComparison.OrdinalIgnoreCase))
            {
                byteBrewAdType = 2;
                return true;
            }
            return false;
        }
    }
}
