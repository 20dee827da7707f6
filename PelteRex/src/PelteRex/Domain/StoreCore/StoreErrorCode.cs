namespace PelteRex.Domain.StoreCore
{
    /// <summary>
    /// Why a store operation failed; None means success.
    /// </summary>
    public enum StoreErrorCode
    {
        None,
        Cancelled,
        Unknown,
        Timeout,
        Unsupported,
        Adapter,
        Busy,
        AlreadyOwned,
        RecoveryFailed,
        InvalidProduct,
        GrantFailed,
        NotInitialized
    }
}
