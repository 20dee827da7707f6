/*
 * Runs one process-wide real-time socket session on top of a transport client, an auth handler, a
 * reconnect manager and a reliability buffer, and relays their events to registered observers.
 * Each outgoing message is stamped with a request index and send time and then snapshotted. The
 * snapshot is either written to the wire or, when the session cannot transmit but reconnect is
 * wanted, held in a bounded, time-limited pending list that Update drains a few per frame once
 * authenticated. Incoming frames are sorted into acks, pongs, auth replies, duplicates and new
 * messages, and messages with a positive index are acked back. Update must run every frame on the
 * main thread, and an account generation counter keeps a token refresh started for one session
 * from being applied to a later one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Network
{
    /// <summary>
    /// Reliable real-time socket service. One instance per app session (Singleton accessed via Initialize/Shutdown).
    /// </summary>
    public class SocketService : IDisposable
    {
        #region Singleton

        /// <summary>
        /// The single live instance. Shutdown clears it before disposing, so IsInitialized already
        /// reports false while Dispose runs.
        /// </summary>
        private static SocketService _instance;

        public static bool IsInitialized => _instance != null;

        /// <summary>
        /// Throws instead of creating an instance lazily, because construction needs a config and a
        /// coroutine runner that only Initialize receives.
        /// </summary>
        public static SocketService Instance
        {
            get
            {
                if (_instance == null)
                    throw new InvalidOperationException("SocketService not initialized. Call Initialize() first.");
                return _instance;
            }
        }

        #endregion

        #region Components

        private readonly SocketConfig _config;
        private readonly SocketState _state;
        private readonly SocketClient _client;
        private readonly AuthHandler _authHandler;
        private readonly ConnectionManager _connectionManager;
        private readonly ReliabilityManager _reliabilityManager;
        private readonly SendBuffer _sendBuffer;
        private readonly SocketObserverRegistry _observerRegistry;
        private readonly JsonMessageSerializer _serializer;
        /// <summary>
        /// Hosts the resend loop and the initial connect watch. When it is null or its GameObject
        /// is gone, those coroutine features are skipped rather than started.
        /// </summary>
        private readonly MonoBehaviour _coroutineRunner;

        #endregion

        #region Properties

        /// <summary>
        /// Current socket state machine value. UI services should read this instead of tracking their own copy.
        /// </summary>
        public SocketState State => _state;

        /// <summary>
        /// Auth handler exposes credentials and event subscriptions for feature managers that need to rebuild URLs.
        /// </summary>
        public AuthHandler Auth => _authHandler;

        /// <summary>
        /// Raised at the end of HandleReconnectFailed, after state, queues and the connection
        /// manager have been reset, whether the failure came from ConnectionManager or from the
        /// watchdog.
        /// </summary>
        public event Action OnReconnectFailed;

        /// <summary>
        /// Forwarded from ConnectionManager. The service itself only logs it and passes it on.
        /// </summary>
        public event Action OnReauthenticationRequired;

        /// <summary>
        /// Reliable sends were dropped without an acknowledgment.
        /// </summary>
        public event Action<ReliableDropReport> OnReliableMessagesDropped;

        /// <summary>
        /// Public observer metadata registry. Handlers and feature managers should register/filter through this object.
        /// </summary>
        public SocketObserverRegistry ObserverRegistry => _observerRegistry;

        #endregion

        /// <summary>
        /// Next request index to stamp. Starting at 1 keeps every stamped index positive, and
        /// incoming messages are acked only when their index is above zero. Disconnect does not
        /// reset it, so indices keep rising across sessions of one instance.
        /// </summary>
        private int _requestCounter = 1;
        /// <summary>
        /// Receive counters serve only as sequence numbers in wire log tags.
        /// </summary>
        private int _receiveNewCounter;
        private int _receiveDuplicateCounter;
        private Coroutine _resendCoroutine;
        private Coroutine _initialConnectWatch;
        /// <summary>
        /// Environment.TickCount value of the last over-cap warning, used to allow at most one such
        /// warning per 5000 ms.
        /// </summary>
        private int _sendBufferCapWarnAt;
        /// <summary>
        /// Set by Disconnect and Dispose, and cleared by Connect and ConnectAsGuest. While it is
        /// set, connect, disconnect, message and pong events are ignored and sends are not
        /// transmitted.
        /// </summary>
        private bool _isShuttingDown;
        private bool _disposed;
        /// <summary>
        /// Records whether this service paused the reliability TTL, so each suspend is matched by
        /// exactly one resume.
        /// </summary>
        private bool _ttlSuspended;
        /// <summary>
        /// Reliable messages created while transmission was impossible. They are already stamped
        /// and kept in creation order with the oldest at index 0, and they are not yet tracked by
        /// the reliability manager.
        /// </summary>
        private readonly List<PendingSend> _pendingSends = new List<PendingSend>();

        /// <summary>
        /// Refresh request shared across reconnect attempts. An attempt that times out leaves it
        /// running, and the next attempt waits on it or reuses its result instead of starting
        /// another request.
        /// </summary>
        private Task<ApiResult<LoginResponseV2>> _tokenRefreshTask;
        private System.Threading.CancellationTokenSource _refreshCts;
        /// <summary>
        /// Incremented by Connect, ConnectAsGuest, InvalidateAccountSession and Disconnect.
        /// _refreshGeneration captures its value when a refresh starts, and a result is applied
        /// only while the two still match.
        /// </summary>
        private int _accountGeneration;
        private int _refreshGeneration;
        /// <summary>
        /// Manager captured when the refresh starts. The refreshed tokens are written to this
        /// instance, not to whatever SelvoroManager.Instance holds later.
        /// </summary>
        private SelvoroManager _refreshSelvoro;

        /// <summary>
        /// Wire messages are considered identical when both ids match; the id pair is
        /// unique per wire object instance, so no value hashing is computed on hot paths.
        /// </summary>
        private readonly struct WireKey : IEquatable<WireKey>
        {
            /// <summary>
            /// The pair of request index and send-time ticks identifies one stamped message. Both
            /// are fixed at stamping and copied into the snapshot, so the key stays stable while
            /// the message is queued.
            /// </summary>
            private readonly int _index;
            private readonly long _ticks;

            public WireKey(int index, long ticks)
            {
                _index = index;
                _ticks = ticks;
            }

            public bool Equals(WireKey other)
            {
                return _index == other._index && _ticks == other._ticks;
            }

            public override bool Equals(object obj)
            {
                return obj is WireKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // The index is multiplied by 397 and XORed with the ticks hash; for example,
                    // index 2 gives 794 ^ hash(ticks). The unchecked block lets the product wrap
                    // instead of throwing in a checked build.
                    return (_index * 397) ^ _ticks.GetHashCode();
                }
            }
        }

        /// <summary>
        /// Keys of reliable messages the client has accepted into its outbound queue but not yet
        /// reported on. ResendLoop skips these so one message is never queued twice, and
        /// ApplyWireResult or HandleBufferDrops removes them.
        /// </summary>
        private readonly HashSet<WireKey> _wireInFlight = new HashSet<WireKey>();

        private SocketService(SocketConfig config, MonoBehaviour coroutineRunner)
        {
            _config = config;
            _coroutineRunner = coroutineRunner;

            _state = new SocketState();
            _serializer = new JsonMessageSerializer();
            // Client limits are copied from the config once, here, for the lifetime of this
            // instance.
            _client = new SocketClient(_serializer);
            _client.AllowInvalidCertificates = config.AllowInvalidCertificates;
            _client.PingWaitSeconds = config.PingTimeout;
            _client.OutboundQueueCapacity = config.OutboundQueueCapacity;
            _client.MaxPingResultsPerFrame = config.MaxPingResultsPerFrame;
            _client.MaxLifecycleActionsPerFrame = config.MaxLifecycleActionsPerFrame;
            _client.MaxLifecycleMillis = config.MaxLifecycleMillis;
            _client.MaxInboundQueueDepth = config.MaxInboundQueueDepth;
            _client.LogWirePayloads = config.LogWirePayloads;
            _client.LogWireJson = config.LogWireJson;

            _authHandler = new AuthHandler(_state, _serializer);

            _sendBuffer = new SendBuffer();
            _reliabilityManager = new ReliabilityManager(_sendBuffer, _config);
            // The drop handler is attached before anything can be tracked, so evictions and
            // retry-limit drops always reach OnReliableMessagesDropped.
            _reliabilityManager.OnItemsDropped += HandleBufferDrops;
            _observerRegistry = new SocketObserverRegistry();
            _observerRegistry.ReplayPausedLifecycleEvents = config.ReplayPausedLifecycleEvents;
            _observerRegistry.PausedLifecycleEventCapacity = config.PausedLifecycleEventCapacity;

            _connectionManager = new ConnectionManager(_client, _state, _config, _authHandler, coroutineRunner);
            // Lets ConnectionManager run a token refresh during reconnect. The routine reports
            // back through ReportTokenRefreshResult on every path that decides an outcome.
            _connectionManager.TokenRefreshRoutineProvider = TryRefreshAuthTokenRoutine;

            // Registers this service with the locator; Dispose clears the locator again.
            SocketServiceLocator.Register(this, _observerRegistry);

            // Subscribing last ensures every component the handlers touch already exists.
            SubscribeEvents();
        }

        #region Initialize / Shutdown

        public static void Initialize(SocketConfig config, MonoBehaviour coroutineRunner)
        {
            // A second Initialize only logs a warning; the existing instance keeps its original
            // config and runner.
            if (_instance != null)
            {
                SelvoroLog.Warning("SocketService already initialized");
                return;
            }

            _instance = new SocketService(config, coroutineRunner);
        }

        public static void Shutdown()
        {
            if (_instance == null) return;
            // The static reference is cleared before Dispose runs, so code that checks
            // IsInitialized during teardown already sees no service.
            var instance = _instance;
            _instance = null;
            instance.Dispose();
        }

        #endregion

        #region Public API — Lifecycle

        /// <summary>
        /// Opens a reliable socket session with the given credentials.
        /// </summary>
        public void Connect(string token, string refreshToken, int userId)
        {
            // After Dispose the call is only logged and ignored; the components stay torn down.
            if (_disposed)
            {
                SelvoroLog.Warning("[SocketService] Connect ignored because the service is disposed.");
                return;
            }

            // Both the client flags and the state flags are checked, because the two can briefly
            // disagree. Any active flag rejects the call, so a second socket is never opened
            // beside a live or reconnecting one.
            if (_client.IsConnected || _client.IsConnecting || _connectionManager.IsReconnecting ||
                _state.IsConnected || _state.IsConnecting)
            {
                SelvoroLog.Warning("[SocketService] Connect ignored because socket is already active.");
                return;
            }

            // A new generation makes any token refresh still running for the previous session
            // stale.
            _accountGeneration++;
            _authHandler.SetCredentials(token, refreshToken, userId);
            string url = _authHandler.BuildCurrentAuthUrl(_config.Url);

            // The flag is cleared before the client connects, so HandleConnected does not ignore
            // this socket's Connected event.
            _isShuttingDown = false;
            _connectionManager.SetKeepConnect(true);

            // The state becomes Connecting, and the watch starts, only when the client accepted
            // the URL. Keep-connect has already been switched on either way.
            if (_client.Connect(url))
            {
                _state.SetState(ConnectionState.Connecting);
                BeginInitialConnectWatch();
            }
        }

        /// <summary>
        /// Opens a reliable socket session with a guest id (no JWT yet). Used before login.
        /// </summary>
        public void ConnectAsGuest(string guestId)
        {
            if (_disposed)
            {
                SelvoroLog.Warning("[SocketService] Guest connect ignored because the service is disposed.");
                return;
            }

            if (_client.IsConnected || _client.IsConnecting || _connectionManager.IsReconnecting ||
                _state.IsConnected || _state.IsConnecting)
            {
                SelvoroLog.Warning("[SocketService] Guest connect ignored because socket is already active.");
                return;
            }

            // Same sequence as Connect with guest credentials. Keep-connect is enabled before the
            // credentials are set; both happen before the URL is built.
            _accountGeneration++;
            // Mirror Connect(): an explicit new session must be able to reconnect on drop.
            _connectionManager.SetKeepConnect(true);
            _authHandler.SetGuestCredentials(guestId);
            string url = _authHandler.BuildCurrentAuthUrl(_config.Url);

            _isShuttingDown = false;

            if (_client.Connect(url))
            {
                _state.SetState(ConnectionState.Connecting);
                BeginInitialConnectWatch();
            }
        }

        public int AccountGeneration => _accountGeneration;

        /// <summary>
        /// The generation bump makes an in-flight refresh stale even if it completes later, and
        /// CancelRefresh also cancels its token. The socket itself is left open.
        /// </summary>
        public void InvalidateAccountSession()
        {
            _accountGeneration++;
            CancelRefresh();
        }

        public void Send(ObjectForSend objectForSend, bool reliable = true)
        {
            // A null message is logged and ignored. After Dispose every message is dropped
            // silently.
            if (_disposed || objectForSend == null)
            {
                if (objectForSend == null)
                    SelvoroLog.Warning("[SocketService] Send ignored because the message is null.");
                return;
            }

            // All three conditions are required: a socket can be open but not yet authenticated,
            // and the state can still read authenticated after the transport closed.
            bool canTransmit = !_isShuttingDown && _state.IsAuthenticated && _client.IsConnected;
            if (!canTransmit)
            {
                // When sending is blocked, reliable messages may be queued for later. Unreliable
                // messages, and reliable ones when queuing does not apply, are logged and lost.
                if (ShouldQueueReliableSend(reliable))
                {
                    QueueReliableSend(objectForSend);
                    return;
                }

                SelvoroLog.Warning("[SocketService] Cannot send, not authenticated.");
                return;
            }

            StampAndTransmit(objectForSend, reliable);
        }

        public void SendUnreliable(ObjectForSend objectForSend)
        {
            // Same path as Send, but the message is never tracked for acks and never queued while
            // offline.
            Send(objectForSend, false);
        }

        public void Update()
        {
            // Client callbacks and inbound messages are processed first, so an auth success in
            // this frame lets DrainPendingSends run below. Wire results are applied before
            // draining so freed wire keys are already visible. Expiry runs before the drain so
            // stale entries are never transmitted.
            if (_disposed) return;

            _client.ProcessMainThreadActions();
            _client.DispatchMessageQueue(_config.MaxInboundMessagesPerFrame);
            _client.DrainWireResults(ApplyWireResult);
            ExpirePendingSends();
            DrainPendingSends();

            SocketPerfProbe.RecordPending(_pendingSends.Count, _sendBuffer.Count);
            NoteSendBufferPressure();
            SocketPerfProbe.SampleFrame(Time.unscaledDeltaTime);

            // The watchdog runs last, after this frame's events have had a chance to finish the
            // reconnect.
            CheckReconnectWatchdog();
        }

        /// <summary>
        /// Returning from background: the socket may never fire Close for a dead TCP pipe, so we
        /// force a ping / reconnect race instead of waiting for the pong timeout.
        /// </summary>
        public void ProbeConnectionAfterResume()
        {
            // Ignored after Dispose and after an explicit Disconnect; the probe itself belongs to
            // ConnectionManager.
            if (_disposed || _isShuttingDown) return;

            _connectionManager.ProbeAfterResume();
        }

        /// <summary>
        /// Guards the first (non-reconnect) connection: a stuck Connecting state would block
        /// every future Connect().
        /// </summary>
        private void BeginInitialConnectWatch()
        {
            // Any earlier watch is stopped first, so at most one watch runs at a time.
            StopInitialConnectWatch();
            if (_coroutineRunner == null || _coroutineRunner.gameObject == null)
            {
                SelvoroLog.Warning("[SocketService] Initial connect has no runner, so ConnectTimeout cannot be watched.");
                return;
            }
            _initialConnectWatch = _coroutineRunner.StartCoroutine(InitialConnectWatch());
        }

        private void StopInitialConnectWatch()
        {
            if (_initialConnectWatch == null) return;
            if (_coroutineRunner != null && _coroutineRunner.gameObject != null)
                _coroutineRunner.StopCoroutine(_initialConnectWatch);
            _initialConnectWatch = null;
        }

        private IEnumerator InitialConnectWatch()
        {
            // A non-positive ConnectTimeout falls back to 15 s. The wait counts poll steps rather
            // than measuring time, so 15 s takes 75 polls of 0.2 s.
            float timeout = _config.ConnectTimeout > 0f ? _config.ConnectTimeout : 15f;
            float waited = 0f;
            WaitForSecondsRealtime poll = new WaitForSecondsRealtime(0.2f);
            while (waited < timeout)
            {
                yield return poll;
                waited += 0.2f;
                // The watch ends quietly once the attempt has resolved either way, the service is
                // shutting down, or reconnect logic already owns the socket.
                if (_disposed || _isShuttingDown || _connectionManager.IsReconnecting ||
                    _state.IsAuthenticated || !_client.IsConnecting)
                {
                    _initialConnectWatch = null;
                    yield break;
                }
            }

            _initialConnectWatch = null;
            // The conditions are re-checked after the loop, because the final poll step may
            // coincide with the connection settling.
            if (_disposed || _isShuttingDown || _connectionManager.IsReconnecting ||
                _state.IsAuthenticated || !_client.IsConnecting)
                yield break;

            // After the stale attempt is abandoned, the check uses IsConnected rather than
            // IsConnecting, so a connect that completed meanwhile is not replaced by a reconnect.
            _client.AbandonStaleConnect();
            if (_disposed || _isShuttingDown || _connectionManager.IsReconnecting ||
                _state.IsAuthenticated || _client.IsConnected)
                yield break;

            // Hand over to the normal reconnect machinery.
            _connectionManager.StartReconnect(true);
        }

        /// <summary>
        /// Optional safety cap. Disabled by default because it can drop queued actions just
        /// because a device stayed offline for too long.
        /// </summary>
        private void NoteSendBufferPressure()
        {
            // A cap of zero or below disables the warning; the pressure is still read when the
            // perf probe is enabled.
            int cap = _config.MaxSendBufferItems;
            if (!SocketPerfProbe.Enabled && cap <= 0) return;

            _sendBuffer.ReadPressure(out int count, out double oldestMs, out int oldestIdx);
            SocketPerfProbe.RecordSendBufferPressure(count, oldestMs, oldestIdx);

            // This only logs; the count is never reduced here.
            if (cap <= 0 || count <= cap) return;
            int now = Environment.TickCount;
            // Rate limit: a warning at tick 20000 suppresses further warnings until tick 25000.
            if (now - _sendBufferCapWarnAt < 5000) return;
            _sendBufferCapWarnAt = now;
            SelvoroLog.Warning("[SocketService] Reliable buffer is above the configured depth. " +
                            "count=" + count + " cap=" + cap + ". No message was dropped.");
        }

        /// <summary>
        /// Reconnect must never stall forever: a wedged token refresh or countdown can
        /// otherwise block every future reconnect after connectivity returns.
        /// </summary>
        private void CheckReconnectWatchdog()
        {
            if (!_connectionManager.IsReconnecting) return;
            // A start time of zero or below means no reconnect start has been recorded, so there
            // is nothing to time.
            if (_connectionManager.ReconnectStartedAt <= 0f) return;

            // Measured in unscaled real time. For example, a reconnect started at 100 s with
            // MaxReconnectLifetime 60 trips at 160 s.
            float elapsed = Time.realtimeSinceStartup - _connectionManager.ReconnectStartedAt;
            if (elapsed < _config.MaxReconnectLifetime) return;

            SelvoroLog.Error($"[Socket] Reconnect watchdog timeout after {elapsed:F1}s");
            CancelRefresh();
            StopInitialConnectWatch();
            _connectionManager.StopReconnect();
            // The failure path runs only when TryReportReconnectFailure returns true, so a failure
            // that ConnectionManager has already reported does not run it again.
            if (_connectionManager.TryReportReconnectFailure())
                HandleReconnectFailed();
        }

        public void Disconnect()
        {
            // Shutdown is flagged first, so close events raised by _client.Close below are ignored
            // by HandleDisconnected. The generation bump together with CancelRefresh keeps late
            // token results from applying.
            _isShuttingDown = true;
            _accountGeneration++;
            StopInitialConnectWatch();
            CancelRefresh();
            _connectionManager.Reset();
            StopResendLoop();
            // The TTL is resumed because a pause belongs only to an interrupted session that is
            // still meant to reconnect.
            ResumeReliableTtl();
            _client.Close();
            _client.ClearPendingDispatchQueues();
            _state.SetState(ConnectionState.Disconnected);

            // With ClearQueuedSendsOnLogout, the discarded sends are reported through
            // OnReliableMessagesDropped. Otherwise the same collections are cleared without any
            // report.
            if (_config.ClearQueuedSendsOnLogout)
            {
                DropAllReliable(ReliableDropReason.Logout);
            }
            else
            {
                _pendingSends.Clear();
                _reliabilityManager.Clear();
                _wireInFlight.Clear();
            }
        }

        public void Dispose()
        {
            // _disposed is set first, so a second call, or one made during teardown, returns
            // immediately.
            if (_disposed) return;
            _disposed = true;
            _isShuttingDown = true;
            // Handlers are detached before Disconnect, so close events from the client never reach
            // them. Subscribers to OnReliableMessagesDropped can still receive a logout report.
            UnsubscribeEvents();
            _reliabilityManager.OnItemsDropped -= HandleBufferDrops;
            Disconnect();
            _connectionManager.Dispose();
            _client.Dispose();
            _observerRegistry.Clear();
            _observerRegistry.Dispose();
            SocketServiceLocator.Clear();
        }

        #endregion

        #region Event wiring

        /// <summary>
        /// Any handler added here must also be removed in UnsubscribeEvents, which Dispose calls.
        /// </summary>
        private void SubscribeEvents()
        {
            _client.OnConnected += HandleConnected;
            _client.OnDisconnected += HandleDisconnected;
            _client.OnError += HandleError;
            _client.OnMessageReceived += HandleMessageReceived;

            _connectionManager.OnPongTimeout += HandlePongTimeout;

            _connectionManager.OnReconnectFailed += HandleReconnectFailed;
            _connectionManager.OnReauthenticationRequired += HandleReauthenticationRequired;
            _connectionManager.OnReconnectAttempt += HandleReconnectAttempt;
            _connectionManager.OnReconnectSuccess += HandleReconnectSuccess;

            _authHandler.OnAuthSuccess += HandleAuthSuccess;
            _authHandler.OnAuthFailed += HandleAuthFailed;
        }

        private void UnsubscribeEvents()
        {
            _client.OnConnected -= HandleConnected;
            _client.OnDisconnected -= HandleDisconnected;
            _client.OnError -= HandleError;
            _client.OnMessageReceived -= HandleMessageReceived;

            _connectionManager.OnPongTimeout -= HandlePongTimeout;

            _connectionManager.OnReconnectFailed -= HandleReconnectFailed;
            _connectionManager.OnReauthenticationRequired -= HandleReauthenticationRequired;
            _connectionManager.OnReconnectAttempt -= HandleReconnectAttempt;
            _connectionManager.OnReconnectSuccess -= HandleReconnectSuccess;

            _authHandler.OnAuthSuccess -= HandleAuthSuccess;
            _authHandler.OnAuthFailed -= HandleAuthFailed;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// This only moves the state to Authenticating. The Authenticated state and the observer
        /// notifications come later from HandleAuthSuccess.
        /// </summary>
        private void HandleConnected()
        {
            // The service is shutting down after the connection was queued: keep it down.
            if (_isShuttingDown)
            {
                SelvoroLog.Log("[Socket] Connected event ignored — service is shutting down.");
                return;
            }

            // Reconnect after Authenticated: transport open again but session may already be live.
            if (_state.CurrentState == ConnectionState.Authenticated)
            {
                // Both branches keep the existing Authenticated state; they differ only in the log
                // line.
                if (_client.IsConnected)
                {
                    SelvoroLog.Log("[Socket] Connected event ignored — already authenticated.");
                    return;
                }

                SelvoroLog.Log("[Socket] Connected event arrived after authentication; keeping authenticated state.");
                return;
            }

            _state.SetState(ConnectionState.Authenticating);
        }

        /// <summary>
        /// Ignored during shutdown, so Disconnect and Dispose fully control the teardown.
        /// </summary>
        private void HandleDisconnected(string reason)
        {
            if (_isShuttingDown) return;

            // A stale close from an abandoned connection must never tear down a live pipe.
            if (_client.IsConnected)
            {
                SelvoroLog.Log("[Socket] Stale disconnect ignored because the current socket is still open.");
                return;
            }

            // Resend and ping loops stop, and the reliability TTL pauses when configured, so
            // buffered sends do not age out while offline. This happens even when the state is
            // already Disconnected.
            StopResendLoop();
            SuspendReliableTtl();
            _connectionManager.StopPingLoop();

            // When the state is already Disconnected, no reconnect starts and observers are not
            // notified again.
            if (_state.CurrentState == ConnectionState.Disconnected)
                return;

            if (_connectionManager.KeepConnect)
            {
                // While a reconnect is already running, observers are told about the drop but no
                // second reconnect is started.
                if (_connectionManager.IsReconnecting)
                {
                    _observerRegistry.NotifyDisconnected(reason);
                    return;
                }

                _connectionManager.StartReconnect(true);
            }
            else
            {
                _state.SetState(ConnectionState.Disconnected);
            }

            _observerRegistry.NotifyDisconnected(reason);
        }

        private void HandleError(string error)
        {
            SelvoroLog.Error("[Socket] Error: " + error);
            _observerRegistry.NotifyError(error);
        }

        private void HandleMessageReceived(ObjectForSend objectForSend)
        {
            // Incoming frames are classified in a fixed order: acks (receivedDateTime set), then
            // pings, then auth replies, then duplicate checks. An ack is therefore never
            // dispatched as a message, and auth replies bypass duplicate tracking.
            if (_isShuttingDown) return;

            // Buffered messages from a superseded connection can still arrive after a disconnect; drop them.
            if (_state.CurrentState == ConnectionState.Disconnected)
            {
                SelvoroLog.Log($"[Socket] Ignoring message while state is {_state.CurrentState}.");
                return;
            }

            if (objectForSend.receivedDateTime.HasValue)
            {
                LogWireInbound("RecvAck", objectForSend);
                _reliabilityManager.ProcessAck(objectForSend);
                return;
            }

            if (objectForSend.todoEnum == ObjectForSend.TodoEnum.Ping)
            {
                // Any inbound message of type Ping counts as a pong for the ping loop.
                _connectionManager.OnPongReceived();
                return;
            }

            if (_authHandler.IsAuthResponse(objectForSend))
            {
                LogWireInbound("RecvAuth", objectForSend);
                _authHandler.HandleAuthResponse(objectForSend);
                return;
            }

            // Duplicates are still acked, so a sender whose earlier ack was lost stops resending,
            // but they are never dispatched to observers a second time.
            if (_reliabilityManager.IsDuplicate(objectForSend))
            {
                _receiveDuplicateCounter++;
                LogWireInbound($"RecvDuplicate #{_receiveDuplicateCounter}", objectForSend, true);

                if (objectForSend.requestIndex > 0)
                    SendAck(objectForSend);

                return;
            }

            _receiveNewCounter++;
            LogWireInbound($"RecvNew #{_receiveNewCounter}", objectForSend);

            // Messages with an index of zero or below are dispatched without an ack.
            if (objectForSend.requestIndex > 0)
                SendAck(objectForSend);

            _observerRegistry.DispatchMessage(objectForSend);
        }

        private void LogWireInbound(string tag, ObjectForSend objectForSend, bool isDuplicate = false)
        {
            // Logs only when LogWireJson is on. Authenticate messages are never serialized into
            // the log; only their tag is written.
            if (!_config.LogWireJson || objectForSend == null) return;
            if (objectForSend.todoEnum == ObjectForSend.TodoEnum.Authenticate)
            {
                SelvoroLog.Log($"{tag} todo=Authenticate payload redacted");
                return;
            }

            string json = _serializer.Serialize(objectForSend);
            string line = $"{tag} todo={objectForSend.todoEnum} requestIndex={objectForSend.requestIndex} json={json}";
            if (isDuplicate)
                SelvoroLog.Warning(line);
            else
                SelvoroLog.Success(line);
        }

        private void HandlePongTimeout()
        {
            // The socket is closed before any reconnect starts. A new reconnect is started only
            // when none is running.
            if (_isShuttingDown) return;
            SelvoroLog.Warning("[Socket] Pong timeout — closing connection.");
            _client.Close();

            if (!_connectionManager.IsReconnecting)
                _connectionManager.StartReconnect(true);

            _observerRegistry.NotifyDisconnected("Pong timeout");
        }


        private void HandleReconnectAttempt(int attempt)
        {
            _observerRegistry.NotifyReconnecting(attempt);
        }

        private void HandleReconnectSuccess()
        {
            SelvoroLog.Log("[Socket] Reconnect successful.");
        }

        /// <summary>
        /// Also called by the watchdog. The TTL is resumed before the optional drop, so any sends
        /// that are kept age out again. State, reconnect data and observers are reset before the
        /// public event fires.
        /// </summary>
        private void HandleReconnectFailed()
        {
            SelvoroLog.Error("[Socket] All reconnect attempts failed.");
            CancelRefresh();
            // Finite attempts are over. Let the next user-driven session retry,
            // but avoid keeping dead reliable sends alive forever after a failed reconnect.
            ResumeReliableTtl();
            if (_config.ClearQueuedSendsOnFinalReconnectFailure)
                DropAllReliable(ReliableDropReason.FinalReconnectFailure);
            _state.SetState(ConnectionState.Disconnected);
            _connectionManager.Reset();
            _observerRegistry.NotifyDisconnected("Reconnect failed");
            OnReconnectFailed?.Invoke();
        }

        private void HandleReauthenticationRequired()
        {
            SelvoroLog.Error("[Socket] Reauthentication required after repeated token or auth failures.");
            OnReauthenticationRequired?.Invoke();
        }

        /// <summary>
        /// Resumes the TTL, then starts pings and resends, and then notifies observers, Connected
        /// before Authenticated. Pending sends are drained on the next Update.
        /// </summary>
        private void HandleAuthSuccess()
        {
            SelvoroLog.Log("[Socket] Authenticated.");
            _state.SetAuthenticated(true);
            ResumeReliableTtl();
            _connectionManager.StartPingLoop();
            StartResendLoop();
            _observerRegistry.NotifyConnected();
            _observerRegistry.NotifyAuthenticated();
        }

        private void HandleAuthFailed(string reason)
        {
            SelvoroLog.Error("[Socket] Auth failed: " + reason);
            _observerRegistry.NotifyError("Auth failed: " + reason);

            // Outside a reconnect, the session is torn down and reconnect state is reset. During a
            // reconnect only the socket is closed, and retries are left to ConnectionManager.
            if (!_connectionManager.IsReconnecting)
            {
                _state.SetState(ConnectionState.Disconnected);
                _observerRegistry.NotifyDisconnected("Auth failed: " + reason);
                _client.Close();
                _connectionManager.Reset();
            }
            else
            {
                _client.Close();
            }
        }

        #endregion

        #region ACK & resend

        private void SendAck(ObjectForSend originalObjectForSend)
        {
            // The ack echoes the type, request index and send time so the peer can match it to its
            // buffered item. Setting receivedDateTime marks it as an ack, the same field
            // HandleMessageReceived tests first.
            var ack = new ObjectForSend
            {
                todoEnum = originalObjectForSend.todoEnum,
                requestIndex = originalObjectForSend.requestIndex,
                sendDateTime = originalObjectForSend.sendDateTime,
                receivedDateTime = DateTime.UtcNow
            };

            // Acks go out unreliable, so they are never tracked, resent or acked in turn.
            _client.Send(ack, false);

            // Optionally send the ACK twice so a single lost ACK does not trigger a resend.
            if (_config.DuplicateAckEnabled)
                _client.Send(ack, false);
        }

        /// <summary>
        /// Refreshes JWT when access expiry is close, or the server rejected it, and we have a
        /// refresh token.
        /// </summary>
        private IEnumerator TryRefreshAuthTokenRoutine()
        {
            // Steps: stop when there is no refresh token; reuse a finished result from an earlier
            // attempt; decide whether a refresh is needed; start a request if none is running;
            // wait up to the timeout; apply the result. Every early exit without a decision
            // reports "not attempted".
            var selvoro = SelvoroManager.Instance;
            var token = selvoro?.userData?.token;
            if (token == null || string.IsNullOrEmpty(token.RefreshToken))
            {
                _connectionManager.ReportTokenRefreshResult(attempted: false, succeeded: false);
                yield break;
            }

            // A request finished after an earlier attempt stopped waiting. It is reused only when
            // it was not cancelled and belongs to the current generation.
            if (_tokenRefreshTask != null && _tokenRefreshTask.IsCompleted)
            {
                var task = _tokenRefreshTask;
                int generation = _refreshGeneration;
                SelvoroManager taskSelvoro = _refreshSelvoro;
                bool isCurrentCompletedRefresh =
                    !task.IsCanceled &&
                    generation == _accountGeneration &&
                    !_disposed && !_isShuttingDown;

                // A stale or cancelled result is dropped without reporting any outcome to the
                // connection manager.
                if (!isCurrentCompletedRefresh)
                {
                    _tokenRefreshTask = null;
                    yield break;
                }
                else
                {
                    bool taskFailed = task.IsFaulted;

                    if (!taskFailed && task.Result.ErrorKind != ApiErrorKind.Cancelled &&
                        task.Result.IsSuccess && task.Result.Value != null)
                    {
                        _tokenRefreshTask = null;
                        ApplyTokenRefreshResult(task, generation, taskSelvoro);
                        yield break;
                    }

                    // A finished but failed request is cleared and the code falls through, so a
                    // fresh request can be started below.
                    _tokenRefreshTask = null;
                }
            }

            var expectedNow = DateTime.UtcNow;
            var timeSpan = selvoro?.userData?.localData;
            // The stored clock offset is applied only when it is nonzero and under 3650 days in
            // size; an offset of +30 s moves expectedNow 30 s later.
            if (timeSpan != null && timeSpan.timeSpan != TimeSpan.Zero && Math.Abs(timeSpan.timeSpan.TotalDays) < 3650)
                expectedNow = expectedNow + timeSpan.timeSpan;

            // Tokens that expire within two minutes of the adjusted clock are refreshed, and so is
            // a token the server rejected in this reconnect run. For example, if the expiry is
            // 12:01 and the adjusted time is 12:00, then 12:01 is at or before 12:02, so a refresh
            // is needed.
            bool needsRefresh = token.AccessTokenExpiration <= expectedNow.AddMinutes(2) ||
                                _connectionManager.ConsecutiveTokenFailures > 0;
            // A request that is still running is awaited even when the token no longer looks close
            // to expiry.
            bool refreshInFlight = _tokenRefreshTask != null && !_tokenRefreshTask.IsCompleted;

            if (!needsRefresh && !refreshInFlight)
            {
                _connectionManager.ReportTokenRefreshResult(attempted: false, succeeded: false);
                yield break;
            }

            if (_tokenRefreshTask == null || _tokenRefreshTask.IsCompleted)
            {
                _tokenRefreshTask = null;
                SelvoroLog.Log("[SocketService] Access token expired or near expiry — refreshing before reconnect.");
                try
                {
                    // The previous cancellation source is disposed before being replaced. The
                    // generation and the manager are captured, so the result can be fenced when it
                    // completes.
                    _refreshCts?.Dispose();
                    _refreshCts = new System.Threading.CancellationTokenSource();
                    _refreshGeneration = _accountGeneration;
                    _refreshSelvoro = selvoro;
                    _tokenRefreshTask = new TokenApi(selvoro)
                        .RequestRefresh(token.RefreshToken, _refreshCts.Token);
                }
                catch (Exception ex)
                {
                    SelvoroLog.Error("[SocketService] Token refresh failed: " + ex.Message);
                    // Reported as not attempted, so the failure is not counted as an expired-token
                    // case.
                    _connectionManager.ReportTokenRefreshResult(attempted: false, succeeded: false);
                    yield break;
                }
            }

            // Never park reconnect forever on a refresh that does not complete.
            float timeout = _config.TokenRefreshTimeout > 0f ? _config.TokenRefreshTimeout : 10f;
            // A non-positive TokenRefreshTimeout falls back to 10 s. The loop checks once per
            // frame in unscaled time.
            float startedAt = Time.realtimeSinceStartup;
            while (_tokenRefreshTask != null && !_tokenRefreshTask.IsCompleted &&
                   Time.realtimeSinceStartup - startedAt < timeout)
            {
                yield return null;
            }

            // A null task here means CancelRefresh ran during the wait.
            if (_tokenRefreshTask == null) yield break;

            // The request is left running without a report; the next attempt resumes it from the
            // reuse or wait step.
            if (!_tokenRefreshTask.IsCompleted)
            {
                SelvoroLog.Warning("[SocketService] Token refresh still running. The next attempt will wait for it.");
                yield break;
            }

            // The task and its captured values are copied and cleared before applying, so a later
            // attempt starts clean.
            var completedTask = _tokenRefreshTask;
            int completedGeneration = _refreshGeneration;
            SelvoroManager completedSelvoro = _refreshSelvoro;
            _tokenRefreshTask = null;

            if (completedTask.IsCanceled ||
                completedGeneration != _accountGeneration || _disposed || _isShuttingDown)
                yield break;

            ApplyTokenRefreshResult(completedTask, completedGeneration, completedSelvoro);
        }

        private void CancelRefresh()
        {
            if (_refreshCts != null)
            {
                _refreshCts.Cancel();
                _refreshCts.Dispose();
                _refreshCts = null;
            }
            _tokenRefreshTask = null;
            _refreshSelvoro = null;
        }

        private void ApplyTokenRefreshResult(Task<ApiResult<LoginResponseV2>> refreshTask,
                                             int generation, SelvoroManager selvoro)
        {
            // Fenced by generation, disposal, shutdown and the captured manager. A stale result
            // returns without reporting anything.
            if (generation != _accountGeneration || _disposed || _isShuttingDown || selvoro == null)
                return;

            // Every failure below reports "not attempted". Only a stored new token reports
            // attempted and succeeded, and a Cancelled error kind returns without any report.
            if (refreshTask == null || refreshTask.IsFaulted || refreshTask.IsCanceled)
            {
                SelvoroLog.Warning("[SocketService] Token refresh failed.");
                _connectionManager.ReportTokenRefreshResult(attempted: false, succeeded: false);
                return;
            }

            var result = refreshTask.Result;
            if (result.ErrorKind == ApiErrorKind.Cancelled)
                return;

            if (!result.IsSuccess || result.Value == null)
            {
                SelvoroLog.Warning("[SocketService] Token refresh failed.");
                _connectionManager.ReportTokenRefreshResult(attempted: false, succeeded: false);
                return;
            }

            var loginResponse = result.Value;
            var newToken = loginResponse.ToToken();
            if (newToken == null || string.IsNullOrEmpty(newToken.AccessToken))
            {
                SelvoroLog.Warning("[SocketService] Token refresh returned no access token.");
                _connectionManager.ReportTokenRefreshResult(attempted: false, succeeded: false);
                return;
            }

            // The fence is checked again after converting the response, right before any state
            // changes.
            if (generation != _accountGeneration || _disposed || _isShuttingDown)
                return;

            var oldToken = selvoro.userData?.token;
            // A refreshed token that expires earlier than the stored one is rejected, and the
            // stored pair is pushed back into the auth handler. For example, stored 13:00 against
            // refreshed 12:30 keeps 13:00.
            if (oldToken != null && !string.IsNullOrEmpty(oldToken.AccessToken) &&
                newToken.AccessTokenExpiration < oldToken.AccessTokenExpiration)
            {
                int keepUserId = selvoro.userData.user != null
                    ? selvoro.userData.user.Id
                    : _authHandler.UserId;
                _authHandler.SetCredentials(oldToken.AccessToken, oldToken.RefreshToken, keepUserId);
                _connectionManager.ReportTokenRefreshResult(attempted: false, succeeded: false);
                return;
            }

            // Apply to the selvoro captured at refresh-start (AccountGeneration-fenced), not the
            // live singleton, so a just-logged-in account is never overwritten by stale tokens.
            AuthSession.ApplyTokenPair(selvoro, newToken);
            // When the profile is not loaded yet, the user id falls back to the auth handler's
            // current id.
            int userId = selvoro.userData.user != null ? selvoro.userData.user.Id : _authHandler.UserId;
            if (selvoro.userData.user == null)
                SelvoroLog.Warning("[SocketService] Token refreshed but user profile not loaded yet — keeping existing credentials.");
            _authHandler.SetCredentials(newToken.AccessToken, newToken.RefreshToken, userId);
            _connectionManager.ReportTokenRefreshResult(attempted: true, succeeded: true);
            SelvoroLog.Log("[SocketService] Token refreshed before reconnect.");
        }

        private void StartResendLoop()
        {
            // At most one loop runs; a second call does nothing while the coroutine reference is
            // set.
            if (_resendCoroutine != null) return;
            if (_coroutineRunner == null || _coroutineRunner.gameObject == null) return;
            _resendCoroutine = _coroutineRunner.StartCoroutine(ResendLoop());
        }

        private void StopResendLoop()
        {
            if (_resendCoroutine != null)
            {
                if (_coroutineRunner != null && _coroutineRunner.gameObject != null)
                    _coroutineRunner.StopCoroutine(_resendCoroutine);
                _resendCoroutine = null;
            }
        }

        /// <summary>
        /// Every ResendInterval of real time, the loop resends tracked items while the session
        /// stays authenticated and connected. After each budget of sends it yields a frame, and it
        /// exits as soon as authentication or the connection is lost.
        /// </summary>
        private IEnumerator ResendLoop()
        {
            while (true)
            {
                if (_coroutineRunner == null) break;
                if (_coroutineRunner.gameObject == null) break;

                yield return new WaitForSecondsRealtime(_config.ResendInterval);

                if (!_state.IsAuthenticated) continue;

                var itemsToResend = _reliabilityManager.GetItemsToResend();
                int budget = OutboundSendBudget();
                int sentThisFrame = 0;

                foreach (var item in itemsToResend)
                {
                    if (!_state.IsAuthenticated || !_client.IsConnected) yield break;
                    // Skips items already waiting in the client's queue, items that were acked or
                    // dropped since GetItemsToResend, and items sent less than one interval ago.
                    if (IsWireQueued(item.objectForSend)) continue;
                    if (_sendBuffer.Find(item.objectForSend.requestIndex, item.objectForSend.sendDateTime.Ticks) == null)
                        continue;

                    if ((DateTime.UtcNow - item.LastSendTime).TotalSeconds < _config.ResendInterval)
                        continue;

                    // The wire key is recorded only when the client accepted the write, so a
                    // rejected item is eligible again on the next pass.
                    if (_client.Send(item.objectForSend, true))
                        NoteWireQueued(item.objectForSend);

                    // Items that reached the send call count against the budget even when the
                    // client rejected them.
                    if (++sentThisFrame >= budget)
                    {
                        sentThisFrame = 0;
                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// Maximum outbound WebSocket frames queued per frame. When many queued actions are
        /// replayed, spreading writes across frames avoids one giant burst.
        /// </summary>
        private int OutboundSendBudget()
        {
            // A configured value below 1 falls back to 4; for example, 0 gives 4 and 10 gives 10.
            int configured = _config.MaxOutboundSendsPerFrame;
            return configured >= 1 ? configured : 4;
        }

        #endregion

        #region Pending / drop handling

        /// <summary>
        /// A reconnect can arrive before the socket reports authenticated, and a dropped transport
        /// before the state follows it. Reliable actions produced in that window must be queued
        /// instead of treated as user-visible errors.
        /// </summary>
        private bool ShouldQueueReliableSend(bool reliable)
        {
            // Queuing needs a reliable message, a live service, queuing enabled in the config, and
            // keep-connect on. After Disconnect, sends are therefore lost rather than queued.
            return reliable &&
                   !_disposed &&
                   !_isShuttingDown &&
                   _config.QueueReliableSendsDuringReconnect &&
                   _connectionManager.KeepConnect;
        }

        /// <summary>
        /// Assigns the id and snapshots the message value so later enqueues cannot mutate it.
        /// </summary>
        private void StampAndTransmit(ObjectForSend objectForSend, bool reliable)
        {
            // The caller's object is stamped too, so the caller sees the assigned index. The
            // snapshot is what is tracked and sent.
            objectForSend.requestIndex = _requestCounter++;
            objectForSend.sendDateTime = DateTime.UtcNow;

            ObjectForSend snapshot = objectForSend.Snapshot();
            // The message is tracked before sending, so the buffer holds it even when the client
            // rejects the write, and the resend loop can retry it.
            if (reliable)
                _reliabilityManager.TrackReliable(snapshot);

            // Only a reliable message that actually entered the wire queue gets registered.
            if (_client.Send(snapshot, reliable) && reliable)
                NoteWireQueued(snapshot);
        }

        private void QueueReliableSend(ObjectForSend objectForSend)
        {
            // Expired entries are removed first so they do not count against capacity. The send
            // time records when the message was queued, not when it is transmitted.
            ExpirePendingSends();

            objectForSend.requestIndex = _requestCounter++;
            objectForSend.sendDateTime = DateTime.UtcNow;
            ObjectForSend snapshot = objectForSend.Snapshot();

            int maxQueued = _config.MaxQueuedSendsDuringReconnect;
            // A cap below 1 is treated as 1. When the list is full, the oldest entries are dropped
            // one at a time, each reported as QueueCapacity; with a cap of 3 and 3 queued, one is
            // dropped and then the new entry is added.
            if (maxQueued < 1) maxQueued = 1;
            while (_pendingSends.Count >= maxQueued)
            {
                var dropped = _pendingSends[0];
                _pendingSends.RemoveAt(0);
                SelvoroLog.Warning("[SocketService] Pending reliable send dropped because the queue is full. " +
                                $"requestIndex={dropped.Message.requestIndex}.");
                RaiseDropped(ReliableDropReason.QueueCapacity, 1);
            }

            _pendingSends.Add(new PendingSend(snapshot, DateTime.UtcNow));
        }

        private void DrainPendingSends()
        {
            if (_pendingSends.Count == 0 || !_state.IsAuthenticated || !_client.IsConnected) return;

            // Drain at most one frame's budget; the rest continues next frame,
            // so a large offline queue cannot flood the wire in a single frame.
            int budget = OutboundSendBudget();
            // With a budget of 4 and 10 pending, the drain takes 4, 4 and 2 over three frames, in
            // creation order.
            int drainedThisFrame = 0;

            while (drainedThisFrame < budget && _pendingSends.Count > 0)
            {
                var pending = _pendingSends[0];
                _pendingSends.RemoveAt(0);
                // Entries move into reliability tracking before the send. An entry the client
                // rejects therefore stays buffered for the resend loop instead of being lost.
                _reliabilityManager.TrackReliable(pending.Message);
                if (_client.Send(pending.Message, true))
                    NoteWireQueued(pending.Message);
                drainedThisFrame++;
            }
        }

        private void ExpirePendingSends()
        {
            // A TTL of zero or below disables expiry.
            if (_config.QueuedSendTTL <= 0f || _pendingSends.Count == 0) return;

            var now = DateTime.UtcNow;
            int expired = 0;
            // The loop walks backward, so RemoveAt never shifts entries that have not been visited
            // yet. With a TTL of 30, an entry created 31 s ago expires; all expiries are reported
            // together as one QueuedTtl event.
            for (int i = _pendingSends.Count - 1; i >= 0; i--)
            {
                if ((now - _pendingSends[i].CreatedUtc).TotalSeconds < _config.QueuedSendTTL) continue;

                SelvoroLog.Warning("[SocketService] Pending reliable send expired. " +
                                $"requestIndex={_pendingSends[i].Message.requestIndex}.");
                _pendingSends.RemoveAt(i);
                expired++;
            }

            if (expired > 0)
                RaiseDropped(ReliableDropReason.QueuedTtl, expired);
        }

        private void DropAllReliable(ReliableDropReason reason)
        {
            // The count of pending plus buffered items is taken before clearing, so the report
            // covers sends that were transmitted but not yet acked.
            int dropped = _pendingSends.Count + _sendBuffer.Count;
            _pendingSends.Clear();
            _reliabilityManager.Clear();
            _wireInFlight.Clear();

            if (dropped > 0)
            {
                SelvoroLog.Warning($"[SocketService] Cleared {dropped} reliable sends ({reason}).");
                RaiseDropped(reason, dropped);
            }
        }

        private void SuspendReliableTtl()
        {
            // Pausing applies only when the config enables it; repeated calls during one outage do
            // nothing.
            if (!_config.PauseReliableTtlWhileDisconnected || _ttlSuspended) return;
            _reliabilityManager.SuspendTtl();
            _ttlSuspended = true;
        }

        private void ResumeReliableTtl()
        {
            if (!_ttlSuspended) return;
            _reliabilityManager.ResumeTtl();
            _ttlSuspended = false;
        }

        /// <summary>
        /// Folds the send outcomes back into lifecycle accounting. Runs on
        /// the main thread inside DrainWireResults.
        /// </summary>
        private void ApplyWireResult(WireSendResult result)
        {
            // Results without CountAttempt are ignored entirely. Otherwise the wire key is freed,
            // and only attempted writes mark the buffered item as sent, if it is still buffered.
            if (!result.CountAttempt) return;

            // Allow the packet to be queued again once its outcome is known.
            _wireInFlight.Remove(new WireKey(result.RequestIndex, result.SendDateTimeTicks));

            if (!result.Attempted) return;

            _sendBuffer.Find(result.RequestIndex, result.SendDateTimeTicks)?.MarkSent();
        }

        private static WireKey KeyOf(ObjectForSend message)
        {
            // Must build the same key shape that ApplyWireResult builds from the result, index
            // plus send-time ticks.
            return new WireKey(message.requestIndex, message.sendDateTime.Ticks);
        }

        private bool IsWireQueued(ObjectForSend message)
        {
            return _wireInFlight.Contains(KeyOf(message));
        }

        private void NoteWireQueued(ObjectForSend message)
        {
            _wireInFlight.Add(KeyOf(message));
        }

        private void HandleBufferDrops(List<SendBufferItem> items, string reason)
        {
            // The wire keys of dropped items are released, so those items stop counting as queued.
            if (items == null || items.Count == 0) return;

            // Forget the wire keys of dropped packets.
            for (int i = 0; i < items.Count; i++)
                _wireInFlight.Remove(KeyOf(items[i].objectForSend));

            // The reason "retry" maps to RetryLimit, and every other reason string maps to
            // Eviction.
            var normalizedReason = reason == "retry" ? ReliableDropReason.RetryLimit : ReliableDropReason.Eviction;
            SelvoroLog.Warning($"[SocketService] Reliable sends dropped ({normalizedReason}) count={items.Count}.");
            RaiseDropped(normalizedReason, items.Count);
        }

        private void RaiseDropped(ReliableDropReason reason, int count)
        {
            // Counts of zero or below raise nothing, so callers can pass raw tallies.
            if (count <= 0) return;
            OnReliableMessagesDropped?.Invoke(new ReliableDropReport(reason, count));
        }

        #endregion

        #region PendingSend

        /// <summary>
        /// An immutable pairing of a stamped snapshot with its queue time; CreatedUtc drives
        /// ExpirePendingSends.
        /// </summary>
        private sealed class PendingSend
        {
            public PendingSend(ObjectForSend message, DateTime createdUtc)
            {
                Message = message;
                CreatedUtc = createdUtc;
            }

            public ObjectForSend Message { get; }

            public DateTime CreatedUtc { get; }
        }

        #endregion
    }
}
