using System;

/// <summary>
/// Bot timing settings for quick match. The per-user-count values scale with the number of waiting
/// users.
/// </summary>
[Serializable]

public class QuickMatchConfig
{
    public int Id;
    public int GameId;
    public int? BaseTimeToStartWithBot;
    public int? TimeToStartWithBotPerUserCount;
    public int? BaseTimeToAddAhumanBot;
    public int? TimeToAddAhumanBotPerUserCount;
    public bool? CalculateTimesBaseOnUserInThisGame;//محاسبه تعداد با توجه به بازیکنان فقط بازی مورد نظر
    public bool? RegionConsider;
    public bool? PlatformConsider;
    public long? MinUserLevel;
    /// <summary>
    /// Level bounds are nullable, so either end may be missing.
    /// </summary>
    public long? MaxUserLevel;

}
