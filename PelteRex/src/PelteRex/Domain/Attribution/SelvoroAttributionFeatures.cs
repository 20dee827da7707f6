namespace PelteRex.Domain.Attribution
{
  /// <summary>
  /// Which optional attribution SDKs this build compiles in, from the SELVORO_ATTRIBUTION_* defines.
  /// </summary>
  public static class SelvoroAttributionFeatures
  {
#if SELVORO_ATTRIBUTION_APPSFLYER
    public const bool AppsFlyer = true;
#else
    public const bool AppsFlyer = false;
#endif
#if SELVORO_ATTRIBUTION_ADJUST
    public const bool Adjust = true;
#else
    public const bool Adjust = false;
#endif
#if SELVORO_ATTRIBUTION_BYTEBREW
    public const bool ByteBrew = true;
#else
    public const bool ByteBrew = false;
#endif
  }
}
