/// <summary>
/// Friend.FriendStatusId values, the statuses Friend sends: 0 none, 1 confirmed, 2 requested, 8 blocked.
/// </summary>
public enum FriendStatusType : byte
{
    Error = 0,
    Verify = 1,
    Request = 2,
    PreVerify = 4,
    Block = 8,
    BlockRequest = 16,
}
