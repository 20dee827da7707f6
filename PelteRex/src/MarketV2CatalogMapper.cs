/*
 * Converts a v2 market config response into the in-game MarketConfig, and a null response yields a
 * config with only empty lists. Platforms and content items are copied one to one, skipping null
 * entries, while rewards, product mappings and active discounts pass through as lists. Shop rows
 * are built first from mainItems, each paired with the shopItems entry of the same id, and then
 * from shopItems whose id no main item used. Every such item goes through AddMappedShopRows, which
 * emits one row per active product mapping, and then ToShopItem, which fills each field from
 * mapping, main item, shop row and reward in a fixed fallback order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SelvoroApi;

/// <summary>
/// نگاشت پاسخ مسیر پولی/فروشگاهی v2 به ساختار مدل‌های داخل بازی (بدون تغییر منطق شاپ).
/// </summary>
public static class MarketV2CatalogMapper
{
    public const byte ShopScopeMain = 1;
    public const byte RewardTypeMainUnit = 1;
    public const byte PurchaseStateSuccess = 2;

    public static MarketConfig ToMarketConfig(MarketV2ConfigResponse v2)
    {
        // Missing reward, mapping and discount lists become empty lists, so the row builders below
        // receive non-null lists.
        var cfg = new MarketConfig
        {
            MainUnits = new List<MainUnit>(),
            ShopItems = new List<MainUnitShopItem>(),
            Platforms = new List<MarketPlatform>(),
            InviteRewards = new List<UserInviteReward>(),
            GameContents = new List<GameContent>(),
            ContentItems = new List<ContentShopItem>(),
            Rewards = v2?.rewards ?? new List<ShopItemRewardV2Dto>(),
            ProductMappings = v2?.productMappings ?? new List<MarketProductMappingV2Dto>(),
            ActiveDiscounts = v2?.activeDiscounts ?? new List<ShopDiscountV2Dto>()
        };

        if (v2?.platforms != null)
        {
            foreach (var p in v2.platforms)
            {
                if (p == null) continue;
                cfg.Platforms.Add(new MarketPlatform
                {
                    Id = p.id,
                    Name = p.name,
                    Description = p.description,
                    IconImage = p.iconImage
                });
            }
        }

        if (v2?.contentItems != null)
        {
            foreach (var contentItem in v2.contentItems)
            {
                if (contentItem == null) continue;
                cfg.ContentItems.Add(new ContentShopItem
                {
                    Id = contentItem.id,
                    Name = contentItem.name,
                    Description = contentItem.description,
                    Order = contentItem.order,
                    IdMainUnit = contentItem.mainUnitId.HasValue ? (int?)contentItem.mainUnitId.Value : null,
                    MainUnitPrice = contentItem.basePrice,
                    State = contentItem.state,
                    IconImage = contentItem.iconImage,
                    BackgroundImage = contentItem.backgroundImage
                });
            }
        }

        var mappings = cfg.ProductMappings;
        var rewards = cfg.Rewards;
        var discounts = cfg.ActiveDiscounts;
        // Grouping by id and keeping the first entry stops ToDictionary from throwing on duplicate
        // ids; with two rows of id 7, only the earlier one is ever used.
        var itemsById = (v2?.shopItems ?? new List<MainUnitShopItemV2Dto>())
            .Where(s => s != null)
            .GroupBy(s => s.id)
            .ToDictionary(g => g.Key, g => g.First());

        // Ids are recorded so the leftover loop below skips shop rows already emitted through
        // mainItems. A main item id listed twice is still emitted twice.
        var emittedShopItemIds = new HashSet<int>();
        if (v2?.mainItems != null)
        {
            foreach (var m in v2.mainItems)
            {
                if (m == null) continue;
                emittedShopItemIds.Add(m.id);
                // When no shop row shares the id, shopRow stays null, and ToShopItem reads every
                // shopRow field through null-conditional access.
                itemsById.TryGetValue(m.id, out var shopRow);
                AddMappedShopRows(cfg.ShopItems, m, shopRow, mappings, rewards, discounts);
            }
        }

        // Ensure client wiring rows are present even if `main-items` changes in the future.
        foreach (var shopRow in itemsById.Values)
        {
            if (shopRow == null || emittedShopItemIds.Contains(shopRow.id)) continue;
            // This writes order 0 into the DTO itself, so leftover rows always get a sort order
            // and the "seg" rule in ToShopItem never applies to them.
            if (!shopRow.order.HasValue)
                shopRow.order = 0;

            // The same DTO is passed as both main and shopRow, so each fallback in ToShopItem
            // resolves to that one row.
            AddMappedShopRows(cfg.ShopItems, shopRow, shopRow, mappings, rewards, discounts);
        }

        return cfg;
    }

    /// <summary>
    /// اگر یک بسته چند رکورد در ShopItemReward داشته باشد، به‌جای فقط اولی دو (یا چند) ردیف فروشگاه ساخته می‌شود.
    /// </summary>
    private static void AddMappedShopRows(
        List<MainUnitShopItem> destination,
        MainUnitShopItemV2Dto main,
        MainUnitShopItemV2Dto shopRow,
        List<MarketProductMappingV2Dto> mappings,
        List<ShopItemRewardV2Dto> rewards,
        List<ShopDiscountV2Dto> discounts)
    {
        // Mappings are matched on the main item id and must be active; inactive ones are ignored.
        var maps = mappings
            .Where(m => m != null && m.isActive && m.mainUnitShopItemId == main.id)
            .ToList();
        // With no active mapping the item still appears once, built with a null mapping.
        if (maps.Count == 0)
        {
            destination.Add(ToShopItem(main, shopRow, null, rewards, discounts));
            return;
        }

        // Two active mappings for id 5 give two rows with the same Id that differ only in
        // ProductId and MarketPlatformId.
        foreach (var mapping in maps)
            destination.Add(ToShopItem(main, shopRow, mapping, rewards, discounts));
    }

    private static MainUnitShopItem ToShopItem(
        MainUnitShopItemV2Dto main,
        MainUnitShopItemV2Dto shopRow,
        MarketProductMappingV2Dto mapping,
        List<ShopItemRewardV2Dto> rewards,
        List<ShopDiscountV2Dto> discounts)
    {
        // The reward and discount are looked up by main.id, not per mapping, so all rows of one
        // item share them. Only the first match is used.
        var reward = rewards?.FirstOrDefault(r =>
            r != null &&
            r.shopScope == ShopScopeMain &&
            r.shopItemId == main.id &&
            r.rewardType == RewardTypeMainUnit);

        var discount = discounts?.FirstOrDefault(d =>
            d != null &&
            d.shopScope == ShopScopeMain &&
            d.shopItemId == main.id);

        // Base price wins over currency price. For example, main base null, shop base 500 and main
        // currency 300 gives 500.
        var unitPrice = main.basePrice ?? shopRow?.basePrice ?? shopRow?.currencyPrice ?? main.currencyPrice;
        // Empty strings count as missing here, so an empty mapping productId falls through to the
        // main item's productId.
        var productId = !string.IsNullOrEmpty(mapping?.productId) ? mapping.productId
            : !string.IsNullOrEmpty(main.productId) ? main.productId
            : shopRow?.productId;

        // SKU inference runs only when the reward and both rows give no unit id.
        var idMain =
            reward?.targetId
            ?? shopRow?.idMainUnit
            ?? shopRow?.mainUnitId
            ?? main.idMainUnit
            ?? main.mainUnitId
            ?? InferIdMainUnitFromSku(productId, main.name, main.description, main.detail);

        var amount = reward?.quantity ?? shopRow?.amount ?? main.amount;
        var skuForOrder = productId;
        var sortOrder = main.order ?? shopRow?.order;
        // An unordered row whose product id starts with "seg" in any letter case gets order 0;
        // other unordered rows keep null.
        if (!sortOrder.HasValue && !string.IsNullOrEmpty(skuForOrder) &&
            skuForOrder.StartsWith("seg", StringComparison.OrdinalIgnoreCase))
            sortOrder = 0;

        var row = new MainUnitShopItem
        {
            Id = main.id,
            Name = main.name ?? shopRow?.name,
            Description = main.description ?? shopRow?.description,
            Detail = main.detail ?? shopRow?.detail,
            Order = sortOrder,
            Currency = main.currency ?? shopRow?.currency,
            CurrencyPrice = unitPrice.HasValue
                ? (int?)Math.Clamp(unitPrice.Value, int.MinValue, int.MaxValue)
                : null,
            State = main.state ?? shopRow?.state,
            IconImage = main.iconImage ?? shopRow?.iconImage,
            BackgroundImage = main.backgroundImage ?? shopRow?.backgroundImage,
            ProductId = productId,
            MarketPlatformId = mapping?.marketPlatformId ?? main.marketPlatformId ?? shopRow?.marketPlatformId,
            IdMainUnit = idMain,
            Amount = amount,
            Discount = discount != null ? (int?)Math.Clamp(discount.value, 0, 255) : null,
            DiscountLabelImage = discount?.discountLabelImage,
            DiscountStartDateTime = discount?.startDateTime,
            DiscountEndDateTime = discount?.endDateTime
        };

        // The price is clamped into the int range before the cast. The discount value is clamped
        // to 0–255, so 300 becomes 255 and -5 becomes 0.
        return row;
    }

    /// <summary>
    /// اگر API id فروشگاه یا mainUnitId نداشته باشد، از نام محصول (مثل gem / coin) حدس می‌زنیم.
    /// </summary>
    private static int? InferIdMainUnitFromSku(params string[] hints)
    {
        // Hints are tried in the order productId, name, description, detail, and the first hint
        // that matches decides. A hint matching both word groups returns 2, because that group is
        // tested first.
        foreach (var raw in hints)
        {
            if (string.IsNullOrEmpty(raw)) continue;
            // Upper-casing makes the Latin checks case-insensitive, and the Persian words pass
            // through it unchanged.
            var h = raw.Trim().ToUpperInvariant();
            if (h.StartsWith("GEM") || h.Contains("الماس") || h.Contains("GEM"))
                return 2;
            if (h.StartsWith("COIN") || h.Contains("سکه") || h.Contains("COIN"))
                return 1;
        }

        return null;
    }
}
