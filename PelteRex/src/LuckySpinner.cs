/*
 * Serializable spinner settings: initial and maximum byte values, a time-to-add value, a start and
 * end window, and the last update time.
 */
using System;

[Serializable]
public class LuckySpinner
{
    public int Id;
    public byte? InitialValue;
    public byte? MaxValue;
    public int? TimeToAdd;
    public DateTime? StartDateTime;
    public DateTime? EndDateTime;
    public DateTime? LastUpdateDateTime;
    
}
