/*
 * Thin wrapper over the GameAnalytics SDK. The constructor starts the SDK, and each static method
 * passes a design or progression event straight to the matching SDK overload.
 */
using GameAnalyticsSDK;

public class AnalyticsControll
{
    /// <summary>
    /// Initialization happens only here, so an instance must be constructed before any static
    /// forwarder sends events.
    /// </summary>
    public AnalyticsControll() {
        GameAnalytics.Initialize();
    }
    public static void NewDesignEvent(string eventName)
    {
        GameAnalytics.NewDesignEvent(eventName);
    }
    public static void NewDesignEvent(string eventName, float eventValue)
    {
        GameAnalytics.NewDesignEvent(eventName, eventValue);
    }
    public static void NewProgressionEvent(GAProgressionStatus status, string progression01)
    {
        GameAnalytics.NewProgressionEvent(status, progression01);
    }
    public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02)
    {
        GameAnalytics.NewProgressionEvent(status, progression01, progression02);
    }
    public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03)
    {
        GameAnalytics.NewProgressionEvent(status, progression01, progression02, progression03);
    }
}
