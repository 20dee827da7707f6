/*
 * Registers Google Play as a store kind whose every purchase operation fails as Unsupported,
 * through the shared base class.
 */
namespace PelteRex.Domain.StoreCore
{
    public sealed class GooglePlayPurchaseProvider : UnsupportedPurchaseProvider
    {
        public override StoreKind StoreKind => StoreKind.GooglePlay;

        protected override string NotReadyMessage =>
            "Google Play provider is not implemented yet. Add Play Billing / Unity IAP in GooglePlayPurchaseProvider.";
    }
}
