namespace Network
{
    /// <summary>
    /// States of the socket connection. Disconnected is the default (0).
    /// </summary>
    public enum ConnectionState
    {
        Disconnected = 0,
        Connecting,
        Connected,
        Authenticating,
        Authenticated,
        Reconnecting
    }
}
