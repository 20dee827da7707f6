/*
 * Fallback channel for unknown or ambiguous store builds; every action reports Unsupported.
 */
namespace PelteRex.Domain.StoreCore.Channels
{
  public sealed class FakeStoreChannel : StoreChannelBase
  {
    public override StoreKind Kind => StoreKind.Fake;
    public override string DisplayName => "Fake";
  }
}
