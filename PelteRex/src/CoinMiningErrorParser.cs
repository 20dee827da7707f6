/*
 * Thin wrappers over ApiV2ErrorParser.TryToResponse for coin-mining results. GetErrorId and
 * GetErrorTitle each parse the result anew and return null when it holds no parseable error
 * response.
 */
using Selvoro.Model.CoinMining;

public static class CoinMiningErrorParser
{
    public static bool TryParse(ApiResult<CoinMiningState> result, out Response error)
    {
        return ApiV2ErrorParser.TryToResponse(result, out error);
    }

    public static int? GetErrorId(ApiResult<CoinMiningState> result)
    {
        if (!TryParse(result, out var error))
        {
            return null;
        }

        return error.id;
    }

    public static string GetErrorTitle(ApiResult<CoinMiningState> result)
    {
        if (!TryParse(result, out var error))
        {
            return null;
        }

        return error.title;
    }
}
