/*
 * One spinner slot: priority, chance, main unit id and value.
 */
using System;

[Serializable]
public class LuckySpinnerDetail
{
    public int? Id;
    public int? LuckySpinnerId;
    public byte? Priority;
    public double? Chance;
    public int? MainUnitId;
    public long? Value;
    
}
