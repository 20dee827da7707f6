/*
 * Serializable shapes for the v2 market API. They cover the config response listing main-unit and
 * content shop items, platforms, rewards, product mappings and active discounts; the two-step init
 * and verify purchase of main-unit items; content purchases; offer-code validation; and the user's
 * entitlements and packages. Most optional values are nullable, so a missing or null JSON value
 * stays null rather than reading as 0.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

[Serializable, UsedImplicitly]
public class MarketV2ConfigResponse
{
    /// <summary>
    /// mainItems and shopItems share one element type, so the same handling applies to both lists.
    /// </summary>
    public List<MainUnitShopItemV2Dto> mainItems;
    public List<MainUnitShopItemV2Dto> shopItems;
    public List<ContentShopItemV2Dto> contentItems;
    public List<MarketPlatformV2Dto> platforms;
    public List<ShopItemRewardV2Dto> rewards;
    public List<MarketProductMappingV2Dto> productMappings;
    public List<ShopDiscountV2Dto> activeDiscounts;
}

[Serializable, UsedImplicitly]
public class MainUnitShopItemV2Dto
{
    public int id;
    public string name;
    public string description;
    public string detail;
    public int? order;
    public int? currency;
    public long? basePrice;
    public long? currencyPrice;
    public int? maxPurchasePerUser;
    public byte? state;
    public byte? behaviorType;
    public string iconImage;
    public string backgroundImage;
    public string productId;
    public int? marketPlatformId;
    public int? idMainUnit;
    public int? mainUnitId;
    public long? amount;
}

[Serializable, UsedImplicitly]
public class ContentShopItemV2Dto
{
    public int id;
    public string name;
    public string description;
    public int? order;
    public byte? mainUnitId;
    public long? basePrice;
    public int? maxPurchasePerUser;
    public byte? state;
    public byte? behaviorType;
    public string iconImage;
    public string backgroundImage;
}

[Serializable, UsedImplicitly]
public class MarketPlatformV2Dto
{
    public int id;
    public string name;
    public string description;
    public string iconImage;
}

[Serializable, UsedImplicitly]
public class ShopItemRewardV2Dto
{
    public int id;
    /// <summary>
    /// shopScope and shopItemId together name the item a reward belongs to; the same pair appears
    /// in ShopDiscountV2Dto and OfferCodeValidateRequest.
    /// </summary>
    public byte shopScope;
    public int shopItemId;
    public byte rewardType;
    public int? targetId;
    public long? quantity;
    public int? durationMinutes;
    public byte behaviorType;
    public int displayOrder;
    public bool isBonusEligible;
}

[Serializable, UsedImplicitly]
public class MarketProductMappingV2Dto
{
    public int id;
    /// <summary>
    /// Links a main-unit shop item and a platform to a store productId, and isActive marks whether
    /// the link applies. MainUnitShopItemV2Dto also carries its own productId and marketPlatformId.
    /// </summary>
    public int mainUnitShopItemId;
    public int marketPlatformId;
    public string productId;
    public bool isActive;
}

[Serializable, UsedImplicitly]
public class ShopDiscountV2Dto
{
    public int id;
    public string name;
    public byte shopScope;
    public int shopItemId;
    public byte discountType;
    /// <summary>
    /// value is read according to discountType, and the discount applies only between startDateTime
    /// and endDateTime.
    /// </summary>
    public long value;
    public DateTime startDateTime;
    public DateTime endDateTime;
    public string discountLabelImage;
}

[Serializable, UsedImplicitly]
public class MainPurchaseInitRequest
{
    /// <summary>
    /// Starts a main-unit purchase. The response returns the transactionId and orderId that the
    /// verify request later carries back.
    /// </summary>
    public int mainShopItemId;
    public int marketPlatformId;
    public string orderId;
    public string offerCode;
}

[Serializable, UsedImplicitly]
public class MainPurchaseInitResponse
{
    public long transactionId;
    public string orderId;
    public string productId;
    public int? marketPlatformId;
    public long? basePrice;
}

[Serializable, UsedImplicitly]
public class MainPurchaseVerifyRequest
{
    public long? transactionId;
    public string orderId;
    /// <summary>
    /// Sent with the transactionId and orderId from MainPurchaseInitResponse, plus the
    /// purchaseToken from the store.
    /// </summary>
    public string purchaseToken;
}

[Serializable, UsedImplicitly]
public class MainPurchaseVerifyResponse
{
    public long transactionId;
    public byte? state;
    public string productId;
    public DateTime? verifiedDateTime;
}

[Serializable, UsedImplicitly]
public class ContentPurchaseRequest
{
    public int contentShopItemId;
    /// <summary>
    /// The offer code can be checked first with OfferCodeValidateRequest, using shopScope and
    /// shopItemId to name the item.
    /// </summary>
    public string offerCode;
}

[Serializable, UsedImplicitly]
public class ContentPurchaseResponse
{
    public long transactionId;
    public int? contentShopItemId;
    public long? finalPrice;
    public byte? payMainUnitId;
    public byte? state;
}

[Serializable, UsedImplicitly]
public class OfferCodeValidateRequest
{
    public string code;
    public byte shopScope;
    public int shopItemId;
}

[Serializable, UsedImplicitly]
public class OfferCodeValidateResponse
{
    /// <summary>
    /// success and message are plain fields; every field after them is nullable, so a result can
    /// omit the discount, bonus and date details.
    /// </summary>
    public bool success;
    public string message;
    public int? offerCodeId;
    public string code;
    public string title;
    public byte? discountType;
    public long? value;
    public byte? bonusRewardType;
    public int? bonusTargetId;
    public long? bonusQuantity;
    public int? bonusDurationMinutes;
    public byte? targetShopType;
    /// <summary>
    /// The validity window is nullable here, unlike ShopDiscountV2Dto, so either bound can be
    /// absent.
    /// </summary>
    public DateTime? startDateTime;
    public DateTime? endDateTime;
}

[Serializable, UsedImplicitly]
public class UserEntitlementV2Dto
{
    public long id;
    public byte rewardType;
    public int targetId;
    public byte shopScope;
    public DateTime ownedDateTime;
    public byte state;
}

[Serializable, UsedImplicitly]
public class UserPackageV2Dto
{
    public long packageId;
    public byte rewardType;
    public int? targetId;
    public byte behaviorType;
    public long? initialQuantity;
    /// <summary>
    /// The quantities and expireDateTime are nullable, so a package can lack a counted amount or an
    /// expiry.
    /// </summary>
    public long? remainingQuantity;
    public int? durationMinutes;
    public DateTime startDateTime;
    public DateTime? expireDateTime;
    public byte state;
}
