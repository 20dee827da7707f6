
/// <summary>
/// Reads an ApiResult's error body through ApiV2ErrorParser.TryToResponse and exposes its id or
/// title, giving null when no error response parses; the two checks compare that id with the fixed
/// codes 1510 and 1504, so an unparsed result yields false.
/// </summary>
public static class FriendErrorParser
{
    public static bool TryParse<T>(ApiResult<T> result, out Response error)
    {
        return ApiV2ErrorParser.TryToResponse(result, out error);
    }

    public static int? GetErrorId<T>(ApiResult<T> result)
    {
        if (!TryParse(result, out Response error))
            return null;

        return error.id;
    }

    public static string GetErrorTitle<T>(ApiResult<T> result)
    {
        if (!TryParse(result, out Response error))
            return null;

        return error.title;
    }

    public static bool IsChatReadOnlyDueToBlock<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 1510;
    }

    public static bool IsYouBlockedThem<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 1504;
    }
}
