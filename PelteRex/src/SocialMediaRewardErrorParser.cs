/*
 * Reads structured error bodies from API results through ApiV2ErrorParser.TryToResponse and turns
 * them into claim decisions and user-facing text. Every helper parses the result again. Each of
 * the three claim predicates compares the error id with one fixed value and is false when no body
 * parses. ToFa checks for HTTP 401 before it looks at the body.
 */
using Selvoro.Model.SocialMediaReward;

public static class SocialMediaRewardErrorParser
{
    public static bool TryParse<T>(ApiResult<T> result, out Response error)
    {
        return ApiV2ErrorParser.TryToResponse(result, out error);
    }

    /// <summary>
    /// Returns null when parsing fails, which keeps that case apart from a real id. Comparisons
    /// such as == 2301 are false for null.
    /// </summary>
    public static int? GetErrorId<T>(ApiResult<T> result)
    {
        if (!TryParse(result, out Response error))
        {
            return null;
        }

        return error.id;
    }

    public static string GetErrorTitle<T>(ApiResult<T> result)
    {
        if (!TryParse(result, out Response error))
        {
            return null;
        }

        return error.title;
    }

    public static bool IsAlreadyClaimed<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 2301;
    }

    public static bool ShouldRefreshCatalog<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 2302;
    }

    public static bool ShouldDisableClaim<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 2303;
    }

    /// <summary>
    /// The order matters. A 401 status wins over any parsed id, an unparseable body then gives the
    /// connection message, and only after that does the id choose the text.
    /// </summary>
    public static string ToFa<T>(ApiResult<T> result)
    {
        if (result.HttpStatus == 401)
        {
            return "نشست شما منقضی شده. دوباره وارد شوید.";
        }

        int? errorId = GetErrorId(result);
        if (!errorId.HasValue)
        {
            return "خطا در ارتباط با سرور";
        }

        return ToFa(errorId.Value);
    }

    /// <summary>
    /// Any id other than 2301, 2302 and 2303 falls to the default message.
    /// </summary>
    public static string ToFa(int code)
    {
        switch (code)
        {
            case 2301:
                return "این جایزه قبلاً دریافت شده است.";
            case 2302:
                return "این مورد دیگر در دسترس نیست.";
            case 2303:
                return "پیکربندی جایزه نامعتبر است.";
            default:
                return "انجام این عملیات ممکن نشد.";
        }
    }
}
