/*
 * Steam channel with only kind and name; all store actions return Unsupported.
 */
using UnityEngine;

namespace PelteRex.Domain.StoreCore.Channels
{
  /// <summary>
  /// Steam channel.
  /// </summary>
  public sealed class SteamStoreChannel : StoreChannelBase
  {
    public override StoreKind Kind => StoreKind.Steam;
    public override string DisplayName => "Steam";
  }
}
