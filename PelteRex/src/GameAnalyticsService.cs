/*
 * Thin GameAnalytics SDK wrapper: starts a session and, when enabled, sends only the event name as
 * a design event.
 */
using UnityEngine;
using GameAnalyticsSDK;
using System.Collections.Generic;

public class GameAnalyticsService
{
    public bool enabled;
    
    public void Initialize()
    {
        GameAnalytics.Initialize();
        SelvoroLog.Log("Analytics SDK session initialized");
    }
    
    public void LogEvent(string eventName, Dictionary<string, object> parameters = null)
    {
        if (!enabled) return;

        GameAnalytics.NewDesignEvent(eventName);
    }
}
