namespace Network
{
    /// <summary>
    /// Receives server messages and connection events from the SocketObserverRegistry.
    /// </summary>
    public interface ISocketObserver
    {
        void OnMessageReceived(ObjectForSend message);
        void OnConnected();
        void OnDisconnected(string reason);
        void OnAuthenticated();
        void OnReconnecting(int attempt);
        void OnError(string error);
    }
}
