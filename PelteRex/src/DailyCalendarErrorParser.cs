using Selvoro.Model.DailyCalendar;

/// <summary>
/// متدهای کمکی استاتیک برای جداسازی کدهای خطای تقویم روزانه از پاسخ ApiResult.
/// </summary>
public static class DailyCalendarErrorParser
{
    /// <summary>
    /// تلاش برای استخراج Response معادل خطای بک‌اند از نتیجه API.
    /// در صورت خالی بودن Response خطا، False برمی‌گرداند.
    /// </summary>
    public static bool TryParse(ApiResult<DailyCalendarState> result, out Response error)
    {
        // Passes straight through to the shared parser; this class only pins the result type to
        // DailyCalendarState.
        return ApiV2ErrorParser.TryToResponse(result, out error);
    }

    /// <summary>
    /// استخراج آیدی کد خطا از نتیجه API (مثلاً 1601).
    /// در صورت نبودن خطای قابل‌استخراج، مقدار null برمی‌گرداند.
    /// </summary>
    public static int? GetErrorId(ApiResult<DailyCalendarState> result)
    {
        if (TryParse(result, out Response error))
        {
            // A Response with an id, such as 1601, is only read when TryParse succeeds; otherwise
            // the caller receives null.
            return error.id;
        }

        return null;
    }

    /// <summary>
    /// استخراج عنوان خطا از نتیجه API.
    /// </summary>
    public static string GetErrorTitle(ApiResult<DailyCalendarState> result)
    {
        // Null when no error response can be taken from the result.
        return TryParse(result, out Response error) ? error.title : null;
    }
}
