/*
 * Serializable record of a user's presence in a room: chair, seat and ready flags, enter, exit and
 * block times, score, result, team, and the user.
 */
using System;

[Serializable]

public class Present
{
    public long Id;
    public long RoomId;
    public int UserId;
    public byte? ChairNumber;
    public bool? IsSeat;
    public bool? IsReady;
    public DateTime? EnterRoomDateTime;
    public DateTime? ExitRoomDateTime;
    public DateTime? BlockPlayerDateTime;
    public int? Score;
    
    public byte? GameResult;// ترازنامه کاربر در بازی

    public byte? TeamNumber ;

    public bool? IsLottery;
    
    
    public User user;

    /// <summary>
    /// Returns a new Present with only RoomId set; it neither reads nor changes this instance.
    /// </summary>
    public Present CreatePresent(long roomId)
    {
        return new Present {RoomId = roomId};
    }
}
