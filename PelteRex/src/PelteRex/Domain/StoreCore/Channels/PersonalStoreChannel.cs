namespace PelteRex.Domain.StoreCore.Channels
{
  /// <summary>
  /// Personal channel. Supports update, app page and share actions through the site URL.
  /// </summary>
  public sealed class PersonalStoreChannel : StoreChannelBase
  {
    /// <summary>
    /// A non-empty URL makes SupportsUpdate and SupportsAppPage true through the base class.
    /// </summary>
    private const string SiteUrl = "https://app.example";

    public override StoreKind Kind => StoreKind.Personal;
    public override string DisplayName => "Personal";

    public override string UpdateUrl => SiteUrl;
    public override string AppPageUrl => SiteUrl;
    public override string ShareUrl => SiteUrl;

    /// <summary>
    /// Share is declared supported, yet outside Android device builds ShareOnAndroid returns
    /// Unsupported.
    /// </summary>
    public override bool SupportsShare => true;

    public override StoreChannelActionResult ShareApp(string message = null)
      => ShareOnAndroid(message);
  }
}
