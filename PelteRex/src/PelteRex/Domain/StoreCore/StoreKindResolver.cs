using System;
using System.Collections.Generic;

namespace PelteRex.Domain.StoreCore
{
  /// <summary>
  /// Single source of truth for mapping Unity scripting defines to <see cref="StoreKind"/>.
  /// One hidden STORE_* symbol is expected from the selected Unity Build Profile.
  /// </summary>
  public static class StoreKindResolver
  {
    private static readonly string[] CompiledStoreSymbols =
    {
#if STORE_PERSONAL
      StoreSymbols.Personal,
#endif
    };

    private static readonly StoreKind CompiledKind = FromDefines(CompiledStoreSymbols);

    /// <summary>Active store for this build (Unity Build Profile + Play Mode tags).</summary>
    public static StoreKind Current => CompiledKind;

    /// <summary>
    /// One hidden STORE_* symbol is expected. Zero or multiple profile store symbols safely resolve
    /// to Fake.
    /// </summary>
    public static StoreKind FromDefines(IEnumerable<string> defines)
    {
      if (defines == null)
        return StoreKind.Fake;

      HashSet<string> set = new HashSet<string>(defines, StringComparer.Ordinal);
      StoreKind resolved = StoreKind.Fake;
      int observedStoreSymbols = 0;

      foreach (string symbol in StoreSymbols.All)
      {
        if (!set.Contains(symbol))
          continue;

        resolved = KindForSymbol(symbol);
        observedStoreSymbols++;
      }

      return observedStoreSymbols == 1 ? resolved : StoreKind.Fake;
    }

    public static string SymbolFor(StoreKind store)
    {
      switch (store)
      {
        case StoreKind.Bazaar: return StoreSymbols.Bazaar;
        case StoreKind.Myket: return StoreSymbols.Myket;
        case StoreKind.GooglePlay: return StoreSymbols.GooglePlay;
        case StoreKind.AppStore: return StoreSymbols.AppStore;
        case StoreKind.Steam: return StoreSymbols.Steam;
        case StoreKind.Personal: return StoreSymbols.Personal;
        default: return string.Empty;
      }
    }

    public static StoreKind KindForSymbol(string symbol)
    {
      foreach (StoreKind value in Enum.GetValues(typeof(StoreKind)))
      {
        if (value == StoreKind.Fake)
          continue;

        if (string.Equals(SymbolFor(value), symbol, StringComparison.Ordinal))
          return value;
      }

      return StoreKind.Fake;
    }
  }
}
