namespace PelteRex.Domain.StoreCore
{
    /// <summary>
    /// The store a build sells through; one STORE_* symbol picks one value (StoreSymbols).
    /// </summary>
    public enum StoreKind
    {
        Fake,
        Bazaar,
        Myket,
        GooglePlay,
        AppStore,
        Steam,
        Personal,
        // No store: no STORE_* symbol resolves to it.
        None
    }
}
