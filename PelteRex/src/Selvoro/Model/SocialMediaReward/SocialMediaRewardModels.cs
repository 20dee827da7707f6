/*
 * Social media reward entries and their helpers. Each item answers its claim, link and icon checks
 * from its own fields, and both URL checks share SocialMediaRewardLink's http/https prefix test.
 * SocialMediaRewardSort orders a list in place with unclaimed items first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Selvoro.Model.SocialMediaReward
{
    [Serializable]
    public class SocialMediaRewardItem
    {
        public int id;
        public string name;

        /// <summary>Web URL or Unity AssetKey (e.g. AssetsgameAssetName).</summary>
        public string icon;

        public string link;
        public byte mainUnitId;
        public int rewardAmount;
        public int order;
        public bool claimed;
        public string claimedDate;

        /// <summary>
        /// Depends only on the claimed flag; link validity is checked separately.
        /// </summary>
        public bool CanClaim => !claimed;

        public bool HasValidLink => SocialMediaRewardLink.IsHttpUrl(link);

        /// <summary>
        /// Uses the same http/https prefix test as links, so any other value counts as not remote.
        /// </summary>
        public bool IsRemoteIcon => SocialMediaRewardIcon.IsRemoteUrl(icon);
    }

    public static class SocialMediaRewardLink
    {
        public static bool IsHttpUrl(string link)
        {
            if (string.IsNullOrWhiteSpace(link))
                return false;
            return link.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                   link.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class SocialMediaRewardIcon
    {
        public static bool IsRemoteUrl(string icon)
        {
            return SocialMediaRewardLink.IsHttpUrl(icon);
        }
    }

    public static class SocialMediaRewardSort
    {
        public static void Apply(List<SocialMediaRewardItem> items)
        {
            if (items == null || items.Count < 2)
                return;

            items.Sort(Compare);
        }

        private static int Compare(SocialMediaRewardItem a, SocialMediaRewardItem b)
        {
            if (a == null && b == null)
                return 0;
            if (a == null)
                return 1;
            if (b == null)
                return -1;

            // bool.CompareTo puts false before true, so unclaimed items come first, and within
            // each group order and then id decide. Example: a claimed item with order 1 sorts
            // after an unclaimed item with order 5. Null items go last.
            var claimedCompare = a.claimed.CompareTo(b.claimed);
            if (claimedCompare != 0)
                return claimedCompare;

            var orderCompare = a.order.CompareTo(b.order);
            if (orderCompare != 0)
                return orderCompare;

            return a.id.CompareTo(b.id);
        }
    }
}
