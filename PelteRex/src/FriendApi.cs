/*
 * Wraps the friends endpoints as typed async calls: paged lists of friends, incoming and outgoing
 * requests and blocked users, plus summary counts, user search, relationship lookup and the
 * request, favorite, mute and block actions. Paged calls take an optional before value and a page
 * size that ClampSize keeps within 1 to 100. Search text is cut by TruncateSearch before the route
 * is built. Accept and reject both go through RespondToRequestAsync with a fixed action string,
 * and the synchronous members only throw NotImplementedException naming their replacement.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.Friend;

/// <summary>Typed friends, requests, blocks, search, and relationship client.</summary>
public class FriendApi : WebApiBase
{
    /// <summary>
    /// Any size below 1, zero and negatives included, becomes the default 30 rather than 1, and
    /// sizes above 100 are capped; for example 0 gives 30, 45 stays 45 and 250 gives 100.
    /// </summary>
    private static int ClampSize(int size) => size < 1 ? 30 : (size > 100 ? 100 : size);

    // Search queries are limited to 50 characters.
    private static string TruncateSearch(string search)
    {
        // Null and empty input pass through unchanged, so a null query stays null here;
        // SearchUsersAsync turns null into an empty string afterwards.
        if (string.IsNullOrEmpty(search)) return search;
        // Length counts UTF-16 chars, so a 60-character query is sent as its first 50 chars.
        return search.Length > 50 ? search.Substring(0, 50) : search;
    }

    public FriendApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    public Task<ApiResult<FriendListPage>> GetFriendsAsync(long? before = null, int size = 30, bool favoritesOnly = false, string search = null, CancellationToken ct = default)
    {
        // Both page size and search text are normalized here, so callers may pass raw user input;
        // favoritesOnly is forwarded as is.
        return GetAsync<FriendListPage>(ApiRoutes.FriendsList(before, ClampSize(size), favoritesOnly, TruncateSearch(search)), true, 5, ct);
    }

    public Task<ApiResult<FriendRequestListPage>> GetIncomingRequestsAsync(long? before = null, int size = 30, CancellationToken ct = default)
    {
        return GetAsync<FriendRequestListPage>(ApiRoutes.FriendsIncoming(before, ClampSize(size)), true, 5, ct);
    }

    public Task<ApiResult<FriendRequestListPage>> GetOutgoingRequestsAsync(long? before = null, int size = 30, CancellationToken ct = default)
    {
        return GetAsync<FriendRequestListPage>(ApiRoutes.FriendsOutgoing(before, ClampSize(size)), true, 5, ct);
    }

    public Task<ApiResult<BlockedUserListPage>> GetBlockedAsync(long? before = null, int size = 30, CancellationToken ct = default)
    {
        return GetAsync<BlockedUserListPage>(ApiRoutes.FriendsBlocked(before, ClampSize(size)), true, 5, ct);
    }

    /// <summary>Counts for notification badges.</summary>
    public Task<ApiResult<FriendSummaryDto>> GetSummaryAsync(CancellationToken ct = default)
    {
        return GetAsync<FriendSummaryDto>(ApiRoutes.FriendsSummary(), true, 5, ct);
    }

    /// <summary>Searches users; the query is truncated to 50 characters.</summary>
    public Task<ApiResult<UserSearchListPage>> SearchUsersAsync(string query, long? before = null, int size = 30, CancellationToken ct = default)
    {
        // The ?? string.Empty step gives the route builder an empty query instead of null when no
        // search text is given.
        return GetAsync<UserSearchListPage>(ApiRoutes.FriendsSearch(TruncateSearch(query) ?? string.Empty, before, ClampSize(size)), true, 5, ct);
    }

    public Task<ApiResult<RelationshipDto>> GetRelationshipAsync(int userId, CancellationToken ct = default)
    {
        return GetAsync<RelationshipDto>(ApiRoutes.FriendsRelationship(userId), true, 5, ct);
    }

    public Task<ApiResult<SendFriendRequestResult>> SendRequestAsync(int targetUserId, CancellationToken ct = default)
    {
        // The target id travels in the request body rather than in the route.
        return PostAsync<SendFriendRequestResult>(ApiRoutes.FriendsRequests(),
            new SendFriendRequestBody { targetUserId = targetUserId }, true, 5, ct);
    }

    /// <summary>
    /// The action string is not checked here; the accept and reject helpers below supply the only
    /// values this class passes.
    /// </summary>
    public Task<ApiResult<RespondFriendRequestResult>> RespondToRequestAsync(long requestId, string action, CancellationToken ct = default)
    {
        return PutAsync<RespondFriendRequestResult>(ApiRoutes.FriendsRespond(requestId),
            new RespondToRequestBody { action = action }, true, 5, ct);
    }

    public Task<ApiResult<RespondFriendRequestResult>> AcceptRequestAsync(long requestId, CancellationToken ct = default)
        => RespondToRequestAsync(requestId, "accept", ct);

    public Task<ApiResult<RespondFriendRequestResult>> RejectRequestAsync(long requestId, CancellationToken ct = default)
        => RespondToRequestAsync(requestId, "reject", ct);

    /// <summary>
    /// Cancel, unfriend and unblock are DELETE calls that carry the id in the route, and their
    /// response is typed only as object.
    /// </summary>
    public Task<ApiResult<object>> CancelRequestAsync(long requestId, CancellationToken ct = default)
    {
        return DeleteAsync<object>(ApiRoutes.FriendsCancelRequest(requestId), true, 5, ct);
    }

    public Task<ApiResult<object>> UnfriendAsync(int friendUserId, CancellationToken ct = default)
    {
        return DeleteAsync<object>(ApiRoutes.FriendsUnfriend(friendUserId), true, 5, ct);
    }

    public Task<ApiResult<object>> SetFavoriteAsync(int friendUserId, bool value, CancellationToken ct = default)
    {
        // Favorite and mute both send the boolean in a ToggleValueBody via PUT, so one call can
        // either set or clear the flag.
        return PutAsync<object>(ApiRoutes.FriendsFavorite(friendUserId), new ToggleValueBody { value = value }, true, 5, ct);
    }

    public Task<ApiResult<object>> SetMuteAsync(int friendUserId, bool value, CancellationToken ct = default)
    {
        return PutAsync<object>(ApiRoutes.FriendsMute(friendUserId), new ToggleValueBody { value = value }, true, 5, ct);
    }

    public Task<ApiResult<object>> BlockAsync(int targetUserId, CancellationToken ct = default)
    {
        // Blocking is a POST with the target in the body, while unblocking below is a DELETE with
        // the target in the route.
        return PostAsync<object>(ApiRoutes.FriendsBlocks(),
            new BlockRequestBody { targetUserId = targetUserId }, true, 5, ct);
    }

    public Task<ApiResult<object>> UnblockAsync(int targetUserId, CancellationToken ct = default)
    {
        return DeleteAsync<object>(ApiRoutes.FriendsUnblock(targetUserId), true, 5, ct);
    }

    // Legacy synchronous surface; these members only point callers to the typed methods above.

    [Obsolete("Use GetFriendsAsync instead.")]
    public List<Friend> GetFriends(int indexRequest) => throw new NotImplementedException("Use FriendApi.GetFriendsAsync");

    /// <summary>
    /// Every legacy overload throws as soon as it is called, so any remaining caller fails at
    /// runtime with a message naming the replacement.
    /// </summary>
    [Obsolete("Use GetFriendsAsync / GetIncomingRequestsAsync / GetBlockedAsync instead.")]
    public List<Friend> GetFriends(int friendStatusId, string typeRequest, bool state) => throw new NotImplementedException("Use FriendApi async list methods");

    [Obsolete("Use UnfriendAsync instead.")]
    public bool RemoveFromFriend(int userId, int? friendId, bool state) => throw new NotImplementedException("Use FriendApi.UnfriendAsync");

    [Obsolete("Use UserReportsApi.SubmitReportAsync instead.")]
    public bool ReportFriend(int userId, int? friendId, bool state) => throw new NotImplementedException("Use UserReportsApi.SubmitReportAsync");

    [Obsolete("Use SendRequestAsync / BlockAsync instead.")]
    public bool RequestSend(int userId, int friendId, int statusId) => throw new NotImplementedException("Use FriendApi.SendRequestAsync / BlockAsync");

    [Obsolete("Use SetFavoriteAsync instead.")]
    public bool SetFavorite(int userId, int friendId, bool state) => throw new NotImplementedException("Use FriendApi.SetFavoriteAsync");

    [Obsolete("Use SetMuteAsync instead.")]
    public bool SetMute(int userId, int friendId, bool state) => throw new NotImplementedException("Use FriendApi.SetMuteAsync");
}
