/*
 * A MonoBehaviour that exercises the daily calendar API from the Inspector context menu. It either
 * fetches the calendar state or claims today's reward, and writes the outcome to the log. Awake
 * resolves the SelvoroManager, builds the API client from it, and creates a cancellation source
 * whose token is passed to both requests. On success, the returned state is formatted into one
 * rich-text log entry by DebugDailyCalendarState.
 */
using Selvoro.Model.DailyCalendar;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class DailyCalendarManager : MonoBehaviour
{
    /// <summary>
    /// If left empty in the Inspector, Awake searches the scene for an instance.
    /// </summary>
    [Header("Dependencies")]
    [SerializeField]
    private SelvoroManager selvoroManager;

    /// <summary>
    /// Built only when a SelvoroManager is found; otherwise it stays null.
    /// </summary>
    private DailyCalendarApi _calendarApi;
    /// <summary>
    /// Created in Awake and cancelled and disposed in OnDestroy; both requests share its token.
    /// </summary>
    private CancellationTokenSource _cts;

    private void Awake()
    {
        // تزریق خودکار SelvoroManager در صورت خالی بودن
        if (selvoroManager == null)
        {
            // Returns null if no instance is loaded, which leads to the error branch below.
            selvoroManager = FindFirstObjectByType<SelvoroManager>();
        }

        if (selvoroManager != null)
        {
            _calendarApi = new DailyCalendarApi(selvoroManager);
        }
        else
        {
            SelvoroLog.Error("[DailyCalendarManager] SelvoroManager یافت نشد! لطفاً آن را در Inspector نسبت دهید.");
        }

        // ایجاد توکن برای لغو عملیات در صورت Destroy شدن کامپوننت
        _cts = new CancellationTokenSource();
    }

    private void OnDestroy()
    {
        // Cancelling before Dispose makes any request still being awaited end with
        // OperationCanceledException. The calling method then logs a warning instead of continuing
        // after the component is destroyed.
        _cts?.Cancel();
        _cts?.Dispose();
    }

    /// <summary>
    /// دریافت وضعیت فعلی تقویم روزانه از سرور
    /// </summary>
    [ContextMenu("Fetch Daily Calendar")]
    public async void FetchDailyCalendarTest()
    {
        SelvoroLog.Log("[DailyCalendarManager] در حال دریافت اطلاعات تقویم روزانه...");

        try
        {
            // A NullReferenceException here, from a missing SelvoroManager, falls through to the
            // general catch and is logged.
            ApiResult<DailyCalendarState> result = await _calendarApi.GetDailyCalendarAsync(_cts.Token);

            // Success needs both IsSuccess and a non-null Value; a result that reports success but
            // carries no state is logged as an error.
            if (result.Value != null && result.IsSuccess && result.Value != null)
            {
                SelvoroLog.Log("[DailyCalendarManager] اطلاعات با موفقیت دریافت و دیسریالایز شد.");
                DebugDailyCalendarState(result.Value);
            }
            else
            {
                string errorMsg = result.Error != null ? $"کد خطا: {result.Error} - پیام: {result.Error}" : "پاسخ سرور خالی (Null) بود.";
                SelvoroLog.Error($"[DailyCalendarManager] خطا در دریافت اطلاعات: {errorMsg}");
            }
        }
        catch (OperationCanceledException)
        {
            SelvoroLog.Warning("[DailyCalendarManager] عملیات دریافت اطلاعات لغو شد.");
        }
        catch (Exception ex)
        {
            SelvoroLog.Error(ex);
        }
    }

    /// <summary>
    /// درخواست دریافت جایزه روز جاری
    /// </summary>
    [ContextMenu("Claim Today's Reward")]
    public async void ClaimTodayRewardTest()
    {
        SelvoroLog.Log("[DailyCalendarManager] در حال درخواست دریافت جایزه امروز...");

        try
        {
            ApiResult<DailyCalendarState> result = await _calendarApi.ClaimDailyCalendarAsync(_cts.Token);

            if (result.Value != null && result.IsSuccess && result.Value != null)
            {
                SelvoroLog.Log("[DailyCalendarManager] جایزه امروز با موفقیت دریافت شد!");
                DebugDailyCalendarState(result.Value);
            }
            else
            {
                // Error id 1601 is treated as "already claimed today" and logged as a warning
                // rather than an error. GetErrorId returns null when no backend error can be
                // parsed, so the comparison is false and the general branch runs.
                if (DailyCalendarErrorParser.GetErrorId(result) == 1601)
                {
                    SelvoroLog.Warning("[DailyCalendarManager] جایزه امروز قبلاً دریافت شده است! (کد ۱۶۰۱)");
                }
                else
                {
                    string errorMsg = result.Error != null
                        ? $"کد خطا: {result.Error} - پیام: {result.Error}"
                        : "پاسخ سرور خالی بود.";

                    SelvoroLog.Error($"[DailyCalendarManager] خطا در دریافت جایزه: {errorMsg}");
                }
            }
        }
        catch (OperationCanceledException)
        {
            SelvoroLog.Warning("[DailyCalendarManager] عملیات دریافت جایزه لغو شد.");
        }
        catch (Exception ex)
        {
            SelvoroLog.Error(ex);
        }
    }

    /// <summary>
    /// متد کمکی برای نمایش زیبا و خلاصه وضعیت تقویم در کنسول
    /// </summary>
    private void DebugDailyCalendarState(DailyCalendarState state)
    {
        // Builds one multi-line string so the whole state appears as a single console entry; the b
        // and color tags are Unity rich text.
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendLine("<b>=== وضعیت تقویم جوایز روزانه ===</b>");
        sb.AppendLine($"روز فعلی: {state.currentDay}");
        sb.AppendLine($"امکان دریافت جایزه امروز: {(state.canClaimToday ? "<color=green>بله</color>" : "<color=red>خیر</color>")}");
        sb.AppendLine($"تاریخ سرور: {state.serverDate}");

        // claimedReward can be null; the else branch prints a placeholder instead of reading its
        // fields.
        if (state.claimedReward != null)
        {
            sb.AppendLine($"<b>جایزه دریافت شده اخیر:</b> روز {state.claimedReward.day} | شناسه واحد: {state.claimedReward.mainUnitId} | مقدار: {state.claimedReward.value}");
        }
        else
        {
            sb.AppendLine("جایزه دریافت شده اخیر: <color=yellow>ثبت نشده (Null)</color>");
        }

        sb.AppendLine("<b>لیست روزها:</b>");
        // A null or empty days list gets its own red line, so an empty calendar is visible in the
        // log.
        if (state.days != null && state.days.Count > 0)
        {
            foreach (DailyCalendarDay day in state.days)
            {
                // An unknown status falls back to grey, the same colour as can_not_claim.
                string colorStatus = day.status switch
                {
                    "claimed" => "green",
                    "can_claim" => "cyan",
                    "can_not_claim" => "grey",
                    _ => "grey"
                };

                // value and mainUnitId are nullable; GetValueOrDefault prints 0 for a missing one.
                sb.AppendLine($" - روز {day.day}: مقدار = {day.value.GetValueOrDefault()} | وضعیت = <color={colorStatus}>{day.status}</color> (واحد: {day.mainUnitId.GetValueOrDefault()})");
            }
        }
        else
        {
            sb.AppendLine(" <color=red>لیست روزها خالی است!</color>");
        }

        SelvoroLog.Log(sb.ToString());
    }
}
