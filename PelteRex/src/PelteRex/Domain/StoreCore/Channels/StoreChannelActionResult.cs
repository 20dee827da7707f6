namespace PelteRex.Domain.StoreCore.Channels
{
  /// <summary>
  /// Outcome of opening a store page or the share sheet.
  /// </summary>
  public enum StoreChannelActionResult
  {
    Success,
    Failed,
    Unsupported
  }
}
