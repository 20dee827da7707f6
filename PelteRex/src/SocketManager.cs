/*
 * Keeps one WebSocketSharp connection to the server alive and runs a small acknowledged-message
 * protocol over it. InitilizeSocketManager connects with the access token in the URL query, then
 * starts a ping timer, a socket-state poll and an async send loop; the timers and the socket event
 * handlers all feed the shared reconnect logic, which is guarded by reconnectLock. SendRequest
 * queues outgoing requests, and the send loop resends each one until an acknowledgement removes it
 * or its retry count runs out. Incoming messages are deduplicated, acknowledged and passed to
 * subscribers. SocketClose stops every driver, and OnDestroy, OnApplicationQuit and
 * Application.quitting each call it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using WebSocketSharp;

[Obsolete("Legacy socket stack. Product code uses Network.SocketController and SocketService. Do not extend.")]
public class SocketManager : MonoBehaviour
{
    /// <summary>
    /// Holds the connection settings passed to InitilizeSocketManager; only its Url is read, and
    /// only when a new socket is built.
    /// </summary>
    SocketConnection socketConnection;
    public bool IsAuthoRized;
    /// <summary>
    /// InitilizeSocket replaces it with a fresh instance when the old one is dead, and SocketClose
    /// sets it to null, so every user checks for null first.
    /// </summary>
    public WebSocket socket;
    /// <summary>
    /// Holds the last raw message and its UTC arrival time; each OnMessage overwrites it.
    /// </summary>
    public SocketDataRecived socketDataRecived;

    /// <summary>
    /// Master switch for reconnecting. It is set by InitilizeSocketManager and cleared by
    /// SocketClose, and every timer callback and reconnect path checks it, so none of them restart
    /// the socket after shutdown.
    /// </summary>
    private bool keepConnect;
    private readonly object reconnectLock = new object();
    /// <summary>
    /// True while a connect attempt is in flight or scheduled, which blocks overlapping attempts.
    /// The open, close and error handlers clear it, and so does an attempt that throws.
    /// </summary>
    private bool reconnecting;
    /// <summary>
    /// Marks that the one immediate connect attempt has been used. It is set when that attempt
    /// starts and cleared only when a socket opens, so a failure before any successful open goes to
    /// the delayed, backed-off path.
    /// </summary>
    private bool immediateAttemptFailed;
    /// <summary>
    /// After each scheduled reconnect this grows by BACKOFF_MULTIPLIER: 500, 750, 1125, 1687, 2530,
    /// 3795, then 5692 capped to 5000 ms. It goes back to 500 when a socket opens.
    /// </summary>
    private int currentReconnectDelay = MIN_RECONNECT_DELAY;
    private const int MIN_RECONNECT_DELAY = 500;
    private const int MAX_RECONNECT_DELAY = 5000;
    private const float BACKOFF_MULTIPLIER = 1.5f;

    /// <summary>
    /// One-shot timer for the pending scheduled reconnect; it is only touched under reconnectLock.
    /// </summary>
    private Timer reconnectTimer;

    public bool isAuthenticate = false;

    /// <summary>
    /// Counts new incoming messages. It is incremented before logging, so the first message is
    /// logged as 2.
    /// </summary>
    public int receiveDataCounter = 1;
    /// <summary>
    /// Source of requestIndex for SendRequest; the first queued request gets index 1.
    /// </summary>
    public int sendDataCounter = 1;

    /// <summary>
    /// Minimum gap in milliseconds between resends of one queued request, so 100000 means an
    /// unacknowledged request is retried about every 100 seconds.
    /// </summary>
    int timeBetweenSend = 100000;

    private readonly object receiveBufferLock = new object();
    private readonly object sendBufferLock = new object();

    /// <summary>
    /// Recent accepted incoming messages, used only to detect duplicates. It holds at most 100
    /// entries and drops the oldest first.
    /// </summary>
    public List<ObjectForSendBuffer> receiveObjectForSendBuffer = new List<ObjectForSendBuffer>();
    /// <summary>
    /// Pending outgoing requests. An entry leaves when its ack arrives or, unless it is important,
    /// after its last retry.
    /// </summary>
    public List<ObjectForSendBuffer> sendObjectForSendBuffer = new List<ObjectForSendBuffer>();

    /// <summary>
    /// Last deserialized incoming message; every receive replaces it.
    /// </summary>
    public ObjectForSend receiveObjectForSend = null;
    
    private GamesManager gamesManager {
        get;
        set;
    }

    //-----------------------------------
    // Observer Pattern
    public SafeEvent<ObjectForSend> actionOnReciveNewObjectForSend = new SafeEvent<ObjectForSend>();

    public void Subscribe(Action<ObjectForSend> subscriber)
    {
        actionOnReciveNewObjectForSend.Subscribe(subscriber);
    }

    public void UnSubscribe(Action<ObjectForSend> subscriber)
    {
        actionOnReciveNewObjectForSend.Unsubscribe(subscriber);
    }

    private void NotifySubscribers(ObjectForSend objectForSend)
    {
        actionOnReciveNewObjectForSend.Invoke(objectForSend);
    }
    //-----------------------------------

    public void InitilizeSocketManager(SocketConnection SocketConnection)
    {
        keepConnect = true;
        socketConnection = SocketConnection;
        gamesManager = SelvoroManager.Instance.gamesManager; 

        IsAuthoRized = false;

        // Both buffers are replaced under their own locks, so the send loop and the receive
        // handler never hold a list that is being swapped.
        lock (receiveBufferLock) receiveObjectForSendBuffer = new List<ObjectForSendBuffer>();
        lock (sendBufferLock) sendObjectForSendBuffer = new List<ObjectForSendBuffer>();

        // The connect attempt starts first; the ping and state timers tick for the first time only
        // after 10 s and 2 s.
        TryToConnectImmediate();
        StartPingTimer();              // Start ping monitoring
        StartSocketStateCheckTimer();  // Start socket state check
        StartSendLoop();

        // Quitting also closes the socket, alongside OnApplicationQuit and OnDestroy; SocketClose
        // checks for null at each step, so repeated calls skip work already done.
        Application.quitting += () =>
        {
            SocketClose();
        };
    }

    /// <summary>
    /// Builds a new WebSocket only when none exists or the old one is dead; a live socket is kept.
    /// The dead instance's handlers are removed first so its late events cannot drive reconnects
    /// for the new one.
    /// </summary>
    private void InitilizeSocket()
    {
        // If previous socket exists but is not alive, dispose it
        if (socket != null && !socket.IsAlive)
        {
            SelvoroLog.Info("Disposing dead socket, creating new instance");

            try
            {
                // Try to unsubscribe events safely
                socket.OnOpen -= Socket_OnOpen;
                socket.OnClose -= Socket_OnClose;
                socket.OnError -= Socket_OnError;
                socket.OnMessage -= Socket_OnMessage;
            }
            catch (Exception ex)
            {
                SelvoroLog.Warning("Error unsubscribing socket events: " + ex.Message);
            }

            socket = null;
        }

        if (socket == null)
        {
            // Keep a legacy fallback knob alongside explicit protocol enforcement.
            try
            {
                // This is a process-wide setting for ServicePointManager-based traffic;
                // WebSocketSharp gets its own TLS setting below.
                ServicePointManager.SecurityProtocol = (SecurityProtocolType)(int)SslProtocols.Tls12; // 3072
            }
            catch (Exception ex)
            {
                SelvoroLog.Warning("[SocketManager] TLS12 not supported in runtime: " + ex.Message);
            }

            // Returns null when no access token is loaded; the socket then stays null and Connect
            // only logs a warning.
            var url = HandShakeV2(socketConnection.Url);

            SelvoroLog.Log("Socket connection starting");

            if (!url.IsNullOrEmpty())
            {
                socket = new WebSocket(url);

                // Prefer explicit TLS1.2 enforcement on WebSocketSharp as well.
                socket.SslConfiguration.EnabledSslProtocols = (SslProtocols)(int)SslProtocols.Tls12;
                // Accepts the server certificate only when the platform reports no chain, name or
                // availability errors.
                socket.SslConfiguration.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                };

                // Handlers are attached before Connect runs, so this attempt's open event is not
                // missed.
                socket.OnOpen += Socket_OnOpen;
                socket.OnClose += Socket_OnClose;
                socket.OnError += Socket_OnError;
                socket.OnMessage += Socket_OnMessage;
            }
        }
    }

    /// <summary>
    /// ConnectAsync returns at once, and the result arrives later through OnOpen, OnClose or
    /// OnError. Only exceptions thrown synchronously are caught here; they clear reconnecting first
    /// so that ScheduleReconnect is not skipped.
    /// </summary>
    private void Connect()
    {
        if (socket == null)
        {
            SelvoroLog.Warning("Connect called but socket is null");
            return;
        }

        try
        {
            SelvoroLog.Info("Connecting async...");
            socket.ConnectAsync();
        }
        catch (Exception ex)
        {
            SelvoroLog.Error("Connect exception: " + ex.Message);

            // In case of exception, allow reconnect to be scheduled
            lock (reconnectLock)
            {
                reconnecting = false;
            }
            ScheduleReconnect();
        }
    }

    /// <summary>
    /// Makes at most one undelayed connect attempt after each successful open. The checks and flag
    /// updates run under reconnectLock, but building the socket and connecting happen after the
    /// lock is released. Example: when a working connection drops, OnClose comes here and connects
    /// at once; if that attempt closes before opening, immediateAttemptFailed is still true, so the
    /// next call goes to the backed-off schedule.
    /// </summary>
    private void TryToConnectImmediate()
    {
        lock (reconnectLock)
        {
            if (reconnecting)
            {
                SelvoroLog.Info("Already reconnecting, skipping immediate connect");
                return;
            }

            if (!keepConnect)
            {
                SelvoroLog.Info("keepConnect is false, skipping immediate connect");
                return;
            }

            if (socket != null && socket.IsAlive)
            {
                SelvoroLog.Info("Socket is already alive, skipping connect");
                return;
            }

            // Enforce immediate attempt only once
            if (immediateAttemptFailed)
            {
                SelvoroLog.Info("Immediate attempt already failed, switching to scheduled reconnect");
                ScheduleReconnectInternal();
                return;
            }

            reconnecting = true;
            immediateAttemptFailed = true;
        }

        SelvoroLog.Info("Attempting to connect immediately...");
        InitilizeSocket();
        Connect();
    }

    private void ScheduleReconnect()
    {
        lock (reconnectLock)
        {
            ScheduleReconnectInternal();
        }
    }

    /// <summary>
    /// The caller must hold reconnectLock. The timer fires once, on a thread-pool thread, after
    /// currentReconnectDelay. The delay grows only after the timer is created, so the first
    /// scheduled wait is 500 ms.
    /// </summary>
    private void ScheduleReconnectInternal()
    {
        if (reconnecting)
        {
            SelvoroLog.Info("Already reconnecting, skipping scheduled reconnect");
            return;
        }

        if (!keepConnect)
        {
            SelvoroLog.Info("keepConnect is false, skipping reconnect");
            return;
        }

        if (socket != null && socket.IsAlive)
        {
            SelvoroLog.Info("Socket is already alive, skipping reconnect");
            return;
        }

        reconnecting = true;

        // Drops any earlier pending timer so that only one reconnect is queued.
        CancelReconnectTimerInternal();

        SelvoroLog.Info($"Scheduling reconnect in {currentReconnectDelay} ms...");

        reconnectTimer = new Timer(_ =>
        {
            ExecuteReconnect();

        }, null, currentReconnectDelay, Timeout.Infinite);

        IncreaseReconnectDelay();
    }

    /// <summary>
    /// Rechecks under the lock because keepConnect or the socket may have changed during the wait.
    /// On the normal path reconnecting stays true until the new socket's open, close or error
    /// handler clears it.
    /// </summary>
    private void ExecuteReconnect()
    {
        lock (reconnectLock)
        {
            if (!keepConnect)
            {
                reconnecting = false;
                SelvoroLog.Info("keepConnect is false, aborting reconnect");
                return;
            }

            if (socket != null && socket.IsAlive)
            {
                reconnecting = false;
                SelvoroLog.Info("Socket became alive, aborting reconnect");
                return;
            }
        }

        SelvoroLog.Info("Executing scheduled reconnect...");

        try
        {
            InitilizeSocket();
            Connect();
        }
        catch (Exception ex)
        {
            SelvoroLog.Error("ExecuteReconnect exception: " + ex.Message);

            // In case of exception, allow next reconnect to be scheduled
            lock (reconnectLock)
            {
                reconnecting = false;
            }
            ScheduleReconnect();
        }
    }

    /// <summary>
    /// The cast truncates, so 1125 * 1.5 = 1687.5 becomes 1687.
    /// </summary>
    private void IncreaseReconnectDelay()
    {
        currentReconnectDelay = (int)(currentReconnectDelay * BACKOFF_MULTIPLIER);

        if (currentReconnectDelay > MAX_RECONNECT_DELAY)
        {
            currentReconnectDelay = MAX_RECONNECT_DELAY;
        }

        SelvoroLog.Info($"Next reconnect delay will be: {currentReconnectDelay} ms");
    }

    /// <summary>
    /// Also clears immediateAttemptFailed, so the next drop gets a fresh immediate attempt.
    /// </summary>
    private void ResetReconnectDelay()
    {
        lock (reconnectLock)
        {
            currentReconnectDelay = MIN_RECONNECT_DELAY;
            immediateAttemptFailed = false;
        }
        SelvoroLog.Info("Reconnect delay reset to minimum");
    }

    private void CancelReconnectTimer()
    {
        lock (reconnectLock)
        {
            CancelReconnectTimerInternal();
        }
    }

    private void CancelReconnectTimerInternal()
    {
        if (reconnectTimer != null)
        {
            reconnectTimer.Dispose();
            reconnectTimer = null;
        }
    }

    #region Ping mechanism
    private Timer pingTimer;
    private const int pingInterval = 10000; // Ping every 10 seconds

    private void StartPingTimer()
    {
        pingTimer = new Timer(PingServer, null, pingInterval, pingInterval);
    }

    private void StopPingTimer()
    {
        if (pingTimer != null)
        {
            pingTimer.Dispose();
            pingTimer = null;
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread. If Ping returns false or throws, it calls ScheduleReconnect,
    /// which does nothing when an attempt is already pending or the socket is alive.
    /// </summary>
    private void PingServer(object state)
    {
        if (!keepConnect) return;

        if (socket != null)
        {
            SelvoroLog.Info("Trying to ping...");
            try
            {
                bool res = socket.Ping();

                if (!res)
                {
                    SelvoroLog.Error("Ping failed, scheduling reconnect");
                    ScheduleReconnect();
                }
            }
            catch (Exception ex)
            {
                SelvoroLog.Error("Ping exception: " + ex.Message);
                ScheduleReconnect();
            }
        }
    }
    #endregion

    #region Socket state polling
    private Timer socketStateCheckTimer;
    private const int socketStateCheckInterval = 2000; // every 2 seconds

    private void StartSocketStateCheckTimer()
    {
        socketStateCheckTimer = new Timer(SocketStateCheck, null, socketStateCheckInterval, socketStateCheckInterval);
    }

    private void StopSocketStateCheckTimer()
    {
        if (socketStateCheckTimer != null)
        {
            socketStateCheckTimer.Dispose();
            socketStateCheckTimer = null;
        }
    }

    /// <summary>
    /// Asks for a reconnect every 2 s while the socket is not Open; the reconnecting check drops
    /// repeated requests while one is pending. A null socket is skipped, so this poll never starts
    /// a first connection.
    /// </summary>
    private void SocketStateCheck(object state)
    {
        if (!keepConnect) return;

        if (socket != null)
        {
            // Check if socket is not open or not alive
            if (socket.ReadyState != WebSocketState.Open || !socket.IsAlive)
            {
                SelvoroLog.Info("Socket state check: not alive, scheduling reconnect");
                ScheduleReconnect();
            }
        }
    }
    #endregion

    /// <summary>
    /// Clears the reconnect state, so the next drop starts again with an immediate attempt and a
    /// 500 ms backoff. isAuthenticate is reset because the server has not yet confirmed this
    /// connection.
    /// </summary>
    private void Socket_OnOpen(object sender, EventArgs e)
    {
        // Lock to safely modify reconnect-related state
        lock (reconnectLock)
        {
            reconnecting = false;
            immediateAttemptFailed = false;
            CancelReconnectTimerInternal();
        }

        ResetReconnectDelay();
        isAuthenticate = false;
        SelvoroLog.Info("Socket opened successfully");
    }

    /// <summary>
    /// Decides under the lock but acts only after releasing it, because TryToConnectImmediate and
    /// ScheduleReconnect take reconnectLock themselves. A close after a successful open reconnects
    /// at once; a close of an attempt that never opened waits with backoff.
    /// </summary>
    private void Socket_OnClose(object sender, CloseEventArgs e)
    {
        bool shouldReconnectImmediately = false;
        bool shouldReconnectWithDelay = false;

        lock (reconnectLock)
        {
            reconnecting = false; // reset flag before reconnect logic
            CancelReconnectTimerInternal();

            if (keepConnect)
            {
                if (!immediateAttemptFailed)
                {
                    // Prefer immediate reconnect instead of delay
                    shouldReconnectImmediately = true;
                }
                else
                {
                    shouldReconnectWithDelay = true;
                }
            }
        }

        isAuthenticate = false;
        SelvoroLog.Info($"Socket closed - Code: {e.Code}, Reason: {e.Reason}");

        if (shouldReconnectImmediately)
        {
            SelvoroLog.Info("Connection lost, trying immediate reconnect...");
            TryToConnectImmediate();
        }
        else if (shouldReconnectWithDelay)
        {
            SelvoroLog.Info("Immediate already failed, scheduling reconnect with delay...");
            ScheduleReconnect();
        }
    }

    /// <summary>
    /// Unlike OnClose, an error always goes to the delayed, backed-off path.
    /// </summary>
    private void Socket_OnError(object sender, ErrorEventArgs e)
    {
        lock (reconnectLock)
        {
            reconnecting = false;
            CancelReconnectTimerInternal();
        }

        isAuthenticate = false;
        SelvoroLog.Info("Socket error: " + e.Message);

        if (keepConnect)
        {
            SelvoroLog.Info("Socket error occurred, scheduling reconnect with delay...");
            ScheduleReconnect();
        }
    }

    private void Socket_OnMessage(object sender, MessageEventArgs e)
    {
        SelvoroLog.Success("ReciveDataOnMessage");

        socketDataRecived = new SocketDataRecived
        {
            RicevedData = e,
            RicevedTime = DateTime.UtcNow
        };

        ReciveDataDeserializeToObjectForSend(socketDataRecived);
    }

    /// <summary>
    /// Sends the token as an Authenticate message straight through PostToSocket. It bypasses the
    /// send buffer, so it gets no retry or ack tracking. isAuthenticate is set true once the post
    /// call returns, without waiting for the server's reply; the 100 ms wait comes before the token
    /// check.
    /// </summary>
    async public void HandShake()
    {
        await Task.Delay(100);
        if (SelvoroManager.Instance.userData.token != null)
        {
            string xmlText;
            xmlText = Serializer.Serialize(new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.Authenticate,
                stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.Authenticate },
                objectDataType = new List<string>() { typeof(string).ToString() },
                objectData = new List<string>() { SelvoroManager.Instance.userData.token.AccessToken },
            });
            
            byte[] _DataArray = System.Text.Encoding.Default.GetBytes(xmlText);
            PostToSocket(_DataArray);


            SelvoroLog.Info("User is authenticated.");
            isAuthenticate = true;
        }
        else
        {
            SelvoroLog.Warning("User not authenticated!");
        }
    }

    /// <summary>
    /// Builds the connect URL by appending the serialized Authenticate object directly as the
    /// objectForSend query value; returns null when no token is loaded.
    /// </summary>
    public string HandShakeV2(string url)
    {
        if (SelvoroManager.Instance.userData.token != null)
        {
            string xmlText;
            xmlText = Serializer.Serialize(new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.Authenticate,
                stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.Authenticate },
                objectDataType = new List<string>() { typeof(string).ToString() },
                objectData = new List<string>() { SelvoroManager.Instance.userData.token.AccessToken },
            });
            string render = url + "?objectForSend=" + xmlText;
            return render;
        }
        else
        {
            SelvoroLog.Warning("User not authenticated!");
            return null;
        }
    }

    /// <summary>
    /// A message with receivedDateTime set acknowledges something sent from here; any other message
    /// is a request from the server. Requests are deduplicated by the pair requestIndex and
    /// sendDateTime. Every request is acknowledged, duplicate or not, so the sender can stop
    /// resending.
    /// </summary>
    void ReciveDataDeserializeToObjectForSend(SocketDataRecived socketDataRecived)
    {
        var byteValue = socketDataRecived.RicevedData.RawData;
        string pass = System.Text.Encoding.Default.GetString(byteValue);


        receiveObjectForSend = null;
        receiveObjectForSend = Serializer.Deserialize<ObjectForSend>(pass);
        bool isNewObjectForSend = true;

        if (!receiveObjectForSend.receivedDateTime.HasValue)
        {
            lock (receiveBufferLock)
            {
                // Only the last 100 accepted messages are compared, so a resend that arrives after
                // 100 newer messages counts as new.
                for (int i = 0; i < receiveObjectForSendBuffer.Count; i++)
                {
                    if (receiveObjectForSendBuffer[i].objectForSend.requestIndex == receiveObjectForSend.requestIndex && receiveObjectForSendBuffer[i].objectForSend.sendDateTime == receiveObjectForSend.sendDateTime)
                    {
                        isNewObjectForSend = false;
                        break;
                    }
                }
            }

            if (isNewObjectForSend)
            {
                receiveDataCounter++;
                SelvoroLog.Success($"ReceiveNewData=> {receiveDataCounter}_{receiveObjectForSend.requestIndex}_{pass}");

                if (receiveObjectForSend.todo == 1)
                {
                    SelvoroLog.Success("User is authenticated.");
                    isAuthenticate = true;
                }
                else
                {
                    var objectForSendBuffer = new ObjectForSendBuffer
                    {
                        objectForSend = receiveObjectForSend,
                        lastDateTime = DateTime.UtcNow,
                    };
                    lock (receiveBufferLock)
                    {
                        receiveObjectForSendBuffer.Add(objectForSendBuffer);
                        if (receiveObjectForSendBuffer.Count > 100) receiveObjectForSendBuffer.RemoveAt(0);
                    }
                    NotifySubscribers(receiveObjectForSend);
                }
            }
            else
            {
                SelvoroLog.Warning($"<color=black>ReceiveDuplicate=> {receiveObjectForSend.requestIndex}_{pass}</color>");
            }

            // The ack carries only the original sendDateTime and requestIndex plus a receive time,
            // which is what the peer matches on. A duplicate is acked again because the earlier
            // ack may have been lost.
            var objectForSend = new ObjectForSend();
            objectForSend.sendDateTime = receiveObjectForSend.sendDateTime;
            objectForSend.receivedDateTime = DateTime.UtcNow;
            objectForSend.requestIndex = receiveObjectForSend.requestIndex;
            string xmlText = Serializer.Serialize(objectForSend);
            var _DataArray = System.Text.Encoding.Default.GetBytes(xmlText);
            PostToSocket(_DataArray);
            SelvoroLog.Info($"SendAck=> {objectForSend.requestIndex}_{xmlText}");
        }
        else
        {
            // Removes the first pending request that matches both fields. An ack with no match,
            // such as one for a request already dropped after its last retry, changes nothing.
            lock (sendBufferLock)
            {
                for (int i = 0; i < sendObjectForSendBuffer.Count; i++)
                {
                    if (sendObjectForSendBuffer[i].objectForSend.requestIndex == receiveObjectForSend.requestIndex && sendObjectForSendBuffer[i].objectForSend.sendDateTime == receiveObjectForSend.sendDateTime)
                    {
                        sendObjectForSendBuffer.RemoveAt(i);
                        break;
                    }
                }
            }

            SelvoroLog.Info($"ReceiveAck=> {receiveObjectForSend.requestIndex}_{pass}");
        }
    }

    /// <summary>
    /// Only queues the request; the send loop does the sending. The passed object is changed in
    /// place with the next requestIndex and the current UTC time, and it is serialized once here,
    /// so later edits are not sent. Example: with counterDown 5 and no ack, it is sent about 0,
    /// 100, 200, 300 and 400 s after queuing, then dropped unless importantData is true.
    /// </summary>
    public void SendRequest(ObjectForSend objectForSend, int counterDown = 5, bool importantData = false)
    {
        objectForSend.requestIndex = sendDataCounter;
        sendDataCounter++;
        objectForSend.sendDateTime = DateTime.UtcNow;

        var _objectForSendBuffer = new ObjectForSendBuffer
        {
            objectForSend = objectForSend,
            counterDown = counterDown,
            lastDateTime = DateTime.MinValue,
            importantData = importantData,
            userIdForSend = 0,
            ack = false,
            requestAckIndex = objectForSend.requestIndex,
            data = ConvertToByte(Serializer.Serialize(objectForSend)),
        };
        lock (sendBufferLock)
        {
            sendObjectForSendBuffer.Add(_objectForSendBuffer);
        }
        SelvoroLog.Success($"AddToSendBuffer=> {objectForSend.requestIndex}_{objectForSend.todo}:{Serializer.Serialize(objectForSend)}");
    }

    #region Send loop lifecycle
    private CancellationTokenSource _sendLoopCts = null;
    #endregion

    /// <summary>
    /// Cancels any earlier loop before starting a new one. The loop method is async void, so this
    /// call returns at its first await and the loop keeps running.
    /// </summary>
    private void StartSendLoop()
    {
        _sendLoopCts?.Cancel();
        _sendLoopCts = new CancellationTokenSource();
        SendObjectForSendHandle(_sendLoopCts.Token);
    }

    private void StopSendLoop()
    {
        if (_sendLoopCts != null)
        {
            _sendLoopCts.Cancel();
            _sendLoopCts.Dispose();
            _sendLoopCts = null;
        }
    }

    /// <summary>
    /// Every 10 ms while the socket is Open, walks the send buffer under sendBufferLock and posts
    /// each entry that has retries left and was last sent longer ago than timeBetweenSend. While
    /// the socket is not Open nothing is sent or counted down, so an outage uses up no retries.
    /// </summary>
    async void SendObjectForSendHandle(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                if (socket != null && socket.ReadyState == WebSocketState.Open)
                {
                    lock (sendBufferLock)
                    {
                        for (int i = 0; i < sendObjectForSendBuffer.Count; i++)
                        {
                            if (sendObjectForSendBuffer[i] != null && sendObjectForSendBuffer[i].counterDown > 0)
                            {
                                if ((DateTime.UtcNow - sendObjectForSendBuffer[i].lastDateTime).TotalMilliseconds > timeBetweenSend)
                                {
                                    try
                                    {
                                        sendObjectForSendBuffer[i].counterDown--;
                                        sendObjectForSendBuffer[i].lastDateTime = DateTime.UtcNow;
                                        PostToSocket(sendObjectForSendBuffer[i].data);
                                        SelvoroLog.Success($"PostToSocket=> {sendObjectForSendBuffer[i].requestAckIndex}_{sendObjectForSendBuffer[i].objectForSend.todo}");
                                        // An important entry stays in the buffer at counterDown 0.
                                        // It is not sent again but is still removed when its ack
                                        // arrives.
                                        if (sendObjectForSendBuffer[i].counterDown <= 0 && !sendObjectForSendBuffer[i].importantData)
                                        {
                                            sendObjectForSendBuffer.RemoveAt(i);
                                            // Steps back so the entry that shifted into slot i is
                                            // not skipped.
                                            i--;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        SelvoroLog.Warning("SendLoop item error: " + e.Message);
                                    }
                                }
                            }
                        }
                    }
                }

                // Cancellation throws OperationCanceledException here, which ends the loop; any
                // other error is logged and the loop goes on.
                await Task.Delay(10, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception e)
            {
                SelvoroLog.Error("SendLoop unexpected error: " + e.Message);
            }
        }
        SelvoroLog.Info("Send loop terminated gracefully");
    }


    /// <summary>
    /// Sends at once, or drops the data with a warning when the socket is not open; resends come
    /// only from the send loop's buffer.
    /// </summary>
    void PostToSocket(byte[] data)
    {
        if (socket != null && socket.ReadyState == WebSocketState.Open)
        {
            socket.Send(data);
        }
        else
        {
            SelvoroLog.Warning("PostToSocket called but socket is not open");
        }
    }

    /// <summary>
    /// Order matters here. keepConnect is cleared first so any timer callback or handler already
    /// running stops early. The handlers are removed before Close so the resulting close event does
    /// not start a reconnect.
    /// </summary>
    public void SocketClose()
    {
        keepConnect = false;

        lock (reconnectLock)
        {
            reconnecting = false;
            CancelReconnectTimerInternal();
        }

        StopSendLoop();

        StopPingTimer();           // Stop ping monitoring
        StopSocketStateCheckTimer(); // Stop socket state monitoring

        if (socket != null)
        {
            try
            {
                socket.OnOpen -= Socket_OnOpen;
                socket.OnClose -= Socket_OnClose;
                socket.OnError -= Socket_OnError;
                socket.OnMessage -= Socket_OnMessage;
                socket.Close();
            }
            catch (Exception ex)
            {
                SelvoroLog.Warning("Error during socket close: " + ex.Message);
            }

            socket = null;
        }
        SelvoroLog.Info("SocketManager closed completely");
    }
    void OnDestroy()
    {
        SocketClose();
    }

    public void OnApplicationQuit()
    {
        SocketClose();
    }
    
    /// <summary>
    /// Every send and receive in this class uses the same Encoding.Default, so both ends must agree
    /// on it.
    /// </summary>
    private byte[] ConvertToByte(string text)
    {
        return System.Text.Encoding.Default.GetBytes(text);
    }
}
