/*
 * Fetches and claims daily coin mining through the base-class request helpers, each call returning
 * a CoinMiningState wrapped in an ApiResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.CoinMining;

/// <summary>Daily coin mining status and claim (server-authoritative).</summary>
public class CoinMiningApi : WebApiBase
{
    public CoinMiningApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    public Task<ApiResult<CoinMiningState>> GetCoinMiningAsync(CancellationToken ct = default)
    {
        return GetAsync<CoinMiningState>(ApiRoutes.CoinMiningGet(), true, 5, ct);
    }

    public Task<ApiResult<CoinMiningState>> ClaimCoinMiningAsync(CancellationToken ct = default)
    {
        // The claim sends a null body, and its reply is read as the same CoinMiningState type that
        // the status call returns.
        return PostAsync<CoinMiningState>(ApiRoutes.CoinMiningClaim(), null, true, 5, ct);
    }
}
