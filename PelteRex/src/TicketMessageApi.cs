/*
 * Sends support-ticket requests: creating tickets, listing categories, tickets and replies, and
 * posting replies, each as a POST with the same true and 5 arguments plus the cancellation token.
 * Methods that return bool give true on success and false on failure. Methods that return lists
 * give null on failure. Both kinds log failures through LogIfUnexpected, which skips
 * cancellations.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public class TicketMessageApi : WebApiBase
{
    public TicketMessageApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {

    }

    public async Task<bool> CreateNewTicket(MessageTicket ticket, CancellationToken ct = default)
    {
        // This overwrites any UserId the caller set with the logged-in user's Id, changing the
        // passed ticket object before it is sent.
        ticket.UserId = selvoroManager.userData.user.Id;
        var r = await PostAsync<object>("/api/Ticket/PostMessageTicket", ticket, true, 5, ct);
        return LogIfUnexpectedAndReturn(r, false);
    }

    public async Task<List<TicketCategoryGroup>> GetAllTicketCategory(CancellationToken ct = default)
    {
        // The category list takes no filter, so an empty anonymous object is posted as the body.
        var r = await PostAsync<List<TicketCategoryGroup>>("/api/Ticket/GetAllCategoryTicket", new { }, true, 5, ct);
        if (!r.IsSuccess) {
            LogIfUnexpected(r);
            return null;
        }
        return r.Value;
    }

    public async Task<List<ReplayTicket>> GetAllTicketReplyBy(long ticketMessageId, CancellationToken ct = default)
    {
        // Only MessageTicketId is set; the other ReplayTicket fields go out at their defaults.
        var body = new ReplayTicket { MessageTicketId = ticketMessageId };
        var r = await PostAsync<List<ReplayTicket>>("/api/Ticket/GetReplayTicketAdvanced", body, true, 5, ct);
        if (!r.IsSuccess) {
            LogIfUnexpected(r);
            return null;
        }
        return r.Value;
    }

    public async Task<List<MessageTicket>> GetAllTicketsBy(int userId, CancellationToken ct = default)
    {
        var body = new MessageTicket { UserId = userId };
        var r = await PostAsync<List<MessageTicket>>("/api/Ticket/GetMessagesTicketAdvanced", body, true, 5, ct);
        if (!r.IsSuccess) {
            LogIfUnexpected(r);
            return null;
        }
        return r.Value;
    }

    public async Task<bool> SendReplyTicket(reply reply, CancellationToken ct = default)
    {
        // The reply's ticket id, text and user id are copied into a ReplayTicket. The user id
        // comes from the reply as given, not from the current session.
        var body = new ReplayTicket
        {
            MessageTicketId = reply.ticketId,
            Text = reply.text,
            UserId = reply.userId
        };
        var r = await PostAsync<object>("/api/Ticket/PostReplayTicket", body, true, 5, ct);
        return LogIfUnexpectedAndReturn(r, false);
    }

    // ---- helpers ----
    private static void LogIfUnexpected<T>(ApiResult<T> r)
    {
        // Cancellations are expected; don't pollute logs with them.
        if (r.ErrorKind == ApiErrorKind.Cancelled) return;
        SelvoroLog.Warning($"[TicketMessageApi] {r.ErrorKind} (HTTP {r.HttpStatus}): {r.Error}");
    }

    private static bool LogIfUnexpectedAndReturn<T>(ApiResult<T> r, bool successValue)
    {
        // Success always yields true. On failure the result is logged and successValue is
        // returned, which every caller here passes as false.
        if (r.IsSuccess) return true;
        LogIfUnexpected(r);
        return successValue;
    }
}
