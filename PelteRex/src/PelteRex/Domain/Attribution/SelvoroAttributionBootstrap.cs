using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace PelteRex.Domain.Attribution
{
  /// <summary>
  /// The sole entry point into the attribution system for a game scene.
  ///
  /// Add ONE component to the first scene that runs, assign an <see cref="AttributionConfig"/>,
  /// and call the static <see cref="SelvoroTracker"/> API from anywhere afterwards.
  ///
  /// Passive prefabs that merely display payment UI must not import SDKs or initialize attribution.
  /// The game composition root owns initial attribution and consent state. A scene asset that
  /// enables autoInitializeOnStartup is the optional automatic install path for non-React games.
  /// Start-of-funnel events emitted during prefab/scene Awake can precede Start-route consent
  /// composition; use auto-install or a pre-UI compositor when those first events must use the
  /// composition consent state.
  /// </summary>
  [DefaultExecutionOrder(-1000)]
  [DisallowMultipleComponent]
  public sealed class SelvoroAttributionBootstrap : MonoBehaviour
  {
    [Header("Configuration")]
    [Tooltip("Optional. When empty, the config is loaded from Resources/" + DefaultConfigResourcePath + ".")]
    [SerializeField] private AttributionConfig config;

    [Tooltip("Initialize automatically in Awake. Disable when the game must wait for login/consent.")]
    [SerializeField] private bool initializeOnAwake = true;

    [Tooltip("Persist across scene loads. Keep enabled unless the game owns the lifetime.")]
    [SerializeField] private bool persistAcrossScenes = true;

    [Tooltip("Flush the outbox when the app is backgrounded.")]
    [SerializeField] private bool flushOnPause = true;

    [Tooltip("Log the resolved provider availability on startup.")]
    [SerializeField] private bool logAvailability = true;

    /// <summary>Resources location used when no config is assigned.</summary>
    public const string DefaultConfigResourcePath = "SelvoroAttributionConfig";

    [Header("Initial consent")]
    [Tooltip("Applied at startup. Unknown (the default) means no SDK starts and nothing is stored.")]
    [SerializeField] private ConsentSettings initialConsent = new ConsentSettings();

    private static SelvoroAttributionBootstrap instance;
    private SynchronizationContext mainThreadContext;
    private IAttributionLogger logger;
    private Task initialization;
    private bool shuttingDown;

    /// <summary>True once <see cref="Awake"/> has registered this component.</summary>
    public static bool HasInstance => instance != null;

    private void Awake()
    {
      // A second component removes only itself; the first-registered instance keeps ownership.
      if (instance != null && instance != this)
      {
        SelvoroLog.Warning(
          "[SelvoroAttribution] A SelvoroAttributionBootstrap in the scene was ignored because the hub was already created from " +
          "Resources/" + DefaultConfigResourcePath + ". Disable autoInitializeOnStartup on that asset if the scene component must own the config.");
        // Destroys the component, not its GameObject, so other components on that object survive.
        Destroy(this);
        return;
      }

      // Registered before config checks, so even an invalid config blocks other bootstraps.
      instance = this;

      if (persistAcrossScenes)
        DontDestroyOnLoad(gameObject);

      // Captured in Awake, which runs on the main thread, so the dispatcher can post provider
      // callbacks back there.
      mainThreadContext = SynchronizationContext.Current;

      if (config == null)
        config = Resources.Load<AttributionConfig>(DefaultConfigResourcePath);

      // Built before the null check so the missing-config warning can still be logged.
      logger = new SelvoroLogAttributionLogger(config != null && config.debugLogging);

      if (config == null)
      {
        logger.Log(AttributionLogLevel.Warning,
          "SelvoroAttributionBootstrap has no AttributionConfig assigned and Resources/" + DefaultConfigResourcePath +
          " does not exist; the hub stays uninitialized.");
        return;
      }

      if (logAvailability)
        logger.Log(AttributionLogLevel.Info, "Provider integrations: " + AttributionProviderCatalog.DescribeAvailability());

      // Validation failures must fail the startup visibly. Reporting valid=false while allowing
      // provider adapters to initialize would turn the exact app IDs we already know are wrong
      // into indefinitely retained terminal failures rather than a fail-fast configuration error.
      List<string> problems = config.Validate();
      // Any problem stops startup and Initialize is never called from Awake.
      if (problems.Count > 0)
      {
        for (int i = 0; i < problems.Count; i++)
          logger.Log(AttributionLogLevel.Error, "Config: " + problems[i]);
        logger.Log(AttributionLogLevel.Error, "AttributionConfig is invalid; the hub will not start. Fix the errors above.");
        return;
      }

      if (initializeOnAwake)
        Initialize();
    }

    /// <summary>
    /// Builds providers from the assigned config and starts the hub. Call manually when
    /// <see cref="initializeOnAwake"/> is disabled.
    /// </summary>
    public void Initialize()
    {
      // Also used after OnDestroy has started shutdown, so no new hub is built while flushing.
      if (config == null || shuttingDown)
        return;

      // A running initialization is not restarted; a completed or failed one may be run again.
      if (initialization != null && !initialization.IsCompleted)
        return;

      List<IAttributionProvider> providers = AttributionProviderCatalog.Create(config, logger);
      // Stored before FireAndForget so the lambda returns this same task instead of starting
      // another.
      initialization = InitializeCoreAsync(providers);
      FireAndForget(() => initialization, "Initialize");
    }

    private async Task InitializeCoreAsync(List<IAttributionProvider> providers)
    {
      try
      {
        SynchronizationContextAttributionDispatcher dispatcher = new SynchronizationContextAttributionDispatcher(mainThreadContext);
        FileAttributionEventStore store = new FileAttributionEventStore(
          config.maximumStoredEvents, config.maximumOutboxBytes, config.maximumIdempotencyKeys,
          config.terminalRecordRetentionHours, config.idempotencyRetentionDays, logger);

        // ConfigureAwait(false) means the log below may run off the main thread.
        AttributionStatusSnapshot status = await SelvoroTracker.InitializeAsync(
          config,
          providers,
          // The player's stored decision outlives a start: the inspector's defaults never replace it.
          SelvoroAttributionConsentGate.HasStoredDecision() ? SelvoroAttributionConsentGate.Resolve(null)
            : initialConsent != null ? initialConsent.Snapshot() : null,
          store,
          dispatcher,
          logger).ConfigureAwait(false);

        logger.Log(AttributionLogLevel.Info, "Initialized: state=" + status.State + " providers=" + SelvoroTracker.DescribeProviders()
          + " pending=" + status.PendingEventCount);
      }
      catch (Exception ex)
      {
        // Only the exception type is logged, not its message.
        logger.Log(AttributionLogLevel.Error, "Initialization failed (" + ex.GetType().Name + ").");
      }
    }

    /// <summary>Records consent and propagates it to every provider. Fire-and-forget.</summary>
    public void ApplyConsent(ConsentSettings settings)
    {
      if (settings == null)
        return;

      // A snapshot is stored so later edits to the caller's object do not change the applied
      // consent.
      initialConsent = settings.Snapshot();
      FireAndForget(() => SelvoroTracker.SetConsent(initialConsent), "ApplyConsent");
    }

    /// <summary>Forwards the game account identifier to every provider.</summary>
    public void SetUserId(string userId)
    {
      FireAndForget(() => SelvoroTracker.SetUserId(userId), "SetUserId");
    }

    /// <summary>Clears the account identifier (logout).</summary>
    public void ClearUserId()
    {
      FireAndForget(() => SelvoroTracker.ClearUserId(), "ClearUserId");
    }

    /// <summary>Opportunistic non-blocking flush.</summary>
    public void Flush()
    {
      FireAndForget(() => SelvoroTracker.FlushAsync(), "Flush");
    }

    private void OnApplicationPause(bool paused)
    {
      // Flushes when going to background; the focus handler also flushes on return.
      if (paused && flushOnPause)
        Flush();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
      if (hasFocus && flushOnPause)
        Flush();
    }

    private void OnApplicationQuit()
    {
      // Fire-and-forget; the app may exit before this flush finishes.
      Flush();
    }

    private void OnDestroy()
    {
      // A duplicate destroyed in Awake reaches here and must not shut down the active hub.
      if (instance != this)
        return;

      instance = null;
      // Set before the async shutdown so a racing Initialize call returns early.
      shuttingDown = true;

      FireAndForget(async () =>
      {
        // Flush runs before shutdown so queued events are sent while providers still exist.
        await SelvoroTracker.FlushAsync().ConfigureAwait(false);
        await SelvoroTracker.ShutdownAsync().ConfigureAwait(false);
      }, "Shutdown");
    }

    private void FireAndForget(Func<Task> operation, string name)
    {
      // The task is discarded; RunGuardedAsync catches all errors, so none go unobserved.
      _ = RunGuardedAsync(operation, name);
    }

    private async Task RunGuardedAsync(Func<Task> operation, string name)
    {
      try
      {
        await operation().ConfigureAwait(false);
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception ex)
      {
        // Cancellation is ignored silently; other failures log only the type name, and logger may
        // still be null before Awake sets it.
        logger?.Log(AttributionLogLevel.Error, name + " failed (" + ex.GetType().Name + ").");
      }
    }
  }
}
