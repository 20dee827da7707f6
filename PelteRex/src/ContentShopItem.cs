/*
 * Serializable shop entry for a game content item: an optional price in a main unit, a discount
 * with start and end times, display order, a state byte and image names.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class ContentShopItem
{
    public int Id;
    public int? IdGameContent;
    public string Name;
    public string Description;
    public int? Order;
    public long? MainUnitPrice;
    public long? Discount;
    public DateTime? DiscountStartDateTime;
    public DateTime? DiscountEndDateTime;
    public byte? State ;
    public string IconImage;
    public string DiscountLabelImage;
    public string BackgroundImage;
    public int? IdMainUnit;
  
}
