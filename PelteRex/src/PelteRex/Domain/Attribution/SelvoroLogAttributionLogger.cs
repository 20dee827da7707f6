namespace PelteRex.Domain.Attribution
{
  /// <summary>
  /// Adapter from the shared attribution logger contract to the project's standard log system.
  /// </summary>
  public sealed class SelvoroLogAttributionLogger : IAttributionLogger
  {
    private readonly bool debugEnabled;

    public SelvoroLogAttributionLogger(bool debugEnabled = false)
    {
      this.debugEnabled = debugEnabled;
    }

    public bool IsEnabled(AttributionLogLevel level)
    {
      // Debug-level messages pass only with debugEnabled; everything is muted when
      // SelvoroLog.EnableLogs is false.
      return (level >= AttributionLogLevel.Info || debugEnabled) && SelvoroLog.EnableLogs;
    }

    public void Log(AttributionLogLevel level, string message)
    {
      if (!IsEnabled(level))
        return;

      switch (level)
      {
        case AttributionLogLevel.Error:
          SelvoroLog.Error("[Attribution] " + message);
          break;
        case AttributionLogLevel.Warning:
          SelvoroLog.Warning("[Attribution] " + message);
          break;
        case AttributionLogLevel.Info:
          SelvoroLog.Info("[Attribution] " + message);
          break;
        // Levels below Info go to the plain SelvoroLog.Log.
        default:
          SelvoroLog.Log("[Attribution] " + message);
          break;
      }
    }
  }
}
