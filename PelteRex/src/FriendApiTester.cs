/*
 * Lets a developer call the friend and user-report backend endpoints one at a time from a
 * component's context menu and read the outcome in the log. Awake finds a SelvoroManager and
 * builds the two API clients once. Each menu method reads the Inspector inputs at the moment it
 * runs, awaits one call and hands the result to a shared helper. LogPaged prints list pages,
 * LogEmpty prints calls with no payload, and LogFail formats any unsuccessful result. No test
 * changes the Inspector inputs, so ids must be typed in by hand between steps, such as copying a
 * request id from the incoming list before accepting.
 */
using System;
using Cysharp.Threading.Tasks;
using Selvoro.Model.Friend;
using UnityEngine;
using Debug = SelvoroLog;

/// <summary>
/// Manual smoke-test harness for FriendApi + UserReportsApi against a running backend.
///
/// Setup (Inspector):
///   selvoroManager    — the scene's SelvoroManager (auto-resolved from .Instance if empty).
///   targetUserId   — the other user's id (used by send/relationship/
///                    unfriend/favorite/mute/block/unblock/report). Stays put across requests.
///   requestId      — the pending request id for accept/reject/cancel.
///   searchQuery / friendsUsernameFilter — optional filters.
///   reportReasonCode / reportDescription — for the report test.
///
/// Right-click component → ContextMenu → each test fires the call and Debug.Logs the result/error.
/// </summary>
public class FriendApiTester : MonoBehaviour
{
    [SerializeField] private SelvoroManager selvoroManager;

    [Header("Test inputs")]
    /// <summary>Slot-based user id of the other player you're testing against (NOT device id).</summary>
    [SerializeField] private int targetUserId = -1;

    /// <summary>Pending request id used by accept/reject/cancel.</summary>
    [SerializeField] private long requestId = 0;

    /// <summary>
    /// Sent to SearchUsersAsync exactly as typed, with no trimming or empty check here.
    /// </summary>
    [SerializeField] private string searchQuery = "ali";
    /// <summary>
    /// A blank or whitespace-only value is turned into null by TestGetFriends rather than sent as
    /// an empty string.
    /// </summary>
    [SerializeField] private string friendsUsernameFilter = "";
    /// <summary>
    /// Stored as a byte, so only 0 to 255 fit. The codes printed by the report reasons test show
    /// which values the backend lists.
    /// </summary>
    [SerializeField] private byte reportReasonCode = 1;
    [SerializeField] private string reportDescription = "test report";

    /// <summary>
    /// Assigned once in Awake. They stay null when no manager can be found, and every test then
    /// throws inside its own try and logs the exception instead of calling out.
    /// </summary>
    private FriendApi _friendApi;
    private UserReportsApi _reportsApi;

    private void Awake()
    {
        if (selvoroManager == null) selvoroManager = SelvoroManager.Instance;
        // Reuses the manager's existing friendApi when it has one and creates a new one otherwise.
        // The reports client is always created fresh here.
        _friendApi = selvoroManager != null ? selvoroManager.friendApi ?? new FriendApi(selvoroManager) : null;
        _reportsApi = selvoroManager != null ? new UserReportsApi(selvoroManager) : null;
    }

    // ===================================================================
    // FRIEND READ endpoints
    // ===================================================================

    [ContextMenu("Test GET Summary")]
    public async void TestGetSummary()
    {
        // These methods are async void, so there is no task for any caller to await. This
        // try/catch is the only place an exception thrown by the call or by the logging is caught
        // and reported.
        try
        {
            var r = await _friendApi.GetSummaryAsync();
            // Returns right after logging the failure, so r.Value is only read for successful
            // results.
            if (!r.IsSuccess) { LogFail("SUMMARY", r); return; }
            var s = r.Value;
            Debug.Log($"[Friend] SUMMARY ok: friends={s.friendCount}, incoming={s.incomingRequestCount}, favorites={s.favoriteCount}");
        }
        catch (Exception ex) { Debug.Error($"TestGetSummary failed: {ex}"); }
    }

    [ContextMenu("Test GET Friends")]
    public async void TestGetFriends()
    {
        try
        {
            // Only the username filter comes from the Inspector. The other three arguments are
            // fixed in this call.
            var r = await _friendApi.GetFriendsAsync(null, 30, false, string.IsNullOrWhiteSpace(friendsUsernameFilter) ? null : friendsUsernameFilter);
            // The type arguments are written out because C# cannot infer TItem from a lambda whose
            // parameter type is not declared. A type constraint is not used for inference either.
            LogPaged<FriendDto, FriendListPage>("FRIENDS", r, item => $"{item.user?.userId}:{item.user?.username} fav={item.isFavorite} mute={item.isMuted} id={item.id}");
        }
        catch (Exception ex) { Debug.Error($"TestGetFriends failed: {ex}"); }
    }

