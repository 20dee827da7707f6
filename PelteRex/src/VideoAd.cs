/*
 * Video ad settings: reset time, start and end times, and last update time.
 */
using System;

[Serializable]
public class VideoAd
{
    public int Id;
    public int TimeToReset;
    public DateTime? StartTime;
    public DateTime? EndTime;
    public DateTime? LastUpdateDateTime;
    
}
