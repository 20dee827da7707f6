/*
 * Turns failed profile picture API results into error ids, titles, classification checks and FA
 * user messages, reusing ApiV2ErrorParser's envelope parsing. The controller uses the checks to
 * decide when to reload the gallery, and both the controller and the tester use the message
 * methods.
 */
using Selvoro.Model.Profile;

/// <summary>
/// Shared v2 envelope parsing for profile pictures endpoints.
/// Prefer response.id for FA messages; keep response.title for logs only.
/// </summary>
public static class ProfilePicturesErrorParser
{
    public static bool TryParse<T>(ApiResult<T> result, out Response error)
    {
        return ApiV2ErrorParser.TryToResponse(result, out error);
    }

    public static int? GetErrorId<T>(ApiResult<T> result)
    {
        // Returns null when the result has no parseable envelope, so every id comparison below
        // evaluates to false.
        return TryParse(result, out var error) ? error.id : (int?)null;
    }

    public static string GetErrorTitle<T>(ApiResult<T> result)
    {
        return TryParse(result, out var error) ? error.title : null;
    }

    public static bool IsNotOwned<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 1403;
    }

    public static bool ShouldRefreshGallery<T>(ApiResult<T> result)
    {
        var id = GetErrorId(result);
        // 1804 is also the id IsAlreadyBought matches, so an already-bought purchase error
        // satisfies both checks.
        return id == 1413 || id == 1804 || id == 1812;
    }

    public static bool IsAlreadyBought<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 1804;
    }

    public static string ToFa<T>(ApiResult<T> result)
    {
        // HTTP 401 is checked before parsing, so it yields the session message whatever the body
        // holds; an unparseable error yields the connection message.
        if (result.HttpStatus == 401)
        {
            return "نشست شما منقضی شده. دوباره وارد شوید.";
        }

        var id = GetErrorId(result);
        if (id == null)
        {
            return "خطا در ارتباط با سرور";
        }

        return ToFa(id.Value);
    }

    public static string ToFa(int code)
    {
        switch (code)
        {
            case 1403:
                return "ابتدا این تصویر را بخرید.";
            case 1413:
                return "این تصویر دیگر در دسترس نیست.";
            case 1411:
                return "این نام کاربری قبلاً گرفته شده است.";
            case 1804:
                return "این تصویر قبلاً خریداری شده است.";
            // These three ids share one message, and any id not listed gets the generic message.
            case 1811:
            case 1812:
            case 1813:
                return "این تصویر الان قابل خرید نیست.";
            case 1814:
                return "موجودی کافی نیست.";
            default:
                return "انجام این عملیات ممکن نشد.";
        }
    }
}
