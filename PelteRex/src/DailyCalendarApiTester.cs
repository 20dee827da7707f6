/*
 * Lets a developer call the daily calendar GET and claim endpoints from the Inspector context menu
 * and write the outcome to the log. Each menu action awaits the API with an uncancellable token
 * and hands the result to LogResult. LogResult logs either the failure details or the returned
 * state, its days and any claimed reward. Exceptions from either call are caught and logged as
 * errors.
 */
using System.Threading;
using Selvoro.Model.DailyCalendar;
using UnityEngine;

/// <summary>
/// ابزار دستی برای تست API تقویم روزانه.
/// </summary>
public class DailyCalendarApiTester : MonoBehaviour
{
    [SerializeField] private SelvoroManager selvoroManager;

    private DailyCalendarApi _api;

    void Awake()
    {
        // Falls back to the manager singleton when no reference is assigned.
        if (selvoroManager == null)
            selvoroManager = SelvoroManager.Instance;

        _api = new DailyCalendarApi(selvoroManager);
    }

    /// <summary>
    /// Inspector context menu → GetDailyCalendarAsync
    /// </summary>
    [ContextMenu("Test GET DailyCalendar")]
    public async void TestGetDailyCalendar()
    {
        // No token here is ever cancelled, so the call runs until the API returns even if the
        // object is disabled.
        try
        {
            ApiResult<DailyCalendarState> result =
                await _api.GetDailyCalendarAsync(CancellationToken.None);

            LogResult("GET", result);
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Error($"TestGetDailyCalendar failed: {ex}");
        }
    }

    /// <summary>
    /// Inspector context menu → ClaimDailyCalendarAsync
    /// </summary>
    [ContextMenu("Test POST Claim")]
    public async void TestClaimDailyCalendar()
    {
        try
        {
            ApiResult<DailyCalendarState> result =
                await _api.ClaimDailyCalendarAsync(CancellationToken.None);

            LogResult("CLAIM", result);
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Error($"TestClaimDailyCalendar failed: {ex}");
        }
    }

    private static void LogResult(string label, ApiResult<DailyCalendarState> result)
    {
        // A failure logs the error kind, the HTTP status, the parsed error id and title, and the
        // raw error together.
        if (!result.IsSuccess)
        {
            int? errorId = DailyCalendarErrorParser.GetErrorId(result);
            string title = DailyCalendarErrorParser.GetErrorTitle(result);

            SelvoroLog.Warning(
                $"[DailyCalendar] {label} failed: kind={result.ErrorKind}, " +
                $"http={result.HttpStatus}, errorId={errorId}, title={title}, " +
                $"error={result.Error}");
            return;
        }

        DailyCalendarState state = result.Value;
        // A success with a null state logs a warning and stops before any field is read.
        if (state == null)
        {
            SelvoroLog.Warning($"[DailyCalendar] {label} success but state is null.");
            return;
        }

        SelvoroLog.Log(
            $"[DailyCalendar] {label} ok: currentDay={state.currentDay}, " +
            $"canClaimToday={state.canClaimToday}, serverDate={state.serverDate}, " +
            $"days={state.days?.Count ?? 0}");

        // Each day is logged with its index; a null list logs a count of 0 in the summary and no
        // day lines.
        if (state.days != null)
        {
            for (int i = 0; i < state.days.Count; i++)
            {
                DailyCalendarDay day = state.days[i];
                SelvoroLog.Log(
                    $"  day[{i}] day={day.day}, mainUnitId={day.mainUnitId}, " +
                    $"value={day.value}, status={day.status}");
            }
        }

        if (state.claimedReward != null)
        {
            SelvoroLog.Log(
                $"  claimedReward: day={state.claimedReward.day}, " +
                $"mainUnitId={state.claimedReward.mainUnitId}, value={state.claimedReward.value}");
        }
    }
}