    [ContextMenu("Test GET Incoming")]
    public async void TestGetIncoming()
    {
        try
        {
            var r = await _friendApi.GetIncomingRequestsAsync();
            LogPaged<FriendRequestDto, FriendRequestListPage>("INCOMING", r, item => $"req={item.requestId} user={item.user?.userId}:{item.user?.username}");
        }
        catch (Exception ex) { Debug.Error($"TestGetIncoming failed: {ex}"); }
    }

    [ContextMenu("Test GET Outgoing")]
    public async void TestGetOutgoing()
    {
        try
        {
            var r = await _friendApi.GetOutgoingRequestsAsync();
            LogPaged<FriendRequestDto, FriendRequestListPage>("OUTGOING", r, item => $"req={item.requestId} user={item.user?.userId}:{item.user?.username}");
        }
        catch (Exception ex) { Debug.Error($"TestGetOutgoing failed: {ex}"); }
    }

    [ContextMenu("Test GET Blocked")]
    public async void TestGetBlocked()
    {
        try
        {
            var r = await _friendApi.GetBlockedAsync();
            LogPaged<BlockedUserDto, BlockedUserListPage>("BLOCKED", r, item => $"id={item.id} user={item.user?.userId}:{item.user?.username}");
        }
        catch (Exception ex) { Debug.Error($"TestGetBlocked failed: {ex}"); }
    }

    [ContextMenu("Test GET Search")]
    public async void TestSearch()
    {
        try
        {
            var r = await _friendApi.SearchUsersAsync(searchQuery);
            LogPaged<UserSearchResultDto, UserSearchListPage>("SEARCH", r, item => $"{item.user?.userId}:{item.user?.username} rel={item.relationship} pending={item.pendingRequestId}");
        }
        catch (Exception ex) { Debug.Error($"TestSearch failed: {ex}"); }
    }

    [ContextMenu("Test GET Relationship")]
    public async void TestRelationship()
    {
        try
        {
            // targetUserId is passed unchanged, including its default of -1. Nothing in this class
            // checks it before the call.
            var r = await _friendApi.GetRelationshipAsync(targetUserId);
            if (!r.IsSuccess) { LogFail("RELATIONSHIP", r); return; }
            var rels = r.Value;
            Debug.Log($"[Friend] RELATIONSHIP ok: user={rels.user?.userId}:{rels.user?.username} "
                      + $"status={rels.status} fav={rels.isFavorite} mute={rels.isMuted} pending={rels.pendingRequestId}");
        }
        catch (Exception ex) { Debug.Error($"TestRelationship failed: {ex}"); }
    }

    // ===================================================================
    // FRIEND MUTATIONS
    // ===================================================================

    [ContextMenu("Test POST Send Request")]
    public async void TestSendRequest()
    {
        try
        {
            var r = await _friendApi.SendRequestAsync(targetUserId);
            if (!r.IsSuccess) { LogFail("SEND", r); return; }
            var rqst = r.Value;
            // friend and its user are read with ?. so a response without them logs an empty value
            // instead of throwing.
            Debug.Log($"[Friend] SEND ok: autoAccepted={rqst.autoAccepted}, requestId={rqst.requestId}, "
                      + $"friendUser={rqst.friend?.user?.userId}");
        }
        catch (Exception ex) { Debug.Error($"TestSendRequest failed: {ex}"); }
    }

    [ContextMenu("Test PUT Accept Request")]
    public async void TestAcceptRequest()
    {
        try
        {
            var r = await _friendApi.AcceptRequestAsync(requestId);
            if (!r.IsSuccess) { LogFail("ACCEPT", r); return; }
            // The accepted payload is not read. Only success or failure is reported.
            Debug.Log($"[Friend] ACCEPT ok: friendUser=<redacted>");
        }
        catch (Exception ex) { Debug.Error($"TestAcceptRequest failed: {ex}"); }
    }

    [ContextMenu("Test PUT Reject Request")]
    public async void TestRejectRequest()
    {
        try
        {
            var r = await _friendApi.RejectRequestAsync(requestId);
            if (!r.IsSuccess) { LogFail("REJECT", r); return; }
            Debug.Log($"[Friend] REJECT ok: suggestBlock={r.Value?.suggestBlock}");
        }
        catch (Exception ex) { Debug.Error($"TestRejectRequest failed: {ex}"); }
    }

    [ContextMenu("Test DELETE Cancel Request")]
    public async void TestCancelRequest()
    {
        try
        {
            var r = await _friendApi.CancelRequestAsync(requestId);
            // The call's result goes straight to LogEmpty, which accepts only ApiResult<object>.
            // Only the HTTP status is printed on success.
            LogEmpty("CANCEL", r);
        }
        catch (Exception ex) { Debug.Error($"TestCancelRequest failed: {ex}"); }
    }

    [ContextMenu("Test DELETE Unfriend")]
    public async void TestUnfriend()
    {
        try
        {
            var r = await _friendApi.UnfriendAsync(targetUserId);
            LogEmpty("UNFRIEND", r);
        }
        catch (Exception ex) { Debug.Error($"TestUnfriend failed: {ex}"); }
    }

