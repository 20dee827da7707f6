/*
 * Manages one WebSocket connection at a time and moves its traffic between the library's event
 * threads, a pool thread for pings and closes, one background writer thread, and the thread that
 * polls this client. Connect advances a generation counter and builds a fresh socket. Callbacks,
 * inbound frames, lifecycle actions, ping results and outbound work carry the generation and
 * socket they came from, and each is checked against the current ones before it takes effect. Send
 * serializes on the caller and queues work for the writer, which reports each outcome through a
 * result queue. The owner must call ProcessMainThreadActions, DispatchMessageQueue and
 * DrainWireResults regularly, because events, messages and send outcomes reach user code only
 * through those calls, each within a per-call budget. A census of connecting and opened sockets
 * keeps connect attempts to at most two at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using WebSocketSharp;

namespace Network
{
    /// <summary>
    /// WebSocket client backed by websocket-sharp.
    /// </summary>
    public class SocketClient : IDisposable
    {
        /// <summary>
        /// Used on the caller's thread to turn outgoing objects into JSON, and on the socket's
        /// event thread to decode inbound text frames.
        /// </summary>
        private readonly JsonMessageSerializer _serializer;
        /// <summary>
        /// Filled by EnqueueInbound on socket threads and emptied by DispatchMessageQueue;
        /// _queueLock guards both this queue and _inboundBytes.
        /// </summary>
        private readonly Queue<StampedMessage> _messageQueue = new Queue<StampedMessage>();
        private readonly object _queueLock = new object();
        /// <summary>
        /// Open, close, error and close-warning callbacks queued from background threads;
        /// ProcessMainThreadActions runs them after a generation check.
        /// </summary>
        private readonly ConcurrentQueue<StampedAction> _mainThreadActions = new ConcurrentQueue<StampedAction>();
        /// <summary>
        /// Completions queued by RunPing; ProcessMainThreadActions drains these before lifecycle
        /// actions.
        /// </summary>
        private readonly ConcurrentQueue<Action> _pingResults = new ConcurrentQueue<Action>();
        /// <summary>
        /// Mirror of the main-action queue length, kept in step by QueueMainAction and
        /// TryTakeMainAction and passed only to the perf probe.
        /// </summary>
        private int _mainActionDepth;
        /// <summary>
        /// Current transport, replaced by each Connect and set to null by Close and
        /// AbandonStaleConnect; handlers compare it by reference to reject callbacks from older
        /// sockets.
        /// </summary>
        private WebSocket _webSocket;
        private string _currentUrl;

        // One label marks data plus open, error, close, and ping results from one attempt.
        private int _boundGeneration;
        /// <summary>
        /// Advanced by InvalidatePing; a ping completion clears _pingInFlight only if this still
        /// matches its snapshot, so an old result cannot free a gate that a newer ping holds.
        /// </summary>
        private int _pingGeneration;
        /// <summary>
        /// 1 while a ping is outstanding, claimed by CompareExchange in TryBeginPing.
        /// </summary>
        private int _pingInFlight;
        /// <summary>
        /// Volatile so the writer, pool and socket threads see disposal without taking a lock.
        /// </summary>
        private volatile bool _disposed;

        // Action lifetime lives in the work, not in a connect label.
        private readonly Queue<OutboundWork> _outboundQueue = new Queue<OutboundWork>(32);
        /// <summary>
        /// Guards the outbound queue, creation of the writer thread and the publication of
        /// disposal.
        /// </summary>
        private readonly object _outboundLock = new object();
        /// <summary>
        /// Outcome of each dequeued work item from the writer thread, delivered on the polling
        /// thread by DrainWireResults.
        /// </summary>
        private readonly ConcurrentQueue<WireSendResult> _wireResults = new ConcurrentQueue<WireSendResult>();
        /// <summary>
        /// Wakes the writer after an enqueue; the writer also wakes every 500 ms on its own, so a
        /// missed signal only delays a write.
        /// </summary>
        private readonly AutoResetEvent _outboundSignal = new AutoResetEvent(false);
        /// <summary>
        /// Created on the first accepted Send, not in the constructor.
        /// </summary>
        private Thread _outboundThread;
        /// <summary>
        /// Set to 1 by Dispose; the writer checks it at the top of each pass and when idle.
        /// </summary>
        private int _outboundStop;
        /// <summary>
        /// Running total of rejected sends, shown only in the warning text.
        /// </summary>
        private int _outboundRejected;

        // Sockets still connecting, and sockets that opened but have not settled.
        private readonly HashSet<WebSocket> _connectSlots = new HashSet<WebSocket>();
        /// <summary>
        /// Sockets that opened and have not yet closed; counted for the probe, but they do not
        /// limit new connects.
        /// </summary>
        private readonly HashSet<WebSocket> _openSockets = new HashSet<WebSocket>();
        /// <summary>
        /// Guards both census sets and HasConnectCapacity.
        /// </summary>
        private readonly object _socketCensusLock = new object();

        /// <summary>
        /// Sum of ApproximateInboundBytes over queued messages, read and written under _queueLock.
        /// </summary>
        private int _inboundBytes;
        /// <summary>
        /// Incremented on every enqueue that goes past MaxInboundQueueDepth, whether or not a
        /// warning is logged.
        /// </summary>
        private int _inboundOverCap;
        /// <summary>
        /// Environment.TickCount at the last over-depth warning, used to hold warnings to one per
        /// five seconds.
        /// </summary>
        private int _inboundCapWarnAt;

        /// <summary>
        /// Connect refuses a new attempt while this many sockets are still in _connectSlots.
        /// </summary>
        private const int MaxOutstandingConnects = 2;

        /// <summary>
        /// Static, so once the TLS setting succeeds it holds for the whole process and every
        /// client.
        /// </summary>
        private static int _tlsConfigured;

        /// <summary>
        /// Connected, disconnected and error events fire from ProcessMainThreadActions and message
        /// events from DispatchMessageQueue, on whatever thread calls them, not on socket threads.
        /// </summary>
        public event Action OnConnected;
        public event Action<string> OnDisconnected;
        public event Action<string> OnError;
        public event Action<ObjectForSend> OnMessageReceived;

        /// <summary>
        /// Copied to socket.WaitTime during Connect, so a change only affects the next connect.
        /// </summary>
        public float PingWaitSeconds = 2f;
        /// <summary>
        /// Read under the lock on every Send, with values below 1 treated as 32; the 32 passed to
        /// the queue constructor is only its starting size.
        /// </summary>
        public int OutboundQueueCapacity = 32;
        /// <summary>
        /// Ping completions handled per ProcessMainThreadActions call; values below 1 mean 8.
        /// </summary>
        public int MaxPingResultsPerFrame = 8;
        /// <summary>
        /// Lifecycle actions per call; values below 1 mean 8.
        /// </summary>
        public int MaxLifecycleActionsPerFrame = 8;
        /// <summary>
        /// Time budget in milliseconds for lifecycle actions per call; values below 1 mean 2.
        /// </summary>
        public int MaxLifecycleMillis = 2;

        // 0 disables the over-depth warning; the queue itself is not capped.
        public int MaxInboundQueueDepth;
        /// <summary>
        /// Only the current socket counts; a socket replaced by Connect or dropped by Close makes
        /// this false, even while it is still closing.
        /// </summary>
        public bool IsConnected => _webSocket != null && _webSocket.ReadyState == WebSocketState.Open;
        public bool IsConnecting => _webSocket != null && _webSocket.ReadyState == WebSocketState.Connecting;

        /// <summary>
        /// A socket leaves _connectSlots when it opens, errors or settles, so abandoned attempts
        /// that are still connecting keep using capacity.
        /// </summary>
        public bool HasConnectCapacity
        {
            get { lock (_socketCensusLock) { return _connectSlots.Count < MaxOutstandingConnects; } }
        }
        /// <summary>
        /// The certificate callback reads this field during the handshake, not during Connect, so a
        /// change also affects a handshake already in progress.
        /// </summary>
        public bool AllowInvalidCertificates;
        public bool LogWirePayloads;
        /// <summary>
        /// Logs the full JSON of outgoing messages, except Authenticate messages, which are logged
        /// with the payload redacted.
        /// </summary>
        public bool LogWireJson;

        public SocketClient(JsonMessageSerializer serializer)
        {
            _serializer = serializer;
        }

        /// <summary>
        /// True means the attempt has started; its outcome arrives later as OnConnected, OnError or
        /// OnDisconnected through ProcessMainThreadActions.
        /// </summary>
        public bool Connect(string url)
        {
            if (_disposed)
            {
                SelvoroLog.Warning("[SocketClient] Connect ignored because the client is disposed.");
                return false;
            }

            if (string.IsNullOrWhiteSpace(url))
            {
                SelvoroLog.Error("[SocketClient] Connect ignored because the URL is empty.");
                return false;
            }

            // A socket that is still connecting does not block this call; it is abandoned further
            // down.
            if (IsConnected)
            {
                SelvoroLog.Warning("[SocketClient] Connect ignored because socket is already open.");
                return false;
            }

            // Refuse now; abort could swallow the listener we still need to count.
            if (!HasConnectCapacity)
            {
                SelvoroLog.Warning("[SocketClient] Connect deferred because two connects are still outstanding.");
                return false;
            }

            // The generation is advanced before the socket is swapped, so queued messages, actions
            // and outbound work from the old socket fail their generation check.
            Interlocked.Increment(ref _boundGeneration);
            // Frees the ping gate so a ping still blocked on the old socket cannot hold off pings
            // on the new one.
            InvalidatePing();

            // The old socket's handlers are removed first so its remaining callbacks cannot reach
            // this client; its close then runs on a pool thread.
            if (_webSocket != null)
            {
                DetachAndAbandon(_webSocket);
                _webSocket = null;
            }

            // Enable TLS 1.2 early on Android (some stacks default to TLS1.0).
            EnsureTls12();

            _currentUrl = url;
            // Never log the query string: it can carry short-lived tokens.
            int queryStart = _currentUrl.IndexOf('?');
            SelvoroLog.Log(queryStart >= 0
                ? "[SocketClient] Connecting to: " + _currentUrl.Substring(0, queryStart) + " (query redacted)"
                : "[SocketClient] Connecting to: " + _currentUrl);
            _webSocket = new WebSocket(_currentUrl);
            // SslConfiguration throws for a ws:// address, so it is set only for wss://.
            if (_webSocket.IsSecure)
            {
                _webSocket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                // With AllowInvalidCertificates false, the handshake succeeds only when the policy
                // reports no errors.
                _webSocket.SslConfiguration.ServerCertificateValidationCallback =
                    (sender, certificate, chain, sslPolicyErrors) =>
                        AllowInvalidCertificates || sslPolicyErrors == SslPolicyErrors.None;
            }
            ApplyPingWait(_webSocket);
            // Handlers are attached before ConnectAsync so an early open or error cannot be
            // missed.
            AttachSocketHandlers(_webSocket);

            // This listener is counted from this first operation until terminal settlement.
            TakeConnectSlot(_webSocket);

            // Synchronous throw: no callback owns proof, so nothing stays counted.
            try
            {
                // Returns right away; the library later reports the result through HandleOpen,
                // HandleError or HandleClose.
                _webSocket.ConnectAsync();
            }
            catch (Exception e)
            {
                SelvoroLog.Error("[SocketClient] Connect failed to start: " + e.Message);
                // The socket leaves the census here. Its handlers stay attached, but with
                // _webSocket set to null, IsCurrentSocket rejects any later callback from it.
                NoteSocketSettled(_webSocket);
                _webSocket = null;
                return false;
            }

            SocketPerfProbe.SocketOpened();
            return true;
        }

        /// <summary>
        /// True means the message is queued for the writer, not written; the wire outcome comes
        /// later as a WireSendResult, and countAttempt is only copied into that result.
        /// </summary>
        public bool Send(ObjectForSend objectForSend, bool countAttempt = false)
        {
            if (objectForSend == null)
                return false;

            // The writer checks the state again before writing, because the socket can close
            // between these two points.
            if (_webSocket == null || _webSocket.ReadyState != WebSocketState.Open)
            {
                SelvoroLog.Warning("[SocketClient] Cannot send, not connected.");
                return false;
            }

            // Times serialization only, not logging or queueing.
            long serializeStarted = Stopwatch.GetTimestamp();
            string json;
            string direction;
            OutboundWork work;
            try
            {
                json = _serializer.Serialize(objectForSend);
            }
            catch (Exception e)
            {
                SelvoroLog.Error("[SocketClient] Send error: " + e.Message);
                return false;
            }
            SocketPerfProbe.RecordSerialize(Stopwatch.GetTimestamp() - serializeStarted);

            if (string.IsNullOrEmpty(json))
            {
                SelvoroLog.Warning("[SocketClient] Serialize returned an empty payload. Send skipped.");
                return false;
            }

            // A message that carries receivedDateTime is labelled as an acknowledgement in the
            // logs.
            direction = objectForSend.receivedDateTime.HasValue ? "SendAck" : "Send";
            if (LogWirePayloads)
                LogSafeMetadata(direction, objectForSend);
            if (LogWireJson)
                LogWireJsonLine(direction, objectForSend, json);
            // If the generation or socket has changed by the time the writer dequeues this, the
            // work is published as not attempted instead of being sent.
            work = new OutboundWork
            {
                // Capture the generation and socket before the work leaves the caller.
                Generation = Volatile.Read(ref _boundGeneration),
                Socket = _webSocket,
                Json = json,
                RequestIndex = objectForSend.requestIndex,
                SendDateTimeTicks = objectForSend.sendDateTime.Ticks,
                CountAttempt = countAttempt,
                EnqueuedTimestamp = Stopwatch.GetTimestamp()
            };

            lock (_outboundLock)
            {
                // For example, with OutboundQueueCapacity set to 0, up to 32 items may wait.
                int capacity = OutboundQueueCapacity < 1 ? 32 : OutboundQueueCapacity;

                // Reject now; a silent drop could look acknowledged.
                if (_disposed || _outboundQueue.Count >= capacity)
                {
                    int rejected = Interlocked.Increment(ref _outboundRejected);
                    string reason = _disposed ? "client disposed" : "outbound queue full";
                    SelvoroLog.Warning("[SocketClient] Send skipped (" + reason
                        + "). rejected=" + rejected + ".");
                    return false;
                }

                _outboundQueue.Enqueue(work);
                SocketPerfProbe.RecordOutboundDepth(_outboundQueue.Count);

                // Checked under _outboundLock, so two senders running at the same time cannot
                // start two writers.
                if (_outboundThread == null)
                {
                    _outboundThread = new Thread(OutboundLoop) { IsBackground = true, Name = "SocketOutbound" };
                    _outboundThread.Start();
                }
                // After Dispose the signal is disposed; WakeOutbound swallows that exception.
                WakeOutbound();
            }
            return true;
        }

        /// <summary>
        /// Apply queued wire outcomes on the calling thread, at most 64 per call.
        /// </summary>
        public void DrainWireResults(Action<WireSendResult> apply)
        {
            // Results past the 64-item budget stay queued for the next call in writer order; an
            // apply that throws is logged, and draining continues.
            if (apply == null)
                return;

            // Cap the dequeue budget so a burst cannot stall one frame.
            int budget = 64;
            for (int i = 0; i < budget; i++)
            {
                WireSendResult result;
                if (!_wireResults.TryDequeue(out result))
                    break;

                // The writer's error text is logged here, on the draining thread.
                if (!string.IsNullOrEmpty(result.Error))
                    SelvoroLog.Error("[SocketClient] Send error: " + result.Error);

                try
                {
                    apply(result);
                }
                catch (Exception e)
                {
                    SelvoroLog.Error("[SocketClient] Wire result error: " + e.Message);
                }
            }
        }

        // Main-thread half of a failed connect.
        public void AbandonStaleConnect()
        {
            // Any socket not yet open is dropped, whether connecting, closing or closed. The
            // generation is not advanced, so lifecycle actions and outbound work tied to this
            // socket are stopped by their socket reference check.
            WebSocket socket = _webSocket;
            // Only a handle that is not open.
            if (socket == null || socket.ReadyState == WebSocketState.Open)
                return;

            _webSocket = null;
            // Count abandoned connect attempts for observability.
            SocketPerfProbe.RecordStaleConnectAbandon();
            DetachAndAbandon(socket);
        }

        /// <summary>
        /// Close the current transport without changing domain connection state.
        /// </summary>
        public void Close()
        {
            // The ping gate is freed and the generation left as is; pending lifecycle actions and
            // ping callbacks for this socket fail their socket check once the field is set to
            // null.
            InvalidatePing();
            WebSocket socket = _webSocket;
            _webSocket = null;
            // Does nothing when no socket was set.
            DetachAndAbandon(socket);
        }

        /// <summary>
        /// Drop queued main-thread actions, ping results and inbound messages.
        /// </summary>
        public void ClearPendingDispatchQueues()
        {
            // Goes through TryTakeMainAction so the depth counter stays in step with the queue.
            StampedAction action;
            while (TryTakeMainAction(out action)) { }

            Action pingResult;
            while (_pingResults.TryDequeue(out pingResult)) { }
            // Frees the ping gate now, because the completion that would have freed it was just
            // discarded or now belongs to an older ping generation.
            InvalidatePing();

            lock (_queueLock)
            {
                _messageQueue.Clear();
                // The byte tally is reset together with the queue it describes.
                _inboundBytes = 0;
            }
        }


        /// <summary>
        /// Call once per frame from the thread that should receive OnConnected, OnDisconnected,
        /// OnError and ping callbacks.
        /// </summary>
        public void ProcessMainThreadActions()
        {
            // Apply ping results first so the connected gate can advance.
            int pingLimit = MaxPingResultsPerFrame < 1 ? 8 : MaxPingResultsPerFrame;
            int pingProcessed = 0;
            while (pingProcessed < pingLimit && _pingResults.TryDequeue(out Action complete))
            {
                pingProcessed++;
                try
                {
                    if (complete != null)
                        complete();
                }
                catch (Exception e)
                {
                    SelvoroLog.Error("[SocketClient] Error in ping result: " + e.Message);
                }
            }

            int lifecycleLimit = MaxLifecycleActionsPerFrame < 1 ? 8 : MaxLifecycleActionsPerFrame;
            int lifecycleMillis = MaxLifecycleMillis < 1 ? 2 : MaxLifecycleMillis;
            int lifecycleProcessed = 0;
            long lifecycleStart = Stopwatch.GetTimestamp();
            // For example, 2 ms at a Stopwatch.Frequency of 10,000,000 gives 20,000 ticks; the
            // floor of 1 covers a slow timer where the result would round down to 0.
            long lifecycleTicks = lifecycleMillis * Stopwatch.Frequency / 1000L;
            if (lifecycleTicks < 1L)
                lifecycleTicks = 1L;
            // A do-while, so one action is tried even if the time budget is already used up; a
            // continue jumps to the time check at the bottom.
            do
            {
            if (lifecycleProcessed >= lifecycleLimit)
                break;

            if (!TryTakeMainAction(out StampedAction stampedAction))
                break;

            lifecycleProcessed++;
            // Backlog age, separate from the handler's own runtime.
            if (stampedAction.EnqueuedTimestamp != 0L)
                SocketPerfProbe.RecordActionDelay(Stopwatch.GetTimestamp() - stampedAction.EnqueuedTimestamp);
            // Stale actions still use up the count budget but do not run; EnqueueMain's wrapper
            // checks the generation again and also checks the socket.
            if (_disposed || stampedAction.Generation != Volatile.Read(ref _boundGeneration))
                continue;

            try
            {
                stampedAction.Action?.Invoke();
            }
            catch (Exception e)
            {
                SelvoroLog.Error("[SocketClient] Error in main thread action: " + e.Message);
            }
            } while (Stopwatch.GetTimestamp() - lifecycleStart < lifecycleTicks);
            // The count includes stale actions that were skipped.
            SocketPerfProbe.RecordMainActionsProcessed(lifecycleProcessed);
        }

        /// <summary>
        /// Values below 1 become 4, and at most 64 frames are dequeued per call, so a backlog of
        /// stale frames cannot take over a frame. For example, with 4 allowed, 10 stale frames
        /// followed by 5 current ones means 14 are dequeued and 4 delivered.
        /// </summary>
        public void DispatchMessageQueue(int maxPerFrame)
        {
            if (maxPerFrame < 1)
                maxPerFrame = 4;

            int dispatched = 0;
            int inspected = 0; // stale frames do not count toward maxPerFrame
            while (dispatched < maxPerFrame && inspected < 64)
            {
                StampedMessage stampedMessage;
                int remaining, inboundBytes;
                long oldestEnqueued;
                lock (_queueLock)
                {
                    if (_messageQueue.Count == 0) break;
                    stampedMessage = _messageQueue.Dequeue();
                    // Clamped at zero so the running total cannot go negative.
                    _inboundBytes -= stampedMessage.ApproxBytes;
                    if (_inboundBytes < 0) _inboundBytes = 0;
                    remaining = _messageQueue.Count;
                    inboundBytes = _inboundBytes;
                    // Timestamp of the oldest frame still queued, or 0 when the queue is empty,
                    // for backlog-age reporting.
                    oldestEnqueued = remaining > 0 ? _messageQueue.Peek().EnqueuedTimestamp : 0L;
                }
                SocketPerfProbe.RecordInboundQueue(remaining, inboundBytes, oldestEnqueued);
                inspected++;

                // Queue age since the frame was queued.
                if (stampedMessage.EnqueuedTimestamp != 0L)
                    SocketPerfProbe.RecordInboundDelay(Stopwatch.GetTimestamp() - stampedMessage.EnqueuedTimestamp);

                // A queued frame never outlives its connection generation.
                if (_disposed || stampedMessage.Generation != Volatile.Read(ref _boundGeneration))
                    continue;

                // HandleMessage never queues null, but a null entry is skipped without using the
                // budget.
                if (stampedMessage.Message == null)
                    continue;

                dispatched++;
                // A handler that throws is logged, and the loop carries on with the next frame.
                try { OnMessageReceived?.Invoke(stampedMessage.Message); }
                catch (Exception e) { SelvoroLog.Error($"[SocketClient] Error dispatching message: {e.Message}"); }
            }
            // How many reached a handler this frame.
            SocketPerfProbe.RecordDelivered(dispatched);
        }

        /// <summary>
        /// Runs on a library thread; it only updates the census and queues work for
        /// ProcessMainThreadActions.
        /// </summary>
        private void HandleOpen(object sender, EventArgs e)
        {
            WebSocket opened = sender as WebSocket;
            // A late or foreign open becomes terminal observation; it opens nobody.
            if (!IsCurrentSocket(sender)) { NoteSocketSettled(opened); return; }

            // Moves the socket from the connecting set to the open set, freeing a connect slot.
            NoteOpened(opened);
            int gen = Volatile.Read(ref _boundGeneration);
            SelvoroLog.Log("[SocketClient] Connection opened.");
            // OnConnected fires later, and only if this socket and generation are still current
            // when the action runs.
            EnqueueMain(gen, sender, () => { OnConnected?.Invoke(); });
        }

        /// <summary>
        /// A close is final, so the census is settled for any socket before the current-socket
        /// filter.
        /// </summary>
        private void HandleClose(object sender, CloseEventArgs e)
        {
            // Matched or foreign, this is the close handle's proof.
            NoteSocketSettled(sender as WebSocket);
            int gen = Volatile.Read(ref _boundGeneration);
            if (!IsCurrentSocket(sender)) return;
            string reason = e != null
                ? $"Code: {e.Code}, Reason: {e.Reason}"
                : "Unknown";
            SelvoroLog.Log($"[SocketClient] Connection closed. {reason}");
            EnqueueMain(gen, sender, () => { OnDisconnected?.Invoke(reason); });
        }

        private void HandleError(object sender, ErrorEventArgs e)
        {
            // Release the connect slot even for a stale or foreign socket.
            ReleaseConnectSlot(sender as WebSocket);
            int gen = Volatile.Read(ref _boundGeneration);
            if (!IsCurrentSocket(sender))
                return;
            // The message is captured here so the queued action reports the text even after the
            // event arguments are gone.
            string error = e != null ? e.Message : "Unknown error";
            SelvoroLog.Error($"[SocketClient] Error: {error}");
            // The error only frees the connect slot; an open socket stays in the open set until
            // its close arrives.
            EnqueueMain(gen, sender, () => { OnError?.Invoke(error); });
        }

        /// <summary>
        /// The generation is read before deserializing, so a Connect during the parse makes
        /// EnqueueInbound drop the frame.
        /// </summary>
        private void HandleMessage(object sender, MessageEventArgs e)
        {
            // Stale or foreign data cannot change current state.
            int gen = Volatile.Read(ref _boundGeneration);
            if (!IsCurrentSocket(sender))
                return;

            // Ping control frames raised through OnMessage are skipped.
            if (e == null || e.IsPing)
                return;

            // Only text frames are handled.
            if (!e.IsText || string.IsNullOrEmpty(e.Data))
            {
                SelvoroLog.Warning("[SocketClient] Ignored a non-text socket frame.");
                return;
            }

            try
            {
                // Deserialization runs on the socket thread, so the polling thread only dispatches
                // finished objects.
                ObjectForSend message = _serializer.Deserialize(e.Data);
                if (message == null)
                {
                    SelvoroLog.Warning("[SocketClient] Deserialize returned null. Frame ignored.");
                    return;
                }
                if (LogWirePayloads)
                    LogSafeMetadata("Recv", message);
                EnqueueInbound(gen, sender as WebSocket, message);
            }
            catch (Exception ex)
            {
                SelvoroLog.Error($"[SocketClient] Error parsing message: {ex.Message}");
            }
        }

        /// <summary>
        /// A second call returns early. The order is: stop the writer, free the ping gate, close
        /// the socket, then clear queued dispatch work.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            // Publish disposal under the same lock as Send so the outbound loop stops.
            lock (_outboundLock)
            {
                _disposed = true;
                Volatile.Write(ref _outboundStop, 1);
                WakeOutbound();
                // Disposed inside the lock right after Set; WakeOutbound and the writer's WaitOne
                // both handle ObjectDisposedException, so the writer leaves either way.
                _outboundSignal.Dispose();
            }

            InvalidatePing();
            Close();
            // Wire results are not cleared here, so DrainWireResults can still deliver outcomes
            // that were already published.
            ClearPendingDispatchQueues();
        }

        /// <summary>
        /// Returns false when the current socket is not open; otherwise it blocks the caller until
        /// socket.Ping returns.
        /// </summary>
        [Obsolete("Blocks the caller. Use TryBeginPing.")]
        public bool Ping()
        {
            // WebSocket.Ping blocks; async callers use TryBeginPing.
            if (_webSocket == null || _webSocket.ReadyState != WebSocketState.Open)
                return false;

            return _webSocket.Ping();
        }

        /// <summary>
        /// True means a ping was scheduled. onComplete runs later inside ProcessMainThreadActions,
        /// and only if the socket and generation are unchanged.
        /// </summary>
        public bool TryBeginPing(Action<bool> onComplete)
        {
            if (_disposed || onComplete == null)
                return false;

            // Only one ping may be in flight at a time.
            if (Interlocked.CompareExchange(ref _pingInFlight, 1, 0) != 0)
                return false;

            WebSocket socket = _webSocket;
            int generation = Volatile.Read(ref _boundGeneration);
            // Snapshot that lets the completion tell whether it still owns the gate.
            int pingGeneration = Volatile.Read(ref _pingGeneration);
            if (socket == null || socket.ReadyState != WebSocketState.Open)
            {
                Interlocked.Exchange(ref _pingInFlight, 0);
                return false;
            }

            try
            {
                ThreadPool.QueueUserWorkItem(_ =>
                    RunPing(socket, generation, pingGeneration, onComplete));
            }
            catch (Exception e)
            {
                Interlocked.Exchange(ref _pingInFlight, 0);
                SelvoroLog.Warning("[SocketClient] Ping could not start: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on a pool thread; socket.Ping blocks this thread, not the caller.
        /// </summary>
        private void RunPing(WebSocket socket, int generation, int pingGeneration, Action<bool> onComplete)
        {
            bool ok = false;
            try
            {
                if (socket != null && socket.ReadyState == WebSocketState.Open)
                    ok = socket.Ping();
            }
            catch (Exception)
            {
                // Any exception from the ping is reported as a failed ping.
                ok = false;
            }

            // The completion is always queued, even when stale, so the gate is released on the
            // polling thread. A stale result never calls onComplete, so callers should not wait
            // for it after Connect or Close.
            _pingResults.Enqueue(() =>
            {
                // Release the gate before stale return.
                if (pingGeneration == Volatile.Read(ref _pingGeneration))
                    Interlocked.Exchange(ref _pingInFlight, 0);

                if (_disposed || generation != Volatile.Read(ref _boundGeneration))
                    return;
                if (!ReferenceEquals(socket, _webSocket))
                    return;

                onComplete?.Invoke(ok);
            });
        }

        // Non-positive seconds fall back to two seconds.
        private void ApplyPingWait(WebSocket socket)
        {
            if (socket == null)
                return;

            // For example, a value of 0 or -1 gives 2 seconds.
            float seconds = PingWaitSeconds > 0f ? PingWaitSeconds : 2f;
            try
            {
                socket.WaitTime = TimeSpan.FromSeconds(seconds);
            }
            catch (Exception e)
            {
                SelvoroLog.Warning("[SocketClient] Ping wait was not applied: " + e.Message);
            }
        }

        // A ping result from an older transport generation is stale.
        private void InvalidatePing()
        {
            // Clears the gate right away, and because the ping generation changes, a ping already
            // running cannot clear the gate again later.
            Interlocked.Increment(ref _pingGeneration);
            Interlocked.Exchange(ref _pingInFlight, 0);
        }

        private void AttachSocketHandlers(WebSocket socket)
        {
            if (socket == null)
                return;

            // The same four method-group handlers are removed in DetachSocketHandlers; equal
            // delegates let -= find and remove them.
            socket.OnOpen += HandleOpen;
            socket.OnClose += HandleClose;
            socket.OnError += HandleError;
            socket.OnMessage += HandleMessage;
        }

        private void DetachSocketHandlers(WebSocket socket)
        {
            if (socket == null)
                return;

            socket.OnOpen -= HandleOpen;
            socket.OnClose -= HandleClose;
            socket.OnError -= HandleError;
            socket.OnMessage -= HandleMessage;
        }

        private bool IsCurrentSocket(object sender)
        {
            // False when no socket is current, so callbacks after Close or AbandonStaleConnect are
            // ignored.
            return sender != null && ReferenceEquals(sender, _webSocket);
        }

        /// <summary>
        /// Queue one decoded message for the main thread. The caller already filtered stale
        /// generations and foreign sockets; this re-checks both under the queue lock, because
        /// a disconnect can land between that check and this enqueue and leave a frame queued
        /// that its own transport no longer owns.
        /// </summary>
        private void EnqueueInbound(int generation, WebSocket socket, ObjectForSend message)
        {
            // Values are copied out so the probe call and the warning run outside the lock.
            int depth = 0;
            int inboundBytes = 0;
            long oldestEnqueued = 0L;
            int cap = 0;
            bool queued = false;
            lock (_queueLock)
            {
                if (_disposed || generation != Volatile.Read(ref _boundGeneration))
                    return;
                if (!ReferenceEquals(socket, _webSocket))
                    return;

                int approx = ApproximateInboundBytes(message);
                _messageQueue.Enqueue(new StampedMessage
                {
                    Generation = generation,
                    Message = message,
                    EnqueuedTimestamp = Stopwatch.GetTimestamp(),
                    ApproxBytes = approx
                });
                _inboundBytes += approx;
                depth = _messageQueue.Count;
                inboundBytes = _inboundBytes;
                // The head of the queue is the oldest frame, so this gives the backlog age.
                oldestEnqueued = _messageQueue.Peek().EnqueuedTimestamp;
                cap = MaxInboundQueueDepth;
                queued = true;
            }
            if (!queued)
                return;

            SocketPerfProbe.RecordInboundQueue(depth, inboundBytes, oldestEnqueued);
            // Warning only: the frame is already queued, and a cap of 0 turns the check off.
            if (cap > 0 && depth > cap)
                NoteInboundOverCap(depth, cap);
        }

        /// <summary>
        /// A base of 64 plus two bytes per character of each objectData string; other fields are
        /// ignored. For example, parts of 10 and 5 characters give 64 + 30 = 94.
        /// </summary>
        private static int ApproximateInboundBytes(ObjectForSend message)
        {
            int total = 64;
            if (message == null)
                return total;
            if (message.objectData != null)
            {
                for (int i = 0; i < message.objectData.Count; i++)
                {
                    string part = message.objectData[i];
                    if (part != null)
                        total += part.Length * 2;
                }
            }
            return total;
        }

        private void NoteInboundOverCap(int depth, int cap)
        {
            // Counted on every over-depth enqueue, even when the warning below is held back.
            Interlocked.Increment(ref _inboundOverCap);
            int now = Environment.TickCount;
            int warnAt = _inboundCapWarnAt;
            // For example, last warning at 10,000 and now 12,000: 2,000 is under 5,000, so nothing
            // is logged.
            if (now - warnAt < 5000)
                return;
            // When several threads pass the time check together, only the one whose
            // CompareExchange succeeds logs.
            if (Interlocked.CompareExchange(ref _inboundCapWarnAt, now, warnAt) != warnAt)
                return;
            SelvoroLog.Warning("[SocketClient] Inbound queue is above the configured depth. depth="
                + depth + " cap=" + cap + ".");
        }

        private void WakeOutbound()
        {
            // After Dispose the event is gone, and a late wake is simply ignored.
            try { _outboundSignal.Set(); }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// The wrapper checks the generation and socket again when it runs, so a Close or
        /// AbandonStaleConnect that leaves the generation unchanged still blocks the action.
        /// </summary>
        private void EnqueueMain(int generation, object sender, Action action)
        {
            WebSocket socket = sender as WebSocket;
            QueueMainAction(new StampedAction
            {
                Generation = generation,
                EnqueuedTimestamp = Stopwatch.GetTimestamp(),
                Action = () =>
                {
                    // Run only for the generation and socket that raised the event.
                    if (_disposed || generation != Volatile.Read(ref _boundGeneration))
                        return;
                    if (!ReferenceEquals(socket, _webSocket))
                        return;

                    action?.Invoke();
                }
            });
        }

        private void QueueMainAction(StampedAction action)
        {
            _mainThreadActions.Enqueue(action);
            // The depth after incrementing is passed to the probe as an approximate queue length.
            SocketPerfProbe.RecordMainActionDepth(Interlocked.Increment(ref _mainActionDepth));
        }

        private bool TryTakeMainAction(out StampedAction action)
        {
            if (!_mainThreadActions.TryDequeue(out action))
                return false;
            // Decremented only after a successful dequeue, keeping the counter in step with
            // _mainThreadActions.
            Interlocked.Decrement(ref _mainActionDepth);
            return true;
        }

        /// <summary>
        /// Removes the client's handlers and closes the socket on a pool thread; the socket stays
        /// in the census until an abandon handler or a closed state settles it.
        /// </summary>
        private void DetachAndAbandon(WebSocket socket)
        {
            if (socket == null)
                return;

            SocketPerfProbe.SocketCloseRequested();

            // Only CloseAsync's own close may report shutdown.
            DetachSocketHandlers(socket);

            // The close runs on a pool thread, so the calling thread never waits for the close
            // handshake.
            ThreadPool.QueueUserWorkItem(_ => CloseSocketOffMain(socket));
        }

        private void CloseSocketOffMain(WebSocket socket)
        {
            try
            {
                // Async close avoids the Unity SynchronizationContext deadlock.
                if (socket.ReadyState == WebSocketState.Closed)
                {
                    // A socket that is already closed will raise no close event, so it is settled
                    // right away.
                    NoteSocketSettled(socket);
                    return;
                }

                // Census-only handlers are attached after the main ones are removed, so this close
                // updates counts but raises no client events.
                socket.OnClose += AbandonedClosed;
                socket.OnError += AbandonedError;
                socket.CloseAsync();
            }
            catch (Exception e)
            {
                // This runs off the polling thread, so the warning is routed through the
                // main-action queue with the current generation and is dropped if a later Connect
                // advances it.
                TryReportCloseWarning(e.Message);
                try
                {
                    if (socket.ReadyState == WebSocketState.Closed)
                        NoteSocketSettled(socket);
                }
                catch (Exception settleError)
                {
                    TryReportCloseWarning(settleError.Message);
                }
            }
        }

        /// <summary>
        /// Removes both abandon handlers from the socket, then settles it in the census.
        /// </summary>
        private void AbandonedClosed(object sender, CloseEventArgs e)
        {
            WebSocket socket = sender as WebSocket;
            if (socket != null)
            {
                socket.OnClose -= AbandonedClosed;
                socket.OnError -= AbandonedError;
            }
            NoteSocketSettled(socket);
        }

        /// <summary>
        /// Only frees the connect slot; the close handler stays attached to settle the socket once
        /// its close arrives.
        /// </summary>
        private void AbandonedError(object sender, ErrorEventArgs e)
        {
            ReleaseConnectSlot(sender as WebSocket);
        }

        private void TryReportCloseWarning(string message)
        {
            // Queued with no socket check, so it is logged unless the generation changes first.
            QueueMainAction(new StampedAction
            {
                Generation = Volatile.Read(ref _boundGeneration),
                EnqueuedTimestamp = Stopwatch.GetTimestamp(),
                Action = () => SelvoroLog.Warning("[SocketClient] Error while closing WebSocket: " + message)
            });
        }

        /// <summary>
        /// Sets ServicePointManager.SecurityProtocol to Tls12 alone, replacing the whole setting;
        /// if that throws, the flag stays 0 and the next Connect tries again.
        /// </summary>
        private static void EnsureTls12()
        {
            if (Volatile.Read(ref _tlsConfigured) == 1)
                return;

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                Volatile.Write(ref _tlsConfigured, 1);
            }
            catch (Exception e)
            {
                SelvoroLog.Warning("[SocketClient] TLS12 not supported in runtime: " + e.Message);
            }
        }

        private void TakeConnectSlot(WebSocket socket)
        {
            lock (_socketCensusLock)
            {
                // A HashSet, so adding the same socket twice does not count it twice.
                _connectSlots.Add(socket);
                PublishCensus();
            }
        }

        private void NoteOpened(WebSocket socket)
        {
            if (socket == null) return;
            lock (_socketCensusLock)
            {
                // A socket that opens after being settled is added to the open set again.
                _connectSlots.Remove(socket);
                _openSockets.Add(socket);
                PublishCensus();
            }
        }

        private void ReleaseConnectSlot(WebSocket socket)
        {
            if (socket == null) return;
            lock (_socketCensusLock)
            {
                // Publishes nothing when the socket had already left the connecting set, for
                // example after an open or a settle.
                if (!_connectSlots.Remove(socket)) return;
                PublishCensus();
            }
        }

        /// <summary>
        /// Removes the socket from both sets; repeated calls for the same socket change nothing
        /// more.
        /// </summary>
        private void NoteSocketSettled(WebSocket socket)
        {
            if (socket == null) return;
            lock (_socketCensusLock)
            {
                _connectSlots.Remove(socket);
                _openSockets.Remove(socket);
                PublishCensus();
            }
        }

        private void PublishCensus()
        {
            // Always called with _socketCensusLock held, so the two counts are read together.
            SocketPerfProbe.RecordSocketCounts(_connectSlots.Count, _openSockets.Count);
        }

        // One background writer; blocking Send stays off the Unity main thread.
        private void OutboundLoop()
        {
            // The stop flag is checked on each pass, so queued work stops being processed once
            // Dispose sets it.
            while (Volatile.Read(ref _outboundStop) == 0)
            {
                OutboundWork work;
                lock (_outboundLock)
                {
                    if (_outboundQueue.Count == 0)
                    {
                        SocketPerfProbe.RecordOutboundDepth(0);
                        // A default work item has a null Socket, which marks an empty queue.
                        work = default(OutboundWork);
                    }
                    else
                    {
                        work = _outboundQueue.Dequeue();
                        SocketPerfProbe.RecordOutboundDepth(_outboundQueue.Count);
                    }
                }
                if (work.Socket == null)
                {
                    // Nothing queued: stop if asked, otherwise wait for a wake-up.
                    if (Volatile.Read(ref _outboundStop) != 0)
                        break;
                    // Waits for a wake-up signal or 500 ms, whichever comes first, then checks the
                    // queue again.
                    try { _outboundSignal.WaitOne(500); }
                    catch (ObjectDisposedException) { break; }
                    continue;
                }

                // Time from Send's enqueue to dequeue, recorded even for work that is then dropped
                // as stale.
                SocketPerfProbe.RecordWireWait(Stopwatch.GetTimestamp() - work.EnqueuedTimestamp);

                if (_disposed
                    || work.Generation != Volatile.Read(ref _boundGeneration)
                    || !ReferenceEquals(work.Socket, _webSocket)
                    || work.Socket.ReadyState != WebSocketState.Open)
                {
                    // Stale work is published as not attempted, so the result tells the caller it
                    // never reached the wire.
                    Publish(work, false, false, null);
                    continue;
                }

                long writeStarted = Stopwatch.GetTimestamp();
                try
                {
                    // Blocks only this writer thread; items are written one at a time in the order
                    // Send queued them.
                    work.Socket.Send(work.Json);
                    SocketPerfProbe.RecordWireWrite(Stopwatch.GetTimestamp() - writeStarted, false);
                    Publish(work, true, false, null);
                }
                catch (Exception e)
                {
                    SocketPerfProbe.RecordWireWrite(0L, true);
                    // Attempted and failed; the exception message travels with the result and is
                    // logged in DrainWireResults.
                    Publish(work, true, true, e.Message);
                }
            }
        }

        private void Publish(OutboundWork work, bool attempted, bool failed, string error)
        {
            // The argument order is request index, send ticks, count-attempt flag, attempted,
            // failed, error text.
            _wireResults.Enqueue(new WireSendResult(work.RequestIndex,
                work.SendDateTimeTicks, work.CountAttempt, attempted, failed, error));
        }

        private static void LogSafeMetadata(string label, ObjectForSend message)
        {
            if (message == null) return;
            if (message.todoEnum == ObjectForSend.TodoEnum.Authenticate)
            {
                SelvoroLog.LogColor(label + " todo=Authenticate payload redacted", Color.gray);
                return;
            }

            SelvoroLog.LogColor(string.Format("{0} todo={1} requestIndex={2}",
                label, message.todoEnum, message.requestIndex), Color.gray);
        }

        private static void LogWireJsonLine(string label, ObjectForSend message, string json)
        {
            if (message == null)
                return;

            // Authenticate carries a JWT; never render it.
            if (message.todoEnum == ObjectForSend.TodoEnum.Authenticate)
            {
                SelvoroLog.LogColor(label + " todo=Authenticate payload redacted", Color.gray);
                return;
            }

            SelvoroLog.LogColor(string.Format("{0} todo={1} requestIndex={2} json={3}",
                label, message.todoEnum, message.requestIndex, json), Color.gray);
        }

        /// <summary>
        /// Copied by value into the queue; the default value's null Socket is the writer's empty
        /// marker.
        /// </summary>
        private struct OutboundWork
        {
            public int Generation;
            public WebSocket Socket;
            public string Json;
            public int RequestIndex;
            public long SendDateTimeTicks;
            public bool CountAttempt;
            public long EnqueuedTimestamp;
        }

        /// <summary>
        /// A lifecycle callback with the generation current when it was queued and its queue time,
        /// used for backlog age.
        /// </summary>
        private struct StampedAction
        {
            public int Generation;
            public Action Action;
            public long EnqueuedTimestamp;
        }

        /// <summary>
        /// ApproxBytes is stored so DispatchMessageQueue can subtract exactly what EnqueueInbound
        /// added.
        /// </summary>
        private struct StampedMessage
        {
            public int Generation;
            public ObjectForSend Message;
            public long EnqueuedTimestamp;
            public int ApproxBytes;
        }
    }
}
