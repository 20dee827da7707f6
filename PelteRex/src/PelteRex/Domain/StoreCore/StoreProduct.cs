/*
 * Serializable product entry holding one unified id plus one id per store. GetSku picks the entry
 * for a StoreKind and falls back to the unified id when that entry is null or empty. FromServerSku
 * builds a runtime product from a server id, filling both the unified id and the given store's
 * slot with the same value, so GetSku for that store returns it either way.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace PelteRex.Domain.StoreCore
{
  [Serializable]
  public sealed class StoreProduct
  {
    [SerializeField] private string unifiedProductId;
    [SerializeField] private string bazaarSku;
    [SerializeField] private string myketSku;
    [SerializeField] private string googlePlaySku;
    [SerializeField] private string appStoreProductId;
    [SerializeField] private string steamSku;

    /// <summary>
    /// Assets that store this value under the name given in the attribute still load into this
    /// field.
    /// </summary>
    [FormerlySerializedAs("shaparakProductCode")]
    [SerializeField] private string personalProductCode;

    [SerializeField] private StoreProductType productType;
    [SerializeField] private string displayName;

    public string UnifiedProductId => unifiedProductId;
    public string BazaarSku => bazaarSku;
    public string MyketSku => myketSku;
    public string GooglePlaySku => googlePlaySku;
    public string AppStoreProductId => appStoreProductId;
    public string SteamSku => steamSku;
    public string PersonalProductCode => personalProductCode;
    public StoreProductType ProductType => productType;
    public string DisplayName => displayName;

    /// <summary>
    /// Returns the store-specific product id for <paramref name="store"/>.
    /// Falls back to the unified product id when a store-specific entry is missing.
    /// </summary>
    public string GetSku(StoreKind store)
    {
      string sku;
      switch (store)
      {
        case StoreKind.Bazaar: sku = bazaarSku; break;
        case StoreKind.Myket: sku = myketSku; break;
        case StoreKind.GooglePlay: sku = googlePlaySku; break;
        case StoreKind.AppStore: sku = appStoreProductId; break;
        case StoreKind.Steam: sku = steamSku; break;
        case StoreKind.Personal: sku = personalProductCode; break;
        default: sku = unifiedProductId; break;
      }

      // Example: Bazaar with bazaarSku empty returns unifiedProductId; Fake always lands on the
      // default branch and returns the unified id, even when it is empty.
      return string.IsNullOrEmpty(sku) ? unifiedProductId : sku;
    }

    /// <summary>
    /// Runtime product used when the backend returns a catalog (id + sku only).
    /// </summary>
    public static StoreProduct FromServerSku(
      string serverProductId,
      StoreKind store,
      StoreProductType type = StoreProductType.Consumable)
    {
      // The object initializer can set private fields because it runs inside the class;
      // productType is Consumable unless the caller passes another type.
      StoreProduct product = new StoreProduct
      {
        unifiedProductId = serverProductId,
        productType = type
      };

      // Fake has no case here and leaves every store slot null, so GetSku falls back to the
      // unified id, which is the same server id anyway.
      switch (store)
      {
        case StoreKind.Bazaar: product.bazaarSku = serverProductId; break;
        case StoreKind.Myket: product.myketSku = serverProductId; break;
        case StoreKind.GooglePlay: product.googlePlaySku = serverProductId; break;
        case StoreKind.AppStore: product.appStoreProductId = serverProductId; break;
        case StoreKind.Steam: product.steamSku = serverProductId; break;
        case StoreKind.Personal: product.personalProductCode = serverProductId; break;
      }

      return product;
    }
  }
}
