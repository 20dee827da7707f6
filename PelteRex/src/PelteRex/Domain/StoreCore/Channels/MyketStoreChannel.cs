/*
 * Aims the update, app-page and share links at one page constant, so the base update and app-page
 * actions open it via Application.OpenURL.
 */
using UnityEngine;

namespace PelteRex.Domain.StoreCore.Channels
{
  public sealed class MyketStoreChannel : StoreChannelBase
  {
    private const string AppPage = "https://myket.ir/app/com.valnelor.selvoro";

    public override StoreKind Kind => StoreKind.Myket;
    public override string DisplayName => "Myket";

    public override string UpdateUrl => AppPage;
    public override string AppPageUrl => AppPage;
    public override string ShareUrl => AppPage;

    public override bool SupportsRateComment => true;
    public override bool SupportsShare => true;

    public override StoreChannelActionResult OpenRatePage() => Unsupported("Rate/comment (Android only)");

    /// <summary>
    /// Shares the message and link as plain text on Android devices; elsewhere it logs and returns
    /// Unsupported.
    /// </summary>
    public override StoreChannelActionResult ShareApp(string message = null)
      => ShareOnAndroid(message);
  }
}
