/*
 * A user's daily calendar entry: day number, log and receive times, and an extra flag.
 */
using System;

[Serializable]
public class UserDailyCalendar
{
    public int Id;
    public int UserId;
    public int DayNumber;
    public DateTime? DayLogDateTime;
    public DateTime? RecieveDateTime;
    public bool? IsExtra;
}
