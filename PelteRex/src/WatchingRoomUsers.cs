/// <summary>
/// Holds one room watcher's id, name and avatar string as a value type, all set together by the
/// constructor.
/// </summary>
public struct WatchingRoomUsers
{
    public int UserId { get; set; }
    public string UserName { get; set; }
    public string UserAvatar { get; set; }

    public WatchingRoomUsers(int userId, string userName, string userAvatar)
    {
        UserId = userId;
        UserName = userName;
        UserAvatar = userAvatar;
    }
}
