/// <summary>
/// Links a prize to a lottery, with an optional ticket threshold and an integer unlock value.
/// </summary>
public class LotteryPrizeItem
{
    public int Id { get; set; }
    public int LotteryId { get; set; }
    public int PrizeId { get; set; }
    public int? TicketRequired { get; set; }
    public int? IsUnlock { get; set; }
}
