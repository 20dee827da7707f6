using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Headers;

/// <summary>
/// Client for the endpoints that are called without authentication: release lookup
/// (<c>/api/v2/release</c>) and health probe (<c>/api/v2/tools/ping</c>).
/// </summary>
public class AppApi : WebApiBase
{
    public AppApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    /// <summary>
    /// GET <c>/api/v2/release</c> — the server returns a JSON list of releases.
    ///
    /// Returns the first `SelvoroRelease` in the list (or `null` on failure / empty list).
    /// </summary>
    public async Task<SelvoroRelease> GetSelvoroRelease()
    {
        // Extra releases beyond the first are ignored, so the order in which the server returns
        // them determines the result.
        var result = await GetAsync<List<SelvoroRelease>>("/api/v2/release", requireAuth: false);
        if (!result.IsSuccess)
        {
            LogIfUnexpected(result);
            return null;
        }
        var list = result.Value;
        // An empty list and a failure both return null.
        return list != null && list.Count > 0 ? list[0] : null;
    }

    /// <summary>
    /// GET <c>/api/v2/tools/ping</c> — health probe. Any 2xx is treated as live.
    /// </summary>
    public async Task<bool> CheckInternetConnectionAsync(CancellationToken ct = default)
    {
        var result = await GetAsync<object>("/api/v2/tools/ping", requireAuth: false, ct: ct);
        // A timeout is its own kind, so it is still logged here even though Network is not.
        if (!result.IsSuccess && result.ErrorKind != ApiErrorKind.Network)
        {
            // Network is the expected "not yet connected" signal during startup — don't spam logs.
            LogIfUnexpected(result);
        }
        return result.IsSuccess;
    }

    // Cancelled happens when the caller's CancellationToken aborts the request — routine, not a real fault.
    private static void LogIfUnexpected<T>(ApiResult<T> r)
    {
        if (r.ErrorKind == ApiErrorKind.Cancelled) return;
        SelvoroLog.Warning($"[AppApi] {r.ErrorKind} (HTTP {r.HttpStatus}): {r.Error}");
    }
}
