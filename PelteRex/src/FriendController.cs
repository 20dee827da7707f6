/*
 * Keeps client-side copies of the user's friends, incoming and outgoing requests, blocked users,
 * search results, summary and report reasons, and fills them through a friends API and a user
 * reports API obtained from the scene's manager. Each list loader clears or extends its list and
 * fetches a 30-row page under a per-kind cancellation source that cancels the previous call of
 * that kind. It then records the next cursor and has-more flag and raises its event with the live
 * list. Mutating actions share one in-flight flag and one cancellation source, so only one runs at
 * a time; most patch the local lists and then reload the summary. A busy counter drives IsBusy and
 * the optional loading panel, and non-cancellation failures are reported through OnError with a
 * numeric code.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Selvoro.Model.Friend;

/// <summary>
/// Coordinates friends screens and friend-related actions.
/// Controller API: app calls methods and uses Friends/Incoming/Outgoing/Blocked/SearchResults.
/// UI refresh: app subscribes to On* events.
/// Failures use OnError(code, message).
/// </summary>
public class FriendController : MonoBehaviour {
    /// <summary>
    /// Optional; Awake falls back to SelvoroManager.Instance when this is left unassigned.
    /// </summary>
    [Header("Dependencies")]
    [SerializeField] private SelvoroManager selvoroManager;

    /// <summary>
    /// When assigned, shown while the busy counter is above zero and hidden once it returns to
    /// zero.
    /// </summary>
    [Header("Optional UI hooks")]
    [SerializeField] private GameObject loadingPanel;

    /// <summary>
    /// Null when no manager was found; every loader and action then returns early without raising
    /// OnError.
    /// </summary>
    private FriendApi _friendApi;
    /// <summary>
    /// Null under the same condition; report members then return early.
    /// </summary>
    private UserReportsApi _reportsApi;
    /// <summary>
    /// Set by BeginAction, SetFavoriteAsync and SetMuteAsync; while it is true, any other action
    /// call returns at once rather than queueing, so a repeated tap is dropped.
    /// </summary>
    private bool _actionInFlight;
    /// <summary>
    /// Counts overlapping loads and actions so IsBusy stays true until the last one ends. Example:
    /// a summary load and a friends load overlap, giving 2; the first finishes, giving 1, still
    /// busy.
    /// </summary>
    private int _busyCount;

    /// <summary>
    /// One source per request kind, so a new call cancels only the earlier call of the same kind
    /// while different kinds run in parallel.
    /// </summary>
    private CancellationTokenSource _summaryCts;
    private CancellationTokenSource _friendsCts;
    private CancellationTokenSource _incomingCts;
    private CancellationTokenSource _outgoingCts;
    private CancellationTokenSource _blockedCts;
    private CancellationTokenSource _searchCts;
    private CancellationTokenSource _relationshipCts;
    /// <summary>
    /// Shared by every mutating action including report submission, and restarted at the start of
    /// each.
    /// </summary>
    private CancellationTokenSource _actionCts;
    private CancellationTokenSource _reportReasonsCts;

    /// <summary>
    /// Events hand out these same instances, so a handler holding the reference sees later appends
    /// and removals.
    /// </summary>
    public List<FriendDto> Friends { get; } = new List<FriendDto>();
    public List<FriendRequestDto> Incoming { get; } = new List<FriendRequestDto>();
    public List<FriendRequestDto> Outgoing { get; } = new List<FriendRequestDto>();
    public List<BlockedUserDto> Blocked { get; } = new List<BlockedUserDto>();
    public List<UserSearchResultDto> SearchResults { get; } = new List<UserSearchResultDto>();
    public FriendSummaryDto Summary { get; private set; }
    public RelationshipDto CurrentRelationship { get; private set; }
    /// <summary>
    /// Null until LoadReportReasonsAsync succeeds; after that never null.
    /// </summary>
    public List<ReportReasonDto> ReportReasons { get; private set; }

    /// <summary>
    /// Set to true on reset and replaced by the server's hasMore after each page; a false value
    /// makes the LoadMore calls return without a request.
    /// </summary>
    public bool FriendsHasMore { get; private set; }
    public bool IncomingHasMore { get; private set; }
    public bool OutgoingHasMore { get; private set; }
    public bool BlockedHasMore { get; private set; }
    public bool SearchHasMore { get; private set; }
    public bool IsBusy { get; private set; }

    /// <summary>
    /// Sent on the next non-reset load: a friendship id for friends, the last request id for
    /// incoming and outgoing, the last row id for blocked, and the last user id for search.
    /// </summary>
    private long? _friendsCursor;
    private long? _incomingCursor;
    private long? _outgoingCursor;
    private long? _blockedCursor;
    private long? _searchCursor;
    /// <summary>
    /// The query the search cursor belongs to; paging with a different query is refused.
    /// </summary>
    private string _lastSearchQuery;
    /// <summary>
    /// Captured only on a reset load, so later pages keep the filter of the first page.
    /// </summary>
    private string _friendsUsernameFilter;

    public event Action<FriendSummaryDto> OnSummaryLoaded;
    public event Action<List<FriendDto>> OnFriendsLoaded;
    public event Action<List<FriendRequestDto>> OnIncomingLoaded;
    public event Action<List<FriendRequestDto>> OnOutgoingLoaded;
    public event Action<List<BlockedUserDto>> OnBlockedLoaded;
    public event Action<List<UserSearchResultDto>> OnSearchLoaded;
    public event Action<RelationshipDto> OnRelationshipLoaded;

    public event Action<SendFriendRequestResult> OnRequestSent;
    public event Action<RespondFriendRequestResult> OnRequestResponded;
    public event Action OnRequestCancelled;
    public event Action OnUnfriended;
    public event Action OnBlockedUser;
    public event Action OnUnblocked;
    public event Action<SubmitUserReportResult> OnReportSubmitted;
    public event Action<List<ReportReasonDto>> OnReportReasonsLoaded;
    /// <summary>Suggest blocking after blocked rejection (userId).</summary>
    public event Action<int> OnSuggestBlock;

    /// <summary>
    /// Code 0 for authentication and unparsed failures, the server error id when one is parsed, and
    /// 1604 for an over-long report description.
    /// </summary>
    public event Action<int, string> OnError;

    /// <summary>Call after relationship changes that invalidate open lists.</summary>
    public void NotifyRelationshipChanged()
    {
        // Only raises the event; no list or cursor in this class is touched.
        SelvoroLog.Log("NotifyRelationshipChanged");
        OnRelationshipChanged?.Invoke();
    }

    public event Action OnRelationshipChanged;

    private void Awake()
    {
        if (selvoroManager == null)
            selvoroManager = SelvoroManager.Instance;
        // Reuses the manager's own friends API instance when it has one, otherwise builds a new
        // one bound to the manager.
        _friendApi = selvoroManager != null ? (selvoroManager.friendApi ?? new FriendApi(selvoroManager)) : null;
        _reportsApi = selvoroManager != null ? new UserReportsApi(selvoroManager) : null;
    }

    /// <summary>
    /// Runs on every enable, so re-enabling the component refetches the summary.
    /// </summary>
    private async void OnEnable()
    {
        await OpenHubAsync();
    }

    private void OnDisable()
    {
        // Cancels first, then resets the flags; finally blocks of cancelled calls may still run
        // later, and EndBusy's clamp at zero keeps them from driving the counter negative.
        CancelPending();
        _actionInFlight = false;
        _busyCount = 0;
        IsBusy = false;
        SetLoading(false);
    }

    private void OnDestroy()
    {
        CancelPending();
    }

    /// <summary>
    /// The hub's opening load is currently just the summary.
    /// </summary>
    public async Task OpenHubAsync()
    {
        await LoadSummaryAsync();
    }

    public async Task LoadSummaryAsync()
    {
        if (_friendApi == null) return;

        // Cancels a summary fetch that is still waiting, so only the latest response is applied.
        var ct = Restart(ref _summaryCts);
        BeginBusy();
        try
        {
            var result = await _friendApi.GetSummaryAsync(ct);
            // If the component was disabled while awaiting, the result is dropped and no event
            // fires; the finally block still balances the busy counter.
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }
            Summary = result.Value;
            OnSummaryLoaded?.Invoke(Summary);
        }
        catch (OperationCanceledException) { }
        finally { EndBusy(); }
    }

    public async Task LoadFriendsAsync(bool reset = true, string usernameFilter = null)
    {
        if (_friendApi == null)
            return;

        // A reset clears the list, assumes more pages exist and adopts the new filter before the
        // first page is requested.
        if (reset)
        {
            Friends.Clear();
            _friendsCursor = null;
            FriendsHasMore = true;
            _friendsUsernameFilter = usernameFilter;
        }
        else if (!FriendsHasMore)
        {
            return;
        }
        else if (!_friendsCursor.HasValue)
        {
            // HasMore was true but the last page left no cursor, for example because its final row
            // was null; paging stops here instead of requesting page one again.
            FriendsHasMore = false;
            return;
        }

        var ct = Restart(ref _friendsCts);
        BeginBusy();
        try
        {
            // A null cursor requests the first page; 30 is the page size and the false flag is
            // passed through unchanged.
            var result = await _friendApi.GetFriendsAsync(
                reset ? (long?)null : _friendsCursor,
                30,
                false,
                _friendsUsernameFilter,
                ct);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            // ApplyFriendsPage computes the next cursor from the rows it appends.
            ApplyFriendsPage(result.Value, append: !reset);
            OnFriendsLoaded?.Invoke(Friends);
        }
        catch (OperationCanceledException) { }
        finally { EndBusy(); }
    }

    /// <summary>Loads the next cursor page without clearing existing rows.</summary>
    public Task LoadMoreFriendsAsync()
    {
        // The null filter is ignored because reset is false; the filter stored by the last reset
        // still applies.
        return LoadFriendsAsync(reset: false, usernameFilter: null);
    }

    public async Task LoadIncomingAsync(bool reset = true)
    {
        if (_friendApi == null) return;

        if (reset)
        {
            Incoming.Clear();
            _incomingCursor = null;
            IncomingHasMore = true;
        }
        else if (!IncomingHasMore) return;

        var ct = Restart(ref _incomingCts);
        BeginBusy();
        try
        {
            // Same paging flow as friends, but there is no missing-cursor check, so a non-reset
            // call with no stored cursor sends null.
            var result = await _friendApi.GetIncomingRequestsAsync(reset ? (long?)null : _incomingCursor, 30, ct);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            SelvoroLog.Log("ApplyIncomingPage");
            ApplyIncomingPage(result.Value, append: !reset);
            OnIncomingLoaded?.Invoke(Incoming);
        }
        catch (OperationCanceledException) { }
        finally { EndBusy(); }
    }

    public Task LoadMoreIncomingAsync() => LoadIncomingAsync(reset: false);

    public async Task LoadOutgoingAsync(bool reset = true)
    {
        if (_friendApi == null) return;

        if (reset)
        {
            Outgoing.Clear();
            _outgoingCursor = null;
            OutgoingHasMore = true;
        }
        else if (!OutgoingHasMore) return;

        var ct = Restart(ref _outgoingCts);
        BeginBusy();
        try
        {
            // Mirrors the incoming loader against the outgoing list, cursor and flag.
            var result = await _friendApi.GetOutgoingRequestsAsync(reset ? (long?)null : _outgoingCursor, 30, ct);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            ApplyOutgoingPage(result.Value, append: !reset);
            OnOutgoingLoaded?.Invoke(Outgoing);
        }
        catch (OperationCanceledException) { }
        finally { EndBusy(); }
    }

    public Task LoadMoreOutgoingAsync() => LoadOutgoingAsync(reset: false);

    public async Task LoadBlockedAsync(bool reset = true)
    {
        if (_friendApi == null) return;

        if (reset)
        {
            Blocked.Clear();
            _blockedCursor = null;
            BlockedHasMore = true;
        }
        else if (!BlockedHasMore) return;

        var ct = Restart(ref _blockedCts);
        BeginBusy();
        try
        {
            // Mirrors the incoming loader; the cursor here is the last blocked row's id.
            var result = await _friendApi.GetBlockedAsync(reset ? (long?)null : _blockedCursor, 30, ct);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            ApplyBlockedPage(result.Value, append: !reset);
            OnBlockedLoaded?.Invoke(Blocked);
        }
        catch (OperationCanceledException) { }
        finally { EndBusy(); }
    }

    public Task LoadMoreBlockedAsync() => LoadBlockedAsync(reset: false);

    public async Task SearchAsync(string query, bool reset = true)
    {
        if (_friendApi == null) return;

        // Null becomes empty, and trimming happens before the length check, so " ab " counts as 2
        // characters.
        query = query?.Trim() ?? string.Empty;
        // Queries under 3 characters never reach the server: any pending search is cancelled,
        // results are cleared and OnSearchLoaded fires with the empty list so the UI can clear
        // itself.
        if (query.Length < 3)
        {
            CancelAndClear(ref _searchCts);
            SearchResults.Clear();
            SearchHasMore = false;
            _searchCursor = null;
            _lastSearchQuery = query;
            OnSearchLoaded?.Invoke(SearchResults);
            return;
        }

        // A reset starts fresh with this query; a non-reset call continues only while more pages
        // exist and the query equals the stored one, so pages from two queries never mix.
        if (reset)
        {
            SearchResults.Clear();
            _searchCursor = null;
            SearchHasMore = true;
            _lastSearchQuery = query;
        }
        else if (!SearchHasMore || _lastSearchQuery != query)
            return;

        var ct = Restart(ref _searchCts);
        BeginBusy();

        try
        {
            var result = await _friendApi.SearchUsersAsync(
                _lastSearchQuery, reset ? (long?)null : _searchCursor, 30, ct);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            ApplySearchPage(result.Value, append: !reset);
            OnSearchLoaded?.Invoke(SearchResults);
        }
        catch (OperationCanceledException) { }
        finally { EndBusy(); }
    }

    /// <summary>
    /// Passes the stored query; if that was null or shorter than 3 characters, the short-query
    /// branch clears the results instead.
    /// </summary>
    public Task LoadMoreSearchAsync() => SearchAsync(_lastSearchQuery, reset: false);

    public async Task LoadRelationshipAsync(int userId)
    {
        if (_friendApi == null) return;

        // Only the latest relationship request is applied, so quickly switching between profiles
        // shows the last user asked for.
        var ct = Restart(ref _relationshipCts);
        BeginBusy();
        try
        {
            var result = await _friendApi.GetRelationshipAsync(userId, ct);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }
            CurrentRelationship = result.Value;
            OnRelationshipLoaded?.Invoke(CurrentRelationship);
        }
        catch (OperationCanceledException) { }
        finally { EndBusy(); }
    }

    public async Task SendRequestAsync(int targetUserId)
    {
        // False when there is no API or another action is running; the call then ends silently.
        if (!BeginAction()) return;
        try
        {
            // _actionCts is the source that BeginAction just restarted.
            var result = await _friendApi.SendRequestAsync(targetUserId, _actionCts.Token);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess) { HandleFailure(result); return; }

            OnRequestSent?.Invoke(result.Value);
            // Only when the response is marked auto-accepted and carries a friend row is that row
            // added locally.
            if (result.Value != null && result.Value.autoAccepted && result.Value.friend != null)
                UpsertFriend(result.Value.friend);
            // The summary reload is awaited inside the action, so the in-flight flag stays set
            // until counts refresh; its own busy pairing briefly raises the counter to 2.
            await LoadSummaryAsync();
        }
        catch (OperationCanceledException) { }
        finally { EndAction(); }
    }

    public async Task AcceptRequestAsync(long requestId)
    {
        if (!BeginAction()) return;
        try
        {
            var result = await _friendApi.AcceptRequestAsync(requestId, _actionCts.Token);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess) { HandleFailure(result); return; }

            OnRequestResponded?.Invoke(result.Value);
            // Removes the row by request id from the local incoming list only.
            RemoveIncoming(requestId);
            if (result.Value?.friend != null) UpsertFriend(result.Value.friend);
            await LoadSummaryAsync();
        }
        catch (OperationCanceledException) { }
        finally { EndAction(); }
    }

    public Task RejectRequestAsync(long requestId)
    {
        // Looks up the requester before the row is removed; 0 when the request is not in the
        // loaded Incoming list, which suppresses OnSuggestBlock.
        var userId = FindIncomingUserId(requestId) ?? 0;
        return RejectRequestAsync(requestId, userId);
    }

    public async Task RejectRequestAsync(long requestId, int otherUserId)
    {
        if (!BeginAction()) return;
        try
        {
            var result = await _friendApi.RejectRequestAsync(requestId, _actionCts.Token);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess) { HandleFailure(result); return; }

            OnRequestResponded?.Invoke(result.Value);
            RemoveIncoming(requestId);
            // suggestBlock must be exactly true; null or false raises nothing, and so does an
            // unknown user id of 0.
            if (result.Value != null && result.Value.suggestBlock == true && otherUserId != 0)
                OnSuggestBlock?.Invoke(otherUserId);
            await LoadSummaryAsync();
        }
        catch (OperationCanceledException) { }
        finally { EndAction(); }
    }

    public async Task CancelRequestAsync(long requestId)
    {
        if (!BeginAction()) return;
        try
        {
            var result = await _friendApi.CancelRequestAsync(requestId, _actionCts.Token);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess) { HandleFailure(result); return; }

            // Removes the row by request id from the local outgoing list only.
            RemoveOutgoing(requestId);
            OnRequestCancelled?.Invoke();
            await LoadSummaryAsync();
        }
        catch (OperationCanceledException) { }
        finally { EndAction(); }
    }

    public async Task UnfriendAsync(int friendUserId)
    {
        if (!BeginAction()) return;
        try
        {
            var result = await _friendApi.UnfriendAsync(friendUserId, _actionCts.Token);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess) { HandleFailure(result); return; }

            // Removes the friend row by user id; request and blocked lists are left as they are.
            RemoveFriend(friendUserId);
            OnUnfriended?.Invoke();
            await LoadSummaryAsync();
        }
        catch (OperationCanceledException) { }
        finally { EndAction(); }
    }

    public async Task SetFavoriteAsync(int friendUserId, bool value)
    {
        // Optimistic update: this checks the flag directly instead of calling BeginAction, so it
        // neither restarts the action source there nor touches the busy counter.
        if (_friendApi == null || _actionInFlight) return;

        var row = FindFriend(friendUserId);
        // Previous value is false when the friend is not in the loaded list; with no row, nothing
        // is flipped or reverted.
        var previous = row != null && row.isFavorite;
        // The local row changes before the request, so the UI can show the new state immediately.
        if (row != null) row.isFavorite = value;

        _actionInFlight = true;
        var ct = Restart(ref _actionCts);
        try
        {
            var result = await _friendApi.SetFavoriteAsync(friendUserId, value, ct);
            if (!result.IsSuccess)
            {
                // A failed request restores the earlier value before the error is reported.
                if (row != null) row.isFavorite = previous;
                HandleFailure(result);
                return;
            }
            // After the summary reload, OnFriendsLoaded lets listeners redraw the toggled row; the
            // row keeps its position in Friends.
            await LoadSummaryAsync();
            OnFriendsLoaded?.Invoke(Friends);
        }
        catch (OperationCanceledException)
        {
            // A cancelled request also restores the earlier value.
            if (row != null) row.isFavorite = previous;
        }
        finally { _actionInFlight = false; }
    }

    public async Task SetMuteAsync(int friendUserId, bool value)
    {
        if (_friendApi == null || _actionInFlight) return;

        var row = FindFriend(friendUserId);
        var previous = row != null && row.isMuted;
        if (row != null) row.isMuted = value;

        _actionInFlight = true;
        var ct = Restart(ref _actionCts);
        try
        {
            // Same optimistic pattern as favorites, but success does not reload the summary.
            var result = await _friendApi.SetMuteAsync(friendUserId, value, ct);
            if (!result.IsSuccess)
            {
                if (row != null) row.isMuted = previous;
                HandleFailure(result);
                return;
            }
            OnFriendsLoaded?.Invoke(Friends);
        }
        catch (OperationCanceledException)
        {
            if (row != null) row.isMuted = previous;
        }
        finally { _actionInFlight = false; }
    }

    public async Task BlockAsync(int targetUserId)
    {
        if (!BeginAction()) return;
        try
        {
            var result = await _friendApi.BlockAsync(targetUserId, _actionCts.Token);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess) { HandleFailure(result); return; }

            // The blocked user is removed locally from friends and from both request lists; the
            // Blocked list gains no row until it is reloaded.
            RemoveFriend(targetUserId);
            RemoveIncomingByUser(targetUserId);
            RemoveOutgoingByUser(targetUserId);
            OnBlockedUser?.Invoke();
            await LoadSummaryAsync();
        }
        catch (OperationCanceledException) { }
        finally { EndAction(); }
    }

    public async Task UnblockAsync(int targetUserId)
    {
        if (!BeginAction()) return;
        try
        {
            var result = await _friendApi.UnblockAsync(targetUserId, _actionCts.Token);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess) { HandleFailure(result); return; }

            // Removes the row locally by user id; no summary reload follows.
            RemoveBlocked(targetUserId);
            OnUnblocked?.Invoke();
        }
        catch (OperationCanceledException) { }
        finally { EndAction(); }
    }

    public async Task LoadReportReasonsAsync()
    {
        if (_reportsApi == null) return;

        var ct = Restart(ref _reportReasonsCts);
        BeginBusy();
        try
        {
            var result = await _reportsApi.GetReasonsAsync(ct);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            // A successful null value becomes an empty list, so listeners always get a list.
            ReportReasons = result.Value ?? new List<ReportReasonDto>();
            OnReportReasonsLoaded?.Invoke(ReportReasons);
        }
        catch (OperationCanceledException) { }
        finally { EndBusy(); }
    }

    public async Task SubmitReportAsync(
        int reportedUserId,
        byte reasonCode,
        ReportSourceType sourceType,
        string sourceId = null,
        string description = null)
    {
        // The in-flight check runs before validation, so a rejected description is not reported
        // while another action is running.
        if (_reportsApi == null || _actionInFlight) return;
        // Checked before BeginAction, so a rejected report never takes the action slot. Example:
        // 501 characters raises 1604 and sends nothing.
        if (!string.IsNullOrEmpty(description) && description.Length > 500)
        {
            OnError?.Invoke(1604,
                $"Description max {500} characters");
            return;
        }
        if (!BeginAction()) return;

        try
        {
            var result = await _reportsApi.SubmitReportAsync(
                reportedUserId, reasonCode, sourceType, sourceId, description, _actionCts.Token);
            if (!isActiveAndEnabled) return;
            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            OnReportSubmitted?.Invoke(result.Value);
        }
        catch (OperationCanceledException) { }
        finally { EndAction(); }
    }

    private void ApplyFriendsPage(FriendListPage page, bool append)
    {
        // A null page or null item list ends paging but keeps the list and cursor as they were.
        if (page?.items == null)
        {
            FriendsHasMore = false;
            return;
        }

        if (!append)
            Friends.Clear();
        Friends.AddRange(page.items);
        FriendsHasMore = page.hasMore;
        // The friends cursor comes from the last non-favorite row, not simply the last row.
        _friendsCursor = FindLastNonFavoriteFriendshipId(page.items);
    }

    /// <summary>Last row with isFavorite false — cursor boundary for next page.</summary>
    private static long? FindLastNonFavoriteFriendshipId(List<FriendDto> items)
    {
        if (items == null || items.Count == 0)
            return null;

        // Scans from the end. Example: ids 10 and 11 as favorites followed by 5 and 7 as
        // non-favorites returns 7.
        for (var i = items.Count - 1; i >= 0; i--)
        {
            var row = items[i];
            if (row != null && !row.isFavorite)
                return row.id;
        }
        // Every row was null or a favorite, so this falls back to the last row's id, or null when
        // that row is null.
        return items[items.Count - 1]?.id;
    }

    private void ApplyIncomingPage(FriendRequestListPage page, bool append)
    {
        if (page?.items == null)
        {
            IncomingHasMore = false;
            return;
        }

        if (!append)
            Incoming.Clear();
        Incoming.AddRange(page.items);
        IncomingHasMore = page.hasMore;
        // An empty page leaves the previous cursor unchanged.
        if (page.items.Count > 0)
            _incomingCursor = page.items[page.items.Count - 1].requestId;
    }

    private void ApplyOutgoingPage(FriendRequestListPage page, bool append)
    {
        if (page?.items == null)
        {
            OutgoingHasMore = false;
            return;
        }

        if (!append)
            Outgoing.Clear();
        Outgoing.AddRange(page.items);
        OutgoingHasMore = page.hasMore;
        if (page.items.Count > 0)
            _outgoingCursor = page.items[page.items.Count - 1].requestId;
    }

    private void ApplyBlockedPage(BlockedUserListPage page, bool append)
    {
        if (page?.items == null)
        {
            BlockedHasMore = false;
            return;
        }

        if (!append)
            Blocked.Clear();
        Blocked.AddRange(page.items);
        BlockedHasMore = page.hasMore;
        if (page.items.Count > 0)
            _blockedCursor = page.items[page.items.Count - 1].id;
    }

    private void ApplySearchPage(UserSearchListPage page, bool append)
    {
        if (page?.items == null)
        {
            SearchHasMore = false;
            return;
        }

        if (!append)
            SearchResults.Clear();
        SearchResults.AddRange(page.items);
        SearchHasMore = page.hasMore;
        if (page.items.Count > 0)
            _searchCursor = page.items[page.items.Count - 1].user?.userId;
    }

    private void UpsertFriend(FriendDto friend)
    {
        if (friend?.user == null) return;
        // Removing by user id first means a returned row replaces a stale one instead of
        // duplicating it.
        RemoveFriend(friend.user.userId);
        // Favorites go to the top and other friends to the end; this raises OnFriendsLoaded on its
        // own.
        if (friend.isFavorite)
            Friends.Insert(0, friend);
        else
            Friends.Add(friend);
        OnFriendsLoaded?.Invoke(Friends);
    }

    private FriendDto FindFriend(int userId)
    {
        for (var i = 0; i < Friends.Count; i++)
        {
            var row = Friends[i];
            if (row?.user != null && row.user.userId == userId)
                return row;
        }
        return null;
    }

    private void RemoveFriend(int userId)
    {
        // Rows that are null or lack a user are kept.
        Friends.RemoveAll(f => f?.user != null && f.user.userId == userId);
    }

    private void RemoveIncoming(long requestId)
    {
        Incoming.RemoveAll(r => r != null && r.requestId == requestId);
    }

    private void RemoveOutgoing(long requestId)
    {
        Outgoing.RemoveAll(r => r != null && r.requestId == requestId);
    }

    private void RemoveIncomingByUser(int userId)
    {
        Incoming.RemoveAll(r => r?.user != null && r.user.userId == userId);
    }

    private void RemoveOutgoingByUser(int userId)
    {
        Outgoing.RemoveAll(r => r?.user != null && r.user.userId == userId);
    }

    private void RemoveBlocked(int userId)
    {
        Blocked.RemoveAll(b => b?.user != null && b.user.userId == userId);
    }

    /// <summary>
    /// Returns the first matching row's user id, or null when the request is not loaded or has no
    /// user.
    /// </summary>
    private int? FindIncomingUserId(long requestId)
    {
        for (var i = 0; i < Incoming.Count; i++)
        {
            var row = Incoming[i];
            if (row != null && row.requestId == requestId && row.user != null)
                return row.user.userId;
        }
        return null;
    }

    /// <summary>
    /// The order matters: the flag is checked first, then the shared source is restarted, the flag
    /// set and the busy counter raised; EndAction undoes the last two.
    /// </summary>
    private bool BeginAction()
    {
        if (_friendApi == null || _actionInFlight) return false;
        Restart(ref _actionCts);
        _actionInFlight = true;
        BeginBusy();
        return true;
    }

    private void EndAction()
    {
        _actionInFlight = false;
        EndBusy();
    }

    private void BeginBusy()
    {
        _busyCount++;
        IsBusy = true;
        SetLoading(true);
    }

    private void EndBusy()
    {
        // Clamped so extra EndBusy calls after OnDisable's reset cannot make the count negative.
        if (_busyCount > 0) _busyCount--;
        IsBusy = _busyCount > 0;
        SetLoading(IsBusy);
    }

    /// <summary>
    /// Cancelled results are silent; authentication failures map to code 0, a parsed server error
    /// to its id and title (the raw error when the title is null), and anything else to 0 with the
    /// raw error or "Unknown error".
    /// </summary>
    private void HandleFailure<T>(ApiResult<T> result)
    {
        if (result.ErrorKind == ApiErrorKind.Cancelled)
            return;

        if (result.ErrorKind == ApiErrorKind.Auth)
        {
            OnError?.Invoke(0, "Authentication failed");
            return;
        }

        if (FriendErrorParser.TryParse(result, out Response serverError))
        {
            OnError?.Invoke(serverError.id, serverError.title ?? result.Error);
            return;
        }

        OnError?.Invoke(0, result.Error ?? "Unknown error");
    }

    private void SetLoading(bool visible)
    {
        if (loadingPanel != null)
            loadingPanel.SetActive(visible);
    }

    /// <summary>
    /// Cancels and disposes the previous source of this kind before creating the new one whose
    /// token is returned.
    /// </summary>
    private static CancellationToken Restart(ref CancellationTokenSource cts)
    {
        CancelAndClear(ref cts);
        cts = new CancellationTokenSource();
        return cts.Token;
    }

    /// <summary>
    /// Cancels every request kind, including a running action.
    /// </summary>
    private void CancelPending()
    {
        CancelAndClear(ref _summaryCts);
        CancelAndClear(ref _friendsCts);
        CancelAndClear(ref _incomingCts);
        CancelAndClear(ref _outgoingCts);
        CancelAndClear(ref _blockedCts);
        CancelAndClear(ref _searchCts);
        CancelAndClear(ref _relationshipCts);
        CancelAndClear(ref _actionCts);
        CancelAndClear(ref _reportReasonsCts);
    }

    /// <summary>
    /// Null means no request of this kind was started or it was already cleared.
    /// </summary>
    private static void CancelAndClear(ref CancellationTokenSource cts)
    {
        if (cts == null) return;
        try
        {
            if (!cts.IsCancellationRequested)
                cts.Cancel();
        }
        catch (ObjectDisposedException) { }
        // The source is disposed and the field nulled, so the next Restart always builds a fresh
        // one.
        cts.Dispose();
        cts = null;
    }
}
