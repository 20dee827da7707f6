/*
 * Serializable shape of a lottery history response, including its prizes and winners. Game ids are
 * read from gameIds as numeric strings, with the single gameId as a fallback. Each helper rebuilds
 * that id list through LotteryGameIds.Resolve on every call; the list is not cached. The nested
 * DTOs keep dates as raw strings.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// پاسخ GET api/Jackpot/User/History — سرور قدیمی فقط id و gameId می‌فرستاد.
/// </summary>
[Serializable]
public class LotteryHistoryDto
{
    public int id;
    public string title;
    public string description;
    /// <summary>فقط برای سازگاری؛ اگر gameIds خالی بود یک عضو می‌سازیم.</summary>
    public int gameId;
    /// <summary>
    /// gameIds در JSON رشته‌ای است ("1"، "2").
    /// </summary>
    public List<string> gameIds = new List<string>();
    public string startDateTime;
    public string endDateTime;
    public int minTicketToJoin;
    public int maxTicket;
    public string createDateTime;
    public string mainImage;
    public long totalTickets;
    public long ticketsTotal;
    public long ticketsUser;
    public bool enableOnlineBtn;
    /// <summary>
    /// Not set up here, so it stays null until a deserializer fills it.
    /// </summary>
    public LotteryHistoryPrizeItemDto[] prizes;
    public LotteryWinnerItemDto[] winners;

    public List<int> GetResolvedGameIds()
    {
        // A gameId of 0 or less counts as absent. Examples: gameIds ["3","x","3"] with gameId 7
        // resolves to [3]; empty gameIds with gameId 7 gives [7]; empty gameIds with gameId 0
        // gives an empty list.
        return LotteryGameIds.Resolve(gameIds, gameId > 0 ? gameId : null);
    }

    public bool IsMultiGameLottery()
    {
        // True only when two or more distinct ids resolve.
        return LotteryGameIds.IsMulti(GetResolvedGameIds());
    }

    public int? GetSingleGameId()
    {
        // Returns the id only when exactly one resolves; no ids or several ids give null.
        return LotteryGameIds.SingleOrNull(GetResolvedGameIds());
    }
}

[Serializable]
public class LotteryWinnerItemDto
{
    public LotteryWinnerUserDto user;
    public LotteryWinnerPrizeDto prize;
}

[Serializable]
public class LotteryWinnerUserDto
{
    public int id;
    public string username;
    public string name;
    public byte? gender;
    public string avatar;
    public string language;
    public string timeZone;
    public bool? isOnline;
    public string lastOnlineDateTime;
}

[Serializable]
public class LotteryWinnerPrizeDto
{
    public int id;
    public string name;
    public string description;
    public string createDateTime;
    public string assetBannerMain;
    public string assetBannerAnimation;
    public string assetBackground;
    public string assetIcon;
}

[Serializable]
public class LotteryHistoryPrizeItemDto
{
    public LotteryWinnerPrizeDto prize;
    public int ticketRequired;
    public bool isUnlock;
}
