/*
 * Lists inbox items and fetches one item by id, both through the base Get helper, which yields the
 * DTO directly rather than an ApiResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selvoro;
using Selvoro.Model.Inbox;

public class InboxApi : WebApiBase
{
    public InboxApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    public Task<List<InboxItemDto>> GetInboxItems()
    {
        return Get<List<InboxItemDto>>("/api/v2/inbox", true, 5);
    }

    public Task<InboxItemDto> GetInboxItemDetail(long id)
    {
        return Get<InboxItemDto>(ApiRoutes.GetInboxItem(id), true, 5);
    }
}
