/// <summary>
/// Keeps a pending invite code and maps API error results to user-facing messages and panel
/// decisions. The code is normalized on write, and PeekNormalized normalizes again on read, so a
/// Value assigned directly still comes back normalized. ReferralErrorParser gets the error id and
/// title through ApiV2ErrorParser. When a result yields no parsed error, both are null, so neither
/// decision method matches it.
/// </summary>
public static class ReferralPendingCode
{
    public static string Value { get; set; }

    public static string PeekNormalized() =>
        Selvoro.Model.Referral.InviteCode.Normalize(Value);

    public static void Set(string code) => Value = Selvoro.Model.Referral.InviteCode.Normalize(code);

    public static void Clear() => Value = null;
}

public static class ReferralErrorParser
{
    public static bool TryParse<T>(ApiResult<T> result, out Response error)
    {
        return ApiV2ErrorParser.TryToResponse(result, out error);
    }

    public static int? GetErrorId<T>(ApiResult<T> result)
    {
        if (!TryParse(result, out var error))
            return null;
        return error.id;
    }

    public static string GetErrorTitle<T>(ApiResult<T> result)
    {
        if (!TryParse(result, out var error))
            return null;
        return error.title;
    }

    /// <summary>
    /// Ids 2032, 2033 and 2034 return true. A result with no parsed id returns false.
    /// </summary>
    public static bool ShouldHideCodeEntryPermanently<T>(ApiResult<T> result)
    {
        var id = GetErrorId(result);
        return id == 2032
               || id == 2033
               || id == 2034;
    }

    /// <summary>
    /// Ids 2030, 2031 and 2035 are the failures after which the panel stays open with the entered
    /// text.
    /// </summary>
    public static bool ShouldKeepInputForRetry<T>(ApiResult<T> result)
    {
        var id = GetErrorId(result);
        return id == 2030
               || id == 2031
               || id == 2035;
    }

    /// <summary>
    /// HTTP 401 is checked before the body, so it gets the session message even when an error id
    /// parsed. A result with no id gets the connection message.
    /// </summary>
    public static string ToFa<T>(ApiResult<T> result)
    {
        if (result.HttpStatus == 401)
            return "نشست شما منقضی شده. دوباره وارد شوید.";

        var id = GetErrorId(result);
        if (!id.HasValue)
            return "خطا در ارتباط با سرور";

        return ToFa(id.Value);
    }

    /// <summary>
    /// Unknown codes, including the 0 the panel passes when no API is available, fall to the
    /// generic default message.
    /// </summary>
    public static string ToFa(int code)
    {
        switch (code)
        {
            case 2030:
            case 2035:
                return "این کد معرفی معتبر نیست.";
            case 2031:
                return "نمی‌توانید کد خودتان را وارد کنید.";
            case 2032:
                return "برای این حساب قبلاً کد معرفی ثبت شده است.";
            case 2033:
                return "مهلت وارد کردن کد معرفی تمام شده است.";
            case 2034:
                return "بعد از شروع بازی نمی‌توان کد معرفی وارد کرد.";
            default:
                return "انجام این عملیات ممکن نشد.";
        }
    }
}
