
/// <summary>
/// Reads sticker BusinessException codes (2501–2511) from Api.v2 envelopes.
/// </summary>
public static class StickerErrorParser
{
    /// <summary>
    /// Every other member in this class goes through this wrapper, so a change in how
    /// `ApiV2ErrorParser` reads an envelope changes the result of every check below.
    /// </summary>
    public static bool TryParse<T>(ApiResult<T> result, out Response error)
    {
        return ApiV2ErrorParser.TryToResponse(result, out error);
    }

    /// <summary>
    /// Returns null when no error envelope could be parsed. The lifted comparisons below then
    /// evaluate, for example, `null == 2502` as false, so each code check simply answers no.
    /// </summary>
    public static int? GetErrorId<T>(ApiResult<T> result)
    {
        return TryParse(result, out Response error) ? error.id : null;
    }

    public static string GetErrorTitle<T>(ApiResult<T> result)
    {
        return TryParse(result, out Response error) ? error.title : null;
    }

    /// <summary>
    /// A bare HTTP 404 counts as not found even without a readable envelope, but only on a failed
    /// result. The single-code checks such as `IsFreePack` look at the parsed id alone.
    /// </summary>
    public static bool IsNotFound<T>(ApiResult<T> result)
    {
        return !result.IsSuccess && (result.HttpStatus == 404 || GetErrorId(result) == 2501);
    }

    public static bool IsFreePack<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 2502;
    }

    public static bool IsInactivePack<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 2503;
    }

    public static bool IsInsufficientBalance<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 2504;
    }

    public static bool IsFavoritesInvalid<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 2505;
    }

    public static bool IsStickerUnavailable<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 2506;
    }

    public static bool IsInvalidRequest<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 2507;
    }

    /// <summary>
    /// Either signal is enough on a failed result: HTTP 429 with no envelope, or code 2508 under
    /// any status.
    /// </summary>
    public static bool IsRateLimited<T>(ApiResult<T> result)
    {
        return !result.IsSuccess && (result.HttpStatus == 429 || GetErrorId(result) == 2508);
    }

    public static bool IsWrongMode<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 2509;
    }

    /// <summary>
    /// HTTP 409 alone or code 2510 alone marks a failed result as a price change.
    /// </summary>
    public static bool IsPriceChanged<T>(ApiResult<T> result)
    {
        return !result.IsSuccess && (result.HttpStatus == 409 || GetErrorId(result) == 2510);
    }

    public static bool IsCategoryNotFound<T>(ApiResult<T> result)
    {
        return GetErrorId(result) == 2511;
    }

    /// <summary>
    /// The order of checks decides the message. A 401 wins over any envelope code. A sticker code
    /// from 2501 to 2511 comes next. HTTP fallbacks follow: status 429 with id 9999 skips the range
    /// check, matches `IsRateLimited`, and returns the 2508 text.
    /// </summary>
    public static string ToFa<T>(ApiResult<T> result)
    {
        if (result.HttpStatus == 401)
            return "نشست شما منقضی شده. دوباره وارد شوید.";

        var id = GetErrorId(result);
        if (id.HasValue && id.Value is >= 2501 and <= 2511)
            return ToFa(id.Value);

        if (IsRateLimited(result))
            return ToFa(2508);

        if (IsPriceChanged(result))
            return ToFa(2510);

        // Any id still left here lies outside 2501–2511, so `ToFa(int)` hits its default arm and
        // returns the generic failure text. With no id at all, the connection-error text is
        // returned.
        return id.HasValue ? ToFa(id.Value) : "خطا در ارتباط با سرور";
    }

    /// <summary>
    /// Codes outside 2501–2511 all share the default generic message.
    /// </summary>
    public static string ToFa(int code)
    {
        return code switch
        {
            2501 => "این استیکر یا بسته پیدا نشد.",
            2502 => "این بسته رایگان است.",
            2503 => "این بسته در دسترس نیست.",
            2504 => "موجودی سکه یا جم کافی نیست.",
            2505 => "لیست علاقه مندی نامعتبر است.",
            2506 => "این استیکر را ندارید یا غیرفعال است.",
            2507 => "درخواست نامعتبر است.",
            2508 => "تعداد ارسال استیکر زیاد است. کمی صبر کنید.",
            2509 => "این استیکر در این گفتگو مجاز نیست.",
            2510 => "قیمت بسته تغییر کرده است.",
            2511 => "این دسته پیدا نشد.",
            _ => "انجام این عملیات ممکن نشد."
        };
    }
}
