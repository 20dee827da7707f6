/*
 * Runs the in-game menu. Awake wires every button once, each enable closes the menu and redraws
 * the toggles from the stored user settings, and Start fills in the version label. A toggle writes
 * the user flag, redraws, then sends the whole user record through userApi. Exit opens a
 * confirmation dialog; confirming runs an optional external callback, logs analytics, leaves the
 * room unless the mode is 2, and unloads the last scene.
 */
using System;
using DG.Tweening;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuInGamePanel : MonoBehaviour
{
    [Space(20)] 
    public Button openMenuPanelButton;
    [Space(20)] 
    public GameObject menuInGamePanel;
    public Button closeMenuPanelButton;
    
    [Space(20)] 
    public Button reportBugButton;
    public Button supportButton;
    public Button settingButton;
    public Button musicOffButton;
    public Button musicOnButton;
    public Button soundOffButton;
    public Button soundOnButton;
    public Button exitButton;
    public RTLTextMeshPro selvoroVersionText;

    /// <summary>
    /// Set from outside through SetCallbackExitPanelYesButtonClick and run first when exit is
    /// confirmed; when it is null, nothing extra runs.
    /// </summary>
    private Action exitPanelYesButtonClickCallback;

    public void Awake()
    {
        openMenuPanelButton.onClick.AddListener(OpenMenuPanelButtonClick);
        closeMenuPanelButton.onClick.AddListener(CloseMenuPanelButtonClick);

        reportBugButton.onClick.AddListener(ReportBugButtonClick);
        supportButton.onClick.AddListener(SupportButtonClick);
        settingButton.onClick.AddListener(SettingButtonClick);
        musicOffButton.onClick.AddListener(MusicOffButtonClick);
        musicOnButton.onClick.AddListener(MusicOnButtonClick);
        soundOffButton.onClick.AddListener(SoundOffButtonClick);
        soundOnButton.onClick.AddListener(SoundOnButtonClick);
        exitButton.onClick.AddListener(ExitButtonClick);
    }

    /// <summary>
    /// Runs on every re-enable, so the menu reopens closed and the toggles match the current user
    /// flags rather than an earlier state.
    /// </summary>
    public void OnEnable()
    {
        menuInGamePanel.SetActive(false);
        UpdateMenuUi();
    }

    private void Start()
    {
        selvoroVersionText.text = "V " + Application.version;
    }

    private void Update()
    {
    }
    private void UpdateMenuUi()
    {
        reportBugButton.gameObject.SetActive(true);
        supportButton.gameObject.SetActive(false);
        settingButton.gameObject.SetActive(false);

        // While a setting is on, the off button is shown and the on button hidden, so a tap turns
        // the setting off; the reverse holds while it is off.
        if (SelvoroManager.instance.userData.user.Music == true)
        {
            musicOffButton.gameObject.gameObject.SetActive(true);
            musicOnButton.gameObject.gameObject.SetActive(false);
        }
        else if (SelvoroManager.instance.userData.user.Music == false)
        {
            musicOffButton.gameObject.gameObject.SetActive(false);
            musicOnButton.gameObject.gameObject.SetActive(true);
        }
        if (SelvoroManager.instance.userData.user.SoundEffect == true)
        {
            soundOffButton.gameObject.gameObject.SetActive(true);
            soundOnButton.gameObject.gameObject.SetActive(false);
        }
        else if (SelvoroManager.instance.userData.user.SoundEffect == false)
        {
            soundOffButton.gameObject.gameObject.SetActive(false);
            soundOnButton.gameObject.gameObject.SetActive(true);
        }

        exitButton.gameObject.SetActive(true);
    }
    public void OpenMenuPanelButtonClick()
    {
        menuInGamePanel.SetActive(true);
    }
    public void CloseMenuPanelButtonClick()
    {
        menuInGamePanel.SetActive(false);
    }

    public void ReportBugButtonClick()
    {
        menuInGamePanel.SetActive(false);
        ReportBugPanel.Instance.ShowPanel();
    }
    public void SupportButtonClick()
    {
    }
    public void SettingButtonClick()
    {
    }
    /// <summary>
    /// The flag is changed before UpdateMenuUi so the swapped button reflects it, and the changed
    /// user object is what UpdateSetting sends.
    /// </summary>
    public void MusicOffButtonClick()
    {
        SelvoroManager.instance.userData.user.Music = false;
        SoundManager.Instance.SetMusicVolume(0);
        UpdateMenuUi();
        SelvoroManager.Instance.userApi.UpdateSetting(SelvoroManager.instance.userData.user);
    }
    public void MusicOnButtonClick()
    {
        SelvoroManager.instance.userData.user.Music = true;
        SoundManager.Instance.SetMusicVolume(1);
        UpdateMenuUi();
        SelvoroManager.Instance.userApi.UpdateSetting(SelvoroManager.instance.userData.user);
    }

    /// <summary>
    /// Only the stored flag, the menu buttons and the server copy change here; no SoundManager call
    /// is made.
    /// </summary>
    public void SoundOffButtonClick()
    {
        SelvoroManager.instance.userData.user.SoundEffect = false;
        UpdateMenuUi();
        SelvoroManager.Instance.userApi.UpdateSetting(SelvoroManager.instance.userData.user);
    }
    public void SoundOnButtonClick()
    {
        SelvoroManager.instance.userData.user.SoundEffect = true;
        UpdateMenuUi();
        SelvoroManager.Instance.userApi.UpdateSetting(SelvoroManager.instance.userData.user);
    }
    /// <summary>
    /// Builds a two-button dialog. The red button confirms through ExitPanelYesButtonClick, and the
    /// green one cancels through ExitPanelNoButtonClick, which only closes the menu.
    /// </summary>
    public void ExitButtonClick()
    {
        var action = DialogRequest
            .Create("خروج به منزله تسلیم شدن است\nآیا می خواهید از بازی خارج شوید؟")
            .AddButton("خروج", DialogButtonStyle.Red, ExitPanelYesButtonClick)
            .AddButton("ماندن", DialogButtonStyle.Green, ExitPanelNoButtonClick)
            .Build();

        PopupManager.Instance.ShowDialog(action);
    }

    private void ExitPanelNoButtonClick()
    {
        menuInGamePanel.SetActive(false);
    }
    
    private void ExitPanelYesButtonClick()
    {
        // The external callback runs before the menu check below, so anything it changes about the
        // menu's active state affects whether analytics are logged.
        exitPanelYesButtonClickCallback?.Invoke();

        // Exit analytics are logged only when the menu panel is not active at this point. Mode 2
        // logs an Offline exit, mode 32 logs an Online one, and any other mode logs nothing.
        if (!menuInGamePanel.activeInHierarchy)
        {
            if ((int?)SelvoroManager.Instance.gamesManager.ActiveGame.GameMode == 2)
            {
                AnalyticsManager.LogEvent(
                    $"{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:Game:Offline:Exit");
            }
            else if ((int?)SelvoroManager.Instance.gamesManager.ActiveGame.GameMode == 32)
            {
                AnalyticsManager.LogEvent(
                    $"{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:Game:Online:Exit");
            }
        }
        // Every mode other than 2 asks the socket controller to leave the active room before the
        // scene unload. A null mode is included, since the lifted comparison is then true.
        if ((int?)SelvoroManager.Instance.gamesManager.ActiveGame.GameMode != 2)
            SelvoroManager.Instance.socketController.ExitRoom(SelvoroManager.Instance.gamesManager.ActiveGame.room);
        SelvoroManager.Instance.SceneManage.UnloadLastScene();
        menuInGamePanel.SetActive(false);
    }

    public void SetCallbackExitPanelYesButtonClick(Action callback)
    {
        exitPanelYesButtonClickCallback = callback;
    }

    private void ExitPanelBackgroundButtonClick()
    {
        ExitPanelNoButtonClick();
    }
}
