namespace Network
{
    /// <summary>
    /// Why reliable messages were dropped before the server acknowledged them.
    /// </summary>
    public enum ReliableDropReason
    {
        Logout,
        FinalReconnectFailure,
        QueueCapacity,
        QueuedTtl,
        RetryLimit,
        Eviction
    }
}
