/*
 * Scripting-define names for each store kind; All fixes the order StoreKindResolver scans, and
 * SymbolFor maps each kind back to one of these.
 */
namespace PelteRex.Domain.StoreCore
{
  public static class StoreSymbols
  {
    public const string Bazaar = "STORE_BAZAAR";
    public const string Myket = "STORE_MYKET";
    public const string GooglePlay = "STORE_GOOGLE_PLAY";
    public const string AppStore = "STORE_APP_STORE";
    public const string Steam = "STORE_STEAM";
    public const string Personal = "STORE_PERSONAL";

    public static readonly string[] All =
    {
      Bazaar,
      Myket,
      GooglePlay,
      AppStore,
      Steam,
      Personal
    };
  }
}
