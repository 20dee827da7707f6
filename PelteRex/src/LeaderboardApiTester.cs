/*
 * Play Mode tester that loads the leaderboard through a LeaderboardSession from context-menu
 * actions and logs a one-line summary. Awake uses the serialized manager or falls back to
 * SelvoroManager.Instance. It builds the API and the session only when a manager is found;
 * otherwise every action logs an error and returns. The two fetch actions share LoadAndLog, which
 * needs a signed-in user with a nonzero id and passes the outcome to LogResult.
 */
using System;
using System.Threading.Tasks;
using Selvoro.Model.Leaderboard;
using UnityEngine;

/// <summary>
/// Verification tester: use the context menu in Play Mode to fetch,
/// force-refresh or clear the cached leaderboard.
/// </summary>
public class LeaderboardApiTester : MonoBehaviour
{
    [SerializeField] private SelvoroManager selvoroManager;

    private LeaderboardApi _api;
    /// <summary>
    /// One session lives for the tester's lifetime, so its cache persists between menu clicks until
    /// ClearCache.
    /// </summary>
    private LeaderboardSession _session;

    private void Awake()
    {
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.Instance;
        }

        if (selvoroManager == null)
        {
            SelvoroLog.Error("[Leaderboard] SelvoroManager is missing.");
            return;
        }

        _api = new LeaderboardApi(selvoroManager);
        _session = new LeaderboardSession(_api);
    }

    [ContextMenu("Test GET Leaderboard")]
    public async void TestGetLeaderboard()
    {
        // Without force, the session can answer from its cached bundle for the same user.
        await LoadAndLog("GET", force: false);
    }

    [ContextMenu("Test GET Leaderboard force refresh")]
    public async void TestForceRefresh()
    {
        // Force skips the cached bundle, but a fetch that is already running is still shared
        // rather than restarted.
        await LoadAndLog("REFRESH", force: true);
    }

    [ContextMenu("Clear leaderboard cache")]
    public void ClearCache()
    {
        if (_session == null)
        {
            SelvoroLog.Error("[Leaderboard] Session is missing. Enter Play Mode first.");
            return;
        }

        // Drops both the bundle and the remembered account, so the next load always fetches again.
        _session.Clear();
        SelvoroLog.Warning("[Leaderboard] cache cleared.");
    }

    private async Task LoadAndLog(string label, bool force)
    {
        if (_session == null || selvoroManager == null)
        {
            SelvoroLog.Error("[Leaderboard] Session is missing. Enter Play Mode first.");
            return;
        }

        // Either a missing userData or a missing user ends in the warning below.
        User user = selvoroManager.userData != null ? selvoroManager.userData.user : null;
        if (user == null || user.Id == 0)
        {
            SelvoroLog.Warning("[Leaderboard] signed-in user id is missing. Open this test after login.");
            return;
        }

        // Taken before loading, because a load for a different user id wipes the cache; it is true
        // only when the cached bundle belongs to this same user.
        bool hadBundle = _session.HasBundle &&
                         _session.HasAccount &&
                         _session.AccountUserId == user.Id;

        try
        {
            ApiResult<LeaderboardBundle> result =
                await _session.LoadAsync(user.Id, force);

            // Cache use is inferred rather than reported by the session: for example, force false
            // plus an existing bundle for this user plus success logs servedFromCache=True.
            LogResult(label, result, !force && hadBundle && result.IsSuccess);
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, not the stack trace.
            SelvoroLog.Error("[Leaderboard] " + label + " failed: " + ex.Message);
        }
    }

    private void LogResult(string label, ApiResult<LeaderboardBundle> result, bool servedFromCache)
    {
        if (!result.IsSuccess)
        {
            // Shows whether an earlier bundle is still held; a failed fetch does not replace the
            // cached bundle.
            bool cached = _session != null && _session.HasBundle;
            SelvoroLog.Warning(
                "[Leaderboard] " + label + " failed: " +
                "kind=" + result.ErrorKind + ", " +
                "http=" + result.HttpStatus + ", " +
                "code=" + result.ErrorCode + ", " +
                "traceId=" + result.TraceId + ", " +
                "cached=" + cached);
            return;
        }

        LeaderboardBundle bundle = result.Value;
        // Each count falls back to 0 when any link in its chain is null, so partial bundles still
        // log without throwing.
        int gameCount = bundle != null && bundle.Games != null ? bundle.Games.Length : 0;
        int seasonParticipants = bundle != null &&
                                 bundle.Global != null &&
                                 bundle.Global.Season != null
            ? bundle.Global.Season.ParticipantCount
            : 0;
        int levelParticipants = bundle != null &&
                                bundle.Global != null &&
                                bundle.Global.Level != null
            ? bundle.Global.Level.ParticipantCount
            : 0;
        // "o" is the round-trip ISO 8601 format.
        string generatedAt = bundle != null ? bundle.GeneratedAtUtc.ToString("o") : "";
        string season = bundle != null && bundle.Season != null ? "yes" : "no";
        bool cachedNow = _session != null && _session.HasBundle;

        SelvoroLog.Warning(
            "[Leaderboard] " + label + " ok: " +
            "http=" + result.HttpStatus + ", " +
            "generatedAtUtc=" + generatedAt + ", " +
            "season=" + season + ", " +
            "games=" + gameCount + ", " +
            "globalSeasonParticipants=" + seasonParticipants + ", " +
            "globalLevelParticipants=" + levelParticipants + ", " +
            "servedFromCache=" + servedFromCache + ", " +
            "cached=" + cachedNow);
    }
}
