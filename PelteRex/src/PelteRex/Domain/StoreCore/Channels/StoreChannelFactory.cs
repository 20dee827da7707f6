/*
 * Builds the channel instance for the store kind that StoreKindResolver fixes at compile time.
 */
using PelteRex.Domain.StoreCore;

namespace PelteRex.Domain.StoreCore.Channels
{
  public static class StoreChannelFactory
  {
    public static IStoreChannel Create()
    {
      StoreKind kind = ResolveKindFromDefines();
      switch (kind)
      {
        case StoreKind.Bazaar: return new BazaarStoreChannel();
        case StoreKind.Myket: return new MyketStoreChannel();
        case StoreKind.Personal: return new PersonalStoreChannel();
        case StoreKind.GooglePlay: return new GooglePlayStoreChannel();
        case StoreKind.AppStore: return new AppStoreChannel();
        case StoreKind.Steam: return new SteamStoreChannel();
        // Fake and any other StoreKind value fall back to FakeStoreChannel, so an unresolved build
        // still gets a usable channel whose actions report Unsupported.
        default: return new FakeStoreChannel();
      }
    }

    public static StoreKind ResolveKindFromDefines()
    {
      return StoreKindResolver.Current;
    }
  }
}
