/*
 * Registers the Personal store kind; every purchase operation fails as Unsupported, through the
 * shared base class.
 */
namespace PelteRex.Domain.StoreCore
{
    public sealed class PersonalPurchaseProvider : UnsupportedPurchaseProvider
    {
        public override StoreKind StoreKind => StoreKind.Personal;

        protected override string NotReadyMessage =>
            "Personal provider is not implemented yet. Add web checkout + server verification in PersonalPurchaseProvider.";
    }
}
