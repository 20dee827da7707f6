/*
 * Forwards both calls unchanged to PurchaseProviderFactory, so the two entry points always agree.
 */
namespace PelteRex.Domain.StoreCore
{
    public static class StoreFactory
    {
        public static IPurchaseProvider Create()
        {
            return PurchaseProviderFactory.Create();
        }

        public static StoreKind ResolveKindFromDefines()
        {
            return PurchaseProviderFactory.ResolveKindFromDefines();
        }
    }
}
