/*
 * Queues analytics events in memory and, every flushInterval seconds, appends them to a JSON file
 * under persistentDataPath. When the network is reachable it then posts the oldest events from
 * that file in batches, wrapped with device and app metadata, and removes them only after a
 * successful post. The file is capped at maxStoredEvents, dropping the oldest events. The
 * _isSending flag keeps at most one post in flight. Initialize must run first, because it sets the
 * file path, the metadata template and the sender loop.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Networking;

public class MetaBaseService : MonoBehaviour
{
  

    [Header("Batch & Timing Settings")]
    [SerializeField] private int maxBatchSize = 100;
    /// <summary>
    /// Used with WaitForSeconds, so it is scaled time: flushing stalls while Time.timeScale is 0.
    /// </summary>
    [SerializeField] private float flushInterval = 10f;

    [Header("Storage Settings")]
    [SerializeField] private int maxStoredEvents = 50000;

    // In-Memory Queue
    private readonly List<EventFlatDto> _eventQueue = new();
    
    /// <summary>
    /// Template built once; CreatePayload copies it for every batch and refreshes AccountId.
    /// </summary>
    private AnalyticsRequestFlatDto _baseRequest;
    private string _sessionId;
    private string _offlineFilePath;
    /// <summary>
    /// While true, the loop skips both flushing and sending, so new events stay in memory until the
    /// post ends.
    /// </summary>
    private bool _isSending;

    public void Initialize()
    {
        _sessionId = Guid.NewGuid().ToString();
        
        _offlineFilePath = Path.Combine(Application.persistentDataPath, "analytics_events.json");
        
        // Country, InstallStore, Carrier and AppBuild are fixed values rather than read from the
        // device.
        _baseRequest = new AnalyticsRequestFlatDto
        {
            DeviceGuid = SystemInfo.deviceUniqueIdentifier,
            AccountId = SelvoroManager.instance?.userData?.user?.Id ?? default,
            Country = "IR",
            Language = Application.systemLanguage.ToString(),
            Timezone = TimeZoneInfo.Local.Id,
            AppSessionId = _sessionId,
            AppId = Application.identifier,
            BundleId = Application.identifier,
            AppVersion = Application.version,
            AppBuild = GetAndroidBuildNumber(),
            InstallStore = "CafeBazaar",
            Environment = Debug.isDebugBuild ? "development" : "production",
            Platform = Application.platform.ToString(),
            OsVersion = SystemInfo.operatingSystem,
            Manufacturer = GetManufacturer(),
            Model = SystemInfo.deviceModel,
            Carrier = "unknown",
            ScreenSize = $"{Screen.width}x{Screen.height}",
            EventSource = "client",
            EventOrigin = "unity"
        };

        StartCoroutine(BatchSenderCoroutine());
        SelvoroLog.Log("[MetaBaseService] Initialized");
    }
    
    // ---------------------------
    // LOGGING METHODS
    // ---------------------------
    public void LogEvent(string eventType, string category = "general", string action = "", Dictionary<string, object> parameters = null)
    {
        // No disk I/O here; an event reaches the file only at the next flush.
        var newEvent = CreateEvent(eventType, category, action, parameters);
        _eventQueue.Add(newEvent); // Adds to memory instantly
    }

    /// <summary>
    /// AnalyticsManager's calls land here, with category "general" and an empty action.
    /// </summary>
    public void LogEvent(string eventType, Dictionary<string, object> parameters)
    {
        LogEvent(eventType, "general", string.Empty, parameters);
    }

    private EventFlatDto CreateEvent(string eventType, string category, string action, Dictionary<string, object> parameters)
    {
        // Each id is parsed from its string form and stays null when missing or out of range; for
        // example, a game id above 32767 fails the short parse. Only the first present is used.
        var gamesManager = SelvoroManager.Instance?.gamesManager;
        var room = gamesManager?.ActiveRoom;
        short? gameId = null;
        if (short.TryParse(gamesManager?.ActiveGame?.Id.ToString(), out var parsedGameId)) gameId = parsedGameId;
        long? roomId = null;
        if (long.TryParse(room?.Id.ToString(), out var parsedRoomId)) roomId = parsedRoomId;
        long? presentId = null;
        if (room?.Presents != null && room.Presents.Count > 0 && long.TryParse(room.Presents[0].Id.ToString(), out var parsedPresentId))
            presentId = parsedPresentId;

        return new EventFlatDto
        {
            SchemaVersion = 1,
            EventUuid = Guid.NewGuid().ToString(),
            EventType = null, // عدم ارسال فیلد تکراری
            EventCategory = category,
            EventAction = action,
            ClientTsMs = DateTime.UtcNow,
            TimezoneOffsetMin = (int?)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes,
            GameId = gameId,
            RoomId = roomId,
            PresentId = presentId,
            EventString = eventType
        };
    }

    // ---------------------------
    // SENDING ENGINE
    // ---------------------------
    private IEnumerator BatchSenderCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(flushInterval);

            if (_isSending) continue;

            // 1. Move memory events to file
            FlushMemoryQueue();

            // 2. Check Network
            if (Application.internetReachability == NetworkReachability.NotReachable) continue;

            // 3. Load from file
            var dbEvents = LoadEventsFromDisk();
            if (dbEvents.Count == 0) continue;

            // Oldest events go first. With 250 stored, 100 are sent; on success they are removed
            // and 150 wait for later ticks.
            int sendCount = Mathf.Min(maxBatchSize, dbEvents.Count);
            var batchToSend = dbEvents.GetRange(0, sendCount);
            // SendBatch sets _isSending before its first yield, so the flag is already true when
            // StartCoroutine returns.
            var payload = CreatePayload(batchToSend);

            // 4. Send
            StartCoroutine(SendBatch(payload, sendCount));
        }
    }

    private void FlushMemoryQueue()
    {
        if (_eventQueue.Count == 0) return;
        // The queue is cleared even if the save failed, so those events are dropped.
        SaveEventsToDisk(_eventQueue);
        _eventQueue.Clear();
    }

    /// <summary>
    /// Polls the task every frame. On failure the file is left unchanged and the same batch is
    /// retried on a later tick.
    /// </summary>
    private IEnumerator SendBatch(AnalyticsRequestFlatDto payload, int batchSize)
    {
        _isSending = true;
       
        // Dump the entire payload JSON before it leaves the device
        string debugJson = Newtonsoft.Json.JsonConvert.SerializeObject(payload, Formatting.Indented);
        SelvoroLog.Log($"[MetaBaseService] PREPARING TO SEND:\n{debugJson}");
        AnalyticsApi api = new AnalyticsApi(SelvoroManager.Instance);
        var task = api.PostEvents(payload);

        yield return new WaitUntil(() => task.IsCompleted);

        bool isSuccess = false;
        if (task.Exception != null)
        {
            SelvoroLog.Error($"[MetaBaseService] Request Exception: {task.Exception}");
        }
        else
        {
            isSuccess = task.Result;
        }

        if (isSuccess)
        {
            // Removal is by count from the front. This holds only because no flush runs while
            // sending, so the front is still the batch that was posted.
            RemoveSentEventsFromDisk(batchSize);
            SelvoroLog.Log($"[MetaBaseService] Successfully sent {batchSize} events.");
        }
        else
        {
            SelvoroLog.Warning("[MetaBaseService] Send failed. Retrying in next interval.");
        }

        _isSending = false;
    }

    // ---------------------------
    // HELPERS & FILE STORAGE
    // ---------------------------
    private AnalyticsRequestFlatDto CreatePayload(List<EventFlatDto> events)
    {
        // Refreshed per batch so a login after Initialize is reflected.
        _baseRequest.AccountId = SelvoroManager.Instance?.userData?.user?.Id ?? default;
        return new AnalyticsRequestFlatDto
        {
            DeviceGuid = _baseRequest.DeviceGuid,
            AccountId = _baseRequest.AccountId,
            Country = _baseRequest.Country,
            Language = _baseRequest.Language,
            Timezone = _baseRequest.Timezone,
            AppSessionId = _baseRequest.AppSessionId,
            AppId = _baseRequest.AppId,
            BundleId = _baseRequest.BundleId,
            AppVersion = _baseRequest.AppVersion,
            AppBuild = _baseRequest.AppBuild,
            InstallStore = _baseRequest.InstallStore,
            Environment = _baseRequest.Environment,
            Platform = _baseRequest.Platform,
            OsVersion = _baseRequest.OsVersion,
            Manufacturer = _baseRequest.Manufacturer,
            Model = _baseRequest.Model,
            ConnectionType = GetConnectionType(),
            Carrier = _baseRequest.Carrier,
            ScreenSize = _baseRequest.ScreenSize,
            EventSource = _baseRequest.EventSource,
            EventOrigin = _baseRequest.EventOrigin,
            Events = events
        };
    }

    // -- File Storage Logic --
    private void SaveEventsToDisk(List<EventFlatDto> newEvents)
    {
        try
        {
            // Read-modify-write of the whole file. For example, 49,990 stored plus 20 new events
            // gives 50,010, and the first 10 are dropped.
            var existingEvents = LoadEventsFromDisk();
            existingEvents.AddRange(newEvents);
            if (existingEvents.Count > maxStoredEvents)
            {
                existingEvents.RemoveRange(0, existingEvents.Count - maxStoredEvents);
            }
            File.WriteAllText(_offlineFilePath, JsonConvert.SerializeObject(existingEvents));
        }
        catch (Exception ex) { SelvoroLog.Error("[MetaBaseService] Disk Save Error: " + ex); }
    }

    private List<EventFlatDto> LoadEventsFromDisk()
    {
        try
        {
            // A missing or unreadable file counts as empty, and the next save overwrites it.
            if (!File.Exists(_offlineFilePath)) return new();
            string json = File.ReadAllText(_offlineFilePath);
            return JsonConvert.DeserializeObject<List<EventFlatDto>>(json) ?? new();
        }
        catch { return new(); }
    }

    private void RemoveSentEventsFromDisk(int sentCount)
    {
        var expertEvents = LoadEventsFromDisk();
        // Deletes the file when every stored event was sent.
        if (expertEvents.Count <= sentCount)
        {
            if (File.Exists(_offlineFilePath)) File.Delete(_offlineFilePath);
            return;
        }
        expertEvents.RemoveRange(0, sentCount);
        File.WriteAllText(_offlineFilePath, JsonConvert.SerializeObject(expertEvents));
    }

    private string GetConnectionType() => Application.internetReachability switch
    {
        NetworkReachability.ReachableViaLocalAreaNetwork => "wifi",
        NetworkReachability.ReachableViaCarrierDataNetwork => "cellular",
        _ => "none"
    };
    
    /// <summary>
    /// Takes the first space-separated word of the device model.
    /// </summary>
    private string GetManufacturer()
    {
        if (!string.IsNullOrEmpty(SystemInfo.deviceModel))
        {
            string[] parts = SystemInfo.deviceModel.Split(' ');
            return parts.Length > 0 ? parts[0] : "unknown";
        }
        return "unknown";
    }
    
    private string GetAndroidBuildNumber() => "1";
}
