/*
 * Serializable shop offer that sells an amount of a main unit on a market platform. It holds a
 * product id, currency and price, a discount with start and end times, display order, state and
 * image names.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class MainUnitShopItem
{
        public int Id;
        public string Name;
        public string Description;
        public string Detail;
        public int? Order;
        public int? MarketPlatformId;
        public string ProductId;
        public int? Currency;
        public int? CurrencyPrice;
        public int? Discount;
        public DateTime? DiscountStartDateTime;
        public DateTime? DiscountEndDateTime;
        public byte? State ;
        public int? IdMainUnit ;
        public long? Amount ;
        public string IconImage;
        public string DiscountLabelImage;
        public string BackgroundImage;
}
