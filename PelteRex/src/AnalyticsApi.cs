using System;
using UnityEngine.Networking;

/// <summary>
/// Analytics API client. Lives on its own host instead of the server API, so all requests go
/// through the dedicated analytics base URL.
/// </summary>
public class AnalyticsApi : WebApiBase
{
    public AnalyticsApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    // Analytics uses its own host; all other URL/auth logic is inherited.
    protected override string GetApiBaseUrl()
    {
        // A null analytics URL makes every call fail as Configuration, even when the main API URL
        // is set.
        return netConfig?.FullAnalyticsUrl;
    }

    /// <summary>
    /// Sends a flat analytics batch to <c>POST /api/Event</c> on the analytics host. Returns whether the call succeeded.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> PostEvents(AnalyticsRequestFlatDto request)
    {
        // This requires a user token, so events are not sent before login.
        var result = await PostAsync<object>("/api/Event", request);
        return result.IsSuccess;
    }
}
