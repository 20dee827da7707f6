using Selvoro.Model.Notification;

/// <summary>
/// Reusable helper that reads the backend error envelope from a failed
/// notification API result.
/// </summary>
public static class NotificationErrorParser
{
    /// <summary>
    /// Delegates to the shared v2 error parser; this class only adds typed accessors.
    /// </summary>
    public static bool TryParse<T>(ApiResult<T> result, out Response error)
    {
        return ApiV2ErrorParser.TryToResponse(result, out error);
    }

    public static int? GetErrorId<T>(ApiResult<T> result)
    {
        if (!TryParse(result, out Response error))
        {
            return null;
        }

        // A missing envelope gives null, which is different from an envelope with id 0.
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
}
