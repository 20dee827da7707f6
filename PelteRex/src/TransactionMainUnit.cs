/*
 * Record of a user's main shop item purchase: buy time, currency price, discount, transaction
 * token and description.
 */
using System;

[Serializable]
public class TransactionMainUnit
{
    public long Id;
    public int IdUser;
    public int IdMainShopItem;
    public DateTime? BuyDateTime;
    public long? CurrencyPrice;
    public long? Discount;
    public string TokenTransaction;
    public string Description;
    
}
