/*
 * Declares the App Store channel, inheriting every base default, so all store-page actions report
 * Unsupported.
 */
using UnityEngine;

namespace PelteRex.Domain.StoreCore.Channels
{
  /// <summary>
  /// App Store channel.
  /// </summary>
  public sealed class AppStoreChannel : StoreChannelBase
  {
    public override StoreKind Kind => StoreKind.AppStore;
    public override string DisplayName => "App Store";
  }
}
