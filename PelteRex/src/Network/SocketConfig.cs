using UnityEngine;

namespace Network
{
    /// <summary>
    /// Configuration for WebSocket connection and reconnection behavior.
    /// </summary>
    [System.Serializable]
    public class SocketConfig
    {
        public string Url;

        // Ping/Pong settings
        public float PingInterval = 10f;
        public int PingFailureRetryCount = 3;
        public float PingFailureRetryInterval = 1f;
        public float PingTimeout = 2f;           // Time to wait for pong before considering ping failed
        public float PongTimeout = 30f;          // Maximum time without any message before reconnecting
        public float AuthTimeout = 10f;
        public float TokenRefreshTimeout = 10f;
        
        // Reconnection settings
        public float MinReconnectDelay = 0.5f;   // 500ms
        public float MaxReconnectDelay = 5f;     // 5 seconds
        /// <summary>
        /// If each delay is the previous one times 1.5, starting at 0.5 and capped at 5, the delays
        /// run 0.5, 0.75, 1.125, 1.69, 2.53, 3.80, then 5 from there on.
        /// </summary>
        public float BackoffMultiplier = 1.5f;   // Exponential backoff multiplier
        /// <summary>
        /// Under that schedule, 50 attempts wait about 10.4 s plus 44 × 5 s, about 230 s, which is
        /// inside the 300 s lifetime.
        /// </summary>
        public int MaxReconnectAttempts = 50;    // Maximum reconnection attempts
        public float MaxReconnectLifetime = 300f; // Total reconnect allowance in seconds

        // Connection settings
        public float ConnectTimeout = 15f;       // Maximum time to wait for initial connection

        // Per-frame/drain caps.
        public int MaxInboundMessagesPerFrame = 4;
        public int MaxOutboundSendsPerFrame = 4;
        public int OutboundQueueCapacity = 32;
        public int MaxPingResultsPerFrame = 8;
        public int MaxLifecycleActionsPerFrame = 8;
        public int MaxInboundQueueDepth = 0;
        public int MaxSendBufferItems = 0;
        public int MaxLifecycleMillis = 2;
        public bool AppLevelPingEnabled = false;

        // Transport/debug settings.
        public bool AllowInvalidCertificates = false;
        public bool LogWirePayloads = false;
        public bool LogWireJson = false;
        public bool DuplicateAckEnabled = false;

        // Registered reliable send settings
        public float ResendInterval = 1f;        // Seconds between retry scans for unacknowledged sends
        public int MaxResendAttempts = 3;        // Maximum resend attempts before dropping unacknowledged sends
        public float MessageTTL = 30f;           // Seconds a reliable send remains eligible to be acknowledged
        public bool QueueReliableSendsDuringReconnect = true;
        public int MaxQueuedSendsDuringReconnect = 200;
        public float QueuedSendTTL = 300f;
        public bool ClearQueuedSendsOnFinalReconnectFailure = true;
        public bool ClearQueuedSendsOnLogout = true;
        public bool PauseReliableTtlWhileDisconnected = true;
        public int MaxConsecutiveTokenFailures = 10;
        public bool ReplayPausedLifecycleEvents = true;
        public int PausedLifecycleEventCapacity = 32;

        /// <summary>
        /// A shallow copy is enough here. Every field is a value type or an immutable string, so
        /// the copy shares nothing that can change.
        /// </summary>
        public SocketConfig Clone()
        {
            return (SocketConfig)MemberwiseClone();
        }
    }

    /// <summary>
    /// ScriptableObject configuration asset for Unity Inspector setup.
    /// Create instance via Assets > Create > Config > Socket Config
    /// </summary>
    [CreateAssetMenu(fileName = "SocketConfig", menuName = "Config/Socket Config")]
    public class SocketConfigAsset : ScriptableObject
    {
        /// <summary>
        /// This instance belongs to the asset. Clone it before changing values at runtime, because
        /// in the editor changes to a ScriptableObject stay in the asset.
        /// </summary>
        public SocketConfig config;
    }
}
