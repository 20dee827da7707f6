using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.Notification;

/// <summary>
/// Minimal client for the daily notification schedule chosen by the server.
/// </summary>
public class NotificationApi : WebApiBase
{
    public NotificationApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    /// <summary>Requests the day's server-chosen notifications.</summary>
    public Task<ApiResult<List<NotificationScheduleItem>>> GetNotificationScheduleAsync(CancellationToken ct = default)
    {
        // Returns a list of schedule items for the day; the client schedules only what the server
        // chose.
        return GetAsync<List<NotificationScheduleItem>>("/api/v2/notifications/schedule", true, 5, ct);
    }
}
