/*
 * Keeps one persistent manager object that owns the app's shared services and API clients and
 * exposes them through a static singleton. Awake discards any second copy, keeps the first across
 * scene loads, and sets run-in-background, no screen sleep and the main camera. It then builds the
 * services in CreatorFactory and checks the required ones in ValidateDependencies. Only when both
 * succeed does it start GameAnalytics and DOTween and set the frame rate; otherwise it logs and
 * stops, with the singleton still registered. OnDestroy of the registered instance kills all
 * tweens.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DG.Tweening;
using GameAnalyticsSDK;
using Newtonsoft.Json;
using Selvoro.Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniTask = Cysharp.Threading.Tasks;
using System;


public class SelvoroManager : MonoBehaviour
{
    public static SelvoroManager instance;
    public static SelvoroManager Instance
    {
        get 
        {
            // When accessed before any Awake has registered an instance, the getter finds the
            // first manager in the loaded scenes and caches it.
            if (instance == null)
            {
                instance = FindFirstObjectByType<SelvoroManager>();
            }
            return instance;
        }
    }
    
    public UiManager uiManager;
    public AdiveryManager adiveryManager;
    public SceneManage SceneManage;
    public ApplicationSetting applicationSetting;
    public NetworkConfigAsset networkConfig;
    public UserData userData;
    internal SelvoroRelease selvoroRelease;
    
    public GamesManager gamesManager;
    internal FileManagerController fileManagerController;
    internal SoundManager soundManager;
    public SocketConnection socketConnection;
    internal SocketManager socketManager;
    internal Network.SocketController socketController;
    internal SelvoroLocalization selvoroLocalization;
    public WebApiBase webApiBase;
    
    public UserApi userApi;
    public GameApi gameApi;
    public RoomApi roomApi;
    public TicketMessageApi ticketMessageApi;
    public FriendApi friendApi;
    public InviteApi inviteApi;
    public TokenApi tokenApi;
    public AppApi appApi;
    public BotApi botApi;
    public SelvoroApi selvoroApi;
    
    public List<Bot> BotList { get; set; }
    public Response responce;
    internal Texture texture;
    public int ResultCode;
    public int SelectedLanguageByUser;

    void Awake()
    {
        // The getter may already have cached this very object before its Awake, so only a
        // different instance counts as a duplicate. The duplicate returns before touching any
        // shared state.
        if (instance != null && instance != this)
        {
            SelvoroLog.Error($"[SelvoroManager] Duplicate instance detected in Awake. Destroying this GameObject.",null);
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        
        // The app keeps running when unfocused, and the screen never dims.
        Application.runInBackground = true;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (Camera.main != null && SceneManage != null)
        {
            SceneManage.mainCam = Camera.main;
        }
        else
        {
            SelvoroLog.Warning($"[SelvoroManager] Camera.main or SceneManage is null",null);
        }

        SelectedLanguageByUser = -1;

        // A failure here or in validation returns before analytics, tweens and frame settings
        // start, but instance and DontDestroyOnLoad are already set.
        if (!CreatorFactory())
        {
            SelvoroLog.Error("[SelvoroManager] CreatorFactory failed � critical dependencies missing",null);
            ShowDependencyErrorUI();
            return;
        }

        if (!ValidateDependencies())
        {
            SelvoroLog.Error("[SelvoroManager] ValidateDependencies failed � missing critical services",null);
            ShowDependencyErrorUI();
            return;
        }

        StartCoroutine(GameAnalyticsStart());
        StartCoroutine(DoTweenStart());
        // A value of -1 asks for the platform's default frame rate, and vSyncCount 0 keeps
        // vertical sync from setting it.
        Application.targetFrameRate = -1;
        QualitySettings.vSyncCount = 0;
    }

    void Start()
    {
    }

    public System.Collections.IEnumerator GameAnalyticsStart(string userid = "")
    {
        // A custom id is applied only before Initialize. Awake passes no id, so none is set there,
        // and StartCoroutine runs the body up to the yield at once.
        if (!string.IsNullOrEmpty(userid))
        {
            
            GameAnalytics.SetCustomId(userid);
        }
        GameAnalytics.Initialize();

        yield return null;
    }

    public System.Collections.IEnumerator DoTweenStart()
    {
        // The arguments recycle tweens by default, turn on safe mode and log verbosely.
        DOTween.Init(true, true, LogBehaviour.Verbose);
        yield return null;
    }

    bool CreatorFactory()
    {
        try
        {
            gamesManager = new GamesManager(this);
            if (gamesManager == null)
            {
                SelvoroLog.Error("[SelvoroManager] GamesManager creation failed",null);
                return false;
            }

            fileManagerController = new FileManagerController();
            if (fileManagerController == null)
            {
                SelvoroLog.Error("[SelvoroManager] FileManagerController creation failed",null);
                return false;
            }

            // networkConfig must be assigned in the Inspector; its socket address and port feed
            // the SocketConnection built next.
            if (networkConfig == null)
            {
                SelvoroLog.Error("[SelvoroManager] NetworkConfig.Instance returned null",null);
                return false;
            }

            socketController = new Network.SocketController();
            socketConnection = new SocketConnection(networkConfig.SocketServerAddress, networkConfig.SocketServerPort);
            selvoroLocalization = new SelvoroLocalization();

            // Each API client receives this manager. An exception from any constructor lands in
            // the catch below and makes the factory return false.
            userApi = new UserApi(this);
            gameApi = new GameApi(this);
            roomApi = new RoomApi(this);
            ticketMessageApi = new TicketMessageApi(this);
            friendApi = new FriendApi(this);
            inviteApi = new InviteApi(this);
            tokenApi = new TokenApi(this);
            appApi = new AppApi(this);
            botApi = new BotApi(this);
            selvoroApi = new SelvoroApi(this);

            return true;
        }
        catch (Exception e)
        {
            SelvoroLog.Error($"[SelvoroManager] CreatorFactory exception: {e.Message}\n{e.StackTrace}",null);
            return false;
        }
    }

    bool ValidateDependencies()
    {
        // Every field is checked rather than stopping at the first gap, so one run logs all
        // missing services; success is logged only when none is missing.
        bool isValid = true;
        
        if (uiManager == null)
        {
            SelvoroLog.Error("[SelvoroManager] CRITICAL: uiManager is null",null);
            isValid = false;
        }
        
        if (userData == null)
        {
            SelvoroLog.Error("[SelvoroManager] CRITICAL: userData is null",null);
            isValid = false;
        }
        
        if (gamesManager == null)
        {
            SelvoroLog.Error("[SelvoroManager] CRITICAL: gamesManager is null",null);
            isValid = false;
        }
        
        if (networkConfig == null)
        {
            SelvoroLog.Error("[SelvoroManager] CRITICAL: networkConfig is null",null);
            isValid = false;
        }
        
        if (fileManagerController == null)
        {
            SelvoroLog.Error("[SelvoroManager] CRITICAL: fileManagerController is null",null);
            isValid = false;
        }
        
        if (userApi == null)
        {
            SelvoroLog.Error("[SelvoroManager] CRITICAL: userApi is null",null);
            isValid = false;
        }
        
        if (gameApi == null)
        {
            SelvoroLog.Error("[SelvoroManager] CRITICAL: gameApi is null",null);
            isValid = false;
        }

        if (isValid)
        {
            SelvoroLog.Success("[SelvoroManager] All critical dependencies validated successfully",null);
        }

        return isValid;
    }

    void ShowDependencyErrorUI()
    {
        // Logs an error whose text depends on whether uiManager is assigned.
        if (uiManager != null)
        {
            SelvoroLog.Error("[SelvoroManager] Showing dependency error UI",null);
        }
        else
        {
            SelvoroLog.Error("[SelvoroManager] Cannot show error UI � uiManager is null. Check Inspector assignments.",null);
        }
    }

#region Subcriptions

    void OnApplicationQuit()
    {
        AnalyticsManager.LogEvent("OnApplicationQuit");
    }
    void OnDestroy()
    {
        // A duplicate destroyed in Awake also receives OnDestroy; this check keeps it from killing
        // the live instance's tweens.
        if (instance != this) return;
        DOTween.KillAll();
    }


#endregion
}
