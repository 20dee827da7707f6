using System.Collections.Generic;

/// <summary>
/// هلپرهای مدل قرعه‌کشی برای gameIds (قرعه‌کشی با چند بازی).
/// </summary>
public static class LotteryGameIds
{
    /// <summary>
    /// gameIds رشته‌ای → شناسه‌های بازی قابل استفاده در کاربری لابی/نمایش.
    /// </summary>
    public static List<int> Resolve(IList<string> gameIds, int? legacyGameId = null)
    {
        // Non-numeric entries are skipped, and each id is kept once in first-seen order.
        // ["2","x","2","5"] gives [2,5].
        var result = new List<int>();
        if (gameIds != null)
        {
            for (var i = 0; i < gameIds.Count; i++)
            {
                if (int.TryParse(gameIds[i], out var id) && !result.Contains(id))
                    result.Add(id);
            }
        }

        // The legacy id is used only when no entry parsed, so a valid list always wins over it.
        if (result.Count == 0 && legacyGameId.HasValue)
            result.Add(legacyGameId.Value);

        return result;
    }

    /// <summary>
    /// True only for two or more ids. Null or a single id counts as not multi.
    /// </summary>
    public static bool IsMulti(IList<int> resolvedIds)
    {
        return resolvedIds != null && resolvedIds.Count > 1;
    }

    /// <summary>
    /// A null list contains no game.
    /// </summary>
    public static bool Includes(IList<int> resolvedIds, int gameId)
    {
        return resolvedIds != null && resolvedIds.Contains(gameId);
    }

    public static int? SingleOrNull(IList<int> resolvedIds)
    {
        // Returns a value only when there is exactly one id. Null, empty or multi lists give null.
        return resolvedIds is { Count: 1 } ? resolvedIds[0] : (int?)null;
    }
}
