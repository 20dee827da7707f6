using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.Friend;

/// <summary>
/// WebApi client for user-report endpoints.
/// </summary>
public class UserReportsApi : WebApiBase
{
    public UserReportsApi(SelvoroManager selvoroManager) : base(selvoroManager) { }

    /// <summary>
    /// Fetch the catalog of report reasons.
    /// </summary>
    public Task<ApiResult<System.Collections.Generic.List<ReportReasonDto>>> GetReasonsAsync(
        CancellationToken ct = default)
    {
        // The raw ApiResult is returned so callers can tell an error apart from an empty catalog.
        return GetAsync<System.Collections.Generic.List<ReportReasonDto>>(
            ApiRoutes.UserReportsReasons(),
            requireAuth: true,
            ct: ct);
    }

    /// <summary>
    /// Submit a new user report. Requires authentication.
    /// Pass UI/source context through <see cref="SubmitUserReportBody"/>.
    /// </summary>
    public Task<ApiResult<SubmitUserReportResult>> SubmitReportAsync(
        SubmitUserReportBody body,
        CancellationToken ct = default)
    {
        return PostAsync<SubmitUserReportResult>(
            ApiRoutes.UserReportsSubmit(),
            body,
            requireAuth: true,
            ct: ct);
    }

    /// <summary>
    /// Convenience overload that builds the body from individual fields so callers don't need
    /// to construct a DTO manually.
    /// </summary>
    public Task<ApiResult<SubmitUserReportResult>> SubmitReportAsync(
        int reportedUserId,
        byte reasonCode,
        ReportSourceType sourceType,
        string sourceId = null,
        string description = null,
        CancellationToken ct = default)
    {
        // The enum is narrowed to a byte because the body stores the source type as one byte.
        var body = new SubmitUserReportBody
        {
            reportedUserId = reportedUserId,
            reasonCode = reasonCode,
            sourceType = (byte)sourceType,
            sourceId = sourceId,
            description = description,
        };
        return SubmitReportAsync(body, ct);
    }
}
