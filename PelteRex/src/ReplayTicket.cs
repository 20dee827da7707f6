/*
 * Serializable reply linked to a ticket by MessageTicketId. Both methods are private. ReplyTo
 * wraps the ticket id, user id and text in a reply object, sends it through
 * SelvoroManager.Instance.ticketMessageApi and returns the API's result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[Serializable]

public class ReplayTicket
{
    public long Id;
    public int UserId;
    public long MessageTicketId;
    public string Text;
    public DateTime RegisterDate;
    public bool? IsDelete;
    public DateTime? DeleteDate;

    private List<ReplayTicket> GetAllReplayTicket(int id)
    {
        return new List<ReplayTicket>();
    }

    private async Task<bool> ReplyTo (long ticketId , int userId , string text)
    {
        var result =await  SelvoroManager.Instance.ticketMessageApi.SendReplyTicket(new reply(ticketId, userId, text));
        return result;
    }
}
