/*
 * Reads the daily calendar state and claims its next day through the base-class request helpers,
 * each call returning a DailyCalendarState wrapped in an ApiResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.DailyCalendar;

/// <summary>Daily login 3-day calendar status and claim next day.</summary>
public class DailyCalendarApi : WebApiBase
{
    public DailyCalendarApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    public Task<ApiResult<DailyCalendarState>> GetDailyCalendarAsync(CancellationToken ct = default)
    {
        return GetAsync<DailyCalendarState>(ApiRoutes.DailyCalendarGet(), true, 5, ct);
    }

    public Task<ApiResult<DailyCalendarState>> ClaimDailyCalendarAsync(CancellationToken ct = default)
    {
        // Claiming posts a null body, and the reply is read as a DailyCalendarState.
        return PostAsync<DailyCalendarState>(ApiRoutes.DailyCalendarClaim(), null, true, 5, ct);
    }
}
