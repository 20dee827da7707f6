/*
 * Caches one account's leaderboard bundle with a profile index and lets all callers share a single
 * running fetch. LoadAsync goes through GetOrStart, which resets on an account change and then
 * joins the running fetch, returns the cached bundle, or starts RunFetch, which finishes a
 * TaskCompletionSource gate. ForgetCache bumps _generation, and IsCurrent compares it, so a fetch
 * that ends after Clear or an account switch yields a Cancelled "dropped" result and writes
 * nothing. A caller's token stops only that caller's wait, not the shared fetch.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.Leaderboard;

/// <summary>
/// Retains one signed-in player's full leaderboard response and coalesces
/// simultaneous requests.
/// </summary>
public sealed class LeaderboardSession
{
    private readonly LeaderboardApi _api;
    /// <summary>
    /// Shared empty index used whenever no bundle is held, so Profiles never returns null.
    /// </summary>
    private readonly Dictionary<int, LeaderboardProfile> _emptyProfiles =
        new Dictionary<int, LeaderboardProfile>();
    /// <summary>
    /// Bumped on every cache reset; each fetch records it at start and is treated as stale if it
    /// changed.
    /// </summary>
    private int _generation;
    private bool _hasAccount;
    private int _accountUserId;
    private LeaderboardBundle _bundle;
    private Dictionary<int, LeaderboardProfile> _profiles;
    /// <summary>
    /// Gate task of the running fetch, or null when none is running; later callers join it.
    /// </summary>
    private Task<ApiResult<LeaderboardBundle>> _inFlight;

    public LeaderboardSession(LeaderboardApi api)
    {
        if (api == null) throw new ArgumentNullException("api");
        _api = api;
        _profiles = _emptyProfiles;
    }

    public LeaderboardBundle Bundle { get { return _bundle; } }

    public IReadOnlyDictionary<int, LeaderboardProfile> Profiles { get { return _profiles; } }

    public bool HasBundle { get { return _bundle != null; } }

    public bool HasAccount { get { return _hasAccount; } }

    public int AccountUserId { get { return _accountUserId; } }

    public Task<ApiResult<LeaderboardBundle>> LoadAsync(
        int accountUserId,
        bool force = false,
        CancellationToken ct = default(CancellationToken))
    {
        // An already cancelled token gets a Dropped result without changing state or starting a
        // fetch.
        if (ct.IsCancellationRequested)
        {
            return Task.FromResult(Dropped());
        }

        Task<ApiResult<LeaderboardBundle>> shared = GetOrStart(accountUserId, force);
        // A token that cannot be cancelled needs no wrapper, so the shared task is returned
        // directly.
        return ct.CanBeCanceled ? WaitUnlessCancelled(shared, ct) : shared;
    }

    public void Clear()
    {
        ForgetCache();
        _hasAccount = false;
        _accountUserId = 0;
    }

    private Task<ApiResult<LeaderboardBundle>> GetOrStart(int accountUserId, bool force)
    {
        // Switching user resets the cache and generation; for example, loading user 5 and then
        // user 7 makes the user 5 fetch end as Dropped.
        if (!_hasAccount || _accountUserId != accountUserId)
        {
            ForgetCache();
            _hasAccount = true;
            _accountUserId = accountUserId;
        }

        // A running fetch is joined even when force is true; force only skips the cached bundle.
        if (_inFlight != null)
        {
            return _inFlight;
        }

        if (!force && _bundle != null)
        {
            // A cached answer is reported as HTTP 200 although no request is made.
            return Task.FromResult(ApiResult<LeaderboardBundle>.Ok(_bundle, 200));
        }

        int generation = _generation;
        var gate = new TaskCompletionSource<ApiResult<LeaderboardBundle>>();
        // _inFlight is set before the fetch starts, so calls made while it runs join this gate.
        _inFlight = gate.Task;
        RunFetch(gate, accountUserId, generation);
        return gate.Task;
    }

    /// <summary>
    /// Whichever finishes first wins: cancellation returns Dropped to this caller while the shared
    /// task keeps running for the others; the using block removes the token registration.
    /// </summary>
    private static async Task<ApiResult<LeaderboardBundle>> WaitUnlessCancelled(
        Task<ApiResult<LeaderboardBundle>> shared,
        CancellationToken ct)
    {
        var cancel = new TaskCompletionSource<bool>();
        using (ct.Register(() => cancel.TrySetResult(true)))
        {
            if (await Task.WhenAny(shared, cancel.Task) != shared)
            {
                return Dropped();
            }

            return await shared;
        }
    }

    /// <summary>
    /// Catches its own exceptions, and every path ends by completing the gate, so waiting callers
    /// always get a result.
    /// </summary>
    private async Task RunFetch(
        TaskCompletionSource<ApiResult<LeaderboardBundle>> gate,
        int accountUserId,
        int generation)
    {
        ApiResult<LeaderboardBundle> result;
        try
        {
            result = await _api.GetAsync();
            // Staleness is checked first, so a late success for an old account or generation never
            // overwrites the cache.
            if (!IsCurrent(accountUserId, generation))
            {
                result = Dropped();
            }
            else if (result.IsSuccess)
            {
                // An unusable bundle becomes a Deserialization failure that keeps the HTTP status,
                // raw body, error code and trace id, and the previous bundle stays cached.
                if (!LeaderboardSelection.IsUsable(result.Value))
                {
                    result = ApiResult<LeaderboardBundle>.Fail(
                        ApiErrorKind.Deserialization,
                        "Invalid leaderboard response",
                        result.HttpStatus,
                        result.RawResponse,
                        result.ErrorCode,
                        result.TraceId);
                }
                else
                {
                    _bundle = result.Value;
                    // The profile index is rebuilt together with the bundle so the two always
                    // match.
                    _profiles = LeaderboardProfiles.Index(_bundle);
                }
            }
        }
        catch (Exception)
        {
            // An exception becomes an Unknown failure with status 0, or Dropped when the fetch is
            // already stale.
            result = IsCurrent(accountUserId, generation)
                ? ApiResult<LeaderboardBundle>.Fail(
                    ApiErrorKind.Unknown,
                    "Leaderboard request failed",
                    0,
                    null)
                : Dropped();
        }

        // Clears _inFlight only if it is still this fetch's gate; after a reset, a newer fetch may
        // own it.
        if (ReferenceEquals(_inFlight, gate.Task))
        {
            _inFlight = null;
        }

        gate.TrySetResult(result);
    }

    private bool IsCurrent(int accountUserId, int generation)
    {
        // Generation, account presence and user id must all still match the values from when the
        // fetch started.
        return generation == _generation && _hasAccount && _accountUserId == accountUserId;
    }

    private void ForgetCache()
    {
        _generation++;
        _bundle = null;
        _profiles = _emptyProfiles;
        _inFlight = null;
    }

    private static ApiResult<LeaderboardBundle> Dropped()
    {
        return ApiResult<LeaderboardBundle>.Fail(
            ApiErrorKind.Cancelled,
            "Leaderboard request was dropped",
            0,
            null);
    }
}
