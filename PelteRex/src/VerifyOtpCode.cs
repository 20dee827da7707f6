/*
 * Handles entry of a four-character one-time code that confirms a phone number or an email, with
 * the branch chosen by the stored user's getOtpType. Update runs every frame: it reads the code's
 * expiry from the user and draws the remaining time with a colour-coded fill. It also enables
 * resend once one second or less remains, and lets Enter submit while the verify button is
 * enabled. After a successful verify, ActionAfterVerify loads the account by id. Accounts
 * registered more than an hour ago go straight to the first loading panel; others, and accounts
 * the lookup does not return, pass through the avatar panel and then the username panel first,
 * linked by their callbacks.
 */
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
public class VerifyOtpCode : PanelBase
{
    [Header("------------->  Panel Verify Otp Code Setting")]
    [SerializeField] Text txtUserVerifyBy;
    [SerializeField] InputField inputOtp;
    [SerializeField] Text txtMessage;
    [Space(20)]
    [SerializeField] Text txtOtpExpireTime;
    [SerializeField] Image imgFill;

    [Space(20)]
    [SerializeField] Button btnResendOtp;
    [SerializeField] Button btnVerifyOtp;
    [SerializeField] Button btnGoBack;
    /// <summary>
    /// UTC expiry of the current code, refreshed every frame from the user's phone or email expiry.
    /// </summary>
    DateTime otpExpTime;
    string phoneNumber;
    string email;
    User tempUser;
    [Space(20)]
    public UserProfilePicChoicePanel userProfilePicChoicePanel;
    public UserProfileUpdateUsernamePanel userProfileUpdateUsernamePanel;

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }

    protected override bool AllowHardwareBack => true;

    public override void BackButtonClick()
    {
        AnalyticsManager.LogEvent("VerifyOtpCode:BackButton");
        base.BackButtonClick();
    }

    private void OnEnable()
    {
        inputOtp.text = string.Empty;

        // Shows a localized notice when the last response's title is "LastOtpValid"; the text is
        // set only if the lookup has already completed by the time IsDone is checked.
        if (SelvoroManager.Instance.responce.title == "LastOtpValid")
        {
            var nextLocaleOpHandle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", "OtpValidMessage");
            if (nextLocaleOpHandle.IsDone)
            {
                txtMessage.text = nextLocaleOpHandle.Result;
                txtMessage.color = Color.white;
            }
        }

        // The phone label takes precedence over email; Update then rewrites this label each frame
        // from the unconfirmed value.
        if (SelvoroManager.Instance.userData.user.PhoneNumber != null)
        {
            phoneNumber = SelvoroManager.Instance.userData.user.PhoneNumber;
            txtUserVerifyBy.text = phoneNumber ?? "";
        }
        else if (SelvoroManager.Instance.userData.user.Email != null)
        {
            email = SelvoroManager.Instance.userData.user.Email;
            txtUserVerifyBy.text = email ?? "";
        }
        AnalyticsManager.LogEvent("VerifyOtpCode:Start");
    }

    private void Start()
    {
        btnResendOtp.onClick.AddListener(ResendCode);
        btnVerifyOtp.onClick.AddListener(VerifyCode);
        btnGoBack.onClick.AddListener(BackButtonClick);

        // Resend starts disabled, and Update decides each frame when to enable it.
        btnResendOtp.interactable = false;
        inputOtp.text = string.Empty;
    }

    // Update is called once per frame
    void Update()
    {
        if (SelvoroManager.Instance.userData.user != null)
        {
            switch (SelvoroManager.Instance.userData.user.getOtpType)
            {
                case GetOtpType.PhoneNumber:
                    // Precondition: PhoneNumberOtpExp has a value whenever the type is
                    // PhoneNumber, because .Value throws on null; the email branch has the same
                    // requirement.
                    otpExpTime = SelvoroManager.Instance.userData.user.PhoneNumberOtpExp.Value;
                    txtUserVerifyBy.text = SelvoroManager.Instance.userData.user.PhoneNumberNotConfirmed ?? "";
                    break;
                case GetOtpType.EmailAddress:
                    otpExpTime = SelvoroManager.Instance.userData.user.EmailOtpExp.Value;
                    txtUserVerifyBy.text = SelvoroManager.Instance.userData.user.EmailNotConfirmed ?? "";
                    break;
                default:
                    txtMessage.text = "";
                    break;
            }
        }
        // Reset every frame, so resend stays enabled only while the expired branch below runs.
        btnResendOtp.interactable = false;
        var timeSpan = otpExpTime - DateTime.UtcNow;

        // More than one second left counts as active; at one second or less the countdown hides
        // and resend is allowed.
        if (timeSpan.TotalSeconds > 1)
        {
            txtOtpExpireTime.text = string.Format("{0}:{1}", timeSpan.Minutes, timeSpan.Seconds);

            // The fill is the remaining whole seconds divided by 100: 20 s gives 0.20 (red), 40 s
            // gives 0.40 (yellow, 0.35–0.50), and 90 s gives 0.90.
            float imageFill = ((timeSpan.Minutes * 60) + timeSpan.Seconds) / 100f;
            if (imageFill < 0.35f)
            {
                imgFill.color = Color.red;
                txtOtpExpireTime.color = Color.red;
            }
            else if (imageFill >= 0.35f && imageFill <= 0.50f)
            {
                imgFill.color = Color.yellow;
                txtOtpExpireTime.color = Color.yellow;
            }
            else if (imageFill > 0.50f)
            {
                imgFill.color = new Color(53, 20, 81, 100);
                txtOtpExpireTime.color = new Color(53, 20, 81, 100);
            }

            imgFill.fillAmount = imageFill;
            imgFill.gameObject.SetActive(true);
        }
        else
        {
            txtOtpExpireTime.text = string.Empty;
            imgFill.gameObject.SetActive(false);
            btnResendOtp.interactable = true;
            txtMessage.text = string.Empty;
        }

        // Enter submits only while CheckOtp has enabled the verify button.
        if (btnVerifyOtp.interactable)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                VerifyCode();
            }
        }

    }

    public async void ResendCode()
    {
        inputOtp.text = string.Empty;
        switch (SelvoroManager.Instance.userData.user.getOtpType)
        {
            case GetOtpType.PhoneNumber:
                // Sends a fresh User that carries only the unconfirmed phone, not the whole stored
                // user.
                tempUser = new User()
                {
                    PhoneNumberNotConfirmed = SelvoroManager.Instance.userData.user.PhoneNumberNotConfirmed
                };
                if (await SelvoroManager.Instance.tokenApi.GetOtp(GetOtpType.PhoneNumber, tempUser))
                {
                    AnalyticsManager.LogEvent("VerifyOtpCode:GetOtpPhoneAgainButton");
                    var nextLocaleOpHandle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", "OtpSendOkMessage");
                    if (nextLocaleOpHandle.IsDone)
                    {
                        txtMessage.text = nextLocaleOpHandle.Result;
                    }
                }
                break;
            case GetOtpType.EmailAddress:
                tempUser = new User()
                {
                    EmailNotConfirmed = SelvoroManager.Instance.userData.user.EmailNotConfirmed
                };

                if (await SelvoroManager.Instance.tokenApi.GetOtp(GetOtpType.EmailAddress, tempUser))
                {
                    AnalyticsManager.LogEvent("VerifyOtpCode:GetOtpEmailAgainButton");
                    txtMessage.text = "";
                    var nextLocaleOpHandle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", "OtpSendOkMessage");
                    if (nextLocaleOpHandle.IsDone)
                    {
                        txtMessage.text = nextLocaleOpHandle.Result;
                    }
                }
                break;
        }
    }

    public async void VerifyCode()
    {
        AnalyticsManager.LogEvent("VerifyOtpCode:VerifyCodeButton");
        // With no stored user, input and message are cleared and verify is disabled instead of
        // sending.
        if (SelvoroManager.Instance.userData.user == null)
        {
            inputOtp.text = string.Empty;
            txtMessage.text = string.Empty;
            btnVerifyOtp.interactable = false;
            return;
        }

        // Only exactly four characters go on; any other length returns without a message.
        if (!string.IsNullOrEmpty(inputOtp.text) && inputOtp.text.Length == 4)
        {
            switch (SelvoroManager.Instance.userData.user.getOtpType)
            {
                case GetOtpType.PhoneNumber:
                    // The code is written onto the stored user, which is then passed whole to
                    // VerifyOtp.
                    SelvoroManager.Instance.userData.user.PhoneNumberOtp = inputOtp.text;
                    if (await SelvoroManager.Instance.tokenApi.VerifyOtp(GetOtpType.PhoneNumber, SelvoroManager.Instance.userData.user))
                    {
                        AnalyticsManager.LogEvent("VerifyOtpCode:LoginByPhone");
                        AnalyticsManager.LogEvent("VerifyOtpCode:End");
                        ActionAfterVerify();
                    }
                    break;
                case GetOtpType.EmailAddress:
                    SelvoroManager.Instance.userData.user.EmailOtp = inputOtp.text;
                    if (await SelvoroManager.Instance.tokenApi.VerifyOtp(GetOtpType.EmailAddress, SelvoroManager.Instance.userData.user))
                    {
                        AnalyticsManager.LogEvent("VerifyOtpCode:LoginByEmail");
                        AnalyticsManager.LogEvent("VerifyOtpCode:End");
                        ActionAfterVerify();

                    }
                    break;
            }
        }
    }

    public async void ActionAfterVerify()
    {
        // The token's user id is copied onto the current user before the result is checked, so
        // later panels have it on every path.
        User checkUser = await SelvoroManager.Instance.userApi.GetUserById(SelvoroManager.Instance.userData.token.UserId);
        SelvoroManager.Instance.userData.user.Id = SelvoroManager.Instance.userData.token.UserId;
        if (checkUser != null)
        {
            // The stored user object is replaced by the server copy.
            SelvoroManager.Instance.userData.user = checkUser;
            var timeSpanAccount = DateTime.UtcNow - SelvoroManager.Instance.userData.user.RegisterDateTime;
            // Example: an account registered 3 hours ago skips avatar and username setup, while
            // one registered 20 minutes ago goes through both.
            if (timeSpanAccount.TotalHours > 1.0)
            {
                AfterSetUsername().Forget();
            }
            else
            {
                SelvoroManager.Instance.userData.user.Id = SelvoroManager.Instance.userData.token.UserId;
                SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelUserProfilePicChoice203);
                // The callback is attached after the panel is shown, so the avatar choice
                // continues to AfterSetProfilePic.
                SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelUserProfilePicChoice203].gameObject.GetComponent<UserProfilePicChoicePanel>().avatarButtonSelectClickCallback = AfterSetProfilePic;
            }
        }
        else
        {
            SelvoroManager.Instance.userData.user.Id = SelvoroManager.Instance.userData.token.UserId;
            SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelUserProfilePicChoice203);
            SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelUserProfilePicChoice203].gameObject.GetComponent<UserProfilePicChoicePanel>().avatarButtonSelectClickCallback = AfterSetProfilePic;
        }
    }

    public async UniTaskVoid AfterSetProfilePic()
    {
        SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelProfileUpdateUsername204);
        // Links the username panel's callback to AfterSetUsername, which that panel invokes after
        // set or cancel.
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelProfileUpdateUsername204].gameObject.GetComponent<UserProfileUpdateUsernamePanel>().setButtonClickCallback = AfterSetUsername;
        await UniTask.Yield();
    }

    public async UniTaskVoid AfterSetUsername()
    {
        // Ends the setup chain by showing the first loading panel.
        uiManager.ShowPanel(PanelType.PanelFirstLoading10, true, 1);
        await UniTask.Yield();
    }

    /// <summary>
    /// Enables verify only for exactly four characters; Update's Enter handling depends on this
    /// button state.
    /// </summary>
    public void CheckOtp()
    {
        if (!string.IsNullOrEmpty(inputOtp.text) && inputOtp.text.Length == 4)
        {
            btnVerifyOtp.interactable = true;
        }
        else
        {
            btnVerifyOtp.interactable = false;
        }
    }
}
