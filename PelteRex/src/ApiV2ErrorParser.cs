/// <summary>
/// Turns a failed ApiResult into a Response error by trying three sources in order: the result's
/// own non-zero ErrorCode, then a v2 error body with a non-zero code (its msg, or result.Error when
/// msg is empty), then the raw body read as a Response. It returns false for success, an empty raw
/// body, a failed parse or a zero id.
/// </summary>
public static class ApiV2ErrorParser
{
    public static bool TryToResponse<T>(ApiResult<T> result, out Response error)
    {
        error = null;
        if (result.IsSuccess)
            return false;

        if (result.ErrorCode != 0)
        {
            error = new Response { id = result.ErrorCode, title = result.Error };
            return true;
        }

        var v2 = AuthV2Error.TryParse(result, out var body);
        if (v2 && body != null && body.code != 0)
        {
            error = new Response
            {
                id = body.code,
                title = string.IsNullOrEmpty(body.msg) ? result.Error : body.msg
            };
            return true;
        }

        if (string.IsNullOrEmpty(result.RawResponse))
            return false;

        try
        {
            error = Serializer.Deserialize<Response>(result.RawResponse);
            return error != null && error.id != 0;
        }
        catch
        {
            return false;
        }
    }
}
