using System;
using System.Collections.Generic;

/// <summary>
/// Lottery as the client uses it. Dates are parsed here, unlike the history DTO.
/// </summary>
[Serializable]
public class LotteryModel
{
    public int id;
    public string title;
    public string description;
    /// <summary>برای سازگاری با سروری که هنوز فقط یک بازی می‌فرستد.</summary>
    public int? gameId;
    /// <summary>
    /// چند بازی همزمان می‌توانند یک قرعه‌کشی داشته باشند.
    /// داخل JSON این فیلد "gameIds" نام دارد و رشتهٔ عددی است (مثلاً "1"، "2").
    /// </summary>
    public List<string> gameIds = new List<string>();
    public DateTime? startDateTime;
    public DateTime? endDateTime;
    public int? minTicketToJoin;
    public int? maxTicket;
    public string mainImage;
    public string popupImage;
    public int? status;
    public DateTime? createDateTime;

    /// <summary>
    /// Starts empty, so the UI can loop over prizes without a null check.
    /// </summary>
    public List<LotteryPrizeItemModel> prizes = new List<LotteryPrizeItemModel>();
    public int ticketsTotal;
    public int ticketsUser;
    public bool enableOnlineBtn;

    public List<int> GetResolvedGameIds()
    {
        // The nullable gameId is passed as is. Unlike the history DTO, 0 is not filtered out, so a
        // sent 0 becomes game 0.
        return LotteryGameIds.Resolve(gameIds, gameId);
    }

    public bool IsMultiGameLottery()
    {
        return LotteryGameIds.IsMulti(GetResolvedGameIds());
    }

    /// <summary>
    /// Checks against the resolved list, so the legacy id counts only when gameIds holds no numeric
    /// entry.
    /// </summary>
    public bool IncludesGame(int targetGameId)
    {
        return LotteryGameIds.Includes(GetResolvedGameIds(), targetGameId);
    }

    /// <summary>
    /// Null for lotteries that span several games.
    /// </summary>
    public int? GetSingleGameId()
    {
        return LotteryGameIds.SingleOrNull(GetResolvedGameIds());
    }
}
