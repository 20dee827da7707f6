using UnityEngine;

namespace PelteRex.Domain.Attribution
{
  /// <summary>
  /// Creates and initializes the hub from Resources before any passive scene UI can exist.
  /// An auto-install asset must revert autoInitializeOnStartup to false before a scene bootstrap
  /// owns the lifecycle; duplicate hubs are never created.
  /// </summary>
  public static class SelvoroAttributionAutoInstall
  {
    /// <summary>
    /// Guards against a second run in the same session; it is never reset.
    /// </summary>
    private static bool attempted;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Install()
    {
      // Set before any check, so an early return still prevents later attempts.
      if (attempted)
        return;

      attempted = true;
      // A bootstrap already registered in Awake owns the lifecycle, so no second host is made.
      if (SelvoroAttributionBootstrap.HasInstance)
        return;

      AttributionConfig config = Resources.Load<AttributionConfig>(SelvoroAttributionBootstrap.DefaultConfigResourcePath);
      // A missing asset or a disabled flag leaves setup to a scene component.
      if (config == null || !config.autoInitializeOnStartup)
        return;

      GameObject host = new GameObject("SelvoroAttribution");
      // Kept across scene loads so the hub is not destroyed with the first scene.
      Object.DontDestroyOnLoad(host);
      // Adding the component runs its Awake at once, which loads the same Resources config.
      host.AddComponent<SelvoroAttributionBootstrap>();
    }
  }
}
