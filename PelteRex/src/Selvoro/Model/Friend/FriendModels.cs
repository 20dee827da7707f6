/*
 * Plain serializable data classes for the friend features; each holds only public fields and has
 * no behaviour. FriendBaseUser is the shared user shape nested inside the friend, request, blocked
 * and search entries. FriendPagedResult<T> is the common page wrapper, and its four empty
 * subclasses fix T to each entry type. The types ending in Body carry a single value or a few ids
 * and codes, while the Result types pair a flag with optional follow-up data.
 */
using System;
using System.Collections.Generic;

namespace Selvoro.Model.Friend
{
    [Serializable]
    public class FriendBaseUser
    {
        public int userId;
        public string username;
        public string name;
        public string avatar;
    }

    [Serializable]
    public class FriendDto
    {
        public long id;
        public FriendBaseUser user;
        public bool isFavorite;
        public bool isMuted;
        public string friendsSince;
    }

    [Serializable]
    public class FriendRequestDto
    {
        public long requestId;
        public FriendBaseUser user;
        public string createdAt;
    }

    [Serializable]
    public class BlockedUserDto
    {
        public long id;
        public FriendBaseUser user;
        public string blockedAt;
    }

    [Serializable]
    public class UserSearchResultDto
    {
        public FriendBaseUser user;
        public RelationshipStatus relationship;
        /// <summary>
        /// Nullable, so the absence of a pending request is represented as null rather than as a
        /// numeric id.
        /// </summary>
        public long? pendingRequestId;
    }

    [Serializable]
    public class FriendSummaryDto
    {
        public int friendCount;
        public int incomingRequestCount;
        public int favoriteCount;
    }

    [Serializable]
    public class RelationshipDto
    {
        public FriendBaseUser user;
        public RelationshipStatus status;
        /// <summary>
        /// Nullable flags keep a missing value distinct from false, independently of status.
        /// </summary>
        public bool? isFavorite;
        public bool? isMuted;
        public string friendsSince;
        public long? pendingRequestId;
    }

    [Serializable]
    public class SendFriendRequestResult
    {
        public bool autoAccepted;
        public long? requestId;
        public FriendDto friend;
    }

    [Serializable]
    public class RespondFriendRequestResult
    {
        public FriendDto friend;
        public bool? suggestBlock;
    }

    /// <summary>
    /// Generic page of items with paging metadata; hasMore and totalCount are stored as given and
    /// are not derived from items.Count anywhere in this type.
    /// </summary>
    [Serializable]
    public class FriendPagedResult<T>
    {
        public List<T> items;
        public int pageSize;
        public bool hasMore;
        public int totalCount;
    }

    /// <summary>
    /// Each closed subclass gives a page shape its own concrete, non-generic type with the same
    /// four fields; this one is a page of FriendDto.
    /// </summary>
    [Serializable]
    public class FriendListPage : FriendPagedResult<FriendDto> { }

    [Serializable]
    public class FriendRequestListPage : FriendPagedResult<FriendRequestDto> { }

    [Serializable]
    public class BlockedUserListPage : FriendPagedResult<BlockedUserDto> { }

    [Serializable]
    public class UserSearchListPage : FriendPagedResult<UserSearchResultDto> { }

    [Serializable]
    public class SendFriendRequestBody
    {
        public int targetUserId;
    }

    [Serializable]
    public class RespondToRequestBody
    {
        public string action;
    }

    [Serializable]
    public class ToggleValueBody
    {
        public bool value;
    }

    [Serializable]
    public class BlockRequestBody
    {
        public int targetUserId;
    }

    [Serializable]
    public class ReportReasonDto
    {
        public byte code;
        public string label;
    }

    [Serializable]
    public class SubmitUserReportBody
    {
        public int reportedUserId;
        /// <summary>
        /// Stored as a byte, the same type as ReportReasonDto.code.
        /// </summary>
        public byte reasonCode;
        public byte sourceType;
        public string sourceId;
        public string description;
    }

    [Serializable]
    public class SubmitUserReportResult
    {
        public bool success;
        public bool wasDuplicate;
    }
}
