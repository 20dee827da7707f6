/*
 * Keeps a single persistent MonoBehaviour that creates the shared SocketService from config
 * assets, pumps it every frame and shuts it down once. Awake keeps the first instance, marks it
 * DontDestroyOnLoad, initializes the service and then subscribes to reconnect failures. Update and
 * the resume probes run only while _isActive is set and the service exists. OnDestroy and
 * OnApplicationQuit both route through ShutdownSocketOnce, which _shutdownStarted and the
 * _instance check limit to one run by the owning instance.
 */
using UnityEngine;
using Network;

public class SocketBootstrap : MonoBehaviour
{
    [SerializeField]
    NetworkConfigAsset networkConfig;

    [SerializeField]
    SocketConfigAsset socketConfig;   // Socket configuration

    private static SocketBootstrap _instance;
    private bool _shutdownStarted;
    
    private void Awake()
    {
        // A duplicate destroys only its own GameObject and returns before initializing; its later
        // OnDestroy sees _instance != this and skips shutdown.
        if (_instance != null && _instance != this)
        {
            SelvoroLog.Warning(
                "[SocketBootstrap] Duplicate instance detected — destroying duplicate without shutting down active socket.");
            Destroy(gameObject);
            return;
        }

        _instance = this;
        _isActive = true;
        DontDestroyOnLoad(gameObject);

        // Initialize must run first: SubscribeSocketEvents does nothing unless the service is
        // already initialized.
        InitializeSocket();
        SubscribeSocketEvents();
    }
    
    private void OnEnable() => _isActive = true;

    private void OnDisable() => _isActive = false;

    private void OnDestroy()
    {
        _isActive = false;
        if (_instance != this) return;
        ShutdownSocketOnce();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Unpausing and regaining focus can both fire on one resume, so the probe may run twice.
        if (!pauseStatus)
            ProbeConnectionAfterResume();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
            ProbeConnectionAfterResume();
    }

    private void OnApplicationQuit() => ShutdownSocketOnce();

    private void ProbeConnectionAfterResume()
    {
        if (!_isActive || _shutdownStarted || !SocketService.IsInitialized) return;
        try
        {
            SocketService.Instance.ProbeConnectionAfterResume();
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error($"[SocketBootstrap] Resume probe failed: {e.Message}");
        }
    }

    private void ShutdownSocketOnce()
    {
        // Quit and destroy can both reach here; the flag makes the second call a no-op.
        if (_shutdownStarted) return;
        if (_instance != null && _instance != this) return;

        _shutdownStarted = true;
        _isActive = false;

        // The handler is detached before Shutdown so it is not left on the service instance.
        if (SocketService.IsInitialized)
            SocketService.Instance.OnReconnectFailed -= HandleSocketReconnectFailed;

        if (_instance == this)
            _instance = null;

        SocketService.Shutdown();
    }
    
    

    // ─────────────────────────────────────────────
    // Socket Init
    // ─────────────────────────────────────────────
    void InitializeSocket()
    {
        // Each missing config logs and returns with the service uninitialized, so subscribing,
        // Update and probes are all skipped later.
        if (networkConfig == null)
        {
            SelvoroLog.Error("NetworkConfigAsset not assigned!");
            return;
        }

        if (socketConfig == null)
        {
            SelvoroLog.Error("SocketConfigAsset not assigned!");
            return;
        }

        if (socketConfig.config == null)
        {
            SelvoroLog.Error("[SocketBootstrap] SocketConfig.config is missing.");
            return;
        }

        var env = networkConfig.ActiveEnvironment;
        if (env == null || env.Socket == null)
        {
            SelvoroLog.Error("[SocketBootstrap] Active environment or socket endpoint is missing.");
            return;
        }

        // An existing service is kept as is; no URL is built and its config is not replaced.
        if (SocketService.IsInitialized) return;

        if (!ServerEndpoint.TryBuildWebSocketUrl(
                env.Socket.FullUrl,
                "Echo",
                out var builtSocketUrl,
                out var socketUrlError))
        {
            SelvoroLog.Error($"[SocketBootstrap] {socketUrlError}");
            return;
        }

        // The built URL is written to the Clone result, and that object, not socketConfig.config,
        // is passed to Initialize.
        var resolvedSocketConfig = socketConfig.config.Clone();
        resolvedSocketConfig.Url = builtSocketUrl;

        SocketService.Initialize(resolvedSocketConfig, this);
        SelvoroLog.Log("SocketService initialized");
    }

    void SubscribeSocketEvents()
    {
        if (!SocketService.IsInitialized) return;
        SocketService.Instance.OnReconnectFailed += HandleSocketReconnectFailed;
    }

    [Header("Reconnect Failed Scene Reload")]
    [SerializeField] private string initialSceneName = "Social Network";
    [SerializeField] private float reloadDelay = 0.2f;

    /// <summary>
    /// On reconnect failure, the UI is re-initialized through SelvoroManager.
    /// </summary>
    private void HandleSocketReconnectFailed()
    {
        SelvoroLog.Log("HandleSocketReconnectFailed Selvoro Reload");
        SelvoroManager.instance.uiManager.InitializeUi();
    }

    /// <summary>
    /// Set in Awake and OnEnable, cleared in OnDisable, OnDestroy and shutdown; gates Update and
    /// the resume probe.
    /// </summary>
    private bool _isActive = true;
    // ─────────────────────────────────────────────
    // Update
    // ─────────────────────────────────────────────
    private void Update()
    {
        if (!_isActive || !SocketService.IsInitialized) return;

        // Errors are logged by message and swallowed, so the service is still pumped on later
        // frames.
        try {
            SocketService.Instance.Update();
        }
        catch (System.Exception e) {
            SelvoroLog.Error($"[SocketBootstrap] Error updating socket service: {e.Message}");
        }
    }
}
