/*
 * Holds a serialized product list, stored as a Unity asset, and looks products up either by their
 * unified id or by their SKU for a given store. Resolve tries the unified id first and falls back
 * to the SKU.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PelteRex.Domain.StoreCore
{
    /// <summary>
    /// Allows the catalog asset to be created from the Unity editor's Create menu.
    /// </summary>
    [CreateAssetMenu(fileName = "ProductCatalog", menuName = "Selvoro/Store/Product Catalog")]
    public sealed class ProductCatalog : ScriptableObject
    {
        [SerializeField] private List<StoreProduct> products = new List<StoreProduct>();

        public IReadOnlyList<StoreProduct> Products => products;

        public StoreProduct FindByUnifiedId(string unifiedProductId)
        {
            if (string.IsNullOrEmpty(unifiedProductId))
                return null;

            // Null entries are skipped, and if several products share an id the first in list
            // order wins.
            return products.FirstOrDefault(p =>
                p != null && p.UnifiedProductId == unifiedProductId);
        }

        public StoreProduct FindBySku(string sku, StoreKind store)
        {
            if (string.IsNullOrEmpty(sku))
                return null;

            return products.FirstOrDefault(p =>
                p != null && p.GetSku(store) == sku);
        }

        public StoreProduct Resolve(string unifiedOrSku, StoreKind store)
        {
            // An input that matches one product's unified id and another product's SKU resolves to
            // the unified-id match.
            return FindByUnifiedId(unifiedOrSku) ?? FindBySku(unifiedOrSku, store);
        }
    }
}
