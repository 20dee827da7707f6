/*
 * Maps the active StoreKind to a backend market platform id and checks whether an id suits the
 * active store. The mapping first tries the user's platform list and otherwise falls back to the
 * fixed constants. Both methods treat a missing StoreManager as the Fake store.
 */
using System.Linq;
using PelteRex.Domain.StoreCore;

/// <summary>
/// Backend market_platform IDs: 1 = Myket, 2 = Cafe Bazaar.
/// </summary>
public static class ShopMarketPlatform
{
    public const int Myket = 1;
    public const int CafeBazaar = 2;

    /// <summary>
    /// Resolves platform id for verify / catalog: prefer active store from userData.market_platform,
    /// then fall back to Myket=1 / Cafe Bazaar=2 when no platform matches.
    /// </summary>
    public static int? TryResolveId(MainUnitShopItem shopItem = null)
    {
        StoreKind store = PelteRex.Domain.StoreCore.StoreManager.Instance != null
            ? PelteRex.Domain.StoreCore.StoreManager.Instance.StoreKind
            : StoreKind.Fake;

        var platforms = SelvoroManager.Instance != null
            ? SelvoroManager.Instance.userData.marketPlatform
            : null;
        MarketPlatform match = platforms?.FirstOrDefault(p =>
            p != null &&
            MarketPlatformMatcher.MatchesStore(store, p.Name, p.Description, p.AddressUrl));
        if (match != null)
        {
            return match.Id;
        }

        switch (store)
        {
            case StoreKind.Myket:
                return Myket;
            case StoreKind.Bazaar:
                return CafeBazaar;
            case StoreKind.Fake:
                // Fake/Editor uses Cafe Bazaar (2).
                return platforms?.FirstOrDefault(p => p != null && p.Id == CafeBazaar)?.Id
                       ?? CafeBazaar;
            default:
                return platforms?.FirstOrDefault(p => p != null)?.Id;
        }
    }

    /// <summary>
    /// Fake accepts either constant, and any other unlisted store accepts any positive id; e.g. 7
    /// passes there but fails for Bazaar.
    /// </summary>
    public static bool IsValidForActiveStore(int platformId)
    {
        StoreKind store = PelteRex.Domain.StoreCore.StoreManager.Instance != null
            ? PelteRex.Domain.StoreCore.StoreManager.Instance.StoreKind
            : StoreKind.Fake;

        switch (store)
        {
            case StoreKind.Bazaar:
                return platformId == CafeBazaar;
            case StoreKind.Myket:
                return platformId == Myket;
            case StoreKind.Fake:
                return platformId == CafeBazaar || platformId == Myket;
            default:
                return platformId > 0;
        }
    }
}
