/*
 * Points the update, app-page and share links at one page constant, so the base update and
 * app-page actions open it with Application.OpenURL.
 */
using UnityEngine;

namespace PelteRex.Domain.StoreCore.Channels
{
  public sealed class BazaarStoreChannel : StoreChannelBase
  {
    private const string AppPage = "https://cafebazaar.ir/app/com.valnelor.selvoro";
    private const string BazaarPackage = "com.farsitel.bazaar";

    public override StoreKind Kind => StoreKind.Bazaar;
    public override string DisplayName => "Cafe Bazaar";

    public override string UpdateUrl => AppPage;
    public override string AppPageUrl => AppPage;
    public override string ShareUrl => AppPage;

    public override bool SupportsRateComment => true;
    public override bool SupportsShare => true;

    public override StoreChannelActionResult OpenRatePage() => Unsupported("Rate/comment (Android only)");

    /// <summary>
    /// Sends the message and page link as one plain-text Android share; elsewhere it logs and
    /// returns Unsupported.
    /// </summary>
    public override StoreChannelActionResult ShareApp(string message = null)
      => ShareOnAndroid(message);
  }
}
