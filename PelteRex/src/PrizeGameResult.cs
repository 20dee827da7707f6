/*
 * Amount of a main unit linked to one game result through GameResultId.
 */
using System;

[Serializable]
public class PrizeGameResult
{
    public long Id { get; set; }
    public long GameResultId { get; set; }
    public int? MainUnitId { get; set; }
    public long? Amount { get; set; }


}
