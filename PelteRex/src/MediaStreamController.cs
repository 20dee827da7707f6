/*
 * Runs one voice-chat session: it asks the game socket for join info, connects a SelvaTo room with
 * the returned URL and token, captures and publishes the first microphone, and gives each remote
 * participant its own AudioSource. Control runs RequestJoin, then HandleVoiceJoinInfo,
 * ConnectToSelvaTo and ConnectCoroutine; after that, SDK room events, a throttled Update poll and
 * a late-join retry keep the remote sources matched to the room roster. CurrentState gates the
 * work: capture runs only in active states, publishing only once Connected or Reconnecting, and
 * Leave or a failure tears everything down through DisconnectSelvaTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Voice chat over todo 520 signaling and the Unity SelvaTo SDK.
/// </summary>
[DisallowMultipleComponent]
[AddComponentMenu("Selvoro/Voice/Media Stream Controller")]
public class MediaStreamController : BaseSocketObserver
{
    /// <summary>
    /// Set in Awake by the first instance and cleared in OnDestroy only by that same instance. It
    /// is null before any host has woken and after the registered host is destroyed.
    /// </summary>
    public static MediaStreamController Instance { get; private set; }

    /// <summary>Unity-style alias for <see cref="Instance"/>.</summary>
    public static MediaStreamController instance => Instance;

    /// <summary>
    /// Returns the registered instance when there is one. Otherwise it searches the loaded scenes,
    /// including inactive objects, so it can find a host whose Awake has not run yet. The result
    /// may still be null.
    /// </summary>
    public static MediaStreamController Resolve()
    {
        if (Instance != null) return Instance;
        return UnityEngine.Object.FindFirstObjectByType<MediaStreamController>(
            FindObjectsInactive.Include);
    }

    /// <summary>
    /// Lifecycle of one session. RequestingJoinInfo covers the wait for the socket reply,
    /// Connecting covers the SDK connect, and Reconnecting is a room-level reconnect reported by
    /// the SDK. Disconnecting is only held while Leave runs.
    /// </summary>
    public enum VoiceState
    {
        Disconnected,
        RequestingJoinInfo,
        Connecting,
        Connected,
        Reconnecting,
        Disconnecting
    }

    /// <summary>
    /// Request payload for both the join message and the leave message. The field and the property
    /// map the camelCase and PascalCase JSON keys onto the same storage, so either spelling
    /// round-trips.
    /// </summary>
    [Serializable]
    public class VoiceRoomRequest
    {
        [JsonProperty("roomId")]
        public long roomId;

        [JsonProperty("RoomId")]
        public long RoomId { get => roomId; set => roomId = value; }
    }

    /// <summary>
    /// Join reply payload. Each value has a camelCase field plus a PascalCase property that writes
    /// the same field, so deserialization accepts either key spelling. HandleVoiceJoinInfo requires
    /// url and token to be non-empty before connecting.
    /// </summary>
    [Serializable]
    public class VoiceJoinInfo
    {
        [JsonProperty("url")]
        public string url;

        [JsonProperty("roomName")]
        public string roomName;

        [JsonProperty("token")]
        public string token;

        [JsonProperty("identity")]
        public string identity;

        [JsonProperty("canPublish")]
        public bool canPublish;

        [JsonProperty("canSubscribe")]
        public bool canSubscribe;

        [JsonProperty("iceServers")]
        public List<IceServerInfo> iceServers;

        [JsonProperty("Url")]
        public string Url { set => url = value; }

        [JsonProperty("RoomName")]
        public string RoomName { set => roomName = value; }

        [JsonProperty("Token")]
        public string Token { set => token = value; }

        [JsonProperty("Identity")]
        public string Identity { set => identity = value; }

        [JsonProperty("CanPublish")]
        public bool CanPublish { set => canPublish = value; }

        [JsonProperty("CanSubscribe")]
        public bool CanSubscribe { set => canSubscribe = value; }

        [JsonProperty("IceServers")]
        public List<IceServerInfo> IceServers { get => iceServers; set => iceServers = value; }
    }

    /// <summary>
    /// One ICE server entry from the join reply. Only the presence of username and credential is
    /// ever logged, never their values.
    /// </summary>
    [Serializable]
    public class IceServerInfo
    {
        [JsonProperty("urls")]
        public List<string> urls;

        [JsonProperty("username")]
        public string username;

        [JsonProperty("credential")]
        public string credential;

        [JsonProperty("Urls")]
        public List<string> Urls { get => urls; set => urls = value; }

        [JsonProperty("Username")]
        public string Username { get => username; set => username = value; }

        [JsonProperty("Credential")]
        public string Credential { get => credential; set => credential = value; }
    }

    /// <summary>
    /// Grant and phase update pushed by the server while in a room. HandleVoicePolicyUpdated treats
    /// a roomId of 0 as matching whatever room is current.
    /// </summary>
    [Serializable]
    public class VoicePolicyNotify
    {
        [JsonProperty("roomId")]
        public long roomId;

        [JsonProperty("phase")]
        public string phase;

        [JsonProperty("canPublish")]
        public bool canPublish;

        [JsonProperty("canSubscribe")]
        public bool canSubscribe;

        [JsonProperty("RoomId")]
        public long RoomId { set => roomId = value; }

        [JsonProperty("Phase")]
        public string Phase { set => phase = value; }

        [JsonProperty("CanPublish")]
        public bool CanPublish { set => canPublish = value; }

        [JsonProperty("CanSubscribe")]
        public bool CanSubscribe { set => canSubscribe = value; }
    }

    /// <summary>
    /// Optional detail in a rejected join reply. When error is non-empty it replaces the reply
    /// title in the reported message, with the code appended in parentheses.
    /// </summary>
    [Serializable]
    public class VoiceErrorResponse
    {
        [JsonProperty("error")]
        public string error;

        [JsonProperty("code")]
        public string code;

        [JsonProperty("Error")]
        public string Error { set => error = value; }

        [JsonProperty("Code")]
        public string Code { set => code = value; }
    }

    [Header("Room")]
    [Tooltip("SelvaTo URL, token and grants come from todo 520 — leave these blank.")]
    public long roomId;
    /// <summary>
    /// Passed to GenerateStateFromGameIdAndLastTwoDigits to build the message state. RequestJoin
    /// replaces it only when given a positive game id.
    /// </summary>
    public int gameId = 33;

    /// <summary>
    /// PublishLocalTrackCoroutine converts this to bits per second and clamps it to 16–64 kbps
    /// again, so a value set from code outside the slider range still lands in range.
    /// </summary>
    [Header("Audio Quality")]
    [Tooltip("Opus bitrate kbps (24–32 recommended for voice chat).")]
    [Range(16, 64)]
    public int audioBitrateKbps = 32;

    /// <summary>
    /// Checked by ApplyGrants, ApplyMicState and scene recovery. When set, local capture is stopped
    /// entirely, not only muted.
    /// </summary>
    [Header("Debug")]
    [Tooltip("Forces canPublish=false regardless of server grant. Useful for listen-only test mode.")]
    public bool forceListenOnly;

    [Tooltip("Optional parent for spawned RemoteAudio_* GameObjects. Falls back to this transform.")]
    public Transform remoteAudioParent;

    [Header("Mic capture (Play Mode)")]
    [Tooltip("SelvaTo AudioProbe zeros the AudioSource buffer after capture, so the two green VU bars stay at 0. These sliders sample OnAudioFilterRead before that clear.")]
    [SerializeField, Range(0f, 1f)] private float debugMicPeak;
    [SerializeField, Range(0f, 1f)] private float debugMicRms;
    /// <summary>
    /// Throttled by _nextMicLevelLog to at most one log line per second of unscaled time.
    /// </summary>
    [SerializeField] private bool logMicLevelEverySecond;

    /// <summary>
    /// Read on every Update by SyncMicLoopback, which builds or destroys the loopback object to
    /// match this flag.
    /// </summary>
    [Tooltip("Play a delayed copy of captured mic samples on a separate AudioSource (not published). Use headphones to avoid speaker howling.")]
    [SerializeField] private bool debugHearLocalMic;
    [Tooltip("Loopback volume. Keep modest if speakers can reach the mic.")]
    [SerializeField, Range(0f, 1f)] private float debugLoopbackVolume = 0.55f;
    [Tooltip("Simulated round-trip delay before you hear yourself.")]
    [SerializeField, Range(20, 400)] private int debugLoopbackDelayMs = 120;

    /// <summary>
    /// Honored only when the component being destroyed is the registered Instance.
    /// </summary>
    [Header("Lifecycle")]
    [Tooltip("Disconnect SelvaTo when this component is destroyed. Scene load does not destroy a DontDestroyOnLoad host.")]
    public bool disconnectOnDestroy = true;

    /// <summary>
    /// OnVoiceDisconnected is raised by Leave, and by the SDK disconnect callbacks only when the
    /// state was not already Disconnected.
    /// </summary>
    public event Action OnVoiceConnected;
    public event Action OnVoiceDisconnected;
    public event Action OnVoiceReconnecting;
    public event Action<VoiceState> OnVoiceStateChanged;
    public event Action<string> OnVoiceError;
    /// <summary>
    /// Raised with (canPublish, canSubscribe) when the join info is read and on each policy update.
    /// Listeners hear it before the grants are applied to mic and playback.
    /// </summary>
    public event Action<bool, bool> OnGrantsChanged;
    public event Action<string> OnPhaseChanged;
    /// <summary>
    /// Raised once both an AudioSource and its SelvaTo.AudioStream exist for an identity.
    /// OnRemoteAudioRemoved fires only for identities that held at least one of them.
    /// </summary>
    public event Action<string, AudioSource> OnRemoteAudioBound;
    public event Action<string> OnRemoteAudioRemoved;

    /// <summary>
    /// Assigning the current value is a no-op, so events fire only on real transitions. Entering
    /// Reconnecting raises OnVoiceReconnecting before the general OnVoiceStateChanged.
    /// </summary>
    public VoiceState CurrentState
    {
        get => _currentState;
        private set
        {
            if (_currentState == value) return;
            _currentState = value;
            if (_currentState == VoiceState.Reconnecting)
                OnVoiceReconnecting?.Invoke();
            OnVoiceStateChanged?.Invoke(_currentState);
        }
    }

    /// <summary>
    /// Grants from the latest join info or policy notice. forceListenOnly is applied where the
    /// grants are used, not stored here.
    /// </summary>
    public bool CanPublish { get; private set; }
    public bool CanSubscribe { get; private set; }
    /// <summary>
    /// The user's own mute choice. It survives reconnects and is combined with CanPublish each time
    /// the track mute is set.
    /// </summary>
    public bool IsUserLocallyMuted => _userLocallyMuted;
    public string CurrentPhase { get; private set; }
    public string ParticipantIdentity { get; private set; }

    /// <summary>
    /// Live view of remote sources keyed by participant identity. Entries appear as participants
    /// bind and disappear as they leave or on teardown.
    /// </summary>
    public IReadOnlyDictionary<string, AudioSource> RemoteAudioSources => _remoteAudioSources;

    VoiceState _currentState = VoiceState.Disconnected;

    /// <summary>
    /// Non-null from ConnectToSelvaTo until SafeDisposeRoom. Most SDK calls check it first and skip
    /// their work when it is null.
    /// </summary>
    SelvaTo.Room _selvaToRoom;
    /// <summary>
    /// _micSource, _localAudioTrack and _localMicGo form one capture. The source and track are tied
    /// to the GameObject, so StartLocalCapture drops both handles once that GameObject is gone.
    /// </summary>
    SelvaTo.MicrophoneSource _micSource;
    SelvaTo.LocalAudioTrack _localAudioTrack;
    GameObject _localMicGo;
    MicCaptureLevelMeter _micLevelMeter;
    /// <summary>
    /// Device name handed to the capture. It is used to check Microphone.IsRecording and to end
    /// recording on teardown.
    /// </summary>
    string _micDeviceName;
    float _nextMicLevelLog;
    GameObject _loopbackGo;
    AudioSource _loopbackSource;
    MicCaptureLoopbackFilter _loopbackFilter;
    /// <summary>
    /// Coroutine handles are stored so DisconnectSelvaTo and StopLocalCapture can stop them. Where
    /// the code checks a handle, a non-null one also blocks starting a second copy.
    /// </summary>
    Coroutine _publishCoroutine;
    Coroutine _permissionCoroutine;
    Coroutine _sceneLoadRecoverCoroutine;
    /// <summary>
    /// The two maps share identity keys. A participant counts as bound only when both hold an entry
    /// and the source has not been destroyed.
    /// </summary>
    readonly Dictionary<string, AudioSource> _remoteAudioSources = new Dictionary<string, AudioSource>();
    readonly Dictionary<string, SelvaTo.AudioStream> _remoteAudioStreams = new Dictionary<string, SelvaTo.AudioStream>();

    /// <summary>
    /// Shared by all instances and created lazily by VoiceRuntimeRoot.
    /// </summary>
    static GameObject _voiceRuntimeRoot;

    /// <summary>
    /// Next unscaled time at which the Update poll may reconcile. It is reset to 0 on teardown, so
    /// the first poll after a new connect runs at once.
    /// </summary>
    float _nextRemoteReconcileUnscaled;
    const float RemoteReconcileIntervalSeconds = 0.5f;
    /// <summary>
    /// Roster seen at the end of the previous reconcile, also updated directly by participant join
    /// and leave events. The scratch collections are reused so polling does not allocate on each
    /// pass.
    /// </summary>
    readonly HashSet<string> _lastRemoteIdentities = new HashSet<string>(StringComparer.Ordinal);
    readonly HashSet<string> _liveRemoteScratch = new HashSet<string>(StringComparer.Ordinal);
    readonly List<string> _staleRemoteScratch = new List<string>();
    /// <summary>
    /// Frame of the last reconcile, used to drop repeated non-poll calls within one frame.
    /// </summary>
    int _lastReconcileFrame = -1;

    bool _userLocallyMuted;
    /// <summary>
    /// Set by Leave and cleared by RequestJoin and Reconnect. An in-flight join reply, connect
    /// coroutine, late-join retry or scene recovery that sees it stops.
    /// </summary>
    bool _leaveRequested;
    /// <summary>
    /// Set once any reconcile has seen at least one remote participant. This ends the late-join
    /// retry early.
    /// </summary>
    bool _boundExistingRemotes;
    Coroutine _lateJoinRetryCoroutine;
    /// <summary>
    /// Makes the connect-time remote scan log only once per connection. Roster changes are logged
    /// regardless of this flag.
    /// </summary>
    bool _loggedConnectRemoteScan;
    /// <summary>
    /// Keeps registration idempotent, since TryRegisterWithSocket runs every frame.
    /// </summary>
    bool _socketHandlersRegistered;
    /// <summary>
    /// Unscaled time at which ConnectCoroutine started the SDK connect. It is 0 until then, which
    /// makes the elapsed-time logs read 0.
    /// </summary>
    float _connectStartedUnscaled;
    static bool _loggedListenerPause;

    /// <summary>
    /// Static reflection cache for the SDK's internal FfiClient, bound once by
    /// TryBindFfiReflection. _ffiReflectionFailed latches, so a failed bind is never retried.
    /// </summary>
    static SynchronizationContext _lastPostedFfiContext;
    static bool _ffiReflectionFailed;
    static Type _ffiClientType;
    static PropertyInfo _ffiInstanceProp;
    static FieldInfo _ffiContextField;
    static FieldInfo _ffiInitializedField;
    static FieldInfo _ffiDisposedField;
    static MethodInfo _ffiInitializeMethod;
    static MethodInfo _ffiDisposeMethod;

    protected override void Awake()
    {
        base.Awake();

        // Destroy(this) removes only this duplicate component; its GameObject stays.
        if (Instance != null && Instance != this)
        {
            SelvoroLog.Warning("[MediaStream] Duplicate instance — destroying this one.");
            Destroy(this);
            return;
        }

        Instance = this;
        // The host is reparented under the persistent root before anything else, so it survives
        // later scene loads.
        PersistVoiceHost();
        // The handler is removed before it is added, so a repeated Awake cannot subscribe it
        // twice.
        SceneManager.sceneLoaded -= OnUnitySceneLoaded;
        SceneManager.sceneLoaded += OnUnitySceneLoaded;
        // Awake runs on Unity's main thread, so the current SynchronizationContext here is the one
        // handed to the SDK.
        RefreshSelvaToMainThreadContext();
    }

    protected override void OnEnable()
    {
        // Registration may fail here if the socket service is not up yet. Update retries it every
        // frame.
        TryRegisterWithSocket();
    }

    protected override void Update()
    {
        base.Update();
        // Cheap after the first success because of _socketHandlersRegistered.
        TryRegisterWithSocket();
        RefreshMicLevelDebug();
        SyncMicLoopback();
        ApplyEditorVoicePlayModeGuards();
        // Remote sources are restarted every frame, while roster reconciliation is throttled
        // inside ReconcileRemoteAudioIfDue.
        KeepRemoteVoiceSourcesPlaying();
        ReconcileRemoteAudioIfDue();
    }

    protected override void OnDisable()
    {
        // While a session is live, disabling the component keeps the socket handlers, so join and
        // policy messages still reach it.
        if (CurrentState != VoiceState.Disconnected && CurrentState != VoiceState.Disconnecting)
            return;

        UnregisterFromSocket();
    }

    protected virtual void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnUnitySceneLoaded;
        // Unregistering runs for any instance, but only the registered Instance clears the
        // singleton and tears down the session.
        UnregisterFromSocket();

        if (Instance != this) return;

        Instance = null;
        if (disconnectOnDestroy)
            DisconnectSelvaTo();
    }

    protected virtual void OnApplicationPause(bool paused)
    {
        // On resume from a pause while connected, grants are reapplied so capture, track mute and
        // remote muting match the current state again.
        if (!paused && CurrentState == VoiceState.Connected)
            ApplyGrants(CanPublish, CanSubscribe);
    }

    /// <summary>
    /// Pin voice host + mic before a scene load starts, so the voice runtime is not contaminated
    /// by Game scene content and the host survives activation.
    /// </summary>
    public static void PrepareForGameSceneLoad()
    {
        // Falls back to a scene search, so a host that is inactive or not yet awake is still
        // found.
        var controller = Instance != null ? Instance : Resolve();
        if (controller == null) return;
        controller.PersistVoiceHostAndCapture("PrepareForGameSceneLoad");
    }

    /// <summary>
    /// Ensure mic capture after a scene change (PlayMode teleport, etc.). No-op if idle.
    /// </summary>
    public static void NotifyGameSceneActivated()
    {
        var controller = Instance != null ? Instance : Resolve();
        if (controller == null) return;
        // Returns at once when voice is idle or a leave is pending.
        controller.BeginCaptureRecoveryAfterSceneChange("gameSceneActivated");
    }

    /// <summary>
    /// SetParent keeps world position here. Being a child of the DontDestroyOnLoad root is what
    /// keeps the host across scene loads, and the host is reactivated if something switched it off.
    /// </summary>
    void PersistVoiceHost()
    {
        var runtimeRoot = VoiceRuntimeRoot;
        if (transform.parent != runtimeRoot)
            transform.SetParent(runtimeRoot, true);

        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
    }

    /// <summary>
    /// Reparents the mic, loopback and every remote source object along with the host, so none of
    /// them stays under a scene that is about to unload.
    /// </summary>
    void PersistVoiceHostAndCapture(string reason)
    {
        PersistVoiceHost();

        if (_localMicGo != null)
            PersistRuntimeVoiceObject(_localMicGo, VoiceRuntimeRoot);
        if (_loopbackGo != null)
            PersistRuntimeVoiceObject(_loopbackGo, VoiceRuntimeRoot);
        foreach (var src in _remoteAudioSources.Values)
        {
            if (src != null)
                PersistRuntimeVoiceObject(src.gameObject, VoiceRuntimeRoot);
        }

        SelvoroLog.Log(
            "[MediaStream] Persisted voice runtime (" + reason + ") " +
            "mic=" + (_localMicGo != null ? "ok" : "null"));
    }

    /// <summary>
    /// Parent outside Game scenes so VoiceRuntime objects are not tied to Game teardown.
    /// </summary>
    static Transform VoiceRuntimeRoot
    {
        get
        {
            // Recreated if it was destroyed, using Unity's null comparison. It is reactivated if
            // switched off, because an inactive parent would also silence all voice children.
            if (_voiceRuntimeRoot == null)
            {
                _voiceRuntimeRoot = new GameObject("VoiceRuntime");
                DontDestroyOnLoad(_voiceRuntimeRoot);
            }

            if (!_voiceRuntimeRoot.activeSelf)
                _voiceRuntimeRoot.SetActive(true);

            return _voiceRuntimeRoot.transform;
        }
    }

    /// <summary>
    /// A null parent means the runtime root. Unlike PersistVoiceHost, this passes false, so the
    /// object keeps its local transform under the new parent.
    /// </summary>
    void PersistRuntimeVoiceObject(GameObject go, Transform parent)
    {
        if (go == null) return;

        if (parent == null)
            parent = VoiceRuntimeRoot;

        if (go.transform.parent != parent)
            go.transform.SetParent(parent, false);

        if (!go.activeSelf)
            go.SetActive(true);
    }

    /// <summary>
    /// Remote audio objects are parented under the same persistent root as the host.
    /// </summary>
    Transform ResolveRemoteAudioParent()
    {
        return VoiceRuntimeRoot;
    }

    /// <summary>
    /// Ignored for stale handlers on destroyed or non-registered instances, after a leave, and
    /// while idle. Otherwise the runtime objects are pinned and a delayed capture check is
    /// scheduled.
    /// </summary>
    void OnUnitySceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // this == null uses Unity's overloaded comparison. It is true for a destroyed component
        // whose handler is still subscribed.
        if (this == null || Instance != this)
            return;

        if (_leaveRequested)
            return;

        if (CurrentState == VoiceState.Disconnected || CurrentState == VoiceState.Disconnecting)
            return;

        PersistVoiceHostAndCapture($"sceneLoaded:{scene.name}");
        BeginCaptureRecoveryAfterSceneChange($"sceneLoaded:{scene.name}:{mode}");
    }

    void BeginCaptureRecoveryAfterSceneChange(string reason)
    {
        if (this == null || Instance != this)
            return;

        if (_leaveRequested)
            return;

        if (CurrentState == VoiceState.Disconnected || CurrentState == VoiceState.Disconnecting)
            return;

        PersistVoiceHostAndCapture(reason);

        // StartCoroutine needs an active GameObject, and Update's per-frame upkeep needs the
        // component enabled, so both are forced on before the recovery is scheduled.
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        if (!enabled)
            enabled = true;

        // Only the latest recovery runs; a new scene change restarts the wait.
        if (_sceneLoadRecoverCoroutine != null)
            StopCoroutine(_sceneLoadRecoverCoroutine);

        _sceneLoadRecoverCoroutine = StartCoroutine(RecoverVoiceAfterSceneChangeRoutine(reason));
    }

    IEnumerator RecoverVoiceAfterSceneChangeRoutine(string reason)
    {
        // Let teleport / scene fades settle before touching mic.
        yield return null;
        yield return null;
        // Two frames plus 50 ms of real time. The realtime wait keeps a timeScale of 0 during a
        // transition from stalling it.
        yield return new WaitForSecondsRealtime(0.05f);

        // Cleared before recovering, so a later BeginCaptureRecoveryAfterSceneChange or
        // DisconnectSelvaTo does not try to stop a finished routine.
        _sceneLoadRecoverCoroutine = null;
        RecoverVoiceAfterSceneChange(reason);
    }

    void RecoverVoiceAfterSceneChange(string reason)
    {
        // Pinned again in case the new scene's content moved or deactivated a voice object during
        // the wait. The leave and idle checks are then repeated, because the state may have
        // changed meanwhile.
        PersistVoiceHostAndCapture(reason);

        if (_leaveRequested)
            return;

        if (CurrentState == VoiceState.Disconnected || CurrentState == VoiceState.Disconnecting)
            return;

        // Remote sources are re-muted from the current grant and restarted before local capture is
        // checked.
        ApplyRemotePlayback(CanSubscribe);
        KeepRemoteVoiceSourcesPlaying();

        bool voiceActive =
            CurrentState == VoiceState.Connected ||
            CurrentState == VoiceState.Connecting ||
            CurrentState == VoiceState.Reconnecting ||
            CurrentState == VoiceState.RequestingJoinInfo;

        // With listen-only forced, ApplyMicState stops capture. In a state that is not active, it
        // mutes and releases capture.
        if (forceListenOnly || !voiceActive)
        {
            ApplyMicState();
            return;
        }

        bool recording = !string.IsNullOrEmpty(_micDeviceName) &&
                         Microphone.IsRecording(_micDeviceName);

        // Capture counts as alive only if all four checks hold. For example, an existing
        // GameObject whose device has stopped recording is treated as dead and rebuilt.
        bool captureAlive = _localMicGo != null &&
                            _micSource != null &&
                            _localMicGo.activeInHierarchy &&
                            recording;

        if (captureAlive)
        {
            var src = _localMicGo.GetComponent<AudioSource>();
            // Restarts the capture AudioSource if the scene change stopped it.
            if (src != null && src.clip != null && !src.isPlaying)
                src.Play();

            MuteLocalTrack(!CanPublish || _userLocallyMuted);
            TryPublishLocalTrack();
            SelvoroLog.Log(
                $"[MediaStream] Capture still alive after {reason} " +
                $"canPublish={CanPublish} recording=true");
            return;
        }

        SelvoroLog.Warning("[MediaStream] Local capture dead after " + reason + " — rebuilding. " +
                        $"go={_localMicGo != null} source={_micSource != null} recording={recording} canPublish={CanPublish}");

        // Full rebuild: StopLocalCapture disposes every piece, then ApplyMicState starts a new
        // capture because the state is still active.
        StopLocalCapture();
        ApplyMicState();
    }

    void TryRegisterWithSocket()
    {
        // Each guard returns quietly, so Update can call this every frame until the socket service
        // and observer registry become available.
        if (_socketHandlersRegistered) return;
        if (!isActiveAndEnabled) return;
        if (!SocketServiceLocator.IsRegistered) return;

        if (!SocketServiceLocator.TryGetObserverRegistry( out var registry))
            return;

        registry.Register(this);
        registry.RegisterTodoHandler(ObjectForSend.TodoEnum.GetVoiceJoinInfo, HandleVoiceJoinInfo);
        registry.RegisterTodoHandler(ObjectForSend.TodoEnum.VoiceJoinInfo, HandleVoiceJoinInfo);
        registry.RegisterTodoHandler(ObjectForSend.TodoEnum.VoicePolicyUpdated, HandleVoicePolicyUpdated);
        _socketHandlersRegistered = true;
        SelvoroLog.Log("[MediaStream] Socket ready — call RequestJoin after Present.");
    }

    void UnregisterFromSocket()
    {
        if (!_socketHandlersRegistered) return;

        // Handlers are removed only if the registry is still reachable. The flag is cleared in
        // either case, so a later TryRegisterWithSocket registers afresh.
        if (SocketServiceLocator.TryGetObserverRegistry( out var registry))
        {
            registry.UnregisterTodoHandler(ObjectForSend.TodoEnum.GetVoiceJoinInfo, HandleVoiceJoinInfo);
            registry.UnregisterTodoHandler(ObjectForSend.TodoEnum.VoiceJoinInfo, HandleVoiceJoinInfo);
            registry.UnregisterTodoHandler(ObjectForSend.TodoEnum.VoicePolicyUpdated, HandleVoicePolicyUpdated);
            registry.Unregister(this);
        }

        _socketHandlersRegistered = false;
    }

    public void RequestJoin(Room room)
    {
        if (room == null)
        {
            SelvoroLog.Error("[MediaStream] room is null.");
            return;
        }

        // Passes the room's GameId, which replaces gameId only if it is positive.
        RequestJoin(room.Id, room.GameId);
    }

    public void RequestJoinFromActiveGame()
    {
        var room = SelvoroManager.Instance?.gamesManager?.ActiveGame?.room;
        if (room == null)
        {
            SelvoroLog.Warning("[MediaStream] No active game room.");
            return;
        }

        RequestJoin(room);
    }

    public void RequestJoin(long room, int game = -1)
    {
        // Registration is attempted first, so a join requested before the first Update can still
        // go through.
        TryRegisterWithSocket();

        if (!_socketHandlersRegistered)
        {
            SelvoroLog.Warning(
                "[MediaStream] Socket not ready yet — wait for SocketBootstrap, then call RequestJoin again.");
            return;
        }

        // Only a Disconnected session may start a join. Any other state must go through Leave
        // first, which EnsureJoined does.
        if (CurrentState != VoiceState.Disconnected)
        {
            SelvoroLog.Warning(
                $"[MediaStream] Already in {CurrentState} — call Leave() first.");
            return;
        }

        if (!SocketServiceLocator.IsRegistered || SocketServiceLocator.Service == null)
        {
            SelvoroLog.Error(
                "[MediaStream] SocketService not registered; cannot send 520.");
            return;
        }

        roomId = room;
        // A non-positive game keeps the previous gameId. For example, RequestJoin(7) on its own
        // reuses the default 33.
        if (game > 0)
            gameId = game;

        // The state is set before the send because HandleVoiceJoinInfo ignores replies that arrive
        // in any other state. Clearing the leave flag re-arms the reply handler and the connect
        // coroutine for this attempt.
        CurrentState = VoiceState.RequestingJoinInfo;
        _leaveRequested = false;

        // With the default gameId of 33 the state value is 4401, because case 33 returns 4400 + 1.
        var message = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.GetVoiceJoinInfo,
            state = new[] { GenerateStateFromGameIdAndLastTwoDigits(gameId, 1) }
        };
        message.addData(new VoiceRoomRequest { roomId = roomId });

        SocketServiceLocator.Service.Send(message, true);
        SelvoroLog.Log($"[MediaStream] Sent GetVoiceJoinInfo room={roomId} game={gameId} state={CurrentState} platform={Application.platform} reach={Application.internetReachability}");
    }

    public void LeaveActiveGame() => Leave();

    public void JoinStreamRoom()
    {
        RequestJoinFromActiveGame();
    }

    public void LeftStreamRoom()
    {
        Leave();
    }

    public void EnsureJoined(Room room)
    {
        if (room == null)
        {
            SelvoroLog.Error("[MediaStream] EnsureJoined: room is null.");
            return;
        }

        // A join that is already active or in progress for the same room id is a no-op. A
        // different room, or a state left over from a failure, is left first and then rejoined.
        if ((CurrentState == VoiceState.Connected ||
             CurrentState == VoiceState.Connecting ||
             CurrentState == VoiceState.RequestingJoinInfo ||
             CurrentState == VoiceState.Reconnecting) &&
            roomId == room.Id)
        {
            return;
        }

        if (CurrentState != VoiceState.Disconnected)
            Leave();

        RequestJoin(room);
    }

    public void EnsureLeft()
    {
        // Skips Leave only when the session is disconnected and no capture or room handle remains,
        // so leftover resources are still cleaned up.
        if (CurrentState == VoiceState.Disconnected &&
            _localMicGo == null &&
            _micSource == null &&
            _selvaToRoom == null)
        {
            return;
        }

        Leave();
    }

    public void Leave()
    {
        // Live resources count even in Disconnected, so Leave can clean up after a failure that
        // left capture or a room behind.
        bool hasLiveState =
            _localMicGo != null ||
            _micSource != null ||
            _selvaToRoom != null;

        if (CurrentState == VoiceState.Disconnected && !hasLiveState)
            return;

        // Guards against re-entry while this leave is still running. Once the state is
        // Disconnected, a new call proceeds whenever live state exists.
        if (_leaveRequested && CurrentState != VoiceState.Disconnected)
            return;

        // Set first so coroutines and socket replies that resume during teardown see the leave and
        // stop.
        _leaveRequested = true;

        var previousState = CurrentState;
        CurrentState = VoiceState.Disconnecting;

        // The SDK room is torn down before the leave message is sent. The state ends Disconnected
        // whatever either step does.
        DisconnectSelvaTo();
        SendLeaveRequest();

        CurrentState = VoiceState.Disconnected;
        OnVoiceDisconnected?.Invoke();
        SelvoroLog.Log($"[MediaStream] Left voice room (was {previousState}).");
    }

    public void ToggleMute()
    {
        // Toggling needs a publish grant. SetMuted itself accepts a change at any time and
        // re-applies the mic state.
        if (!CanPublish)
        {
            SelvoroLog.Warning("[MediaStream] Cannot publish — server deny. Mute ignored.");
            return;
        }

        SetMuted(!_userLocallyMuted);
    }

    public void SetMuted(bool muted)
    {
        _userLocallyMuted = muted;
        ApplyMicState();
    }

    public void Reconnect()
    {
        // Drops any SDK room and goes straight to Disconnected without sending a leave message,
        // then re-runs the join with the stored roomId and gameId. If RequestJoin's socket checks
        // fail, the session simply stays Disconnected.
        if (CurrentState == VoiceState.Connected || CurrentState == VoiceState.Connecting ||
            CurrentState == VoiceState.Reconnecting)
        {
            DisconnectSelvaTo();
        }

        CurrentState = VoiceState.Disconnected;
        _leaveRequested = false;
        RequestJoin(roomId, gameId);
    }

    void HandleVoiceJoinInfo(ObjectForSend message)
    {
        try
        {
            // Payload sizes are logged before any state check, so ignored replies still show up in
            // the logs.
            var payloadCount = message.objectData?.Count ?? 0;
            var firstPayloadChars = payloadCount > 0 && message.objectData[0] != null
                ? message.objectData[0].Length
                : 0;
            SelvoroLog.Log(
                $"[MediaStream][Join] todo={message.todoEnum} responseId={message.response?.id} " +
                $"title={message.response?.title ?? "<null>"} payloads={payloadCount} firstChars={firstPayloadChars}");

            // Replies that arrive after a leave, duplicate replies, and replies received once
            // connecting has begun are all dropped.
            if (_leaveRequested || CurrentState != VoiceState.RequestingJoinInfo)
            {
                SelvoroLog.Log($"[MediaStream] Ignoring VoiceJoinInfo (leave={_leaveRequested} state={CurrentState}).");
                return;
            }

            // Any response id other than 200 is a rejection. A null response falls through and the
            // payload decides.
            if (message.response != null && message.response.id != 200)
            {
                var error = message.response.title ?? $"Server error ({message.response.id})";

                // When the first payload carries a non-empty error, it replaces the title. For
                // example, error "full" with code "X" is reported as "full (X)".
                if (payloadCount > 0)
                {
                    var detail = Serializer.Deserialize<VoiceErrorResponse>(message.objectData[0]);
                    if (detail != null && !string.IsNullOrEmpty(detail.error))
                        error = detail.error + " (" + detail.code + ")";
                }

                SelvoroLog.Error("[MediaStream] Join rejected: " + error);
                // Unlike FailJoin, a rejection does not call DisconnectSelvaTo. It resets the
                // state and reports the error.
                CurrentState = VoiceState.Disconnected;
                OnVoiceError?.Invoke(error);
                return;
            }

            if (message.objectData == null || message.objectData.Count == 0)
            {
                FailJoin("No VoiceJoinInfo data");
                return;
            }

            var info = Serializer.Deserialize<VoiceJoinInfo>(message.objectData[0]);

            // Only the first payload is read. A missing url or token fails the join, with flags in
            // the message telling which one was empty.
            if (info == null || string.IsNullOrEmpty(info.url) || string.IsNullOrEmpty(info.token))
            {
                FailJoin(
                    $"Invalid VoiceJoinInfo (urlEmpty={string.IsNullOrEmpty(info?.url)} " +
                    $"tokenEmpty={string.IsNullOrEmpty(info?.token)} firstChars={firstPayloadChars})");
                return;
            }

            LogVoiceJoinInfo(info);
            ConnectToSelvaTo(info);
        }
        catch (Exception ex)
        {
            // Any exception, including a deserialization error, ends in FailJoin, so the state
            // cannot stay stuck at RequestingJoinInfo.
            FailJoin(ex.Message);
        }
    }

    void HandleVoicePolicyUpdated(ObjectForSend message)
    {
        try
        {
            if (message.objectData == null || message.objectData.Count == 0)
                return;

            var notify = Serializer.Deserialize<VoicePolicyNotify>(message.objectData[0]);
            if (notify == null) return;

            // A roomId of 0 applies to the current room. A notice naming a different room is
            // ignored.
            if (notify.roomId != 0 && notify.roomId != roomId)
                return;

            SelvoroLog.Log(
                $"[MediaStream] Policy phase={notify.phase} publish={notify.canPublish} subscribe={notify.canSubscribe}");

            // A ServerShutdown phase, matched case-insensitively, leaves the room instead of
            // updating grants.
            if (string.Equals(notify.phase, "ServerShutdown", StringComparison.OrdinalIgnoreCase))
            {
                Leave();
                return;
            }

            CurrentPhase = notify.phase;
            CanPublish = notify.canPublish;
            CanSubscribe = notify.canSubscribe;

            // Listeners hear the new phase and grants before ApplyGrants changes the mic and
            // playback.
            OnPhaseChanged?.Invoke(notify.phase);
            OnGrantsChanged?.Invoke(CanPublish, CanSubscribe);

            ApplyGrants(CanPublish, CanSubscribe);
        }
        catch (Exception ex)
        {
            SelvoroLog.Error("[MediaStream] Policy error: " + ex.Message);
        }
    }

    void FailJoin(string msg)
    {
        // Elapsed time is measured from the last connect start and reads 0 before any connect. The
        // room and capture are torn down before the state drops to Disconnected and OnVoiceError
        // is raised.
        var elapsed = _connectStartedUnscaled > 0f
            ? Time.unscaledTime - _connectStartedUnscaled
            : 0f;
        SelvoroLog.Error(
            $"[MediaStream][Connect] FAIL after {elapsed:F2}s state={CurrentState} leave={_leaveRequested} {msg}");
        DisconnectSelvaTo();
        CurrentState = VoiceState.Disconnected;
        OnVoiceError?.Invoke(msg);
    }

    void ConnectToSelvaTo(VoiceJoinInfo info)
    {
        if (_leaveRequested)
        {
            SelvoroLog.Log("[MediaStream] Skip Connect — leave already requested.");
            CurrentState = VoiceState.Disconnected;
            return;
        }

        // A leftover room is torn down first, so its handlers cannot fire into the new session.
        if (_selvaToRoom != null)
        {
            SelvoroLog.Warning("[MediaStream] ConnectToSelvaTo called with an existing room; tearing down first.");
            DisconnectSelvaTo();
        }

        CurrentState = VoiceState.Connecting;

        try
        {
            // All ten handlers are attached before Connect is called, so no early event is missed.
            // SafeDisposeRoom detaches exactly this set.
            _selvaToRoom = new SelvaTo.Room();
            _selvaToRoom.TrackSubscribed += OnTrackSubscribed;
            _selvaToRoom.TrackUnsubscribed += OnTrackUnsubscribed;
            _selvaToRoom.TrackPublished += OnTrackPublished;
            _selvaToRoom.Connected += OnRoomConnected;
            _selvaToRoom.Disconnected += OnRoomDisconnected;
            _selvaToRoom.ConnectionStateChanged += OnConnectionStateChanged;
            _selvaToRoom.Reconnecting += OnRoomReconnecting;
            _selvaToRoom.Reconnected += OnRoomReconnected;
            _selvaToRoom.ParticipantDisconnected += OnParticipantDisconnected;
            _selvaToRoom.ParticipantConnected += OnParticipantConnected;

            // The connect itself runs in ConnectCoroutine because it has to yield on the SDK's
            // connect instruction.
            StartCoroutine(ConnectCoroutine(info));
        }
        catch (Exception ex)
        {
            SelvoroLog.Error(ex);
            FailJoin("Connect setup threw: " + ex.GetType().Name + ": " + ex.Message);
        }
    }

    IEnumerator ConnectCoroutine(VoiceJoinInfo info)
    {
        // Grants from the join info replace any earlier ones and are announced before connecting.
        ParticipantIdentity = info.identity;
        CanPublish = info.canPublish;
        CanSubscribe = info.canSubscribe;
        OnGrantsChanged?.Invoke(CanPublish, CanSubscribe);

        var selvatoUrl = NormalizeSelvaToUrl(info.url);
        if (string.IsNullOrEmpty(selvatoUrl))
        {
            FailJoin("SelvaTo url is empty after normalize.");
            yield break;
        }

        // Points the SDK's internal context at the current one again before connecting. This is
        // skipped when the reflection bind is unavailable.
        RefreshSelvaToMainThreadContext();

        // Start time for all later elapsed-time logs, including the SDK event handlers and
        // FailJoin.
        _connectStartedUnscaled = Time.unscaledTime;
        SelvoroLog.Log(
            $"[MediaStream][Connect] start rawUrl={info.url} normalized={DescribeUrl(selvatoUrl)} " +
            $"{DescribeJoinToken(info.token)} sdk={DescribeSelvaToSdk()} " +
            $"platform={Application.platform} unity={Application.unityVersion} reach={Application.internetReachability} " +
            $"micDevices={Microphone.devices?.Length ?? 0} forceListenOnly={forceListenOnly} " +
            $"hasAudioListener={UnityEngine.Object.FindFirstObjectByType<AudioListener>() != null} " +
            $"listenerPause={AudioListener.pause} " +
            $"syncContext={DescribeSyncContext()} {DescribeSelvaToFfi()}");

        // In Connecting this starts mic capture and mutes it. TryPublishLocalTrack waits for
        // Connected, so the track itself is created after the connect completes.
        ApplyGrants(CanPublish, CanSubscribe);

        var roomOptions = BuildRoomOptions(info);
        SelvoroLog.Log(
            $"[MediaStream][Connect] options AutoSubscribe={roomOptions.AutoSubscribe} " +
            $"Dynacast={roomOptions.Dynacast} AdaptiveStream={roomOptions.AdaptiveStream}");

        // yield CANNOT appear inside try that has catch (CS1626). Task stored outside try.
        object connectTask;

        try
        {
            connectTask = _selvaToRoom.Connect(selvatoUrl, info.token, roomOptions);
        }
        catch (Exception ex)
        {
            SelvoroLog.Error(ex);
            FailJoin($"Room.Connect threw: {ex.GetType().Name}: {ex.Message}");
            yield break;
        }

        SelvoroLog.Log(
            $"[MediaStream][Connect] yield {connectTask?.GetType().Name ?? "null"}");
        // The coroutine resumes once Unity considers the yielded SDK instruction finished.
        yield return connectTask;

        var connectSeconds = Time.unscaledTime - _connectStartedUnscaled;
        // A null instruction counts as an error. An instruction without a bool IsError counts as
        // success.
        bool isError = IsYieldError(connectTask);
        SelvoroLog.Log(
            $"[MediaStream][Connect] yield done {connectSeconds:F2}s isError={isError} " +
            $"leave={_leaveRequested} state={CurrentState} roomState={DescribeRoomConnectionState()}");

        // A leave during the wait wins over both success and error: the room is torn down and no
        // error is raised.
        if (_leaveRequested)
        {
            SelvoroLog.Warning(
                $"[MediaStream][Connect] aborted: Leave requested during Connect ({connectSeconds:F2}s).");
            DisconnectSelvaTo();
            CurrentState = VoiceState.Disconnected;
            yield break;
        }

        if (isError)
        {
            FailJoin($"SelvaTo Connect failed. url={selvatoUrl} {DescribeUrl(selvatoUrl)} sdk={DescribeYieldError(connectTask)}");
            yield break;
        }

        SelvoroLog.Log($"[MediaStream][Connect] instruction OK state={CurrentState}");

        // If neither the Connected event nor a ConnConnected state change has arrived, a
        // successful instruction is taken as connected. Reconnecting is left as it is.
        if (CurrentState != VoiceState.Connected && CurrentState != VoiceState.Reconnecting)
        {
            SelvoroLog.Warning(
                $"[MediaStream][Connect] Connected event missing after yield (state={CurrentState}) — promoting to Connected.");
            CurrentState = VoiceState.Connected;
            OnVoiceConnected?.Invoke();
        }

        // With the state now Connected, this call reaches TryPublishLocalTrack and publishes the
        // mic. Binding of remotes already in the room and the late-join retry follow.
        ApplyGrants(CanPublish, CanSubscribe);
        BindExistingRemoteParticipants("connect-yield");
        StartLateJoinRemoteRetry();
    }

    static string NormalizeSelvaToUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;

        url = url.Trim();

        if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            url = "ws://" + url.Substring("http://".Length);
        else if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            url = "wss://" + url.Substring("https://".Length);

        return url.TrimEnd('/');
    }

    static bool IsYieldError(object instruction)
    {
        // Reads IsError by reflection so it works with whatever instruction type Connect returns.
        // A read failure is logged and treated as success.
        if (instruction == null) return true;

        try
        {
            var property = instruction.GetType().GetProperty(
                "IsError",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (property != null && property.PropertyType == typeof(bool))
                return (bool)property.GetValue(instruction);
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[MediaStream][Connect] IsError read failed: " + ex.Message);
        }

        return false;
    }

    string DescribeRoomConnectionState()
    {
        if (_selvaToRoom == null) return "room=null";

        try
        {
            // Tries a ConnectionState property, then State. The result is used only in log lines.
            var prop = typeof(SelvaTo.Room).GetProperty(
                           "ConnectionState",
                           BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) ??
                       typeof(SelvaTo.Room).GetProperty(
                           "State",
                           BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (prop != null)
                return prop.GetValue(_selvaToRoom)?.ToString() ?? "null";
        }
        catch (Exception ex)
        {
            return "stateReadError=" + ex.Message;
        }

        return "no-ConnectionState-prop";
    }

    static string DescribeSelvaToSdk()
    {
        try
        {
            // Assembly name and version of the SDK for the connect log. Any failure yields
            // "sdk=?".
            var an = typeof(SelvaTo.Room).Assembly.GetName();
            return $"{an.Name} {an.Version}";
        }
        catch
        {
            return "sdk=?";
        }
    }

    static string DescribeSyncContext()
    {
        var ctx = SynchronizationContext.Current;
        return ctx != null ? ctx.GetType().Name : "null";
    }

    static void RefreshSelvaToMainThreadContext()
    {
        // Called from Awake and before each connect. It does nothing when there is no current
        // context or the FFI client cannot be reached.
        TrySetFfiSynchronizationContext(SynchronizationContext.Current);
    }

    static string DescribeSelvaToFfi()
    {
        // Used only for the connect log. It reports the FFI client's initialized and disposed
        // flags and the type of its stored context.
        if (!TryBindFfiReflection() || !TryGetFfiClient(out var fi))
            return "ffi=?";

        return $"ffiInit={ReadFfiInitialized(fi)} ffiDisposed={ReadFfiDisposed()} " +
               $"ffiContext={DescribeFfiContext(fi)}";
    }

    static string DescribeFfiContext(object instance)
    {
        try
        {
            var ctx = _ffiContextField?.GetValue(instance) as SynchronizationContext;
            return ctx != null ? ctx.GetType().Name : "null";
        }
        catch
        {
            return "?";
        }
    }

    static bool TryBindFfiReflection()
    {
        // Binding succeeds once Instance and _context are found; the other members are optional
        // and stay null if absent. A missing type, a missing required member or an exception sets
        // _ffiReflectionFailed, and every later call then returns false without retrying.
        if (_ffiReflectionFailed) return false;

        // Fast path after a successful bind.
        if (_ffiInstanceProp != null && _ffiContextField != null)
            return true;

        try
        {
            _ffiClientType = typeof(SelvaTo.Room).Assembly.GetType("SelvaTo.Internal.FFI.FfiClient");
            if (_ffiClientType == null)
            {
                _ffiReflectionFailed = true;
                return false;
            }

            _ffiInstanceProp = _ffiClientType.GetProperty(
                "Instance",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

            _ffiContextField = _ffiClientType.GetField(
                "_context",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            _ffiInitializedField = _ffiClientType.GetField(
                "initialized",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

            _ffiDisposedField = _ffiClientType.GetField(
                "_isDisposed",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

            _ffiInitializeMethod = _ffiClientType.GetMethod(
                "Initialize",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                null,
                Type.EmptyTypes,
                null);

            _ffiDisposeMethod = _ffiClientType.GetMethod(
                "Dispose",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                null,
                Type.EmptyTypes,
                null);

            if (_ffiInstanceProp == null || _ffiContextField == null)
            {
                _ffiReflectionFailed = true;
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            _ffiReflectionFailed = true;
            SelvoroLog.Warning("[MediaStream] FFI reflection bind failed: " + ex.Message);
            return false;
        }
    }

    static bool TryGetFfiClient(out object instance)
    {
        instance = null;
        // Reads the static Instance property. Returns false when binding failed, the instance is
        // null, or the getter throws.
        if (!TryBindFfiReflection()) return false;

        try
        {
            instance = _ffiInstanceProp.GetValue(null);
            return instance != null;
        }
        catch
        {
            return false;
        }
    }

    static bool ReadFfiInitialized(object instance = null)
    {
        // Prefers a public instance method Initialized() on the client, then falls back to the
        // static initialized field. If no such field exists, the answer is false.
        if (instance != null && _ffiClientType != null)
        {
            try
            {
                var method = _ffiClientType.GetMethod(
                    "Initialized",
                    BindingFlags.Public | BindingFlags.Instance);
                if (method != null)
                {
                    var direct = method.Invoke(instance, null);
                    if (direct is bool b) return b;
                }
            }
            catch
            {
            }
        }

        try
        {
            if (_ffiInitializedField != null)
            {
                var value = _ffiInitializedField.GetValue(null);
                return value is bool b2 && b2;
            }

            return false;
        }
        catch
        {
            return true;
        }
    }

    static bool ReadFfiDisposed()
    {
        try
        {
            // Returns false when the static _isDisposed field is missing, is not a bool, or cannot
            // be read.
            if (_ffiDisposedField != null)
            {
                var value = _ffiDisposedField.GetValue(null);
                return value is bool b && b;
            }
        }
        catch
        {
        }

        return false;
    }

    static void TrySetFfiSynchronizationContext(SynchronizationContext ctx)
    {
        if (ctx == null || !TryGetFfiClient(out var fi)) return;

        try
        {
            // _lastPostedFfiContext skips all reflection once this context has been written, so
            // the calls before each connect stay cheap.
            if (_lastPostedFfiContext == ctx) return;

            var existing = _ffiContextField.GetValue(fi) as SynchronizationContext;
            // If the client already holds this context, it is only recorded, not written again.
            if (existing == ctx)
            {
                _lastPostedFfiContext = ctx;
                return;
            }

            _ffiContextField.SetValue(fi, ctx);
            _lastPostedFfiContext = ctx;
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[MediaStream] FFI sync context refresh failed: " + ex.Message);
        }
    }

    static void ReleaseAllMicrophones()
    {
        // Ends recording on every device that is currently recording. A failure on one device is
        // ignored, so the rest are still ended.
        var devices = Microphone.devices;
        if (devices == null) return;

        foreach (var device in devices)
        {
            try
            {
                if (Microphone.IsRecording(device))
                    Microphone.End(device);
            }
            catch
            {
            }
        }
    }

    static string DescribeUrl(string url)
    {
        if (string.IsNullOrEmpty(url)) return "url=<empty>";

        // Parsed with System.Uri for the log, with a hint chosen from the scheme and port. A parse
        // failure reports the error and the raw length instead of the URL text.
        try
        {
            var uri = new Uri(url);
            int port = uri.Port;
            string scheme = uri.Scheme;

            string hint = "";
            if (scheme == "http" || scheme == "https")
                hint = " HINT=HTTP_RoomService_not_client_WS";
            else if (scheme == "ws" && port == 7880)
                hint = " HINT=default_SelvaTo_signaling_ws_7880";
            else if (scheme == "wss")
                hint = " HINT=tls_websocket";

            return $"scheme={scheme} host={uri.Host} port={port} path={uri.AbsolutePath}{hint}";
        }
        catch (Exception ex)
        {
            return $"urlParseError={ex.Message} rawLen={url.Length}";
        }
    }

    static string DescribeYieldError(object instruction)
    {
        if (instruction == null) return "instruction=null";

        // Tries common error member names in order and returns the first non-blank value that is
        // not just the type name, which is what a default ToString gives. Otherwise it falls back
        // to a reflection dump capped at 500 characters.
        foreach (var name in new[] { "Error", "error", "Message", "_error", "Exception", "_exception" })
        {
            var v = TryReadMember(instruction, name);
            if (!string.IsNullOrWhiteSpace(v) && v != instruction.GetType().FullName)
                return v;
        }

        return DescribeYieldInstruction(instruction, 500);
    }

    /// <summary>
    /// Full SelvaTo yield instruction snapshot (error code, status, CallerInfo, etc.).
    /// </summary>
    static string DescribeYieldInstruction(object instruction, int maxChars)
    {
        if (instruction == null) return "instruction=null";

        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic |
                                   BindingFlags.Instance;

        var sb = new System.Text.StringBuilder();
        var type = instruction.GetType();
        sb.Append(type.Name);

        try
        {
            foreach (var p in type.GetProperties(flags))
            {
                // Indexers are skipped because GetValue would need index arguments.
                if (p.GetIndexParameters().Length != 0)
                    continue;

                // Members whose names look sensitive are listed with a redacted marker instead of
                // being read.
                if (LooksSensitiveName(p.Name))
                {
                    sb.Append(' ').Append(p.Name).Append("=<redacted>");
                    continue;
                }

                try
                {
                    var value = p.GetValue(instruction);
                    if (value == null) continue;
                    // Values pass through SanitizeLogValue, so JWT-shaped strings are masked and
                    // long strings are cut to 240 characters.
                    var s = SanitizeLogValue(value.ToString());
                    // A value equal to the type's full name is the default ToString output and
                    // adds nothing.
                    if (string.IsNullOrWhiteSpace(s) || s == type.FullName)
                        continue;
                    sb.Append(' ').Append(p.Name).Append('=').Append(s);
                }
                catch
                {
                    // Some SDK instructions throw if status is not ready yet.
                }
            }

            foreach (var f in type.GetFields(flags))
            {
                if (LooksSensitiveName(f.Name))
                {
                    sb.Append(' ').Append(f.Name).Append("=<redacted>");
                    continue;
                }

                try
                {
                    var value = f.GetValue(instruction);
                    if (value == null) continue;
                    var s = SanitizeLogValue(value.ToString());
                    if (string.IsNullOrWhiteSpace(s))
                        continue;
                    sb.Append(' ').Append(f.Name).Append('=').Append(s);
                }
                catch
                {
                }
            }
        }
        catch (Exception ex)
        {
            sb.Append(" dumpError=").Append(ex.Message);
        }

        // Example: a 700-character dump with maxChars 500 keeps the first 500 characters plus an
        // ellipsis.
        if (sb.Length > maxChars)
            return sb.ToString(0, maxChars) + "…";

        return sb.ToString();
    }

    static string TryReadMember(object target, string name)
    {
        var type = target.GetType();

        try
        {
            // A property wins over a field of the same name. Null values or reflection errors give
            // null, and any value found is sanitized.
            var prop = type.GetProperty(
                name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (prop != null)
            {
                var value = prop.GetValue(target);
                if (value != null) return SanitizeLogValue(value.ToString());
            }

            var field = type.GetField(
                name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (field != null)
            {
                var value = field.GetValue(target);
                if (value != null) return SanitizeLogValue(value.ToString());
            }
        }
        catch
        {
        }

        return null;
    }

    static bool LooksSensitiveName(string name)
    {
        if (string.IsNullOrEmpty(name)) return false;

        // Case-insensitive substring match, so names such as _accessToken or CredentialInfo are
        // redacted.
        var n = name.ToLowerInvariant();
        return n.Contains("token") || n.Contains("jwt") || n.Contains("secret") ||
               n.Contains("password") || n.Contains("credential") || n.Contains("authorization");
    }

    static bool LooksLikeJwt(string value)
    {
        // The string must be longer than 40 characters and contain exactly two dots; the loop
        // stops at a third dot. For example, a 120-character "x.y.z" shaped string is masked,
        // while a 30-character one, or one with three dots, is not.
        if (value == null || value.Length <= 40) return false;

        int dots = 0;
        for (int i = 0; i < value.Length; i++)
        {
            if (value[i] == '.') dots++;
            if (dots > 2) return false;
        }

        return dots == 2;
    }

    static string SanitizeLogValue(string value)
    {
        if (string.IsNullOrEmpty(value)) return value;

        // The JWT check runs before truncation, so a long token is reported only by its length.
        if (LooksLikeJwt(value))
            return $"<possible-jwt len={value.Length}>";

        if (value.Length > 240)
            return value.Substring(0, 240) + "…";

        return value;
    }

    static string DescribeJoinToken(string token)
    {
        if (string.IsNullOrEmpty(token)) return "token=empty";

        try
        {
            // Decodes only the middle JWT segment, which holds the claims, for logging. The
            // signature segment is never shown.
            var parts = token.Split('.');
            if (parts.Length < 2) return $"tokenLen={token.Length} (not jwt)";

            // Converts base64url to base64 by swapping the URL-safe characters and restoring
            // padding. Example: a 10-character segment has length % 4 == 2 and gets "==". A
            // remainder of 1 is not valid base64, so FromBase64String throws and the catch reports
            // the payload as unreadable.
            var b64 = parts[1].Replace('-', '+').Replace('_', '/');
            switch (b64.Length % 4)
            {
                case 2: b64 += "=="; break;
                case 3: b64 += "="; break;
            }

            var json = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(b64));
            var obj = JObject.Parse(json);
            var iss = obj.Value<string>("iss") ?? "?";
            var sub = obj.Value<string>("sub") ?? "?";
            var exp = obj.Value<long?>("exp");
            var nbf = obj.Value<long?>("nbf");
            var video = obj["video"] as JObject;
            var room = video?["room"]?.ToString() ?? "?";
            var canPub = video?["canPublish"]?.ToString() ?? "?";
            var canSub = video?["canSubscribe"]?.ToString() ?? "?";

            // expired and nbfWait compare the exp and nbf claims, read as Unix seconds, against
            // the device clock. A missing claim leaves its flag false.
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            bool expired = exp.HasValue && now > exp.Value;
            bool notYet = nbf.HasValue && now < nbf.Value;

            var expUtc = exp.HasValue
                ? DateTimeOffset.FromUnixTimeSeconds(exp.Value).UtcDateTime.ToString("u")
                : "?";

            return $"iss={iss} sub={sub} room={room} canPublish={canPub} canSubscribe={canSub} " +
                   $"exp={expUtc} expired={expired} nbfWait={notYet} tokenLen={token.Length}";
        }
        catch
        {
            return $"tokenLen={token.Length} (payload unreadable)";
        }
    }

    static void LogVoiceJoinInfo(VoiceJoinInfo info)
    {
        int iceCount = info.iceServers?.Count ?? 0;

        SelvoroLog.Log($"[MediaStream][Join] JoinInfo identity={info.identity} roomName={info.roomName} " +
                    $"publish={info.canPublish} subscribe={info.canSubscribe} iceCount={iceCount} " +
                    $"rawUrl={info.url} {DescribeUrl(NormalizeSelvaToUrl(info.url))} " +
                    $"{DescribeJoinToken(info.token)}");

        if (iceCount == 0) return;

        for (int i = 0; i < info.iceServers.Count; i++)
        {
            var ice = info.iceServers[i];
            // ICE usernames and credentials are logged only as present or absent.
            var hasUser = !string.IsNullOrEmpty(ice?.username);
            var hasCred = !string.IsNullOrEmpty(ice?.credential);
            SelvoroLog.Log($"[MediaStream] ICE[{i}] configured username={(hasUser ? "present" : "absent")} credential={(hasCred ? "present" : "absent")}");
        }
    }

    SelvaTo.RoomOptions BuildRoomOptions(VoiceJoinInfo info)
    {
        // The ICE server list only affects this log line. The returned options are the same for
        // every join.
        if (info != null && info.iceServers?.Count > 0)
        {
            SelvoroLog.Log($"[MediaStream] Server sent {info.iceServers.Count} ICE server(s); using token-embedded TURN.");
        }

        return new SelvaTo.RoomOptions
        {
            AutoSubscribe = true,
            Dynacast = true,
            AdaptiveStream = true
        };
    }

    void DisconnectSelvaTo()
    {
        // Coroutines are stopped first, so none of them resumes against a room or capture that is
        // being disposed.
        if (_permissionCoroutine != null)
        {
            StopCoroutine(_permissionCoroutine);
            _permissionCoroutine = null;
        }

        if (_publishCoroutine != null)
        {
            StopCoroutine(_publishCoroutine);
            _publishCoroutine = null;
        }

        if (_lateJoinRetryCoroutine != null)
        {
            StopCoroutine(_lateJoinRetryCoroutine);
            _lateJoinRetryCoroutine = null;
        }

        if (_sceneLoadRecoverCoroutine != null)
        {
            StopCoroutine(_sceneLoadRecoverCoroutine);
            _sceneLoadRecoverCoroutine = null;
        }

        // The room is disposed before capture stops. With _selvaToRoom already null,
        // StopLocalCapture skips UnpublishTrack and just drops the track reference.
        SafeDisposeRoom();
        StopLocalCapture();

        // Reconcile bookkeeping is reset, so the next connect logs its scan, polls at once and
        // treats every participant as new.
        _boundExistingRemotes = false;
        _loggedConnectRemoteScan = false;
        _lastReconcileFrame = -1;
        _lastRemoteIdentities.Clear();
        _liveRemoteScratch.Clear();
        _staleRemoteScratch.Clear();
        _nextRemoteReconcileUnscaled = 0f;
        RestoreEditorVoicePlayModeGuards();

        // Each stream is disposed before its AudioSource object is destroyed. A failing dispose
        // does not stop the rest.
        foreach (var stream in _remoteAudioStreams.Values)
        {
            try
            {
                stream?.Dispose();
            }
            catch (Exception ex)
            {
                SelvoroLog.Warning("[MediaStream] stream dispose: " + ex.Message);
            }
        }

        _remoteAudioStreams.Clear();

        foreach (var src in _remoteAudioSources.Values)
        {
            if (src != null)
                Destroy(src.gameObject);
        }

        _remoteAudioSources.Clear();
    }

    void SafeDisposeRoom()
    {
        if (_selvaToRoom == null) return;

        try
        {
            // Handlers are detached before Disconnect, so the room's own disconnect events do not
            // reach this component. The field is nulled in finally even if something throws.
            _selvaToRoom.TrackSubscribed -= OnTrackSubscribed;
            _selvaToRoom.TrackUnsubscribed -= OnTrackUnsubscribed;
            _selvaToRoom.TrackPublished -= OnTrackPublished;
            _selvaToRoom.Connected -= OnRoomConnected;
            _selvaToRoom.Disconnected -= OnRoomDisconnected;
            _selvaToRoom.ConnectionStateChanged -= OnConnectionStateChanged;
            _selvaToRoom.Reconnecting -= OnRoomReconnecting;
            _selvaToRoom.Reconnected -= OnRoomReconnected;
            _selvaToRoom.ParticipantDisconnected -= OnParticipantDisconnected;
            _selvaToRoom.ParticipantConnected -= OnParticipantConnected;
            _selvaToRoom.Disconnect();
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[MediaStream] Room dispose: " + ex.Message);
        }
        finally
        {
            _selvaToRoom = null;
        }
    }

    void OnRoomConnected(SelvaTo.Room room)
    {
        // Like the end of ConnectCoroutine, this re-applies grants so the mic track gets
        // published, then binds remotes already in the room.
        CurrentState = VoiceState.Connected;
        OnVoiceConnected?.Invoke();

        var sinceConnect = _connectStartedUnscaled > 0f
            ? Time.unscaledTime - _connectStartedUnscaled
            : 0f;
        ApplyGrants(CanPublish, CanSubscribe);
        SelvoroLog.Log(
            $"[MediaStream][Connect] Connected event after {sinceConnect:F2}s publish={CanPublish} " +
            $"subscribe={CanSubscribe} roomState={DescribeRoomConnectionState()}");
        BindExistingRemoteParticipants("connected");
        StartLateJoinRemoteRetry();
    }

    void OnRoomDisconnected(SelvaTo.Room room)
    {
        // Only a real transition raises OnVoiceDisconnected. This handler neither disposes the
        // room nor stops capture, so Leave and EnsureLeft still see that live state and clean it
        // up.
        if (CurrentState != VoiceState.Disconnected)
        {
            CurrentState = VoiceState.Disconnected;
            OnVoiceDisconnected?.Invoke();
        }

        var elapsed = _connectStartedUnscaled > 0f
            ? Time.unscaledTime - _connectStartedUnscaled
            : 0f;
        SelvoroLog.Log(
            $"[MediaStream][Connect] Disconnected event after {elapsed:F2}s state={CurrentState} " +
            $"leave={_leaveRequested} {DescribeRoomConnectionState()}");
    }

    void OnRoomReconnecting(SelvaTo.Room room)
    {
        CurrentState = VoiceState.Reconnecting;
        SelvoroLog.Log("[MediaStream] Reconnecting…");
    }

    void OnRoomReconnected(SelvaTo.Room room)
    {
        CurrentState = VoiceState.Connected;
        // Clearing _boundExistingRemotes lets a newly started late-join retry keep trying until
        // remotes are seen again.
        _boundExistingRemotes = false;
        ApplyGrants(CanPublish, CanSubscribe);
        SelvoroLog.Log("[MediaStream] Reconnected — grants re-applied.");
        BindExistingRemoteParticipants("reconnected");
        StartLateJoinRemoteRetry();
    }

    void OnConnectionStateChanged(SelvaTo.Proto.ConnectionState state)
    {
        var previous = CurrentState;

        switch (state)
        {
            case SelvaTo.Proto.ConnectionState.ConnConnected:
                // Binding runs only on the first move into Connected, so a ConnConnected that
                // arrives after the Connected event does not bind twice.
                bool firstConnected = CurrentState != VoiceState.Connected;
                CurrentState = VoiceState.Connected;
                if (firstConnected)
                {
                    BindExistingRemoteParticipants("connection-state");
                    StartLateJoinRemoteRetry();
                }
                break;
            case SelvaTo.Proto.ConnectionState.ConnReconnecting:
                CurrentState = VoiceState.Reconnecting;
                break;
            case SelvaTo.Proto.ConnectionState.ConnDisconnected:
                if (CurrentState != VoiceState.Disconnected)
                {
                    CurrentState = VoiceState.Disconnected;
                    OnVoiceDisconnected?.Invoke();
                }
                break;
        }

        // Only actual transitions are logged.
        if (previous != CurrentState)
        {
            var elapsed = _connectStartedUnscaled > 0f
                ? Time.unscaledTime - _connectStartedUnscaled
                : 0f;
            SelvoroLog.Log(
                $"[MediaStream][Connect] ConnectionState={state} {previous}->{CurrentState} " +
                $"elapsed={elapsed:F2}s");
        }
    }

    void OnTrackSubscribed(SelvaTo.IRemoteTrack track, SelvaTo.RemoteTrackPublication publication,
        SelvaTo.RemoteParticipant participant)
    {
        SelvoroLog.Log("[MediaStream] Track subscribed.");

        // Only audio tracks are bound; other kinds are logged and ignored.
        if (track is SelvaTo.RemoteAudioTrack audioTrack)
            BindRemoteAudio(audioTrack, participant.Identity);
    }

    void OnTrackPublished(SelvaTo.RemoteTrackPublication publication, SelvaTo.RemoteParticipant participant)
    {
        // A newly published track may not be subscribed yet, so this can ask the SDK to subscribe
        // to an audio publication.
        TryBindRemotePublication(publication, participant?.Identity, requestSubscribeIfMissing: true);
    }

    void OnTrackUnsubscribed(SelvaTo.IRemoteTrack track, SelvaTo.RemoteTrackPublication publication,
        SelvaTo.RemoteParticipant participant)
    {
        if (track is SelvaTo.RemoteAudioTrack)
            RemoveRemoteAudio(participant.Identity);
    }

    void OnParticipantConnected(SelvaTo.Participant participant)
    {
        // The identity is recorded here as well as in reconcile, so the next poll does not report
        // this participant as a roster change.
        if (participant != null && !string.IsNullOrEmpty(participant.Identity))
            _lastRemoteIdentities.Add(participant.Identity);

        SelvoroLog.Log("[MediaStream] Participant joined.");

        if (participant is SelvaTo.RemoteParticipant remote)
            BindRemoteParticipantAudio(remote);
    }

    void OnParticipantDisconnected(SelvaTo.Participant participant)
    {
        if (participant != null && !string.IsNullOrEmpty(participant.Identity))
            _lastRemoteIdentities.Remove(participant.Identity);

        SelvoroLog.Log("[MediaStream] Participant left.");
        RemoveRemoteAudio(participant.Identity);
    }

    void BindRemoteAudio(SelvaTo.RemoteAudioTrack audioTrack, string identity)
    {
        if (string.IsNullOrEmpty(identity)) return;

        // Idempotent: an identity with a live source and a stream is left alone. A half-bound
        // identity is cleared with RemoveRemoteAudio and built again.
        if (_remoteAudioSources.TryGetValue(identity, out var existing) && existing != null &&
            _remoteAudioStreams.ContainsKey(identity))
        {
            return;
        }

        RemoveRemoteAudio(identity);

        // One GameObject per identity, named RemoteAudio_ plus the identity and parented under the
        // persistent root.
        var go = new GameObject("RemoteAudio_" + identity);
        PersistRuntimeVoiceObject(go, ResolveRemoteAudioParent());

        var src = go.AddComponent<AudioSource>();
        src.loop = true;
        src.playOnAwake = false;
        src.spatialBlend = 0f;
        // Starts muted when subscribe is not granted. ApplyRemotePlayback later flips mute on
        // every source.
        src.mute = !CanSubscribe;

        // The source is stored before the stream is created, so the catch can remove it. If
        // creation fails, the identity stays unbound and a later reconcile tries again.
        _remoteAudioSources[identity] = src;

        SelvaTo.AudioStream stream;
        try
        {
            stream = new SelvaTo.AudioStream(audioTrack, src);
            _remoteAudioStreams[identity] = stream;
            ConfigureVoiceAudioSource(src);
            if (!src.isPlaying)
                src.Play();
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[MediaStream] AudioStream create failed: " + ex.Message);
            Destroy(go);
            _remoteAudioSources.Remove(identity);
            return;
        }

        OnRemoteAudioBound?.Invoke(identity, src);
        SelvoroLog.Log("[MediaStream] Remote audio bound.");
    }

    void BindExistingRemoteParticipants(string reason)
    {
        // Kept as a named entry point; it reconciles with the given reason.
        ReconcileRemoteAudio(reason);
    }

    void StartLateJoinRemoteRetry()
    {
        // At most one retry runs at a time. A non-null handle blocks new retries until
        // DisconnectSelvaTo clears it.
        if (_lateJoinRetryCoroutine != null)
            return;

        _lateJoinRetryCoroutine = StartCoroutine(LateJoinRemoteRetryCoroutine());
    }

    IEnumerator LateJoinRemoteRetryCoroutine()
    {
        // Six attempts spread over 10.75 seconds of real time in total. The loop ends early once
        // any remote participant has been seen.
        float[] delays = { 0.15f, 0.35f, 0.75f, 1.5f, 3f, 5f };

        for (int i = 0; i < delays.Length; i++)
        {
            yield return new WaitForSecondsRealtime(delays[i]);

            // These early exits leave _lateJoinRetryCoroutine set, so StartLateJoinRemoteRetry
            // will not start another until DisconnectSelvaTo clears the field.
            if (_leaveRequested || _selvaToRoom == null)
                yield break;

            if (CurrentState != VoiceState.Connected && CurrentState != VoiceState.Reconnecting)
                yield break;

            BindExistingRemoteParticipants($"late-join-{i + 1}");

            if (_boundExistingRemotes)
                yield break;
        }

        // Only a retry that ran all six attempts clears its own handle.
        _lateJoinRetryCoroutine = null;
    }

    void ReconcileRemoteAudioIfDue()
    {
        if (CurrentState != VoiceState.Connected && CurrentState != VoiceState.Reconnecting)
            return;

        if (_selvaToRoom == null)
            return;

        if (Time.unscaledTime < _nextRemoteReconcileUnscaled)
            return;

        // Throttled to one poll every 0.5 unscaled seconds. For example, a poll at t=10.2 allows
        // the next one at 10.7.
        _nextRemoteReconcileUnscaled = Time.unscaledTime + RemoteReconcileIntervalSeconds;
        ReconcileRemoteAudio("poll");
    }

    void ReconcileRemoteAudio(string reason)
    {
        if (_selvaToRoom == null) return;

        int frame = Time.frameCount;
        // Non-poll reasons are de-duplicated per frame: if "connected" and "connection-state" both
        // fire in one frame, only the first reconciles. "poll" and "reconnected" always run.
        if (reason != "poll" && reason != "reconnected" && frame == _lastReconcileFrame)
            return;

        _lastReconcileFrame = frame;

        var remotes = _selvaToRoom.RemoteParticipants;
        int roomRemoteCount = remotes?.Count ?? 0;

        // Steady-state poll: skip SDK enumeration + GC when roster unchanged
        // and every known participant still has bound audio.
        if (reason == "poll" && roomRemoteCount == _lastRemoteIdentities.Count)
        {
            if (roomRemoteCount == 0)
                return;

            // The roster counts as steady only if every live identity was already known and still
            // has a non-destroyed source. Any gap falls through to the full pass.
            bool steady = remotes != null;
            if (steady)
            {
                foreach (var kvp in remotes)
                {
                    var participant = kvp.Value;
                    if (participant == null || string.IsNullOrEmpty(participant.Identity))
                        continue;

                    if (!_lastRemoteIdentities.Contains(participant.Identity) ||
                        !_remoteAudioSources.TryGetValue(participant.Identity, out var src) ||
                        src == null)
                    {
                        steady = false;
                        break;
                    }
                }
            }

            if (steady)
                return;
        }

        _liveRemoteScratch.Clear();
        if (remotes != null)
        {
            foreach (var kvp in remotes)
            {
                var participant = kvp.Value;
                if (participant != null && !string.IsNullOrEmpty(participant.Identity))
                    _liveRemoteScratch.Add(participant.Identity);
            }
        }

        // The roster has changed when the count differs or any live identity was not seen last
        // time. Equal sets in a different order count as unchanged.
        bool rosterChanged = _liveRemoteScratch.Count != _lastRemoteIdentities.Count;
        if (!rosterChanged)
        {
            foreach (var identity in _liveRemoteScratch)
            {
                if (!_lastRemoteIdentities.Contains(identity))
                {
                    rosterChanged = true;
                    break;
                }
            }
        }

        bool logScan =
            (!_loggedConnectRemoteScan &&
             (reason == "connect-yield" || reason == "connected" || reason == "reconnected")) ||
            rosterChanged;

        if (logScan)
        {
            _loggedConnectRemoteScan = true;
            var localId = _selvaToRoom.LocalParticipant != null
                ? _selvaToRoom.LocalParticipant.Identity
                : ParticipantIdentity;
            SelvoroLog.Log($"[MediaStream] Scan remotes ({reason}) local={localId} remotes={roomRemoteCount}");
        }

        // Seeing any remote participant marks the late-join retry as done.
        if (_liveRemoteScratch.Count > 0)
            _boundExistingRemotes = true;

        // Detect departures before ensuring binds so renegotiation does not
        // carry a stale source from the previous participant instance.
        _staleRemoteScratch.Clear();
        foreach (var identity in _lastRemoteIdentities)
        {
            if (!_liveRemoteScratch.Contains(identity))
                _staleRemoteScratch.Add(identity);
        }

        // Example: previous {A,B} and live {B,C} removes A here, then logs C as joined and binds
        // both B and C below.
        foreach (var identity in _staleRemoteScratch)
        {
            SelvoroLog.Log("[MediaStream] Participant left.");
            RemoveRemoteAudio(identity);
        }

        if (remotes != null)
        {
            foreach (var kvp in remotes)
            {
                var participant = kvp.Value;
                if (participant != null && !string.IsNullOrEmpty(participant.Identity))
                {
                    if (!_lastRemoteIdentities.Contains(participant.Identity))
                        SelvoroLog.Log("[MediaStream] Participant joined.");

                    // Binding is attempted for every live participant, not only new ones, because
                    // BindRemoteAudio skips identities that are already fully bound.
                    BindRemoteParticipantAudio(participant);
                }
            }
        }

        // The live set becomes the baseline for the next comparison.
        _lastRemoteIdentities.Clear();
        foreach (var identity in _liveRemoteScratch)
            _lastRemoteIdentities.Add(identity);
    }

    void BindRemoteParticipantAudio(SelvaTo.RemoteParticipant participant)
    {
        // Walks every publication of the participant. Publications that are not audio are skipped
        // inside TryBindRemotePublication.
        if (participant?.Tracks == null) return;

        foreach (var publication in participant.Tracks.Values)
        {
            TryBindRemotePublication(publication, participant.Identity, requestSubscribeIfMissing: true);
        }
    }

    /// <summary>
    /// Subscribe-late: server/editor late-join may publish before the SDK tracks
    /// the participant. Bind whatever SelvaTo already created.
    /// </summary>
    void TryBindRemotePublication(
        SelvaTo.RemoteTrackPublication publication,
        string identity,
        bool requestSubscribeIfMissing)
    {
        if (publication == null || string.IsNullOrEmpty(identity))
            return;

        // A track that already exists is bound right away, whatever the flag says.
        if (publication.Track is SelvaTo.RemoteAudioTrack audio)
        {
            BindRemoteAudio(audio, identity);
            return;
        }

        if (!requestSubscribeIfMissing)
            return;

        // Subscription is requested only for an audio publication that has no track yet. Once the
        // SDK provides the track, a later TrackSubscribed event or reconcile pass binds it.
        if (publication.Kind != SelvaTo.Proto.TrackKind.KindAudio)
            return;

        if (publication.Track != null)
            return;

        try
        {
            publication.SetSubscribed(true);
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[MediaStream] SetSubscribed failed: " + ex.Message);
        }
    }

    void RemoveRemoteAudio(string identity)
    {
        if (string.IsNullOrEmpty(identity)) return;

        // No-op for identities in neither map, so OnRemoteAudioRemoved fires only for something
        // that existed. The stream is disposed before its source object is destroyed.
        if (!_remoteAudioSources.ContainsKey(identity) && !_remoteAudioStreams.ContainsKey(identity))
            return;

        if (_remoteAudioStreams.TryGetValue(identity, out var stream))
        {
            try
            {
                stream?.Dispose();
            }
            catch (Exception ex)
            {
                SelvoroLog.Warning("[MediaStream] stream dispose: " + ex.Message);
            }

            _remoteAudioStreams.Remove(identity);
        }

        if (_remoteAudioSources.TryGetValue(identity, out var src))
        {
            if (src != null)
                Destroy(src.gameObject);

            _remoteAudioSources.Remove(identity);
        }

        OnRemoteAudioRemoved?.Invoke(identity);
    }

    void ApplyGrants(bool canPublish, bool canSubscribe)
    {
        // ApplyMicState reads CanPublish and forceListenOnly itself, while remote playback uses
        // the subscribe flag passed in here.
        if (forceListenOnly)
            canPublish = false;

        ApplyMicState();
        ApplyRemotePlayback(canSubscribe);
    }

    void ApplyMicState()
    {
        // Listen-only is enforced before any state check, so capture is torn down even in the
        // middle of a connect.
        if (forceListenOnly)
        {
            MuteLocalTrack(true);
            if (_micSource != null)
                SelvoroLog.Log($"[MediaStream] Mic stopped: forceListenOnly={forceListenOnly}");
            StopLocalCapture();
            return;
        }

        // Reconnecting and both pre-connect states count as active, so capture survives a
        // reconnect and can be ready before the room is.
        bool voiceActive =
            CurrentState == VoiceState.Connected ||
            CurrentState == VoiceState.Connecting ||
            CurrentState == VoiceState.Reconnecting ||
            CurrentState == VoiceState.RequestingJoinInfo;

        if (voiceActive)
        {
            StartLocalCapture();

            // Stay muted while publish is not granted or the user muted locally.
            bool muted = !CanPublish || _userLocallyMuted;
            MuteLocalTrack(muted);
            return;
        }

        MuteLocalTrack(true);

        // With a voice state that is not active, capture is released only once the state is
        // fully disconnected.
        if (CurrentState == VoiceState.Disconnected || CurrentState == VoiceState.Disconnecting)
            StopLocalCapture();
    }

    /// <summary>
    /// Apply common CHAT-style AudioSource settings for voice playback.
    /// </summary>
    static void ConfigureVoiceAudioSource(AudioSource source)
    {
        if (source == null) return;

        // ignoreListenerPause keeps voice audible while AudioListener.pause is set, and
        // spatialBlend 0 makes the source 2D.
        source.ignoreListenerPause = true;
        source.spatialBlend = 0f;

        if (source.clip != null && !source.isPlaying)
            source.Play();
    }

    void KeepRemoteVoiceSourcesPlaying()
    {
        // Runs every frame while connected or reconnecting. It restarts any remote source that has
        // a clip but is not playing.
        if (CurrentState != VoiceState.Connected && CurrentState != VoiceState.Reconnecting)
            return;

        foreach (var src in _remoteAudioSources.Values)
        {
            if (src != null && src.clip != null && !src.isPlaying)
                src.Play();
        }
    }

    void ApplyEditorVoicePlayModeGuards()
    {
    }

    void RestoreEditorVoicePlayModeGuards()
    {
    }

    void MuteLocalTrack(bool muted)
    {
        // Does nothing before the track exists. StartLocalCapture and TryPublishLocalTrack call it
        // again once the track exists.
        if (_localAudioTrack == null) return;

        try
        {
            _localAudioTrack.SetMute(muted);
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[MediaStream] SetMute failed: " + ex.Message);
        }
    }

    void ApplyRemotePlayback(bool enabled)
    {
        // Sources are muted rather than stopped, so KeepRemoteVoiceSourcesPlaying keeps them
        // running and a returning grant only flips mute.
        foreach (var src in _remoteAudioSources.Values)
        {
            if (src != null)
                src.mute = !enabled;
        }
    }

    void StartLocalCapture()
    {
        // The host is re-pinned first, so capture objects are created under the persistent root.
        PersistVoiceHost();

        // A destroyed capture GameObject invalidates the source and track handles.
        if (_localMicGo == null)
        {
            _micSource = null;
            _localAudioTrack = null;
            _micLevelMeter = null;
        }

        // For an existing capture, this re-pins it, refreshes the mute and tries publishing, which
        // only acts once the room is Connected.
        if (_micSource != null && _localMicGo != null)
        {
            PersistRuntimeVoiceObject(_localMicGo, VoiceRuntimeRoot);
            bool muted = !CanPublish || _userLocallyMuted;
            MuteLocalTrack(muted);
            TryPublishLocalTrack();
            return;
        }

        if (!HasMicrophonePermission())
        {
            SelvoroLog.Log("[MediaStream] Microphone permission not granted yet — requesting.");

            if (_permissionCoroutine == null)
                _permissionCoroutine = StartCoroutine(RequestMicPermissionThenCapture());

            return;
        }

        if (Microphone.devices == null || Microphone.devices.Length == 0)
        {
            SelvoroLog.Warning("[MediaStream] No microphone devices; capture skipped.");
            return;
        }

        // Always the first listed device. Its name is kept for later recording checks.
        var device = Microphone.devices[0];

        try
        {
            _localMicGo = new GameObject("LocalMicCapture");
            PersistRuntimeVoiceObject(_localMicGo, VoiceRuntimeRoot);

            // The level meter is added before the SelvaTo source on the same GameObject. It feeds
            // both the debug bars and the loopback.
            _micLevelMeter = _localMicGo.AddComponent<MicCaptureLevelMeter>();
            _micLevelMeter.EnsureRingBuffer();
            _micDeviceName = device;

            _micSource = new SelvaTo.MicrophoneSource(device, _localMicGo);
            _micSource.Start();
            ConfigureVoiceAudioSource(_localMicGo.GetComponent<AudioSource>());

            bool muted = !CanPublish || _userLocallyMuted;
            MuteLocalTrack(muted);
            SelvoroLog.Log($"[MediaStream] LocalMicCapture started on '{device}' state={CurrentState} muted={muted}.");
            SyncMicLoopback();
            TryPublishLocalTrack();
        }
        catch (Exception ex)
        {
            // A failure part-way through is undone by StopLocalCapture, which handles whichever
            // pieces were created.
            SelvoroLog.Error("[MediaStream] Mic start failed: " + ex.Message);
            StopLocalCapture();
        }
    }

    void TryPublishLocalTrack()
    {
        // Creates the local track once per capture, and only while a room is Connected or
        // Reconnecting. Every other case returns, so later calls can try again.
        if (_micSource == null) return;
        if (_localAudioTrack != null) return;
        if (_selvaToRoom == null) return;
        if (CurrentState != VoiceState.Connected && CurrentState != VoiceState.Reconnecting)
            return;

        try
        {
            _localAudioTrack = SelvaTo.LocalAudioTrack.CreateAudioTrack("microphone", _micSource, _selvaToRoom);

            // The track is muted right after creation, so nothing is sent before the grant and the
            // user's mute choice are honored.
            bool muted = !CanPublish || _userLocallyMuted;
            MuteLocalTrack(muted);

            // A publish already in flight is replaced by the one for this new track.
            if (_publishCoroutine != null)
                StopCoroutine(_publishCoroutine);

            _publishCoroutine = StartCoroutine(PublishLocalTrackCoroutine());
            SelvoroLog.Log($"[MediaStream] LocalAudioTrack created — publishing (muted={muted}).");
        }
        catch (Exception ex)
        {
            SelvoroLog.Error("[MediaStream] CreateAudioTrack failed: " + ex.Message);
            _localAudioTrack = null;
        }
    }

    static bool HasMicrophonePermission()
    {
        return true;
    }

    IEnumerator RequestMicPermissionThenCapture()
    {
        SelvoroLog.Log("[MediaStream] Requesting microphone permission…");
        yield return null;
        _permissionCoroutine = null;

        if (!HasMicrophonePermission())
        {
            SelvoroLog.Warning("[MediaStream] Microphone permission denied.");
            OnVoiceError?.Invoke("Microphone permission denied");
            yield break;
        }

        if (CanPublish && !forceListenOnly)
        {
            if (CurrentState == VoiceState.Connected || CurrentState == VoiceState.Connecting ||
                CurrentState == VoiceState.RequestingJoinInfo)
            {
                StartLocalCapture();
            }
        }
    }

    IEnumerator PublishLocalTrackCoroutine()
    {
        if (_localAudioTrack == null)
            yield break;

        // Waits one frame at a time until the room has a local participant, and stops if the room
        // goes away meanwhile.
        while (_selvaToRoom != null && _selvaToRoom.LocalParticipant == null)
            yield return null;

        if (_selvaToRoom == null || _selvaToRoom.LocalParticipant == null || _localAudioTrack == null)
        {
            _publishCoroutine = null;
            yield break;
        }

        // Example: 32 kbps gives 32000. A value of 100 set from code is clamped to 64000.
        ulong maxBitrate = (ulong)Mathf.Clamp(audioBitrateKbps, 16, 64) * 1000UL;
        var options = new SelvaTo.Proto.TrackPublishOptions
        {
            Source = SelvaTo.Proto.TrackSource.SourceMicrophone,
            AudioEncoding = new SelvaTo.Proto.AudioEncoding { MaxBitrate = maxBitrate },
            Dtx = true,
            Red = true
        };

        var publish = _selvaToRoom.LocalParticipant.PublishTrack(_localAudioTrack, options);
        yield return publish;

        // A failed publish is not retried here. The track stays created, so TryPublishLocalTrack
        // will not create another one.
        if (publish.IsError)
        {
            SelvoroLog.Error("[MediaStream] PublishTrack failed — peers won't hear you until you re-join.");
            OnVoiceError?.Invoke("PublishTrack failed");
        }

        _publishCoroutine = null;
    }

    void StopLocalCapture()
    {
        // Order: stop publishing, unpublish while the room still has a local participant, stop and
        // dispose the source, end the device, drop the loopback, then destroy the GameObject. Each
        // step tolerates pieces that were never created.
        if (_publishCoroutine != null)
        {
            StopCoroutine(_publishCoroutine);
            _publishCoroutine = null;
        }

        if (_localAudioTrack != null && _selvaToRoom != null && _selvaToRoom.LocalParticipant != null)
        {
            try
            {
                _selvaToRoom.LocalParticipant.UnpublishTrack(_localAudioTrack, true);
            }
            catch (Exception ex)
            {
                SelvoroLog.Warning("[MediaStream] Unpublish: " + ex.Message);
            }

            _localAudioTrack = null;
        }
        else
        {
            _localAudioTrack = null;
        }

        if (_micSource != null)
        {
            // Errors from Stop or Dispose are swallowed, so device and object cleanup still run.
            try
            {
                _micSource.Stop();
                _micSource.Dispose();
            }
            catch
            {
            }

            _micSource = null;
        }

        if (!string.IsNullOrEmpty(_micDeviceName))
        {
            try
            {
                if (Microphone.IsRecording(_micDeviceName))
                    Microphone.End(_micDeviceName);
            }
            catch
            {
            }
        }

        StopMicLoopback();
        _micLevelMeter = null;
        _micDeviceName = null;
        // The debug bars drop to 0 at once instead of waiting for the next Update.
        debugMicPeak = 0f;
        debugMicRms = 0f;

        if (_localMicGo != null)
        {
            Destroy(_localMicGo);
            _localMicGo = null;
        }
    }

    void SyncMicLoopback()
    {
        // Called every Update and right after capture starts. Turning the option off, or losing
        // the meter, destroys the loopback.
        if (!debugHearLocalMic || _micLevelMeter == null)
        {
            StopMicLoopback();
            return;
        }

        _micLevelMeter.EnsureRingBuffer();

        if (_loopbackGo == null)
        {
            _loopbackGo = new GameObject("LocalMicLoopback");
            PersistRuntimeVoiceObject(_loopbackGo, VoiceRuntimeRoot);

            _loopbackSource = _loopbackGo.AddComponent<AudioSource>();
            _loopbackSource.playOnAwake = false;
            _loopbackSource.loop = true;
            _loopbackSource.spatialBlend = 0f;
            _loopbackSource.bypassEffects = false;
            _loopbackSource.bypassListenerEffects = true;

            // A playing AudioSource with a looping silent clip gives the MicCaptureLoopbackFilter
            // on the same GameObject its audio callbacks.
            _loopbackSource.clip = CreateSilentLoopClip();
            ConfigureVoiceAudioSource(_loopbackSource);
            _loopbackFilter = _loopbackGo.AddComponent<MicCaptureLoopbackFilter>();

            _loopbackSource.Play();
            SelvoroLog.Log("[MediaStream] LocalMicLoopback playing captured samples (not published). Use headphones.");
        }

        if (_loopbackFilter == null)
            return;

        // Source, delay and gain are pushed every frame, so inspector changes take effect while
        // running.
        _loopbackFilter.Source = _micLevelMeter;
        _loopbackFilter.DelayMs = debugLoopbackDelayMs;
        _loopbackFilter.Gain = debugLoopbackVolume;
        _loopbackFilter.CacheOutputSampleRate();

        // Volume stays at 1 because loudness is set through the filter's Gain.
        if (_loopbackSource != null)
            _loopbackSource.volume = 1f;
    }

    void StopMicLoopback()
    {
        _loopbackFilter = null;
        _loopbackSource = null;

        if (_loopbackGo != null)
        {
            Destroy(_loopbackGo);
            _loopbackGo = null;
        }
    }

    internal static int SafeOutputSampleRate()
    {
        // A reported rate below 8000 Hz, such as 0, falls back to 48000.
        var rate = AudioSettings.outputSampleRate;
        return rate >= 8000 ? rate : 48000;
    }

    static AudioClip CreateSilentLoopClip()
    {
        var rate = SafeOutputSampleRate();
        // rate samples at rate Hz on one channel is exactly one second, for example 48000 samples
        // at 48000 Hz. The zero-filled data makes it silent.
        var clip = AudioClip.Create("LocalMicLoopbackSilence", rate, 1, rate, false);
        clip.SetData(new float[rate], 0);
        return clip;
    }

    void RefreshMicLevelDebug()
    {
        if (_micLevelMeter == null)
        {
            debugMicPeak = 0f;
            debugMicRms = 0f;
            return;
        }

        debugMicPeak = _micLevelMeter.Peak;
        debugMicRms = _micLevelMeter.Rms;

        // Levels update every frame, but the log line is written at most once per unscaled second
        // and only when enabled.
        if (!logMicLevelEverySecond || Time.unscaledTime < _nextMicLevelLog)
            return;

        _nextMicLevelLog = Time.unscaledTime + 1f;
        bool recording = !string.IsNullOrEmpty(_micDeviceName) && Microphone.IsRecording(_micDeviceName);
        SelvoroLog.Log($"[MediaStream] micPeak={debugMicPeak:F3} micRms={debugMicRms:F3} recording={recording} device={_micDeviceName}");
    }

    void SendLeaveRequest()
    {
        if (SocketServiceLocator.Service == null) return;

        try
        {
            var message = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.LeaveVoiceRoom,
                state = new[] { GenerateStateFromGameIdAndLastTwoDigits(gameId, 1) }
            };
            message.addData(new VoiceRoomRequest { roomId = roomId });
            SocketServiceLocator.Service.Send(message, true);
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[MediaStream] Leave send error: " + ex.Message);
        }
    }

    static int GenerateStateFromGameIdAndLastTwoDigits(int gameIdValue, int lastTwoDigits)
    {
        // Maps each pair of game ids to a base value and adds lastTwoDigits. Example: gameId 33
        // with 1 gives 4401; 19 or 20 give 3000 whatever the digits; any id outside 1–34, such as
        // 0 or 35, gives 0.
        switch (gameIdValue)
        {
            case 1:
            case 2:
                return 1200 + lastTwoDigits;
            case 3:
            case 4:
                return 1600 + lastTwoDigits;
            case 5:
            case 6:
                return 1800 + lastTwoDigits;
            case 7:
            case 8:
                return 2000 + lastTwoDigits;
            case 9:
            case 10:
                return 1400 + lastTwoDigits;
            case 11:
            case 12:
                return 2200 + lastTwoDigits;
            case 13:
            case 14:
                return 2400 + lastTwoDigits;
            case 15:
            case 16:
                return 2600 + lastTwoDigits;
            case 17:
            case 18:
                return 2800 + lastTwoDigits;
            case 19:
            case 20:
                return 3000;
            case 21:
            case 22:
                return 3200;
            case 23:
            case 24:
                return 3400 + lastTwoDigits;
            case 25:
            case 26:
                return 3600 + lastTwoDigits;
            case 27:
            case 28:
                return 3800;
            case 29:
            case 30:
                return 4000 + lastTwoDigits;
            case 31:
            case 32:
                return 4200 + lastTwoDigits;
            case 33:
            case 34:
                return 4400 + lastTwoDigits;
            default:
                return 0;
        }
    }
}