    [ContextMenu("Test PUT Favorite true")]
    public async void TestFavoriteTrue()
    {
        try
        {
            var r = await _friendApi.SetFavoriteAsync(targetUserId, true);
            // Only the true value is exercised. The same SetFavoriteAsync call with false is not
            // reachable from the menu.
            LogEmpty("FAVORITE=true", r);
        }
        catch (Exception ex) { Debug.Error($"TestFavoriteTrue failed: {ex}"); }
    }

    [ContextMenu("Test PUT Mute true")]
    public async void TestMuteTrue()
    {
        try
        {
            var r = await _friendApi.SetMuteAsync(targetUserId, true);
            LogEmpty("MUTE=true", r);
        }
        catch (Exception ex) { Debug.Error($"TestMuteTrue failed: {ex}"); }
    }

    [ContextMenu("Test POST Block")]
    public async void TestBlock()
    {
        try
        {
            var r = await _friendApi.BlockAsync(targetUserId);
            LogEmpty("BLOCK", r);
        }
        catch (Exception ex) { Debug.Error($"TestBlock failed: {ex}"); }
    }

    [ContextMenu("Test DELETE Unblock")]
    public async void TestUnblock()
    {
        try
        {
            var r = await _friendApi.UnblockAsync(targetUserId);
            LogEmpty("UNBLOCK", r);
        }
        catch (Exception ex) { Debug.Error($"TestUnblock failed: {ex}"); }
    }

    // ===================================================================
    // REPORTS
    // ===================================================================

    [ContextMenu("Test GET Report Reasons")]
    public async void TestReportReasons()
    {
        try
        {
            var r = await _reportsApi.GetReasonsAsync();
            if (!r.IsSuccess) { LogFail("REASONS", r); return; }
            // The text is built up in one string so that all reasons appear on a single log line.
            // A null list still logs the header alone.
            var log = "[Friend] REASONS ok:";
            if (r.Value != null)
            {
                foreach (var reason in r.Value)
                    log += $" [{reason.code}:{reason.label}]";
            }
            Debug.Log(log);
        }
        catch (Exception ex) { Debug.Error($"TestReportReasons failed: {ex}"); }
    }

    [ContextMenu("Test POST Submit Report (Profile)")]
    public async void TestSubmitReport()
    {
        try
        {
            // Uses the same targetUserId as the friend tests, with the reason code and description
            // from the Inspector and a fixed Profile source type.
            var r = await _reportsApi.SubmitReportAsync(targetUserId, reportReasonCode, ReportSourceType.Profile, null, reportDescription);
            if (!r.IsSuccess) { LogFail("REPORT", r); return; }
            Debug.Log($"[Friend] REPORT ok: success={r.Value?.success}, wasDuplicate={r.Value?.wasDuplicate}");
        }
        catch (Exception ex) { Debug.Error($"TestSubmitReport failed: {ex}"); }
    }

    // ===================================================================
    // Helpers
    // ===================================================================

    private static void LogPaged<TItem, TPage>(string label, ApiResult<TPage> result, Func<TItem, string> formatItem)
        where TPage : FriendPagedResult<TItem>
    {
        // The TPage constraint lets this one helper read items, hasMore and pageSize from every
        // friend list page type.
        if (!result.IsSuccess) { LogFail(label, result); return; }
        var page = result.Value;
        // The count falls back to 0 when the page or its items are null. hasMore and pageSize
        // print as empty text in that case.
        Debug.Log($"[Friend] {label} ok: count={page?.items?.Count ?? 0}, hasMore={page?.hasMore}, pageSize={page?.pageSize}");
        if (page?.items == null) return;
        // At most ten items are printed. For example, a page of 30 logs count=30 but only lines
        // [0] through [9].
        for (int i = 0; i < page.items.Count && i < 10; i++)
            Debug.Log($"  [{i}] {formatItem(page.items[i])}");
    }

    /// <summary>
    /// Used for calls whose success carries no body worth showing, so only the HTTP status is
    /// printed.
    /// </summary>
    private static void LogEmpty(string label, ApiResult<object> result)
    {
        if (!result.IsSuccess) { LogFail(label, result); return; }
        Debug.Log($"[Friend] {label} ok: http={result.HttpStatus}");
    }

    private static void LogFail<T>(string label, ApiResult<T> result)
    {
        // The error id and title are extracted from the failed result by FriendErrorParser and
        // logged alongside the raw kind, status and error text.
        var errorId = FriendErrorParser.GetErrorId(result);
        var errorTitle = FriendErrorParser.GetErrorTitle(result);
        // Failures are logged as warnings, while thrown exceptions in the test methods are logged
        // as errors, so the two kinds stand apart in the console.
        Debug.Warning($"[Friend] {label} failed: kind={result.ErrorKind}, http={result.HttpStatus}, "
                      + $"errorId={errorId}, title={errorTitle}, error={result.Error}");
    }
}
