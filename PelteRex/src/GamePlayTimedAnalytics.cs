using UnityEngine;

/// <summary>
/// Attach to a MonoBehaviour inside the Game scene.
/// Automatically starts an interval analytics event on enable and
/// cancels it cleanly on disable (scene unload, destroy, etc.).
///
/// Event name is built as: {GameName}{ModeTag}Time{n}
///   e.g. "Razigamestart" + ":Game:Online:" + "Time1"
///
/// Game name comes from SelvoroManager.Instance.gamesManager.ActiveGame.Name
/// Mode comes from SelvoroManager.Instance.gamesManager.ActiveGame.GameMode
/// </summary>
public class GamePlayTimedAnalytics : MonoBehaviour
{
    /// <summary>
    /// Compared against the integer value of GameMode; any other value, including a missing mode,
    /// counts as offline.
    /// </summary>
    private const int OnlineGameMode = 32;

    [Header("Settings")]
    [SerializeField] private string onlineBaseEvent   = ":Game:Online:";
    [SerializeField] private string offlineBaseEvent  = ":Game:Offline:";
    [SerializeField] private int    maxEvents         = 5;
    [SerializeField] private float  intervalSeconds   = 60f;  // 1 minute

    // Stored so we can cancel the exact same string on disable
    private string _activeBaseEvent;

    private void OnEnable()
    {
        // A null GameMode collapses to 0 and is treated as offline; SelvoroManager, gamesManager
        // and ActiveGame must already exist or this throws.
        int      mode     = (int?)SelvoroManager.Instance.gamesManager.ActiveGame.GameMode ?? default; // null-safe
        string   gameName = SelvoroManager.Instance.gamesManager.ActiveGame.Name;

        string   modeTag  = mode == OnlineGameMode ? onlineBaseEvent : offlineBaseEvent;

        // The same string is kept so OnDisable stops exactly the sender started here; a new enable
        // with the same game restarts its count.
        _activeBaseEvent  = gameName + modeTag;   // e.g. "Razigamestart:Game:Online:"
        
        AnalyticsManager.StartIntervalSender(_activeBaseEvent, maxEvents, intervalSeconds);

        SelvoroLog.Log($"[GamePlayTimedAnalytics] Started | Mode: {(mode == OnlineGameMode ? "Online" : "Offline")} | Event: {_activeBaseEvent}");
    }

    private void OnDisable()
    {
        // Guards against a disable with no matching enable, and clearing afterwards makes a second
        // disable a no-op.
        if (!string.IsNullOrEmpty(_activeBaseEvent))
        {
            AnalyticsManager.StopIntervalSender(_activeBaseEvent);
            SelvoroLog.Log($"[GamePlayTimedAnalytics] Stopped | Event: {_activeBaseEvent}");
            _activeBaseEvent = null;
        }
    }
}
