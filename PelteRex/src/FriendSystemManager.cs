/*
 * Unity component that fronts the friend system's server calls through a FriendApi built in Awake
 * from a SelvoroManager. Each public method runs the same path: CanCallApi checks setup, one API
 * call is awaited with the shared cancellation token, HandleResult accepts or rejects the result,
 * and the outcome is logged. The friends, incoming, outgoing, blocked and search lists are paged
 * with one nullable cursor per list, set from the last row received and sent back on the next
 * call. Refresh methods clear a list and its cursor before loading, and LoadMore methods append to
 * it. Actions such as accept, block or unfriend only log and leave every cached list unchanged, so
 * a refresh is needed to see their effect.
 */
using UnityEngine;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Selvoro.Model.Friend;

public class FriendSystemManager : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private SelvoroManager selvoroManager;

    [Header("Paging")]
    [SerializeField] private int defaultPageSize = 30;

    private FriendApi _friendApi;
    /// <summary>
    /// One token source shared by every API call, so cancelling it in OnDestroy signals all calls
    /// still in flight at once.
    /// </summary>
    private CancellationTokenSource _cts;

    // Paging cursors
    private long? _friendsBefore;
    /// <summary>
    /// Each cursor holds the id of the last row loaded for its list and is passed as the before
    /// value on the next request; null means the next load asks for the first page.
    /// </summary>
    private long? _incomingBefore;
    private long? _outgoingBefore;
    private long? _blockedBefore;
    private long? _searchBefore;

    // State cache
    private readonly List<FriendDto> _friends = new List<FriendDto>();
    private readonly List<FriendRequestDto> _incomingRequests = new List<FriendRequestDto>();
    private readonly List<FriendRequestDto> _outgoingRequests = new List<FriendRequestDto>();
    private readonly List<BlockedUserDto> _blockedUsers = new List<BlockedUserDto>();
    private readonly List<UserSearchResultDto> _searchResults = new List<UserSearchResultDto>();
    /// <summary>
    /// Stays null until RefreshSummaryAsync succeeds at least once.
    /// </summary>
    private FriendSummaryDto _summary;
    /// <summary>
    /// The query that later pages of a search reuse when SearchUsersAsync is called with
    /// resetPaging false.
    /// </summary>
    private string _activeSearchQuery;

    #region Unity Lifecycle

    private void Awake()
    {
        if (selvoroManager == null)
        {
            // Falls back to any SelvoroManager in the scene when the field is left unassigned in the
            // inspector.
            selvoroManager = FindFirstObjectByType<SelvoroManager>();
        }

        // Returning here leaves _friendApi and _cts null, so CanCallApi refuses every later call
        // instead of throwing.
        if (selvoroManager == null)
        {
            SelvoroLog.Error("[FriendSystem] SelvoroManager پیدا نشد.");
            return;
        }

        _friendApi = new FriendApi(selvoroManager);
        _cts = new CancellationTokenSource();
    }

    private void OnDestroy()
    {
        // Cancel comes before Dispose so pending calls are signalled; nulling the field afterwards
        // makes CanCallApi refuse new calls.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }

    #endregion

    #region Public High-Level Methods

    public async Task OpenHubAsync()
    {
        SelvoroLog.Log("[FriendSystem] باز شدن هاب دوستان.");

        // The steps run one after another, each awaited before the next starts; a failed step only
        // logs and returns, so the later steps still run.
        await RefreshSummaryAsync();
        await RefreshFriendsAsync();
        await RefreshIncomingRequestsAsync();
        await RefreshOutgoingRequestsAsync();
        await RefreshBlockedAsync();
    }

    public async Task RefreshSummaryAsync()
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.GetSummaryAsync(_cts.Token);
        if (!HandleResult(result, "دریافت خلاصه دوستان"))
        {
            return;
        }

        // Value cannot be null here, because HandleResult returns false when it is.
        _summary = result.Value;

        SelvoroLog.Log(
            $"[FriendSystem] Summary | Friends={_summary.friendCount} Incoming={_summary.incomingRequestCount} Favorites={_summary.favoriteCount}");
    }

    public async Task RefreshFriendsAsync(string usernameFilter = null, bool favoritesOnly = false)
    {
        // The list is cleared before the request, so if the load fails the friends list stays
        // empty rather than stale.
        ResetFriendsPaging();
        await LoadMoreFriendsAsync(usernameFilter, favoritesOnly);
    }

    public async Task LoadMoreFriendsAsync(string usernameFilter = null, bool favoritesOnly = false)
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.GetFriendsAsync(
            _friendsBefore,
            defaultPageSize,
            favoritesOnly,
            usernameFilter,
            _cts.Token);

        if (!HandleResult(result, "دریافت لیست دوستان"))
        {
            return;
        }

        // A null cursor means this is the first page, so the list is replaced rather than
        // appended; this also holds when LoadMoreFriendsAsync is called directly before any page
        // has loaded.
        if (_friendsBefore == null)
        {
            _friends.Clear();
        }

        if (result.Value?.items != null)
        {
            _friends.AddRange(result.Value.items);

            foreach (var item in result.Value.items)
            {
                SelvoroLog.Log(
                    $"[FriendSystem] Friend Row | Favorite={item.isFavorite} Muted={item.isMuted}");
            }

            // An empty page leaves the cursor unchanged, so the next LoadMore asks for the same
            // position again; hasMore is only logged here and never stops a request.
            if (result.Value.items.Count > 0)
            {
                var last = result.Value.items[result.Value.items.Count - 1];
                // For a page whose last friend row has id 120, the next LoadMoreFriendsAsync sends
                // 120 as the before cursor.
                _friendsBefore = last.id;
            }
        }

        SelvoroLog.Log(
            $"[FriendSystem] Friends Page | Count={result.Value?.items?.Count ?? 0} HasMore={result.Value?.hasMore}");
    }

    public async Task RefreshIncomingRequestsAsync()
    {
        _incomingBefore = null;
        _incomingRequests.Clear();
        await LoadMoreIncomingRequestsAsync();
    }

    public async Task LoadMoreIncomingRequestsAsync()
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.GetIncomingRequestsAsync(
            _incomingBefore,
            defaultPageSize,
            _cts.Token);

        if (!HandleResult(result, "دریافت درخواست‌های ورودی"))
        {
            return;
        }

        if (result.Value?.items != null)
        {
            _incomingRequests.AddRange(result.Value.items);

            foreach (var item in result.Value.items)
            {
                SelvoroLog.Log("[FriendSystem] Incoming Request |");
            }

            if (result.Value.items.Count > 0)
            {
                var last = result.Value.items[result.Value.items.Count - 1];
                // Request lists page by requestId, not by user id.
                _incomingBefore = last.requestId;
            }
        }

        SelvoroLog.Log(
            $"[FriendSystem] Incoming Page | Count={result.Value?.items?.Count ?? 0} HasMore={result.Value?.hasMore}");
    }

    public async Task RefreshOutgoingRequestsAsync()
    {
        _outgoingBefore = null;
        _outgoingRequests.Clear();
        await LoadMoreOutgoingRequestsAsync();
    }

    public async Task LoadMoreOutgoingRequestsAsync()
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.GetOutgoingRequestsAsync(
            _outgoingBefore,
            defaultPageSize,
            _cts.Token);

        if (!HandleResult(result, "دریافت درخواست‌های خروجی"))
        {
            return;
        }

        if (result.Value?.items != null)
        {
            _outgoingRequests.AddRange(result.Value.items);

            foreach (var item in result.Value.items)
            {
                SelvoroLog.Log("[FriendSystem] Outgoing Request |");
            }

            if (result.Value.items.Count > 0)
            {
                var last = result.Value.items[result.Value.items.Count - 1];
                _outgoingBefore = last.requestId;
            }
        }

        SelvoroLog.Log(
            $"[FriendSystem] Outgoing Page | Count={result.Value?.items?.Count ?? 0} HasMore={result.Value?.hasMore}");
    }

    public async Task RefreshBlockedAsync()
    {
        _blockedBefore = null;
        _blockedUsers.Clear();
        await LoadMoreBlockedAsync();
    }

    public async Task LoadMoreBlockedAsync()
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.GetBlockedAsync(
            _blockedBefore,
            defaultPageSize,
            _cts.Token);

        if (!HandleResult(result, "دریافت لیست بلاک"))
        {
            return;
        }

        if (result.Value?.items != null)
        {
            _blockedUsers.AddRange(result.Value.items);

            foreach (var item in result.Value.items)
            {
                SelvoroLog.Log("[FriendSystem] Blocked User |");
            }

            if (result.Value.items.Count > 0)
            {
                var last = result.Value.items[result.Value.items.Count - 1];
                _blockedBefore = last.id;
            }
        }

        SelvoroLog.Log(
            $"[FriendSystem] Blocked Page | Count={result.Value?.items?.Count ?? 0} HasMore={result.Value?.hasMore}");
    }

    public async Task SearchUsersAsync(string query, bool resetPaging = true)
    {
        // A blank query drops the active search entirely, so a later call with resetPaging false
        // has nothing to continue.
        if (string.IsNullOrWhiteSpace(query))
        {
            SelvoroLog.Log("[FriendSystem] Search query خالی است.");
            _activeSearchQuery = null;
            _searchBefore = null;
            _searchResults.Clear();
            return;
        }

        // The length check counts the raw string, surrounding spaces included; for "ab" the query
        // is stored but results and cursor are cleared and no request is made.
        if (query.Length < 3)
        {
            SelvoroLog.Log(
                $"[FriendSystem] Search query باید حداقل {3} کاراکتر باشد.");
            _activeSearchQuery = query;
            _searchBefore = null;
            _searchResults.Clear();
            return;
        }

        // With resetPaging false the query argument is only validated: the request uses the stored
        // _activeSearchQuery and cursor, so it fetches the next page of the earlier search.
        if (resetPaging)
        {
            _activeSearchQuery = query;
            _searchBefore = null;
            _searchResults.Clear();
        }

        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.SearchUsersAsync(
            _activeSearchQuery,
            _searchBefore,
            defaultPageSize,
            _cts.Token);

        if (!HandleResult(result, "جستجوی کاربران"))
        {
            return;
        }

        if (result.Value?.items != null)
        {
            _searchResults.AddRange(result.Value.items);

            foreach (var item in result.Value.items)
            {
                SelvoroLog.Log(
                    $"[FriendSystem] Search Row | Relationship={item.relationship}");
            }

            if (result.Value.items.Count > 0)
            {
                var last = result.Value.items[result.Value.items.Count - 1];
                // Search results page by the user id of the last row.
                _searchBefore = last.user.userId;
            }
        }

        SelvoroLog.Log(
            $"[FriendSystem] Search Page | Query={_activeSearchQuery} Count={result.Value?.items?.Count ?? 0} HasMore={result.Value?.hasMore}");
    }

    public async Task GetRelationshipAsync(int targetUserId)
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.GetRelationshipAsync(targetUserId, _cts.Token);
        if (!HandleResult(result, "دریافت وضعیت رابطه"))
        {
            return;
        }

        // The relationship is only logged, not cached on this component.
        var relationship = result.Value;

        SelvoroLog.Log(
            $"[FriendSystem] Relationship | Status={relationship.status} Favorite={relationship.isFavorite} Muted={relationship.isMuted}");
    }

    public async Task SendFriendRequestAsync(int targetUserId)
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.SendRequestAsync(targetUserId, _cts.Token);
        if (!HandleResult(result, "ارسال درخواست دوستی"))
        {
            return;
        }

        // Auto-acceptance is reported only when the flag is set and a friend object came back; any
        // other success logs a plain send.
        if (result.Value.autoAccepted && result.Value.friend != null)
        {
            SelvoroLog.Log("[FriendSystem] Request Auto-Accepted |");
        }
        else
        {
            SelvoroLog.Log("[FriendSystem] Request Sent |");
        }
    }

    public async Task AcceptRequestAsync(long requestId)
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.AcceptRequestAsync(requestId, _cts.Token);
        if (!HandleResult(result, "تایید درخواست دوستی"))
        {
            return;
        }

        SelvoroLog.Log("[FriendSystem] Request Accepted |");
    }

    public async Task RejectRequestAsync(long requestId)
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.RejectRequestAsync(requestId, _cts.Token);
        if (!HandleResult(result, "رد درخواست دوستی"))
        {
            return;
        }

        SelvoroLog.Log(
            $"[FriendSystem] Request Rejected | SuggestBlock={result.Value?.suggestBlock}");
    }

    public async Task CancelRequestAsync(long requestId)
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.CancelRequestAsync(requestId, _cts.Token);
        if (!HandleResult(result, "لغو درخواست دوستی"))
        {
            return;
        }

        SelvoroLog.Log("[FriendSystem] Request Canceled |");
    }

    public async Task UnfriendAsync(int friendUserId)
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.UnfriendAsync(friendUserId, _cts.Token);
        if (!HandleResult(result, "حذف دوست"))
        {
            return;
        }

        SelvoroLog.Log("[FriendSystem] Unfriend Success |");
    }

    public async Task SetFavoriteAsync(int friendUserId, bool value)
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.SetFavoriteAsync(friendUserId, value, _cts.Token);
        if (!HandleResult(result, "تغییر وضعیت علاقه‌مندی"))
        {
            return;
        }

        SelvoroLog.Log($"[FriendSystem] Favorite Updated | Value={value}");
    }

    public async Task SetMuteAsync(int friendUserId, bool value)
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.SetMuteAsync(friendUserId, value, _cts.Token);
        if (!HandleResult(result, "تغییر وضعیت بی‌صدا"))
        {
            return;
        }

        SelvoroLog.Log($"[FriendSystem] Mute Updated | Value={value}");
    }

    public async Task BlockAsync(int targetUserId)
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.BlockAsync(targetUserId, _cts.Token);
        if (!HandleResult(result, "بلاک کاربر"))
        {
            return;
        }

        SelvoroLog.Log("[FriendSystem] Block Success |");
    }

    public async Task UnblockAsync(int targetUserId)
    {
        if (!CanCallApi())
        {
            return;
        }

        var result = await _friendApi.UnblockAsync(targetUserId, _cts.Token);
        if (!HandleResult(result, "آنبلاک کاربر"))
        {
            return;
        }

        SelvoroLog.Log("[FriendSystem] Unblock Success |");
    }

    #endregion

    #region Internal Helpers

    /// <summary>
    /// This is the guard used by every API call. It fails when Awake did not find a SelvoroManager, or
    /// after OnDestroy has cancelled the token source.
    /// </summary>
    private bool CanCallApi()
    {
        if (_friendApi == null)
        {
            SelvoroLog.Error("[FriendSystem] FriendApi مقداردهی نشده.");
            return false;
        }

        // A null source covers both a failed Awake and the state after OnDestroy, which nulls the
        // field.
        if (_cts == null || _cts.IsCancellationRequested)
        {
            SelvoroLog.Warning("[FriendSystem] CancellationTokenSource معتبر نیست.");
            return false;
        }

        return true;
    }

    private void ResetFriendsPaging()
    {
        _friendsBefore = null;
        _friends.Clear();
    }

    /// <summary>
    /// The null Value check runs before IsSuccess, so a call reported as successful but carrying no
    /// Value still counts as failed, and actionName goes into the logged error.
    /// </summary>
    private bool HandleResult<T>(ApiResult<T> result, string actionName)
    {
        if (result.Value == null)
        {
            SelvoroLog.Error("[FriendSystem] " + actionName + " شکست خورد. نتیجه null بود.");
            return false;
        }

        if (result.IsSuccess)
        {
            return true;
        }

        SelvoroLog.Error("[FriendSystem] " + actionName + " شکست خورد.");

        return false;
    }

    #endregion
}
