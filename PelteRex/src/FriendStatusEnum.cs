/// <summary>
/// Friend.FriendStatusId as the legacy friend request panel reads it; the values are
/// FriendStatusType's: PendingReciver is a request received and not yet confirmed.
/// </summary>
public enum FriendStatusEnum : byte
{
    NoRequest = 0,
    CurrentFriend = 1,
    PendingSender = 2,
    PendingReciver = 4,
}
