/*
 * Play Mode tester with two context-menu actions: one fetches the notification schedule and logs
 * each item, the other runs SyncNotificationsAsync on the service that
 * NotificationSyncService.Ensure returns for the manager. Awake falls back to
 * SelvoroManager.Instance when no manager is assigned. Both actions catch and log every exception
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using Selvoro.Model.Notification;
using UnityEngine;

/// <summary>
/// Verification tester: use the context menu in Play Mode to fetch the
/// notification schedule or run NotificationSyncService.SyncNotificationsAsync.
/// </summary>
public class NotificationApiTester : MonoBehaviour
{
    [SerializeField] private SelvoroManager selvoroManager;

    private NotificationApi _api;

    private void Awake()
    {
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.Instance;
        }

        // With no manager the API stays null, and the GET action logs an error and returns.
        _api = selvoroManager != null ? new NotificationApi(selvoroManager) : null;
    }

    [ContextMenu("Test GET Notification Schedule")]
    public async void TestGetNotificationSchedule()
    {
        try
        {
            if (_api == null)
            {
                SelvoroLog.Error("[Notification] Tester has no SelvoroManager / NotificationApi.");
                return;
            }

            ApiResult<List<NotificationScheduleItem>> result =
                await _api.GetNotificationScheduleAsync();
            LogResult("GET", result);
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"TestGetNotificationSchedule failed: {ex}");
        }
    }

    [ContextMenu("Test Sync Local Alarms")]
    public async void TestSyncLocalAlarms()
    {
        try
        {
            // Resolved again when clicked, so a manager that registered after Awake is still used.
            if (selvoroManager == null)
            {
                selvoroManager = SelvoroManager.Instance;
            }

            NotificationSyncService service = NotificationSyncService.Ensure(selvoroManager);
            await service.SyncNotificationsAsync();

            SelvoroLog.Log("[Notification] SyncNotificationsAsync finished.");
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"TestSyncLocalAlarms failed: {ex}");
        }
    }

    private static void LogResult(string label, ApiResult<List<NotificationScheduleItem>> result)
    {
        if (!result.IsSuccess)
        {
            // The error id and title come from the backend error envelope and are null when that
            // envelope cannot be parsed.
            int? errorId = NotificationErrorParser.GetErrorId(result);
            string title = NotificationErrorParser.GetErrorTitle(result);
            SelvoroLog.Warning(
                $"[Notification] {label} failed: kind={result.ErrorKind}, " +
                $"http={result.HttpStatus}, errorId={errorId}, title={title}, error={result.Error}");
            return;
        }

        List<NotificationScheduleItem> items = result.Value;
        // A success with a null list is logged separately from an empty list, which logs count=0.
        if (items == null)
        {
            SelvoroLog.Warning($"[Notification] {label} success but list is null.");
            return;
        }

        SelvoroLog.Log($"[Notification] {label} ok: count={items.Count}");
        // Logs one line per schedule item, prefixed with its index.
        for (int i = 0; i < items.Count; i++)
        {
            NotificationScheduleItem item = items[i];
            SelvoroLog.Log(
                $"  [{i}] key={item.key}, enabled={item.enabled}, type={item.scheduleType}, " +
                $"channel={item.channelId}, fireAtUtc={item.fireAtUtc}, " +
                $"fireTimeOfDayUtc={item.fireTimeOfDayUtc}");
        }
    }
}
