/*
 * Holds the shared package name and the one URL opener that the channel base uses for update and
 * app-page actions.
 */
using UnityEngine;

namespace PelteRex.Domain.StoreCore.Channels
{
  /// <summary>
  /// URL helpers for store channels.
  /// </summary>
  internal static class StoreChannelAndroid
  {
    public const string AppPackageName = "com.valnelor.selvoro";

    public static StoreChannelActionResult OpenUrl(string url)
    {
      if (string.IsNullOrEmpty(url))
        return StoreChannelActionResult.Unsupported;

      // Failures inside OpenURL are logged with the URL and reported as Failed rather than thrown.
      try
      {
        Application.OpenURL(url);
        return StoreChannelActionResult.Success;
      }
      catch (System.Exception ex)
      {
        StoreLog.Error($"OpenURL failed ({url}): {ex.Message}");
        return StoreChannelActionResult.Failed;
      }
    }
  }
}
