/*
 * Keeps a socket connection alive and restores it when it drops. A ping coroutine checks the link
 * on a fixed interval and raises OnPongTimeout when acks stop coming. ProbeAfterResume, or a
 * caller reacting to that event, starts a reconnect coroutine that retries connect plus auth with
 * growing delays. The coroutine ends on success, or gives up when attempts, total lifetime or the
 * token failure limit run out. Socket and auth event handlers only set shared flags
 * (_waitingForConnectResult, _connectSucceeded, _reconnectAuthPending, _authFailedThisAttempt),
 * which the reconnect coroutine polls between yields. SetKeepConnect(true) must come first, since
 * every entry point returns early while it is false.
 */
#nullable enable
using System;
using System.Collections;
using UnityEngine;

namespace Network
{
    public class ConnectionManager
    {
        private readonly SocketClient _client;
        private readonly SocketState _state;
        private readonly SocketConfig _config;
        private readonly AuthHandler _authHandler;
        /// <summary>
        /// Taken when _isReconnecting changes or when the attempt counter, run start time and
        /// backoff delay are updated together.
        /// </summary>
        private readonly object _reconnectLock = new object();
        /// <summary>
        /// The connect-result wait loop adds a fixed 0.2 per poll, so that step must change
        /// together with this duration.
        /// </summary>
        private readonly WaitForSecondsRealtime _connectPollWait = new WaitForSecondsRealtime(0.2f);
        /// <summary>
        /// Shared by the connect-capacity wait and the auth wait; the auth loop adds a fixed 0.5
        /// per poll to match this duration.
        /// </summary>
        private readonly WaitForSecondsRealtime _authPollWait = new WaitForSecondsRealtime(0.5f);

        private MonoBehaviour _coroutineRunner = null!;
        private Coroutine _pingCoroutine = null!;
        private Coroutine _reconnectCoroutine = null!;
        private float _lastPongTime;
        /// <summary>
        /// 1-based attempt number within the current run; attempt 1 always runs with zero delay.
        /// </summary>
        private int _reconnectAttempt;
        private bool _keepConnect;
        private bool _isReconnecting;
        /// <summary>
        /// Delay handed out for the next attempt after the first; NextReconnectDelay returns it and
        /// then grows it.
        /// </summary>
        private float _currentReconnectDelay;
        /// <summary>
        /// Makes the saturation warning log only once per stretch of waiting for connect capacity.
        /// </summary>
        private bool _loggedConnectSaturation;

        /// <summary>
        /// Zero means no run is active, so StartReconnect(false) only sets a start time when this
        /// is zero or below.
        /// </summary>
        private float _reconnectStartedAt;
        private bool _reconnectFailureReported;
        private bool _waitingForConnectResult;
        private bool _connectSucceeded;
        /// <summary>
        /// True only while an auth reply for a connect started by the reconnect loop is
        /// outstanding; the auth handlers ignore results while it is false.
        /// </summary>
        private bool _reconnectAuthPending;
        private bool _authFailedThisAttempt;
        private int _consecutiveTokenFailures;
        private bool _disposed;
        /// <summary>
        /// Starts at -10 so the first probe always passes the one-second throttle.
        /// </summary>
        private float _lastResumeProbeAt = -10f;

        /// <summary>
        /// Invoked by the reconnect loop after each attempt's delay; returns the coroutine
        /// that refreshes tokens.
        /// </summary>
        public Func<IEnumerator>? TokenRefreshRoutineProvider;

        /// <summary>
        /// Read under the lock because StartReconnect checks and sets the same flag under it.
        /// </summary>
        public bool IsReconnecting
        {
            get { lock (_reconnectLock) { return _isReconnecting; } }
        }

        /// <summary>Realtime clock value (seconds) when the current reconnect run started.</summary>
        public float ReconnectStartedAt => _reconnectStartedAt;

