/*
 * Sticker categories, pack summaries, pack details, sticker cards and sticker info, each with
 * flags computed from its own fields. Image checks reuse StickerUrls.IsHttpUrl, and
 * StickerCategoryIcons separates image icons from other icon strings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selvoro.Model.Sticker
{
    [Serializable]
    public class StickerCategory
    {
        public int id;
        public string name;
        public string icon;
        public int displayOrder;
        public int stickerCount;
    }

    [Serializable]
    public class StickerPackSummary
    {
        public int id;
        public string name;
        public string imageUrl;
        public int displayOrder;
        public bool owned;
        public long? price;
        public byte? mainUnitId;
        public int stickerCount;

        /// <summary>
        /// A null price means free; a price of 0 does not count as free under this test.
        /// </summary>
        public bool IsFree => price == null;
        /// <summary>
        /// Purchasable only when the pack is not owned, has a price, and mainUnitId is 1 or 2; any
        /// other main unit id makes it unpurchasable even with a price.
        /// </summary>
        public bool CanPurchase => !owned && price != null && mainUnitId.HasValue &&
                                   (mainUnitId.Value == 1 || mainUnitId.Value == 2);
        public bool HasImageUrl => StickerUrls.IsHttpUrl(imageUrl);
    }

    [Serializable]
    public class StickerPackDetail
    {
        public int id;
        public string name;
        public string imageUrl;
        public int displayOrder;
        public bool active;
        public bool owned;
        public long? price;
        public byte? mainUnitId;
        public List<StickerCard> stickers;

        public bool IsFree => price == null;
        /// <summary>
        /// Same rule as StickerPackSummary.CanPurchase, with the extra requirement that the pack is
        /// active.
        /// </summary>
        public bool CanPurchase => active && !owned && price != null && mainUnitId.HasValue &&
                                   (mainUnitId.Value == 1 || mainUnitId.Value == 2);
        public bool HasImageUrl => StickerUrls.IsHttpUrl(imageUrl);
    }

    [Serializable]
    public class StickerCard
    {
        public int id;
        public int stickerPackId;
        public int? categoryId;
        public string imageUrl;
        public int displayOrder;
        public string[] emojis;
        public string usage;
        public bool active;
        public bool usable;

        public bool HasImageUrl => StickerUrls.IsHttpUrl(imageUrl);
        /// <summary>
        /// A null, zero or negative categoryId counts as no category.
        /// </summary>
        public bool HasCategory => categoryId.HasValue && categoryId.Value > 0;
    }

    [Serializable]
    public class StickerInfo
    {
        public int id;
        public int stickerPackId;
        public int? categoryId;
        public string packName;
        public string imageUrl;
        public string[] emojis;
        public string usage;
        public bool active;
        public bool owned;
        public bool usable;

        public bool HasImageUrl => StickerUrls.IsHttpUrl(imageUrl);
        public bool HasCategory => categoryId.HasValue && categoryId.Value > 0;
    }

    public static class StickerCategoryIcons
    {
        /// <summary>
        /// True when the icon starts with https or staticimage in any letter case; null or empty is
        /// false.
        /// </summary>
        public static bool IsImageIcon(string icon)
        {
            if (string.IsNullOrEmpty(icon)) return false;
            return icon.StartsWith("https", StringComparison.OrdinalIgnoreCase) ||
                   icon.StartsWith("staticimage", StringComparison.OrdinalIgnoreCase);
        }
    }
}
