/*
 * Picks the purchase provider for the store kind that StoreKindResolver reports, creating a new
 * instance on each call. Known store kinds map to their own provider; anything else, including
 * Fake, gets the simulated FakePurchaseProvider.
 */
namespace PelteRex.Domain.StoreCore
{
    public static class PurchaseProviderFactory
    {
        public static IPurchaseProvider Create()
        {
            var store = StoreKindResolver.Current;

            switch (store)
            {
                case StoreKind.Bazaar:
                    return new BazaarPurchaseProvider();

                case StoreKind.Myket:
                    return new MyketPurchaseProvider();

                case StoreKind.GooglePlay:
                    return new GooglePlayPurchaseProvider();

                case StoreKind.AppStore:
                    return new AppStorePurchaseProvider();

                case StoreKind.Steam:
                    return new SteamPurchaseProvider();

                case StoreKind.Personal:
                    return new PersonalPurchaseProvider();

                // Any kind not listed above, Fake included, falls back to the simulated store.
                default:
                    return new FakePurchaseProvider();
            }
        }

        public static StoreKind ResolveKindFromDefines()
        {
            return StoreKindResolver.Current;
        }
    }
}
