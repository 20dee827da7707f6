/*
 * Lazily creates the channel on the first read of Current and reuses it afterwards.
 */
namespace PelteRex.Domain.StoreCore.Channels
{
  public static class StoreChannelManager
  {
    private static IStoreChannel _current;

    public static IStoreChannel Current
    {
      get { return _current ?? (_current = StoreChannelFactory.Create()); }
    }
  }
}