        /// <summary>
        /// OnReauthenticationRequired fires before OnReconnectFailed when a run ends for token or
        /// auth-context reasons.
        /// </summary>
        public event Action? OnReconnectStarted;
        public event Action<int>? OnReconnectAttempt;
        public event Action? OnReconnectSuccess;
        public event Action? OnReconnectFailed;
        public event Action? OnReauthenticationRequired;
        public event Action? OnPongTimeout;

        /// <summary>
        /// Probes the link after the app resumes: a healthy link acks the ping, a failed
        /// probe starts a reconnect.
        /// </summary>
        public void ProbeAfterResume()
        {
            // Nothing to probe when the manager is stopped or a reconnect already owns the socket.
            if (_disposed || !_keepConnect || IsReconnecting) return;

            float now = Time.realtimeSinceStartup;
            // Probes closer than one second apart are dropped; for example, probes at 5.0 s and
            // 5.6 s run only the first.
            if (now - _lastResumeProbeAt < 1f) return;
            _lastResumeProbeAt = now;

            // A link that is closed or not authenticated is not worth pinging, so the reconnect
            // starts at once.
            if (!_state.IsAuthenticated || !_client.IsConnected)
            {
                StartReconnect();
                return;
            }

            if (_client.TryBeginPing(ok =>
            {
                // The ack can arrive after Dispose, after keep-connect is turned off, or after
                // another path has started reconnecting, so the guard is checked again.
                if (_disposed || !_keepConnect || IsReconnecting) return;
                if (!ok) StartReconnect();
            }))
            {
                return;
            }

            // No ping could be started; reconnect only if the socket is really gone, otherwise
            // leave the link alone.
            if (!_client.IsConnected) StartReconnect();
        }

        public ConnectionManager(SocketClient client, SocketState state, SocketConfig config, AuthHandler authHandler, MonoBehaviour coroutineRunner)
        {
            _client = client;
            _state = state;
            _config = config;
            _authHandler = authHandler;
            _coroutineRunner = coroutineRunner;

            // Subscribed for the manager's lifetime; Dispose removes both handlers.
            _authHandler.OnAuthSuccess += HandleAuthSuccess;
            _authHandler.OnAuthFailed += HandleAuthFailed;
        }

        /// <summary>
        /// Turning it on starts nothing by itself; turning it off stops both coroutines without
        /// raising any event.
        /// </summary>
        public void SetKeepConnect(bool value)
        {
            _keepConnect = value;
            if (!value)
            {
                StopPingLoop();
                StopReconnect();
            }
        }

        public bool KeepConnect => _keepConnect;

        /// <summary>Auth rejections in this reconnect run since the last successful auth or token refresh.</summary>
        public int ConsecutiveTokenFailures => _consecutiveTokenFailures;

        /// <summary>
        /// Resets the pong clock so the app-level pong check measures from this start; without a
        /// live runner no ping loop runs.
        /// </summary>
        public void StartPingLoop()
        {
            StopPingLoop();
            _lastPongTime = Time.realtimeSinceStartup;
            if (_coroutineRunner != null && _coroutineRunner.gameObject != null)
            {
                _pingCoroutine = _coroutineRunner.StartCoroutine(PingLoop());
            }
        }

        public void StopPingLoop()
        {
            if (_pingCoroutine != null)
            {
                if (_coroutineRunner != null && _coroutineRunner.gameObject != null)
                {
                    _coroutineRunner.StopCoroutine(_pingCoroutine);
                }
                _pingCoroutine = null!;
            }
        }

