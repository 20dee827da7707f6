/*
 * Registers the App Store as a store kind whose every purchase operation fails as Unsupported,
 * through the shared base class.
 */
namespace PelteRex.Domain.StoreCore
{
    public sealed class AppStorePurchaseProvider : UnsupportedPurchaseProvider
    {
        public override StoreKind StoreKind => StoreKind.AppStore;

        protected override string NotReadyMessage =>
            "App Store provider is not implemented yet. Add StoreKit / Unity IAP in AppStorePurchaseProvider.";
    }
}
