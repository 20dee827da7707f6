using System;
using Newtonsoft.Json;

/// <summary>
/// Response payload for the lottery leaderboard: the top list plus the
/// "Me" row with the calling user's rank (or null if they hold zero tickets).
/// </summary>
[Serializable]
public class LotteryLeaderboardResponse
{
    [JsonProperty("lotteryId")]
    public int LotteryId;

    /// <summary>
    /// Newtonsoft parses this as a date string; a missing field leaves DateTime.MinValue.
    /// </summary>
    [JsonProperty("generatedAt")]
    public DateTime GeneratedAt;

    /// <summary>
    /// Null when "top" is absent; callers must guard before iterating.
    /// </summary>
    [JsonProperty("top")]
    public LotteryLeaderboardEntry[] Top;

    [JsonProperty("me")]
    public LotteryLeaderboardMe Me;
}

[Serializable]
public class LotteryLeaderboardEntry
{
    /// <summary>
    /// Non-nullable, so a missing rank reads as 0 rather than unranked; only the Me row can be
    /// unranked.
    /// </summary>
    [JsonProperty("rank")]
    public int Rank;

    /// <summary>
    /// long keeps large ticket counts from overflowing an int.
    /// </summary>
    [JsonProperty("ticketAmount")]
    public long TicketAmount;

    [JsonProperty("user")]
    public LotteryLeaderboardUser User;
}

[Serializable]
public class LotteryLeaderboardUser
{
    [JsonProperty("id")]
    public int Id;

    [JsonProperty("name")]
    public string Name;

    [JsonProperty("username")]
    public string Username;

    [JsonProperty("avatar")]
    public string Avatar;
}

/// <summary>
/// Banner row data. <see cref="Rank"/> is null when the calling user holds zero
/// tickets - the client should then hide the rank text and reveal the
/// "unranked" badge instead.
/// </summary>
[Serializable]
public class LotteryLeaderboardMe
{
    /// <summary>
    /// Nullable so a JSON null or absent rank survives as null and drives the unranked badge.
    /// </summary>
    [JsonProperty("rank")]
    public int? Rank;

    [JsonProperty("ticketAmount")]
    public long TicketAmount;
}
