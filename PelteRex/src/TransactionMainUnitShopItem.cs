/*
 * Record of a user's main shop item purchase, with currency price, discount, and the market's
 * product id, order id and purchase token.
 */
using System;

[Serializable]
public class TransactionMainUnitShopItem
{
    public long Id;
    public int IdUser;
    public int IdMainShopItem;
    public DateTime? BuyDateTime;
    public long? CurrencyPrice;
    public long? Discount;
    public string ProductId;
    public string OrderId;
    public string PurchaseToken;
    public string Description;
    
}
