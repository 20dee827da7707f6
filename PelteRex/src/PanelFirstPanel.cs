/*
 * Sets up the opening panel. Awake gives it a fresh localization object. Start logs a game-start
 * analytics event and wires the login, guest and exit buttons. Each handler logs its own analytics
 * event, then opens the OTP or guest panel, switches language or quits the application.
 */
using System;
using UIKit;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
#pragma warning disable 168

public class PanelFirstPanel : PanelBase
{
    [SerializeField, Header("------------->  Panel First Panel")]
    private Button btnLogin;
    [SerializeField]
    private Button btnStartGuest;
    [SerializeField]
    private Button BtnLoginGoogle;

    [SerializeField, Space(20)]
    private Button exitButton;

    /// <summary>
    /// Only forwards to the base class; no extra setup happens here.
    /// </summary>
    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }

    private void Awake()
    {
        localization = new SelvoroLocalization();
    }

    private void Start()
    {
        AnalyticsManager.LogEvent("SelvoroGameStart");

        btnLogin.onClick.AddListener(ShowOtpPanel);
        btnStartGuest.onClick.AddListener(ShowGuestPanel);
        exitButton.onClick.AddListener(ExitButtonClick);
    }

    public void ShowOtpPanel()
    {
        AnalyticsManager.LogEvent("SocialNetwork:PanelFirst:BtnRegister");

        // Opens the OTP panel through the shared uiManager set up by InitPanel.
        uiManager.ShowPanel(PanelType.PanelGetOtpCode12, true, 1);
    }

    public void ShowGuestPanel()
    {
        AnalyticsManager.LogEvent("SocialNetwork:PanelFirst:BtnGuestEnter");

        uiManager.ShowPanel(PanelType.PanelGuest15, true, 1);
    }

    public void SetLanguage2English()
    {
        AnalyticsManager.LogEvent("SocialNetwork:PanelFirst:BtnSetLanguage2English");

        // Index 1 selects English here; SetLanguage2Persian passes 0.
        localization.SetLanguage(1);
    }

    public void SetLanguage2Persian()
    {
        AnalyticsManager.LogEvent("SocialNetwork:PanelFirst:BtnSetLanguage2Persian");

        localization.SetLanguage(0);
    }
    public void ExitButtonClick()
    {
        // Application.Quit has no effect while running inside the Unity editor.
        Application.Quit();
    }
}
