using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.Leaderboard;

/// <summary>
/// Fetches the server leaderboard snapshot in one HTTP round trip.
/// </summary>
public class LeaderboardApi : WebApiBase
{
    /// <summary>Leaderboard reads are hydration, not realtime polling.</summary>
    public const int TimeoutSeconds = 20;

    public LeaderboardApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    /// <summary>
    /// Returns the ranked snapshot, or a failed <see cref="ApiResult{T}"/> on an
    /// HTTP or transport failure. Callers must keep their current display state when the
    /// result is not successful.
    /// </summary>
    public Task<ApiResult<LeaderboardBundle>> GetAsync(CancellationToken ct = default)
    {
        // Uses the longer leaderboard timeout; the last argument turns off a base-class option
        // that other calls leave at its default.
        return GetAsync<LeaderboardBundle>("/api/v2/game/leaderboard",
            true, TimeoutSeconds, ct, null,
            false);
    }
}
