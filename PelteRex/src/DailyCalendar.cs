/*
 * Serializable reward entry for one calendar day: a main unit id with a value and an extra value.
 */
using System;

[Serializable]
public class DailyCalendar
{
    public int Id;
    public int Day;
    public int? IdMainUnit;
    public int? Value;
    public int? ExtraValue;
    
}
