/*
 * Purchase record of a shop content item by a user, with buy time, main unit price, discount and
 * description.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class TransactionContentItem
{
    public long Id;
    public int IdUser;
    public int? IdShopContentItem;
    public DateTime? BuyDateTime;
    public int? MainUnitPrice;
    public long? Discount;
    public string Description;
}
