/*
 * Decides which catalog rows the shop shows for the active store and which row a purchase uses.
 * ForActiveStore keeps rows for the matched market platform, or rows with no platform, and passes
 * them to DeduplicateByShopId. That method collapses rows sharing an Id into one through
 * PickPreferredRow and sorts special offers first. ResolveBoundOrFallback and ResolveForPurchase
 * turn a tapped row into a buyable row, falling back from the bound row to the filtered catalog
 * and then to the full catalog. ResolvePurchaseSku supplies the SKU to charge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelteRex.Domain.StoreCore;

/// <summary>
/// Filters the catalog for the active store and dedupes by shop <see cref="MainUnitShopItem.Id"/> only —
/// one <c>itemManager</c> per Id, special offers first, then by Order.
/// </summary>
public static class ShopCatalogFilter
{
    /// <summary>
    /// An empty list is returned as is, and null becomes a new empty list. Stores that don't use
    /// the server ProductId as SKU, and the Fake store, skip platform filtering and prefer
    /// CafeBazaar rows. When no user platform matches the store, rows are only deduplicated.
    /// Otherwise rows tied to another platform drop out, e.g. with platform 1 matched, rows with
    /// MarketPlatformId 2 go, while rows with none stay.
    /// </summary>
    public static List<MainUnitShopItem> ForActiveStore(List<MainUnitShopItem> items)
    {
        if (items == null || items.Count == 0)
        {
            return items ?? new List<MainUnitShopItem>();
        }

        StoreKind store = StoreManager.Instance.StoreKind;
        if (!ProductResolver.UsesServerProductIdAsSku(store) || store == StoreKind.Fake)
        {
            return DeduplicateByShopId(items, ShopMarketPlatform.CafeBazaar);
        }

        List<MarketPlatform> platforms = SelvoroManager.Instance != null
            ? SelvoroManager.Instance.userData.marketPlatform
            : null;
        MarketPlatform platform = platforms?.FirstOrDefault(p =>
            p != null &&
            MarketPlatformMatcher.MatchesStore(store, p.Name, p.Description, p.AddressUrl));
        if (platform == null)
        {
            return DeduplicateByShopId(items, null);
        }

        return DeduplicateByShopId(
            items.Where(item => item != null
                                && (!item.MarketPlatformId.HasValue ||
                                    item.MarketPlatformId.Value == platform.Id)).ToList(),
            platform.Id);
    }

    /// <summary>
    /// Null entries are dropped. Sorting puts special offers first, then orders by Order with a
    /// missing Order last, then by Id; e.g. Orders 0, 3 and null come out in that order, with the
    /// Order 0 row counting as a special offer.
    /// </summary>
    public static List<MainUnitShopItem> DeduplicateByShopId(
        List<MainUnitShopItem> items,
        int? preferredPlatformId)
    {
        if (items == null || items.Count == 0)
        {
            return items ?? new List<MainUnitShopItem>();
        }

        return items
            .Where(x => x != null)
            .GroupBy(x => x.Id)
            .Select(group => PickPreferredRow(group, preferredPlatformId))
            .OrderBy(x => IsSpecialOffer(x) ? 0 : 1)
            .ThenBy(x => x.Order ?? int.MaxValue)
            .ThenBy(x => x.Id)
            .ToList();
    }

    /// <summary>پیشنهاد ویژه اول: Order &lt;= 0 یا SKU با پیشوند <c>seg</c>.</summary>
    public static bool IsSpecialOffer(MainUnitShopItem item)
    {
        if (item == null) return false;
        if (item.Order.HasValue && item.Order.Value <= 0) return true;
        return IsSegmentSku(item.ProductId);
    }

    public static bool IsSegmentSku(string productId)
    {
        return !string.IsNullOrEmpty(productId) &&
               productId.StartsWith("seg", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Within one Id, the pick is the preferred platform's row that has a ProductId, then any
    /// preferred-platform row, then any row with a ProductId, then the group's first row. Group
    /// order follows input order.
    /// </summary>
    private static MainUnitShopItem PickPreferredRow(
        IGrouping<int, MainUnitShopItem> group,
        int? preferredPlatformId)
    {
        if (preferredPlatformId.HasValue)
        {
            MainUnitShopItem match = group.FirstOrDefault(x =>
                x.MarketPlatformId == preferredPlatformId.Value && !string.IsNullOrEmpty(x.ProductId));
            if (match != null) return match;

            match = group.FirstOrDefault(x => x.MarketPlatformId == preferredPlatformId.Value);
            if (match != null) return match;
        }

        return group.FirstOrDefault(x => !string.IsNullOrEmpty(x.ProductId))
               ?? group.First();
    }

    /// <summary>Resolves buy target by SKU, then by Id in the active store, then by Id in the whole catalog.</summary>
    public static MainUnitShopItem ResolveForPurchase(int mainShopItemId, string productId = null)
    {
        List<MainUnitShopItem> all = SelvoroManager.Instance?.userData?.mainUnitShopItem;
        if (all == null || all.Count == 0)
        {
            StoreLog.Warning(
                $"Shop SKU lookup: requestedId={mainShopItemId}, catalog is empty.");
            return null;
        }

        // The SKU and active-id lookups search only the filtered, deduplicated list, so a row that
        // lost deduplication to another row with the same Id is not found there.
        List<MainUnitShopItem> store = ForActiveStore(all);

        if (!string.IsNullOrEmpty(productId))
        {
            MainUnitShopItem bySku = store?.FirstOrDefault(x =>
                x != null && x.ProductId == productId);
            if (bySku != null)
            {
                StoreLog.Info(
                    $"Shop SKU lookup: requestedId={mainShopItemId}, source=sku, " +
                    $"resolvedId={bySku.Id}, productId='{bySku.ProductId}', " +
                    $"marketPlatformId={bySku.MarketPlatformId}");
                return bySku;
            }
        }

        MainUnitShopItem active = store?.FirstOrDefault(x =>
            x != null && x.Id == mainShopItemId && !string.IsNullOrEmpty(x.ProductId));
        if (active != null)
        {
            StoreLog.Info(
                $"Shop SKU lookup: requestedId={mainShopItemId}, source=active-id, " +
                $"resolvedId={active.Id}, productId='{active.ProductId}', " +
                $"marketPlatformId={active.MarketPlatformId}");
            return active;
        }

        // The last resort ignores store filtering but still requires a ProductId, and it returns
        // null when nothing matches.
        MainUnitShopItem any = all.FirstOrDefault(x =>
            x != null && x.Id == mainShopItemId && !string.IsNullOrEmpty(x.ProductId));
        StoreLog.Info(
            $"Shop SKU lookup: requestedId={mainShopItemId}, source={(any != null ? "catalog-id" : "none")}, " +
            $"resolvedId={any?.Id}, productId='{any?.ProductId}', " +
            $"marketPlatformId={any?.MarketPlatformId}");
        return any;
    }

    /// <summary>Bound UI row wins when its catalog ProductId is non-empty.</summary>
    public static MainUnitShopItem ResolveBoundOrFallback(
        MainUnitShopItem bound,
        int mainShopItemId)
    {
        if (bound != null && !string.IsNullOrEmpty(bound.ProductId))
        {
            StoreLog.Info(
                $"Shop SKU lookup: requestedId={mainShopItemId}, source=bound, " +
                $"resolvedId={bound.Id}, productId='{bound.ProductId}', " +
                $"marketPlatformId={bound.MarketPlatformId}");
            return bound;
        }

        // Here bound is null or has an empty ProductId, so the SKU step in ResolveForPurchase is
        // skipped and the lookup goes by Id.
        MainUnitShopItem fromCatalog = ResolveForPurchase(
            mainShopItemId,
            bound?.ProductId);
        if (fromCatalog != null)
        {
            return fromCatalog;
        }

        // A bound row with a positive Id is returned even without a ProductId; ResolvePurchaseSku
        // then gives it a synthetic SKU on the Fake store.
        if (bound != null && bound.Id > 0)
        {
            StoreLog.Info(
                $"Shop SKU lookup: requestedId={mainShopItemId}, source=bound-empty-sku, " +
                $"resolvedId={bound.Id}, productId='', marketPlatformId={bound.MarketPlatformId}");
            return bound;
        }

        return null;
    }

    /// <summary>SKU for a purchase; a synthetic one on the fake store when catalog ProductId is empty.</summary>
    public static string ResolvePurchaseSku(MainUnitShopItem item, StoreKind store)
    {
        if (item == null) return null;

        if (!string.IsNullOrEmpty(item.ProductId))
        {
            return item.ProductId;
        }

        if (store == StoreKind.Fake && item.Id > 0)
        {
            // E.g. Id 42 becomes "fake_42".
            string fakeSku = $"fake_{item.Id}";
            StoreLog.Info(
                $"Shop SKU lookup: requestedId={item.Id}, source=fake-synthetic, " +
                $"productId='{fakeSku}' (catalog ProductId empty)");
            return fakeSku;
        }

        return null;
    }
}
