/*
 * Ticket amount a user holds in one lottery, with creation and update times.
 */
using System;

public class LotteryUserTicket
{
    public int Id { get; set; }
    public int? UserId { get; set; }
    public int? LotteryId { get; set; }
    public int? TicketAmount { get; set; }
    public DateTime? CreatedDateTime { get; set; }
    public DateTime? UpdateDateTime { get; set; }
}
