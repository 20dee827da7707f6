/*
 * Serializable record pairing a main unit id with an optional amount and an optional time change
 * period.
 */
using System;

[Serializable]
public class DailyMainUnit
{
    public int Id;
    public int IdMainUnit;
    public int? TimeChangePeriod;
    public long? Amount;
    
}
