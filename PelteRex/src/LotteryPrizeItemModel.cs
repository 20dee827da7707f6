/*
 * Serializable prize entry within a lottery: the prize, the tickets it needs and whether it is
 * unlocked. PrizeModel carries the prize's name and asset references.
 */
using System;

[Serializable]
public class LotteryPrizeItemModel
{
    public PrizeModel prize;
    public int ticketRequired;
    public bool isUnlock;
}

[Serializable]
public class PrizeModel
{
    public int id;
    public string name;
    public string description;
    public DateTime? createDateTime;
    public string assetBannerMain;
    public string assetBannerAnimation;
    public string assetBackground;
    public string assetIcon;
}
