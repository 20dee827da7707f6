/*
 * Google Play channel with only kind and name; every store action falls back to the base
 * Unsupported result.
 */
using UnityEngine;

namespace PelteRex.Domain.StoreCore.Channels
{
  /// <summary>
  /// Google Play channel.
  /// </summary>
  public sealed class GooglePlayStoreChannel : StoreChannelBase
  {
    public override StoreKind Kind => StoreKind.GooglePlay;
    public override string DisplayName => "Google Play";
  }
}
