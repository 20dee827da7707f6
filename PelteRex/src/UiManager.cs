/*
 * Singleton MonoBehaviour that owns the UI panels, shows one at a time and keeps a history of
 * PanelType values for GoBack. Awake keeps the first instance across scene loads, builds
 * PanelDictionary from Panels and shows the start panel. Update hands every frame to
 * HardwareBackNavigator. ShowPanel hides all panels, may push history and sets ActivePanel.
 * ShowPanelOnThisPanel only shows a panel on top, without hiding the others or recording it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;

public class UiManager : MonoBehaviour, IUiManager
{
    public PanelBase[] Panels;
    public PanelType FirstShowingPanel;  
    /// <summary>
    /// Set by ShowPanel, by ShowPanelOnThisPanel, and by HardwareBackNavigator after a panel
    /// handles back.
    /// </summary>
    public PanelBase ActivePanel; 
    [Header("Side Panels")]
    [HideInInspector]public SideMain SideMain;
    [HideInInspector]public SideMenuProfileFriend sideProfileFriend;
    [HideInInspector]public SideMenuProfileUser sideProfileUser;
    [Space(50f)]
    public TypeOpenPanel TypeOpenPanel;
    public int Sidelevel = 0;
    public User user;
    public Friend friend;

    public TypeShowProfile typeShowProfile;
    /// <summary>
    /// Filled by InitializeUi; when two panels share a type, the first one in Panels is kept.
    /// </summary>
    internal Dictionary<PanelType, PanelBase> PanelDictionary = new Dictionary<PanelType, PanelBase>();
    /// <summary>
    /// The top of the stack is the last panel shown with history. GoBack pops it and shows the next
    /// one down.
    /// </summary>
    [SerializeField]  public Stack<PanelType> stateHistory = new Stack<PanelType>();
    [Header("Ticket System")]
    public Dictionary<byte, string> ticketGroupNames;
    [Header("------------>  ReadyPanelButtons")]
    public MessageTicket ticketMessage ;
    public enum PanelRoomType { PanelCreateRoom,PanelListRoom, PanelWaitRooms  };
    [Space(20f)]
    [Space(20f)]
    public GameObject postCommentPanel;
    #region Singleton
    private static UiManager _instance;
    public static bool IsInitialized => _instance != null;
    public static UiManager Instance => _instance; 
    #endregion Singleton

    [Space(20f)]
    public GameObject lockPanel;
    void Awake()
    {
        // A later copy destroys its own GameObject, so the first instance and its panels stay in
        // use.
        if (Instance != null)
        { 
            Destroy(gameObject); return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
        InitializeUi();
    }
    void Start()
    {
        // While lockPanel is active, HardwareBackNavigator ignores back presses.
        if (lockPanel != null) lockPanel.SetActive(false);
    }

    void Update()
    {
        HardwareBackNavigator.Tick(this);
    }

    public void InitializeUi()
    {
        // Opening on the login panel drops any user held here.
        if(TypeOpenPanel == TypeOpenPanel.PanelLogin1) 
        {
            user = null;
        }
        PanelDictionary.Clear();

        if (Panels != null)
        {
            foreach (PanelBase panel in Panels)
            {
                if (panel == null) { SelvoroLog.Warning("[UiManager] Null entry detected in Panels array"); continue; }
                // InitPanel runs before the duplicate check. A duplicate is therefore still
                // initialized and hidden with the rest, though ShowPanel cannot reach it.
                panel.InitPanel(this);
                if (PanelDictionary.ContainsKey(panel.typePanel))
                {
                    SelvoroLog.Warning($"[UiManager] Duplicate panel key found: {panel.typePanel} (skipping)");
                    continue;
                }
                PanelDictionary.Add(panel.typePanel, panel);
            }
        }
        else
        {
            SelvoroLog.Error("[UiManager] Panels array is null");
        }

        HideAllPanels();
        // NoUse or an unregistered type falls back to the main menu. If that is missing too, no
        // panel is shown after all were hidden.
        if (FirstShowingPanel == PanelType.NoUse || !PanelDictionary.ContainsKey(FirstShowingPanel))
        {
            SelvoroLog.Error($"[UiManager] FirstShowingPanel ({FirstShowingPanel}) not found. Falling back.");
            FirstShowingPanel = PanelType.PanelMainMenu20;
            if (!PanelDictionary.ContainsKey(FirstShowingPanel)) { SelvoroLog.Error("[UiManager] CRITICAL: Main menu panel not found."); return; }
        }
        // isJumpingBack is false, so the start panel is not pushed and stateHistory stays as it
        // was.
        ShowPanel(FirstShowingPanel, false, 1);
    }
    public void GoBack()
    {
        // With one entry or none there is nothing to return to, so the main menu is shown without
        // changing the stack. For example, with the stack Main, A, B and B on top, B is popped and
        // A is shown, leaving Main, A.
        if (stateHistory.Count <= 1)
        {
            ShowPanel(PanelType.PanelMainMenu20, false, 0);
        }
        else
        {
            stateHistory.Pop();
            PanelType panel =stateHistory.Peek();
            if (panel != PanelType.PanelMainMenu20) { ShowPanel(panel, false, 1);}
            else{ShowPanel(panel, false, 0);}
        }
    }
    public void ClearStack()
    {
        stateHistory.Clear();
    }
    public void DefaultHomePage()
    {
        ClearStack();
        // Leaves the main menu as the only entry; nothing is shown here.
        stateHistory.Push(PanelType.PanelMainMenu20);
    }

    /// <summary>
    /// A panel shown with isJumpingBack is pushed on stateHistory (once when shown again), so GoBack
    /// returns to the panel before it; topStyle is accepted but not used here.
    /// </summary>
    public void ShowPanel(PanelType typePanel, bool isJumpingBack = true, int topStyle = 1)
    {
        if (!PanelDictionary.ContainsKey(typePanel))
        {
            SelvoroLog.Error($"[UiManager] Panel {typePanel} not found in dictionary");
            return;
        }
        HideAllPanels();
        // Showing the top panel again adds no entry, so showing A twice and then going back does
        // not land on A again.
        if (isJumpingBack && (stateHistory.Count == 0 || stateHistory.Peek() != typePanel)) stateHistory.Push(typePanel);

        ActivePanel = PanelDictionary[typePanel];
        if (ActivePanel != null)  ActivePanel.gameObject.SetActive(true);
        else SelvoroLog.Error($"[UiManager] Panel {typePanel} exists in dictionary but is null");
    }

    /// <summary>
    /// Other panels stay visible and history is untouched, so GoBack and ShowPanel do not account
    /// for this panel.
    /// </summary>
    public bool ShowPanelOnThisPanel(PanelType typePanel)
    {
        if (!PanelDictionary.ContainsKey(typePanel)) { SelvoroLog.Error($"[UiManager] Panel {typePanel} not found in dictionary"); return false; }
        ActivePanel = PanelDictionary[typePanel];
        if (ActivePanel != null) { ActivePanel.gameObject.SetActive(true); return true; }
        else { SelvoroLog.Error($"[UiManager] Panel {typePanel} exists but is null"); return false; }
    }

    private void HideAllPanels()
    {
        if (Panels == null) { SelvoroLog.Warning("[UiManager] Panels array is null in HideAllPanels"); return; }
        foreach (PanelBase panel in Panels)
        {
            if (panel == null) continue;
            if (panel.gameObject != null) panel.gameObject.SetActive(false);
            else SelvoroLog.Warning("[UiManager] Panel gameObject is null: " + panel.name);
        }
    }

    public string Translate(string tabel, string textForTranslate)
    {
        // Only a lookup that has completed immediately returns its text. Otherwise the caller gets
        // an empty string, and nothing waits for the result.
        var op = LocalizationSettings.StringDatabase.GetLocalizedStringAsync(tabel, textForTranslate);
        if (op.IsDone) return op.Result;
        return string.Empty;
    }
    
    public void HideAllRoomPanels()
    {
        // Indexes the dictionary directly, so a missing room panel type throws
        // KeyNotFoundException instead of logging.
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelRoom100].gameObject.SetActive(false);
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelRunningGame110].gameObject.SetActive(false);
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelCreateRoom101].gameObject.SetActive(false);
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelPresentRoom103].gameObject.SetActive(false);
    }

    private void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            // On resume after a pause, all canvases are rebuilt at once.
            Canvas.ForceUpdateCanvases();
            SelvoroLog.Log("force redraw !");
        }
    }

}
