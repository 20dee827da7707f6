using UnityEngine;

namespace PelteRex.Domain.StoreCore.Channels
{
  /// <summary>
  /// Base implementation: all features unsupported until a store overrides.
  /// </summary>
  public abstract class StoreChannelBase : IStoreChannel
  {
    public abstract StoreKind Kind { get; }
    public abstract string DisplayName { get; }

    public virtual string AppPackageName => StoreChannelAndroid.AppPackageName;
    public virtual string UpdateUrl => string.Empty;
    public virtual string AppPageUrl => string.Empty;
    public virtual string ShareUrl => string.Empty;

    public virtual bool SupportsRateComment => false;
    public virtual bool SupportsUpdate => !string.IsNullOrEmpty(UpdateUrl);
    public virtual bool SupportsAppPage => !string.IsNullOrEmpty(AppPageUrl);
    public virtual bool SupportsShare => false;

    public virtual StoreChannelActionResult OpenRatePage() => Unsupported("Rate/comment");

    public virtual StoreChannelActionResult OpenUpdatePage()
    {
      if (!SupportsUpdate)
        return Unsupported("Update page");

      return StoreChannelAndroid.OpenUrl(UpdateUrl);
    }

    public virtual StoreChannelActionResult OpenAppPage()
    {
      if (!SupportsAppPage)
        return Unsupported("App page");

      return StoreChannelAndroid.OpenUrl(AppPageUrl);
    }

    public virtual StoreChannelActionResult ShareApp(string message = null) => Unsupported("Share");

    protected StoreChannelActionResult Unsupported(string feature)
    {
      StoreLog.Warning($"[{DisplayName}] {feature} is not supported.");
      return StoreChannelActionResult.Unsupported;
    }

    protected StoreChannelActionResult ShareOnAndroid(string message)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
      try
      {
        using AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        using AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        using AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");
        intent.Call<AndroidJavaObject>("setAction", "android.intent.action.SEND");
        intent.Call<AndroidJavaObject>("setType", "text/plain");
        intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT",
          BuildShareText(message, ShareUrl));

        using AndroidJavaClass jClass = new AndroidJavaClass("android.content.Intent");
        string chooserTitle = "Share";
        using AndroidJavaObject chooser = jClass.CallStatic<AndroidJavaObject>(
          "createChooser", intent, chooserTitle);
        activity.Call("startActivity", chooser);
        return StoreChannelActionResult.Success;
      }
      catch (System.Exception ex)
      {
        StoreLog.Error($"Share failed: {ex.Message}");
        return StoreChannelActionResult.Failed;
      }
#else
      return Unsupported("Share (Android only)");
#endif
    }

    protected static string BuildShareText(string message, string url)
    {
      if (string.IsNullOrEmpty(message))
        return url ?? string.Empty;
      if (string.IsNullOrEmpty(url))
        return message;

      return message + "\n" + url;
    }
  }
}
