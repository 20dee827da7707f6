/*
 * A login step that asks for a phone number or an email, checks them with Utility, and requests a
 * one-time code through tokenApi before moving to the verify panel. Each attempt builds a fresh
 * User on the shared userData and records which channel it used. Going back, by button or hardware
 * key, returns to the login panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class OtpPanel : PanelBase

{
    [SerializeField]
    [Header("------------->  Panel Otp Panel Private Setting")]
    private InputField InputEmail;

    [SerializeField] private InputField InputPhone;


    [Space(10)]
    public Button btnVerify;

    public Button btnPrivacyText;

    [Space(10)]
    public Button btnBack;

    protected override bool AllowHardwareBack => true;

  public override bool TryHandleHardwareBack()
{
    // Returns false when the panel is not shown, which leaves the press unhandled. Otherwise it
    // goes back the same way the back button does.
    if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
        return false;

    ShowFirstPanel();
    return true;
}

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);

    }

    /// <summary>
    /// The inputs are cleared each time the panel is enabled, so a return visit starts empty.
    /// </summary>
    private void OnEnable()
    {
        InputEmail.text = string.Empty;
        InputPhone.text = string.Empty;

        AnalyticsManager.LogEvent("OtpPanel:Start");
    }

    private void Start()
    {
        btnVerify.onClick.AddListener(SendDataAndGetOtp);
        btnPrivacyText.onClick.AddListener(ShowPanelPrivacy);
        btnBack.onClick.AddListener(ShowFirstPanel);
        InputEmail.text = string.Empty;
        InputPhone.text = string.Empty;
    }

    private void Update()
    {
        // The Enter keys act as the verify button, but only while that button is interactable.
        if (btnVerify.interactable)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                SendDataAndGetOtp();
            }

        }

    }

    public void ShowPanelPrivacy()
    {
        AnalyticsManager.LogEvent("OtpPanel:PanelPrivacyAndSecurity");
        uiManager.ShowPanel(PanelType.PanelPrivacyAndSecurity13);
    }

    public void ShowFirstPanel()
    {
        AnalyticsManager.LogEvent("OtpPanel:BackButton");
        uiManager.ShowPanel(PanelType.PanelLogin11);
    }

    public void ExitButtonClick()
    {
        Application.Quit();
    }
    public async void SendDataAndGetOtp()
    {
        // Replaces the shared user with a new one on each attempt. setData and userData.user are
        // the same object, so the fields set below go out with the request.
        User setData = SelvoroManager.Instance.userData.user = new User();
        setData.DeviceGuid = DeviceIdentity.GetOrCreate();

        SelvoroManager.Instance.userData.user.PhoneNumberNotConfirmed = Utility.IsValidPhone(InputPhone.text);
        SelvoroManager.Instance.userData.user.EmailNotConfirmed = Utility.IsValidEmail(InputEmail.text);

        // When both results are non-null, only the phone path runs.
        if (SelvoroManager.Instance.userData.user.PhoneNumberNotConfirmed != null)
        {
            // If GetOtp returns false, the panel stays open and shows no message.
            if (await SelvoroManager.Instance.tokenApi.GetOtp(GetOtpType.PhoneNumber, setData))
            {
                AnalyticsManager.LogEvent("OtpPanel:GetOtpPhoneButton");
                AnalyticsManager.LogEvent("OtpPanel:End");
                SelvoroManager.Instance.userData.user.getOtpType = GetOtpType.PhoneNumber;
                uiManager.ShowPanel(PanelType.PanelVerifyOtp14);
            }
        }
        else if (SelvoroManager.Instance.userData.user.EmailNotConfirmed != null)
        {
            if (await SelvoroManager.Instance.tokenApi.GetOtp(GetOtpType.EmailAddress, setData))
            {
                AnalyticsManager.LogEvent("OtpPanel:GetOtpEmailButton");
                AnalyticsManager.LogEvent("OtpPanel:End");
                SelvoroManager.Instance.userData.user.getOtpType = GetOtpType.EmailAddress;
                uiManager.ShowPanel(PanelType.PanelVerifyOtp14);
            }
        }
        else
        {
            // Neither input produced a value, so only a warning is logged.
            SelvoroLog.Warning("خطایی بوجودآمده است.");
        }
    }


}
