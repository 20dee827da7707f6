/*
 * Lottery prize entity: name, description, creation time, asset references for main banner,
 * animation, background and icon, and an optional price.
 */
using System;

public class LotteryPrize
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public DateTime? CreateDateTime { get; set; }
    public string AssetBannerMain { get; set; }
    public string AssetBannerAnimation { get; set; }
    public string AssetBackground { get; set; }
    public string AssetIcon { get; set; }
    public int? Price { get; set; }
}
