/*
 * Serializable shop entry for a game content item: category, order, a price in a price unit, a
 * discount with start and end times, state, type, value and image names.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class ShopContentItem
{
    public int Id;
    public int? GameContentId;
    public string Name;
    public string Description;
    public string Detail;
    public int? CaregorieId;
    public int? Order ;
    public int? PriceUnit;
    public long? Price;
    public long? Discount;
    public DateTime? DiscountStartDateTime;
    public DateTime? DiscountEndDateTime;
    public byte? State ;
    public int? Type;
    public int? Value;
    public string IconImage;
    public string DiscountLabelImage;
    public string BackgroundImage;
}
