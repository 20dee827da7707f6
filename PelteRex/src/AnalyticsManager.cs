using GameAnalyticsSDK;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Persistent singleton that fans each design event out to GameAnalytics and, when enabled, the
/// Metabase batcher, and runs the timed interval senders.
/// </summary>
public class AnalyticsManager : MonoBehaviour
{
    public static AnalyticsManager Instance { get; private set; }

    [Header("Config")]
    public AnalyticsConfig config;

    private GameAnalyticsService gameAnalyticsService;
    private MetaBaseService metaBaseService;

    #region Interval Sender Registry
    /// <summary>
    /// Declared but never read or written by the shown code; only activeIntervalSenders tracks
    /// running senders.
    /// </summary>
    private Dictionary<string, float>              activeTimers         = new();
    private Dictionary<string, Coroutine>          activeIntervalSenders = new();
    #endregion

    private void Awake()
    {
        // First instance wins; later copies destroy their whole GameObject and skip service setup.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject); 
            return;
        }

        DontDestroyOnLoad(gameObject);
        // Requires config to be assigned in the inspector; a null config throws here.
        InitializeServices();
    }

    private void InitializeServices()
    {
        gameAnalyticsService = new GameAnalyticsService
        {
            enabled = config.enableGameAnalytics
        };

        // The service also checks enabled per event, so skipping Initialize and the flag together
        // keep the SDK untouched when disabled.
        if (config.enableGameAnalytics)
            gameAnalyticsService.Initialize();

        if (config.enableMetabase)
        {
            // MetaBaseService is a MonoBehaviour so it can run its batch coroutine; it lives on
            // this persistent object.
            metaBaseService = gameObject.AddComponent<MetaBaseService>();
            metaBaseService.Initialize();
        }
    }

    /// <summary>
    /// Static entry point; events logged before Awake runs are dropped with a warning, not queued.
    /// </summary>
    public static void LogEvent(string eventName, Dictionary<string, object> parameters = null)
    {
        if (Instance == null)
        {
            SelvoroLog.Warning("AnalyticsManager not initialized!");
            return;
        }
        SelvoroLog.Log("NewDesignEvent: <color=orange>" + eventName);
        Instance.SendEvent(eventName, parameters);
    }

    private void SendEvent(string eventName, Dictionary<string, object> parameters)
    {
        // Null-conditional calls let either service be absent without checks at the call site.
        gameAnalyticsService?.LogEvent(eventName, parameters);
        metaBaseService?.LogEvent(eventName, parameters);
        _ = PelteRex.Domain.Attribution.SelvoroTracker.TrackEvent(eventName, parameters);
    }

    #region Scheduled Interval Sender

    /// <summary>
    /// Sends {baseEventName}Time1, Time2 ... TimeN at intervalSeconds intervals.
    /// Stops automatically after maxEvents are sent.
    /// Starting a new sender for the same baseEventName cancels the previous one.
    /// </summary>
    /// <param name="baseEventName">
    /// e.g. "RazigamestartOnline" => sends "RazigamestartOnlineTime1", "RazigamestartOnlineTime2" ...
    /// </param>
    /// <param name="maxEvents">Total number of events to send before stopping.</param>
    /// <param name="intervalSeconds">Seconds between each send.</param>
    public static void StartIntervalSender(string baseEventName, int maxEvents = 5, float intervalSeconds = 60f)
    {
        if (Instance == null)
        {
            SelvoroLog.Warning("AnalyticsManager not initialized!");
            return;
        }

        // Cancel any previously running sender for this base name
        StopIntervalSender(baseEventName);

        // The coroutine runs on the singleton, so it survives scene loads and outlives the caller
        // unless stopped explicitly.
        Coroutine c = Instance.StartCoroutine(Instance.IntervalSenderCoroutine(baseEventName, maxEvents, intervalSeconds));
        Instance.activeIntervalSenders[baseEventName] = c;

        SelvoroLog.Log($"[IntervalSender] Started: {baseEventName} | Every {intervalSeconds}s | Max {maxEvents} events");
    }

    /// <summary>
    /// Immediately cancels the scheduled sender for the given base event name.
    /// </summary>
    public static void StopIntervalSender(string baseEventName)
    {
        // Unknown names are ignored, so calling this repeatedly or for a finished sender is
        // harmless.
        if (Instance == null) return;

        if (Instance.activeIntervalSenders.TryGetValue(baseEventName, out Coroutine running))
        {
            if (running != null)
                Instance.StopCoroutine(running);

            Instance.activeIntervalSenders.Remove(baseEventName);
            SelvoroLog.Log($"[IntervalSender] Stopped: {baseEventName}");
        }
    }

    private IEnumerator IntervalSenderCoroutine(string baseEventName, int maxEvents, float intervalSeconds)
    {
        // Sends happen after each wait, so the first event fires one interval after start;
        // maxEvents of 0 or less sends nothing and just clears the entry.
        for (int i = 1; i <= maxEvents; i++)
        {
            // Yield until the next interval — uses realtime so it works even when Time.timeScale is 0
            yield return new WaitForSecondsRealtime(intervalSeconds);

            // Suffixes are 1-based, e.g. "X" with three events gives XTime1, XTime2, XTime3.
            string eventName = baseEventName + "Time" + i;
            LogEvent(eventName);   // Goes through both GameAnalytics + MetaBase

            SelvoroLog.Log($"[IntervalSender] Sent: {eventName} ({i}/{maxEvents})");
        }

        // Clean up registry entry once done
        activeIntervalSenders.Remove(baseEventName);
        SelvoroLog.Log($"[IntervalSender] Completed: {baseEventName}");
    }

    #endregion
}
