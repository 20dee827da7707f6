namespace PelteRex.Domain.StoreCore.Channels
{
  /// <summary>
  /// A store's pages and sharing: update, rate and app pages and the app's share link.
  /// </summary>
  public interface IStoreChannel
  {
    StoreKind Kind { get; }
    string DisplayName { get; }
    string AppPackageName { get; }
    string UpdateUrl { get; }
    string AppPageUrl { get; }
    string ShareUrl { get; }
    bool SupportsRateComment { get; }
    bool SupportsUpdate { get; }
    bool SupportsAppPage { get; }
    bool SupportsShare { get; }
    StoreChannelActionResult OpenRatePage();
    StoreChannelActionResult OpenUpdatePage();
    StoreChannelActionResult OpenAppPage();
    StoreChannelActionResult ShareApp(string message = null);
  }
}
