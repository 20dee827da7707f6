/*
 * The application settings hub shows the app version, opens the sound, language and help panels
 * through the UI manager, and signs the user out. The sound, language and logout buttons are wired
 * in Start, so they respond only after Start has run.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Network;
using PelteRex.Domain.Attribution;

public class PanelSettingApplication : PanelBase
{
    [Header("----------------------------->  Panel Setting Application")]
    [SerializeField]
    Text txtVersion;
    public Button BtnSoundSetting;
    public Button BtnTimeAndLanguageSetting;
    public Button BtnLogOutAccount;
    public Button BtnAskQuestion;

    public override void InitPanel(UiManager uiManager)
    {
        // Built from the player settings: company name X and version 1.4 give "X With Store
        // Bundled V 1.4".
        txtVersion.text = Application.companyName + " With Store Bundled V " + Application.version;
        base.InitPanel(uiManager);
    }

    void Start()
    {
        BtnSoundSetting.onClick.AddListener(ShowPanelSound);
        BtnTimeAndLanguageSetting.onClick.AddListener(ShowPanelLanguage);
        BtnLogOutAccount.onClick.AddListener(LogOutSystem);
    }

    private void OnEnable()
    {
      
    }

    public void ShowPanelSound()
    {
        PanelType panelType = PanelType.Panel_SoundSetting;
        uiManager.ShowPanel(panelType, true, 1);
    }
    public void ShowPanelLanguage()
    {
        PanelType panelType = PanelType.Panel_LanguageSetting;
        uiManager.ShowPanel(panelType, true, 1);
    }

    public void ShowPanelHelp()
    {
        PanelType panelType = PanelType.Help;
        uiManager.ShowPanel(panelType, true, 1);
    }

    /// <summary>
    /// Ends the account's session on this device, then opens the sign-in panel: the socket closes with
    /// its logout clear, attribution forgets the account, and the token and the saved user are cleared.
    /// </summary>
    public void LogOutSystem()
    {
        // The socket and attribution steps run only when those services exist, so a logout from a
        // partial session skips them.
        if (SocketService.IsInitialized)
            SocketService.Instance.Disconnect();
        if (SelvoroAttributionBootstrap.HasInstance)
            FindFirstObjectByType<SelvoroAttributionBootstrap>().ClearUserId();
        // Passing null clears the stored token pair; the saved user file is then overwritten with
        // null.
        AuthSession.ApplyTokenPair(SelvoroManager.Instance, null);
        SelvoroManager.Instance.fileManagerController.fileManager.SaveUserOnFile(null);
        uiManager.ShowPanel(PanelType.PanelLogin11);
    }
}
