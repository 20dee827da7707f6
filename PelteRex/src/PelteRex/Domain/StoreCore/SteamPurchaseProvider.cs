/*
 * Registers Steam as a store kind whose every purchase operation fails as Unsupported, through the
 * shared base class.
 */
namespace PelteRex.Domain.StoreCore
{
    public sealed class SteamPurchaseProvider : UnsupportedPurchaseProvider
    {
        public override StoreKind StoreKind => StoreKind.Steam;

        protected override string NotReadyMessage =>
            "Steam provider is not implemented yet. Add Steamworks purchase flow in SteamPurchaseProvider.";
    }
}
