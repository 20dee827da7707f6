using System;

/// <summary>
/// Lottery record. GameId is the single-game field used when no game list is present.
/// </summary>
public class Lottery
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// برای سازگاری با سروری که هنوز فقط یک بازی می‌فرستد.
    /// </summary>
    public int? GameId { get; set; }
    public DateTime? StartDateTime { get; set; }
    public DateTime? EndDateTime { get; set; }
    public int? MinTicketToJoin { get; set; }
    public int? MaxTicket { get; set; }
    public string MainImage { get; set; }
    public string PopupImage { get; set; }
    /// <summary>
    /// Status is a raw int that this file does not map to names.
    /// </summary>
    public int? Status { get; set; }
    public DateTime? CreateDateTime { get; set; }
}
