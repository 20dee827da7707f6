namespace PelteRex.Domain.StoreCore
{
  /// <summary>
  /// Thin wrapper over <see cref="SelvoroLog"/> for Store-domain messages.
  /// The prefix is applied once here instead of at every call site.
  /// </summary>
  public static class StoreLog
  {
    /// <summary>
    /// Prepended with a space to every message, so all Store-domain lines can be filtered by this
    /// tag.
    /// </summary>
    private const string Prefix = "[Store]";

    /// <summary>
    /// Info goes through SelvoroLog.Log.
    /// </summary>
    public static void Info(string message) => SelvoroLog.Log(Prefix + " " + message);
    public static void Warning(string message) => SelvoroLog.Warning(Prefix + " " + message);
    public static void Error(string message) => SelvoroLog.Error(Prefix + " " + message);
  }
}