        /// <summary>
        /// Feeds only the app-level pong warning in PingLoop; it never triggers a reconnect.
        /// </summary>
        public void OnPongReceived()
        {
            _lastPongTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// With resetAttempts false, the run keeps its attempt count, backoff delay, lifetime start
        /// and failure counter, so limits span both runs.
        /// </summary>
        public void StartReconnect(bool resetAttempts = true)
        {
            if (!_keepConnect || _disposed)
            {
                return;
            }

            lock (_reconnectLock)
            {
                // The check and the set happen under one lock, so two callers can never both start
                // a loop.
                if (_isReconnecting)
                {
                    SelvoroLog.Log("[ConnectionManager] Reconnect already running — duplicate start ignored.");
                    return;
                }

                _isReconnecting = true;
                if (resetAttempts)
                {
                    _reconnectAttempt = 0;
                    _currentReconnectDelay = _config.MinReconnectDelay;
                    _reconnectStartedAt = Time.realtimeSinceStartup;
                    _reconnectFailureReported = false;
                    _consecutiveTokenFailures = 0;
                }
                else if (_reconnectStartedAt <= 0f)
                {
                    _reconnectStartedAt = Time.realtimeSinceStartup;
                }
                _state.SetState(ConnectionState.Reconnecting);
            }
            // Events fire outside the lock so handlers can call back into this class without
            // deadlocking.
            OnReconnectStarted?.Invoke();
            StopPingLoop();
            // Any earlier loop is stopped and the socket closed before the new loop starts, so
            // attempt 1 begins from a closed socket.
            if (_reconnectCoroutine != null && _coroutineRunner != null && _coroutineRunner.gameObject != null)
                _coroutineRunner.StopCoroutine(_reconnectCoroutine);
            _client.Close();

            if (_coroutineRunner != null && _coroutineRunner.gameObject != null)
            {
                _reconnectCoroutine = _coroutineRunner.StartCoroutine(ReconnectLoop());
            }
            else
            {
                SelvoroLog.Warning("[ConnectionManager] Reconnect did not start because the coroutine runner is missing.");
                // StopReconnect clears the flags, then FailReconnect sets Disconnected and reports
                // the failure once for the run.
                StopReconnect();
                FailReconnect(false);
            }
        }

        /// <summary>
        /// Clears the run flags and delay but keeps _reconnectAttempt and
        /// _reconnectFailureReported, and raises no event.
        /// </summary>
        public void StopReconnect()
        {
            lock (_reconnectLock)
            {
                _isReconnecting = false;
                _reconnectAuthPending = false;
                _waitingForConnectResult = false;
                _connectSucceeded = false;
                _authFailedThisAttempt = false;
                _reconnectStartedAt = 0f;
                ResetReconnectDelay();
            }
            if (_reconnectCoroutine != null)
            {
                if (_coroutineRunner != null && _coroutineRunner.gameObject != null)
                {
                    _coroutineRunner.StopCoroutine(_reconnectCoroutine);
                }
                _reconnectCoroutine = null!;
            }
            UnsubscribeConnectResultHandlers();
        }

        /// <summary>
        /// Success path: resets the counters, stops the coroutine and unsubscribes the handlers,
        /// then raises OnReconnectSuccess.
        /// </summary>
        public void OnReconnected()
        {
            lock (_reconnectLock)
            {
                _reconnectAttempt = 0;
                _reconnectStartedAt = 0f;
                _consecutiveTokenFailures = 0;
                _authFailedThisAttempt = false;
                ResetReconnectDelay();
            }
            CompleteReconnectLoop();
            OnReconnectSuccess?.Invoke();
        }

        /// <summary>
        /// Also clears _reconnectFailureReported, so the next failed run can raise
        /// OnReconnectFailed again.
        /// </summary>
        public void Reset()
        {
            _keepConnect = false;
            _reconnectAuthPending = false;
            _waitingForConnectResult = false;
            _connectSucceeded = false;
            StopPingLoop();
            StopReconnect();
            _reconnectAttempt = 0;
            _reconnectStartedAt = 0f;
            _reconnectFailureReported = false;
        }

        public void Dispose()
        {
            // Repeated calls return here, so the handlers are removed only once.
            if (_disposed) return;
            _disposed = true;
            _authHandler.OnAuthSuccess -= HandleAuthSuccess;
            _authHandler.OnAuthFailed -= HandleAuthFailed;
            Reset();
        }

        /// <summary>
        /// Not attempted leaves the counter alone, attempted and succeeded resets it, attempted and
        /// failed adds one; for example fail, fail, success gives 1, 2, 0.
        /// </summary>
        public void ReportTokenRefreshResult(bool attempted, bool succeeded)
        {
            if (!attempted || succeeded)
            {
                if (attempted && succeeded) _consecutiveTokenFailures = 0;
                return;
            }
            _consecutiveTokenFailures++;
        }

        /// <summary>
        /// One-shot latch: returns true once, then false until StartReconnect(true) or Reset clears
        /// the flag.
        /// </summary>
        public bool TryReportReconnectFailure()
        {
            if (_reconnectFailureReported) return false;
            _reconnectFailureReported = true;
            return true;
        }

        private void HandleAuthSuccess()
        {
            // Auth results outside a reconnect-started connect are ignored here.
            if (!_reconnectAuthPending)
            {
                return;
            }

            _reconnectAuthPending = false;
            SelvoroLog.Log("[ConnectionManager] Auth succeeded after reconnect.");
            _consecutiveTokenFailures = 0;
            _authFailedThisAttempt = false;
            // OnReconnected stops the reconnect coroutine, so it does not resume after its current
            // wait.
            OnReconnected();
        }

        /// <summary>
        /// A rejection does not end the run; the loop reads _authFailedThisAttempt after its wait
        /// and decides whether to retry or give up.
        /// </summary>
        private void HandleAuthFailed(string reason)
        {
            if (!_reconnectAuthPending)
            {
                return;
            }

            SelvoroLog.Warning("[ConnectionManager] Auth failed during reconnect. The same loop will retry with backoff.");
            _reconnectAuthPending = false;
            _authFailedThisAttempt = true;
            _consecutiveTokenFailures++;
        }

        private void OnConnectSucceededDuringReconnect()
        {
            // Clearing _waitingForConnectResult ends the loop's connect poll early.
            _connectSucceeded = true;
            _waitingForConnectResult = false;
        }

        private void OnConnectFailedDuringReconnect(string reason)
        {
            // A disconnect during the connect wait counts as a failed connect.
            _connectSucceeded = false;
            _waitingForConnectResult = false;
        }

        private void OnConnectErrorDuringReconnect(string error)
        {
            _connectSucceeded = false;
            _waitingForConnectResult = false;
        }

        private void SubscribeConnectResultHandlers()
        {
            // Removing first keeps repeated subscriptions from registering the handlers twice.
            UnsubscribeConnectResultHandlers();
            _client.OnConnected += OnConnectSucceededDuringReconnect;
            _client.OnDisconnected += OnConnectFailedDuringReconnect;
            _client.OnError += OnConnectErrorDuringReconnect;
        }

        private void UnsubscribeConnectResultHandlers()
        {
            _client.OnConnected -= OnConnectSucceededDuringReconnect;
            _client.OnDisconnected -= OnConnectFailedDuringReconnect;
            _client.OnError -= OnConnectErrorDuringReconnect;
        }

        /// <summary>
        /// Like StopReconnect but keeps the start time, delay and counters; when called from
        /// ReconnectLoop, the loop also yields break right after.
        /// </summary>
        private void CompleteReconnectLoop()
        {
            lock (_reconnectLock)
            {
                _isReconnecting = false;
                _reconnectAuthPending = false;
                _waitingForConnectResult = false;
                _connectSucceeded = false;
            }
            if (_reconnectCoroutine != null)
            {
                if (_coroutineRunner != null && _coroutineRunner.gameObject != null)
                {
                    _coroutineRunner.StopCoroutine(_reconnectCoroutine);
                }
                _reconnectCoroutine = null!;
            }
            UnsubscribeConnectResultHandlers();
        }

        private void ResetReconnectDelay()
        {
            _currentReconnectDelay = _config.MinReconnectDelay;
        }

        private bool IsTokenFailureLimitReached()
        {
            int limit = _config.MaxConsecutiveTokenFailures;
            // A limit of zero or less turns the check off; with a limit of 3 it becomes true at
            // the third failure.
            return limit > 0 && _consecutiveTokenFailures >= limit;
        }

        /// <summary>
        /// Ends the run for good: resets its state, sets Disconnected and raises the failure
        /// events; no further attempt follows.
        /// </summary>
        private void FailReconnect(bool reauthenticationRequired)
        {
            lock (_reconnectLock)
            {
                _isReconnecting = false;
                _reconnectAuthPending = false;
                _waitingForConnectResult = false;
                _connectSucceeded = false;
                _authFailedThisAttempt = false;
                _reconnectAttempt = 0;
                _reconnectStartedAt = 0f;
                ResetReconnectDelay();
            }
            UnsubscribeConnectResultHandlers();
            _state.SetState(ConnectionState.Disconnected);
            if (reauthenticationRequired)
            {
                OnReauthenticationRequired?.Invoke();
            }
            if (TryReportReconnectFailure())
            {
                OnReconnectFailed?.Invoke();
            }
        }

        /// <summary>
        /// Returns the current delay and then grows it. With min 1, multiplier 2 and max 8,
        /// attempts 2 to 6 wait 1, 2, 4, 8, 8 seconds.
        /// </summary>
        private float NextReconnectDelay()
        {
            float delay = _currentReconnectDelay;
            _currentReconnectDelay = Mathf.Clamp(
                _currentReconnectDelay * _config.BackoffMultiplier,
                _config.MinReconnectDelay,
                _config.MaxReconnectDelay);
            return delay;
        }

        private IEnumerator PingLoop()
        {
            // Settings of zero or below fall back to a 10 s interval, a 1 s retry wait and a 2 s
            // ping timeout.
            float pingInterval = _config.PingInterval > 0f ? _config.PingInterval : 10f;
            var intervalWait = new WaitForSecondsRealtime(pingInterval);
            var retryWait = new WaitForSecondsRealtime(_config.PingFailureRetryInterval > 0f ? _config.PingFailureRetryInterval : 1f);
            // One ping = one attempt's ack budget plus one second of slack. Bounded on purpose:
            // a missing ack must not be able to freeze this heartbeat forever.
            float pingBudget = (_config.PingTimeout > 0f ? _config.PingTimeout : 2f) + 1f;

            while (true)
            {
                // The wait comes first, so the first ping goes out one interval after the loop
                // starts.
                yield return intervalWait;
                if (!_keepConnect) yield break;
                // A closed socket ends the loop quietly, without raising OnPongTimeout.
                if (!_client.IsConnected)
                {
                    yield break;
                }

                // A negative retry count counts as zero: one ping, no retries.
                int retriesRemaining = Mathf.Max(0, _config.PingFailureRetryCount);
                bool lost = false;
                bool confirmedAlive = false;

                while (true)
                {
                    // 0 means pending, 1 acked and -1 failed; the callback writes the captured
                    // local, which the wait loop below polls.
                    int beat = 0;
                    if (!_client.TryBeginPing(ok => beat = ok ? 1 : -1))
                    {
                        // No ping could be started: if the socket is gone, fail now instead
                        // of waiting for an ack that never arrives.
                        lost = !_client.IsConnected;
                        break;
                    }

                    // Counts unscaled frame time, so the game time scale does not stretch the
                    // budget; a 2 s PingTimeout gives a 3 s budget.
                    for (float waited = 0f; beat == 0 && waited < pingBudget; waited += Time.unscaledDeltaTime)
                    {
                        if (!_keepConnect) yield break;
                        yield return null;
                    }

                    if (beat == 1)
                    {
                        confirmedAlive = true;
                        break;
                    }

                    // Silence uses no retries; only an explicit failed ack does. With a retry
                    // count of 2, up to three pings go out when each one fails.
                    if (beat == 0)
                    {
                        lost = true; // ack never arrived within budget
                        break;
                    }

                    if (retriesRemaining <= 0)
                    {
                        lost = true;
                        break;
                    }

                    retriesRemaining--;
                    yield return retryWait;
                    if (!_keepConnect || !_client.IsConnected) yield break;
                }

                // The loop only reports the loss and ends; it never starts a reconnect itself.
                if (lost)
                {
                    SelvoroLog.Warning("[ConnectionManager] Ping failed after retries — connection lost.");
                    OnPongTimeout?.Invoke();
                    yield break;
                }

                // The app-level pong check only warns; resetting the clock makes the warning
                // repeat at most once per PongTimeout.
                if (confirmedAlive && _config.AppLevelPingEnabled && Time.realtimeSinceStartup - _lastPongTime >= _config.PongTimeout)
                {
                    SelvoroLog.Warning("[ConnectionManager] App-level pong was not seen. The socket stays open.");
                    _lastPongTime = Time.realtimeSinceStartup;
                }
            }
        }

        /// <summary>
        /// Each pass is one attempt: wait out the backoff, refresh tokens, connect, wait for the
        /// socket result, then wait for the auth reply.
        /// </summary>
        private IEnumerator ReconnectLoop()
        {
            while (true)
            {
                if (!_keepConnect) yield break;

                bool stillReconnecting;
                // StopReconnect or a finished run clears the flag, so the loop checks it at the
                // top of each pass.
                lock (_reconnectLock)
                {
                    stillReconnecting = _isReconnecting;
                }
                if (!stillReconnecting)
                {
                    SelvoroLog.Log("[ConnectionManager] Reconnect loop exiting — no longer reconnecting.");
                    yield break;
                }

                // While the client has no connect capacity, the loop polls every 0.5 s without
                // using up an attempt.
                if (!_client.HasConnectCapacity)
                {
                    if (!_loggedConnectSaturation)
                    {
                        _loggedConnectSaturation = true;
                        SelvoroLog.Warning("[ConnectionManager] Waiting for an outstanding connect to finish.");
                    }
                    yield return _authPollWait;
                    continue;
                }
                _loggedConnectSaturation = false;

                // The link recovered before this attempt was counted, so the run ends without
                // raising OnReconnectSuccess.
                if (_state.IsAuthenticated && _client.IsConnected)
                {
                    SelvoroLog.Log("[ConnectionManager] Already authenticated and connected — stopping reconnect loop.");
                    lock (_reconnectLock)
                    {
                        _reconnectAttempt = 0;
                        _reconnectStartedAt = 0f;
                    }
                    CompleteReconnectLoop();
                    yield break;
                }

                float delay;
                lock (_reconnectLock)
                {
                    // Attempt 1 gets zero delay and does not call NextReconnectDelay, so the
                    // backoff starts at attempt 2.
                    _reconnectAttempt++;
                    delay = _reconnectAttempt == 1 ? 0f : NextReconnectDelay();
                }

                SelvoroLog.Log($"[ConnectionManager] Reconnect attempt {_reconnectAttempt}/{_config.MaxReconnectAttempts}, delay={delay:F2}s");
                OnReconnectAttempt?.Invoke(_reconnectAttempt);

                // A new wait object each time because the delay changes from attempt to attempt.
                yield return new WaitForSecondsRealtime(delay);

                if (!_keepConnect) yield break;

                // A provider that throws or returns null just skips the refresh for this attempt.
                if (TokenRefreshRoutineProvider != null)
                {
                    IEnumerator? refreshRoutine = null;
                    try
                    {
                        refreshRoutine = TokenRefreshRoutineProvider();
                    }
                    catch (Exception e)
                    {
                        SelvoroLog.Error($"[ConnectionManager] Token refresh failed: {e.Message}");
                    }

                    if (refreshRoutine != null)
                    {
                        yield return refreshRoutine;
                    }
                }

                // Checked after the refresh because ReportTokenRefreshResult and HandleAuthFailed
                // both change the counter.
                if (IsTokenFailureLimitReached())
                {
                    SelvoroLog.Error("[ConnectionManager] Token refresh failed too many times. Login is required.");
                    FailReconnect(true);
                    yield break;
                }

                // Drops any half-open socket and waits one frame before connecting again.
                if (!_state.IsAuthenticated || !_client.IsConnected)
                {
                    _client.Close();
                    yield return null;
                }

                // A live, authenticated link reaches this only if the block above was skipped,
                // that is, the link recovered during the delay or the refresh.
                if (_state.IsAuthenticated && _client.IsConnected)
                {
                    SelvoroLog.Log("[ConnectionManager] Connection recovered during reconnect wait — stopping reconnect loop.");
                    lock (_reconnectLock)
                    {
                        _reconnectAttempt = 0;
                        _reconnectStartedAt = 0f;
                        ResetReconnectDelay();
                    }
                    CompleteReconnectLoop();
                    yield break;
                }

                // Flags and handlers are in place before Connect, so a connect result that arrives
                // at once is not missed.
                _waitingForConnectResult = true;
                _connectSucceeded = false;
                SubscribeConnectResultHandlers();

                string authUrl;
                try
                {
                    authUrl = _authHandler.BuildCurrentAuthUrl(_config.Url);
                }
                catch (InvalidOperationException e)
                {
                    SelvoroLog.Error("[ConnectionManager] Reconnect auth context missing: " + e.Message);
                    UnsubscribeConnectResultHandlers();
                    FailReconnect(true);
                    yield break;
                }

                // Set before Connect so an auth reply that arrives during the connect wait is
                // counted for this attempt.
                _reconnectAuthPending = true;
                bool connectStarted = _client.Connect(authUrl);

                if (connectStarted)
                {
                    // An Authenticated state is kept rather than stepped back to Connecting.
                    if (_state.CurrentState != ConnectionState.Authenticated)
                    {
                        _state.SetState(ConnectionState.Connecting);
                    }

                    float connectTimeout = _config.ConnectTimeout;
                    float connectWaitElapsed = 0f;
                    // Elapsed time grows by a fixed 0.2 per poll; a 10 s timeout allows up to 50
                    // polls, and a timeout of zero or less skips the wait.
                    while (_waitingForConnectResult && connectWaitElapsed < connectTimeout)
                    {
                        yield return _connectPollWait;
                        connectWaitElapsed += 0.2f;
                    }

                    // Handlers come off right after the wait, so a later disconnect cannot change
                    // the flags for the next attempt.
                    UnsubscribeConnectResultHandlers();

                    if (_connectSucceeded && _client.IsConnected)
                    {
                        // Pending already cleared means an auth handler resolved this attempt
                        // during the connect wait.
                        if (!_reconnectAuthPending)
                        {
                            if (_authFailedThisAttempt)
                            {
                                _authFailedThisAttempt = false;
                                SelvoroLog.Warning("[ConnectionManager] Auth rejected during connect. Retrying with the current backoff.");
                                _client.Close();

                                // Closes and retries with the next backoff delay unless the
                                // rejection reached the token failure limit.
                                if (IsTokenFailureLimitReached())
                                {
                                    SelvoroLog.Error("[ConnectionManager] Authentication failed too many times. Login is required.");
                                    FailReconnect(true);
                                    yield break;
                                }
                            }
                            else
                            {
                                SelvoroLog.Log("[ConnectionManager] Auth already completed during connect wait — reconnect done.");
                                CompleteReconnectLoop();
                                yield break;
                            }
                        }
                        else
                        {
                            SelvoroLog.Log("[ConnectionManager] Socket reconnected, waiting for auth response...");
                            if (_state.CurrentState != ConnectionState.Authenticated)
                            {
                                _state.SetState(ConnectionState.Authenticating);
                            }
                            // An AuthTimeout of zero or less falls back to 10 s, polled in fixed
                            // 0.5 s steps.
                            float authWaitTimeout = _config.AuthTimeout > 0f ? _config.AuthTimeout : 10f;
                            float authWaitElapsed = 0f;
                            bool authLostConnection = false;

                            while (_reconnectAuthPending && authWaitElapsed < authWaitTimeout)
                            {
                                yield return _authPollWait;
                                if (!_keepConnect) yield break;

                                // A dropped socket ends the auth wait early instead of running out
                                // the timeout.
                                if (!_client.IsConnected)
                                {
                                    SelvoroLog.Warning("[ConnectionManager] Socket died while waiting for auth.");
                                    _reconnectAuthPending = false;
                                    authLostConnection = true;
                                    break;
                                }

                                authWaitElapsed += 0.5f;
                            }

                            // Checked first, so a rejection wins over both the lost-connection and
                            // timeout paths.
                            if (_authFailedThisAttempt)
                            {
                                _authFailedThisAttempt = false;
                                SelvoroLog.Warning("[ConnectionManager] Auth rejected. Retrying with the current backoff.");
                                _client.Close();

                                if (IsTokenFailureLimitReached())
                                {
                                    SelvoroLog.Error("[ConnectionManager] Authentication failed too many times. Login is required.");
                                    FailReconnect(true);
                                    yield break;
                                }
                            }
                            else if (!_reconnectAuthPending && !authLostConnection)
                            {
                                SelvoroLog.Log("[ConnectionManager] Auth completed while waiting — reconnect done.");
                                CompleteReconnectLoop();
                                yield break;
                            }
                            else
                            {
                                // Clearing pending makes the handlers ignore a late auth reply for
                                // this abandoned attempt.
                                _reconnectAuthPending = false;

                                if (authLostConnection)
                                {
                                    SelvoroLog.Warning("[ConnectionManager] Connection lost during auth — closing and retrying reconnect.");
                                    _client.Close();
                                }
                                else
                                {
                                    SelvoroLog.Warning($"[ConnectionManager] Auth timeout after {authWaitTimeout:F1}s — closing and retrying.");
                                    _client.Close();
                                }
                            }
                        }
                    }
                    else
                    {
                        // The connect did not report success within the timeout, or the socket is
                        // not connected, so the stale connect is abandoned.
                        _reconnectAuthPending = false;
                        _client.AbandonStaleConnect();
                    }
                }
                else
                {
                    // Connect refused to start, so the flags and handlers set up for it are
                    // cleared.
                    _reconnectAuthPending = false;
                    _waitingForConnectResult = false;
                    UnsubscribeConnectResultHandlers();

                    SelvoroLog.Warning($"[ConnectionManager] Reconnect attempt {_reconnectAttempt} could not start because socket is still active.");
                }

                SelvoroLog.Warning($"[ConnectionManager] Reconnect attempt {_reconnectAttempt} failed.");

                // Lifetime is measured from the run's start, so it spans attempts and any run
                // continued with resetAttempts false.
                if (Time.realtimeSinceStartup - _reconnectStartedAt >= _config.MaxReconnectLifetime)
                {
                    SelvoroLog.Error($"[ConnectionManager] Reconnect lifetime ({_config.MaxReconnectLifetime:F0}s) exceeded.");
                    FailReconnect(false);
                    yield break;
                }

                // With MaxReconnectAttempts 5, the run fails after the fifth failed attempt.
                if (_reconnectAttempt >= _config.MaxReconnectAttempts)
                {
                    SelvoroLog.Error("[ConnectionManager] All reconnect attempts failed.");
                    FailReconnect(false);
                    yield break;
                }

                // This attempt may have set Connecting or Authenticating, so the state goes back
                // to Reconnecting before the next pass.
                _state.SetState(ConnectionState.Reconnecting);
            }
        }
    }

    /// <summary>
    /// Immutable record of one send's outcome; the constructor sets every field once, and the
    /// struct derives or checks nothing.
    /// </summary>
    public readonly struct WireSendResult
    {
        public readonly int RequestIndex;
        public readonly long SendDateTimeTicks;
        public readonly bool CountAttempt;
        public readonly bool Attempted;
        public readonly bool Failed;
        public readonly string? Error;

        public WireSendResult(int requestIndex, long sendDateTimeTicks, bool countAttempt, bool attempted, bool failed, string? error)
        {
            RequestIndex = requestIndex;
            SendDateTimeTicks = sendDateTimeTicks;
            CountAttempt = countAttempt;
            Attempted = attempted;
            Failed = failed;
            Error = error;
        }
    }
}
