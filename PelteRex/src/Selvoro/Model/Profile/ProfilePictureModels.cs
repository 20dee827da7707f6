/*
 * Profile picture catalog entries plus two helpers. Each ProfilePictureItem derives its purchase,
 * equip and image checks from its own fields, using ProfilePictureUrl for the scheme test.
 * ProfilePictureSort orders a list of items in place by price, then display order, then id.
 */
using System;
using System.Collections.Generic;

namespace Selvoro.Model.Profile
{
    /// <summary>Avatar catalog item from <c>GetProfilePictures</c>.</summary>
    [Serializable]
    public class ProfilePictureItem
    {
        public int id;
        public string name;
        public string description;

        /// <summary>Primary asset URL (maps to API <c>Pic</c>).</summary>
        public string imageUrl;

        public int displayOrder;

        /// <summary>Published in market catalog (not owned-only entitlement).</summary>
        public bool inMarket;

        public bool owned;

        public int? contentShopItemId;
        public byte? mainUnitId;
        public long? basePrice;

        /// <summary>
        /// All conditions must hold: listed in the market, not owned, a positive shop item id and a
        /// positive main unit id, and any basePrice, including 0.
        /// </summary>
        public bool CanPurchase =>
            inMarket && !owned && contentShopItemId.HasValue && contentShopItemId.Value > 0 &&
            mainUnitId.HasValue && mainUnitId.Value > 0 && basePrice.HasValue;

        public bool CanEquip => owned;

        public bool HasImageUrl => ProfilePictureUrl.IsHttpUrl(imageUrl);

        /// <summary>
        /// Compares the URLs case-insensitively; an empty image URL or an empty current avatar
        /// always counts as not equipped.
        /// </summary>
        public bool IsEquipped(string currentAvatar)
        {
            if (string.IsNullOrEmpty(imageUrl) || string.IsNullOrEmpty(currentAvatar))
                return false;
            return string.Equals(imageUrl, currentAvatar, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class ProfilePictureUrl
    {
        public static bool IsHttpUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;
            return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                   url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class ProfilePictureSort
    {
        /// <summary>
        /// Sorts in place; null lists and lists with fewer than two items are left untouched.
        /// </summary>
        public static void Apply(List<ProfilePictureItem> items)
        {
            if (items == null || items.Count < 2)
                return;

            items.Sort(Compare);
        }

        private static int Compare(ProfilePictureItem a, ProfilePictureItem b)
        {
            if (a == null && b == null)
                return 0;
            if (a == null)
                return 1;
            if (b == null)
                return -1;

            // A missing basePrice counts as 0, so it ties with a free item and falls through to
            // displayOrder, then id. Null items sort to the end.
            var priceCompare = a.basePrice.GetValueOrDefault().CompareTo(b.basePrice.GetValueOrDefault());
            if (priceCompare != 0)
                return priceCompare;

            var orderCompare = a.displayOrder.CompareTo(b.displayOrder);
            if (orderCompare != 0)
                return orderCompare;

            return a.id.CompareTo(b.id);
        }
    }
}
