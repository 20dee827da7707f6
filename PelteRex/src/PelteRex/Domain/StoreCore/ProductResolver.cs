namespace PelteRex.Domain.StoreCore
{
    /// <summary>
    /// Resolves server product_id / SKU to a platform SKU for the active store.
    /// Bazaar, Myket and Fake use server IDs directly.
    /// Others still try the optional local ProductCatalog first.
    /// </summary>
    public static class ProductResolver
    {
        public sealed class Resolution
        {
            public StoreProduct Product;
            public string Sku;
            public bool FromCatalog;
        }

        public static Resolution Resolve(
            ProductCatalog catalog,
            string unifiedOrServerProductId,
            StoreKind store)
        {
            // Returns null only for a null or empty id; every other path returns a resolution.
            if (string.IsNullOrEmpty(unifiedOrServerProductId))
                return null;

            // For these stores the catalog is never read, and the product is always built as a
            // Consumable.
            if (UsesServerProductIdAsSku(store))
            {
                return new Resolution
                {
                    Product = StoreProduct.FromServerSku(unifiedOrServerProductId, store, StoreProductType.Consumable),
                    Sku = unifiedOrServerProductId,
                    FromCatalog = false
                };
            }

            var product = catalog != null
                ? catalog.Resolve(unifiedOrServerProductId, store)
                : null;

            if (product != null)
            {
                var sku = product.GetSku(store);
                // A catalog product without a SKU for this store falls back to the incoming id.
                if (string.IsNullOrEmpty(sku))
                    sku = unifiedOrServerProductId;

                return new Resolution { Product = product, Sku = sku, FromCatalog = true };
            }

            // Unknown ids still resolve, as consumables with the incoming id as SKU, with
            // FromCatalog set to false.
            return new Resolution
            {
                Product = StoreProduct.FromServerSku(unifiedOrServerProductId, store, StoreProductType.Consumable),
                Sku = unifiedOrServerProductId,
                FromCatalog = false
            };
        }

        /// <summary>Bazaar/Myket/Fake use the same product_id as the API (no local product catalog needed).</summary>
        public static bool UsesServerProductIdAsSku(StoreKind store)
        {
            return store == StoreKind.Bazaar || store == StoreKind.Myket || store == StoreKind.Fake;
        }
    }
}
