/*
 * Records a user's win in a lottery: the ticket record and prize involved, the draw time and the
 * claim time.
 */
using System;

public class LotteryUserWinner
{
    public int Id { get; set; }
    public int? UserId { get; set; }
    public int? LottoryId { get; set; }
    public int? LotteryUserTicketId { get; set; }
    public int? LotteryPrizeId { get; set; }
    public DateTime? LotteryDateTime { get; set; }
    public DateTime? ClaimedDateTime { get; set; }
}
