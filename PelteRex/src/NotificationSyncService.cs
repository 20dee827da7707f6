/*
 * Fetches the notification schedule from the server through NotificationApi, caches it on the user
 * data, and reconciles it with a per-key record saved as JSON in PlayerPrefs. A single persistent
 * instance is created by Ensure, which must run before any sync because it supplies the API
 * object. Syncs start either from a direct call or when the app resumes with a logged-in token,
 * and a shared in-flight flag lets only one run at a time. The static helpers parse UTC times and
 * weekday names and work out the next daily or weekly fire time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Selvoro.Model.Notification;

public class NotificationSyncService : MonoBehaviour
{
    /// <summary>
    /// Stays null until Initialize runs, and SyncNotificationsAsync returns early while it is null.
    /// </summary>
    private NotificationApi _notificationApi;
    /// <summary>
    /// PlayerPrefs key whose value is the JSON of a LocalNotificationState.
    /// </summary>
    private const string LocalStateStorageKey = "LOCAL_NOTIFICATION_SYNC_STATE_V2";
    /// <summary>
    /// Holds 0 when idle and 1 while a sync runs; it is a long so it can be used with Interlocked.
    /// </summary>
    private long _syncInFlight;

    public static NotificationSyncService Instance { get; private set; }

    public static NotificationSyncService Ensure(SelvoroManager selvoro)
    {
        // AddComponent runs Awake straight away, and Awake sets Instance, so Instance is non-null
        // by the Initialize call below.
        if (Instance == null)
        {
            var go = new GameObject("NotificationSyncService");
            DontDestroyOnLoad(go);
            go.AddComponent<NotificationSyncService>();
        }
        // Every call builds a fresh NotificationApi, replacing any earlier one.
        Instance.Initialize(selvoro);
        return Instance;
    }

    private void Awake()
    {
        // A second component is destroyed, so the first one stays as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        SelvoroLog.Warning("[NotificationSync] ⚠️ Not running on Android (Editor or other platform). Android notifications will NOT actually schedule.");
    }

    public void Initialize(SelvoroManager selvoroManager)
    {
        _notificationApi = new NotificationApi(selvoroManager);
        SelvoroLog.Log("[NotificationSync] NotificationApi initialized.");
    }

    // Gọi khi người dùng bấm vào lại game hoặc khi app resume từ nền
    private async void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus) return; // pauseStatus == true nghĩa là đang vào background

        SelvoroLog.Log("[NotificationSync] App resumed from background. Checking token for sync...");
        // The null-conditional chain means a missing manager, missing user data or empty token all
        // skip the sync.
        if (string.IsNullOrEmpty(SelvoroManager.Instance?.userData?.token?.AccessToken))
        {
            SelvoroLog.Log("[NotificationSync] Resume sync skipped: User token is empty/not logged in.");
            return;
        }

        // In an async void method, an exception that escapes here has no caller to catch it, so it
        // is logged instead.
        try
        {
            await SyncNotificationsAsync();
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning($"[NotificationSync] Resume sync exception: {ex.Message}\n{ex.StackTrace}");
        }
    }

    public async Task SyncNotificationsAsync(CancellationToken ct = default)
    {
        SelvoroLog.Log("[NotificationSync] SyncNotificationsAsync called.");
        
        if (_notificationApi == null)
        {
            SelvoroLog.Error("[NotificationSync] ❌ NotificationApi is not initialized!");
            return;
        }

        // This sets the flag to 1 only if it was 0. A call made while another is awaiting is
        // dropped, not queued.
        if (Interlocked.CompareExchange(ref _syncInFlight, 1, 0) != 0)
        {
            SelvoroLog.Log("[NotificationSync] ⚠️ Sync already in flight; skipping concurrent request.");
            return;
        }

        try
        {
            await SyncCoreAsync(ct);
        }
        finally
        {
            // Reset in finally so an exception or cancellation cannot leave the flag stuck at 1.
            Interlocked.Exchange(ref _syncInFlight, 0);
        }
    }

    private async Task SyncCoreAsync(CancellationToken ct)
    {
        SelvoroLog.Log("[NotificationSync] Fetching notification schedule from server...");
        
        var result = await _notificationApi.GetNotificationScheduleAsync(ct);
        // On failure nothing is changed: neither userData nor the stored state.
        if (!result.IsSuccess)
        {
            SelvoroLog.Error($"[NotificationSync] ❌ Failed to fetch schedule from server. Error: {result}");
            return;
        }

        // A null list is treated as empty, which later clears every stored key.
        var remoteList = result.Value ?? new List<NotificationScheduleItem>();
        if (SelvoroManager.Instance?.userData != null)
        {
            SelvoroManager.Instance.userData.notificationSchedule = remoteList;
        }
        SelvoroLog.Log($"[NotificationSync] 📥 Successfully received {remoteList.Count} items from server.");
        
        for (int i = 0; i < remoteList.Count; i++)
        {
            var item = remoteList[i];
            var days = item.daysOfWeekUtc != null ? string.Join(",", item.daysOfWeekUtc) : "null";
            SelvoroLog.Log($"[NotificationSync] [Item {i+1}/{remoteList.Count}] Key='{item.key}', Type='{item.scheduleType}', Enabled={item.enabled}, Title='{item.title}', FireAtUtc='{item.fireAtUtc}', FireTimeOfDayUtc='{item.fireTimeOfDayUtc}', Days='{days}', StartUtc='{item.startUtc}', EndUtc='{item.endUtc}'");
        }

        ApplySchedule(remoteList);
    }

    private void ApplySchedule(List<NotificationScheduleItem> remoteList)
    {
        SelvoroLog.Log("[NotificationSync] Applying schedule to local storage and Android system...");
        
        var local = LoadLocalState();
        SelvoroLog.Log($"[NotificationSync] Loaded local state from PlayerPrefs. Existing items count: {local.items.Count}");

        // Stored items are indexed by key, and items with an empty key are skipped; ToDictionary
        // needs each key to appear only once.
        var oldByKey = local.items
            .Where(x => !string.IsNullOrEmpty(x.key))
            .ToDictionary(x => x.key, x => x);

        // Duplicate remote keys collapse to the last one in the list; for example, two items with
        // key "a" keep the later one. Items with an empty key are never stored.
        var newByKey = remoteList
            .Where(x => !string.IsNullOrEmpty(x.key))
            .GroupBy(x => x.key)
            .ToDictionary(g => g.Key, g => g.Last());

            SelvoroLog.Log("[NotificationSync] Non-Android environment: Skipping actual AndroidNotification scheduling.");
            // The list is rebuilt from the remote items only, so keys missing from the server
            // disappear. Stored ids survive only if the signature is unchanged; otherwise they
            // reset to an empty list.
            local.items = newByKey.Values.Select(x => new LocalStoredItem
            {
                key = x.key,
                signature = GenerateSignature(x),
                notificationIds = oldByKey.TryGetValue(x.key, out var old) && old.signature == GenerateSignature(x) ? old.notificationIds : new List<int>()
            }).ToList();
            SaveLocalState(local);
            // Read back only so that the saved JSON can be logged.
            var rawJson = PlayerPrefs.GetString(LocalStateStorageKey, "");
            SelvoroLog.Log($"[NotificationSync] Saved PlayerPrefs '{LocalStateStorageKey}': {rawJson}");
            SelvoroLog.Log($"[NotificationSync] 🏁 Sync complete. Active registered keys: {local.items.Count}");
    }

    private static bool TryParseTimeSpanFlexible(string value, out TimeSpan result)
    {
        result = default;
        if (string.IsNullOrEmpty(value)) return false;
        // The exact formats are tried first and the general parse is the fallback; "9:05" matches
        // h\:mm and gives 9 h 5 min.
        var formats = new[] { @"hh\:mm\:ss", @"h\:mm\:ss", @"hh\:mm", @"h\:mm", "c" };
        return TimeSpan.TryParseExact(value, formats, CultureInfo.InvariantCulture, out result)
               || TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out result);
    }

    /// <summary>
    /// Only Hours, Minutes and Seconds are used, so any whole-day part of the TimeSpan is ignored.
    /// DateTimeOffset.MinValue means no occurrence falls before endUtc.
    /// </summary>
    private static DateTimeOffset CalculateNextDailyOccurrenceUtc(TimeSpan timeOfDayUtc, NotificationScheduleItem item)
    {
        var now = DateTimeOffset.UtcNow;
        var candidate = new DateTimeOffset(now.Year, now.Month, now.Day, timeOfDayUtc.Hours, timeOfDayUtc.Minutes, timeOfDayUtc.Seconds, TimeSpan.Zero);
        // For example, at 10:00 now with a 09:00 target, today has passed, so the result is
        // tomorrow at 09:00. An exactly equal time also moves on a day.
        if (candidate <= now) candidate = candidate.AddDays(1);

        if (TryParseUtc(item.startUtc, out var start) && candidate < start)
        {
            // The time is rebuilt on startUtc's date, and a day is added if it still falls before
            // start.
            candidate = new DateTimeOffset(start.Year, start.Month, start.Day, timeOfDayUtc.Hours, timeOfDayUtc.Minutes, timeOfDayUtc.Seconds, TimeSpan.Zero);
            if (candidate < start) candidate = candidate.AddDays(1);
        }

        if (TryParseUtc(item.endUtc, out var end) && candidate >= end) return DateTimeOffset.MinValue;
        return candidate;
    }

    private static DateTimeOffset CalculateNextWeeklyOccurrenceUtc(DayOfWeek targetDay, TimeSpan timeOfDayUtc, NotificationScheduleItem item)
    {
        var now = DateTimeOffset.UtcNow;
        // Days until the target weekday, from 0 to 6; for example, Friday (5) to Monday (1) gives
        // (1-5+7)%7 = 3.
        var diff = ((int)targetDay - (int)now.DayOfWeek + 7) % 7;
        var candidate = new DateTimeOffset(now.Year, now.Month, now.Day, timeOfDayUtc.Hours, timeOfDayUtc.Minutes, timeOfDayUtc.Seconds, TimeSpan.Zero).AddDays(diff);
        // The target is today but the time has passed, so it moves to next week.
        if (candidate <= now) candidate = candidate.AddDays(7);

        if (TryParseUtc(item.startUtc, out var start) && candidate < start)
        {
            while (candidate < start) candidate = candidate.AddDays(7);
        }

        if (TryParseUtc(item.endUtc, out var end) && candidate >= end) return DateTimeOffset.MinValue;
        return candidate;
    }

    private static bool IsInsideActiveWindow(NotificationScheduleItem item, DateTimeOffset fireUtc)
    {
        // Start is inclusive and end is exclusive; a missing or unparsable bound is not applied.
        if (TryParseUtc(item.startUtc, out var start) && fireUtc < start) return false;
        if (TryParseUtc(item.endUtc, out var end) && fireUtc >= end) return false;
        return true;
    }

    private static bool TryParseUtc(string value, out DateTimeOffset result)
    {
        result = default;
        if (string.IsNullOrEmpty(value)) return false;
        // A string without an offset is read as UTC, and one with an offset is converted to UTC.
        return DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result);
    }

    private static bool TryParseDayOfWeek(string day, out DayOfWeek result)
    {
        result = default;
        if (string.IsNullOrEmpty(day)) return false;
        // Only full English day names match, in any case and with surrounding spaces; "Mon"
        // returns false.
        switch (day.Trim().ToLowerInvariant())
        {
            case "monday": result = DayOfWeek.Monday; return true;
            case "tuesday": result = DayOfWeek.Tuesday; return true;
            case "wednesday": result = DayOfWeek.Wednesday; return true;
            case "thursday": result = DayOfWeek.Thursday; return true;
            case "friday": result = DayOfWeek.Friday; return true;
            case "saturday": result = DayOfWeek.Saturday; return true;
            case "sunday": result = DayOfWeek.Sunday; return true;
            default: return false;
        }
    }

    private string GenerateSignature(NotificationScheduleItem item)
    {
        // Days are sorted so a reordered day list gives the same signature.
        var days = item.daysOfWeekUtc != null ? string.Join(",", item.daysOfWeekUtc.OrderBy(d => d)) : "";
        // Any change to a listed field changes the string, which drops the stored ids in
        // ApplySchedule; the bool is written as "True" or "False".
        return string.Join("|",
            item.key,
            item.title,
            item.body,
            item.channelId,
            item.enabled,
            item.scheduleType,
            item.fireAtUtc ?? "",
            item.fireTimeOfDayUtc ?? "",
            days,
            item.startUtc ?? "",
            item.endUtc ?? ""
        );
    }

    /// <summary>
    /// JsonUtility needs [Serializable] and public fields to write these lists.
    /// </summary>
    [Serializable]
    private class LocalNotificationState
    {
        public List<LocalStoredItem> items = new();
    }

    [Serializable]
    private class LocalStoredItem
    {
        public string key;
        public string signature;
        public List<int> notificationIds = new();
    }

    /// <summary>
    /// A missing key, empty string, unparsable JSON or null result all give an empty state, so
    /// every signature then misses and the stored ids are reset.
    /// </summary>
    private LocalNotificationState LoadLocalState()
    {
        if (!PlayerPrefs.HasKey(LocalStateStorageKey)) return new LocalNotificationState();
        var json = PlayerPrefs.GetString(LocalStateStorageKey);
        if (string.IsNullOrEmpty(json)) return new LocalNotificationState();
        try
        {
            return JsonUtility.FromJson<LocalNotificationState>(json) ?? new LocalNotificationState();
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"[NotificationSync] Error parsing LocalState JSON: {ex.Message}");
            return new LocalNotificationState();
        }
    }

    private void SaveLocalState(LocalNotificationState state)
    {
        var json = JsonUtility.ToJson(state);
        PlayerPrefs.SetString(LocalStateStorageKey, json);
        // Writes the value to disk now instead of waiting for the app to quit.
        PlayerPrefs.Save();
    }
}
