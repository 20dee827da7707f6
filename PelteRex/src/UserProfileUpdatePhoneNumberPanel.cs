/*
 * Runs a two-step phone binding flow: the user enters a number and requests a one-time code, then
 * submits that code to the token API. One requestInFlight flag blocks overlapping send and verify
 * calls, and SetSendInteractable reads the same flag, so the send button stays off while a call is
 * pending. After a send, or after a cooldown error, StartOtpTimer runs a loop once per second that
 * compares the current UTC time with two deadlines. otpRetryAt re-enables sending, and
 * otpVerifyDeadline ends the code's usable window and locks the OTP controls again. Enabling the
 * panel cancels any timer and resets the UI, disabling it cancels the timer, and a successful
 * verify or close invokes the callback and hides the panel.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class UserProfileUpdatePhoneNumberPanel : PanelBase
{
    [Header("Phone Input")]
    [SerializeField] private InputField phoneNumberInputField;
    [SerializeField] private Button phoneNumberGetOtpButton;
    [SerializeField] private Text phoneNumberMessageText;

    [Header("OTP")]
    [SerializeField] private InputField otpInputField;
    [SerializeField] private Button verifyOtpButton;
    /// <summary>
    /// Invoked after a successful verify and on close, just before the panel deactivates itself;
    /// the returned UniTaskVoid is not awaited.
    /// </summary>
    public Func<UniTaskVoid> VerifyOtpButtonCallBack;
    [SerializeField] private Text otpMessageText;

    [Header("OTP Timer UI")]
    [SerializeField] private Text otpExpireTimeText;
    [SerializeField] private Image otpFillImage;
    /// <summary>
    /// UTC time after which another code may be requested; the timer loop reads it on every tick.
    /// </summary>
    private DateTime otpRetryAt;
    /// <summary>
    /// UTC time after which the entered code counts as expired and the OTP controls are reset.
    /// </summary>
    private DateTime otpVerifyDeadline;
    /// <summary>
    /// Owns the running timer loop's token; it is null when no loop runs, and StopOtpTimer cancels,
    /// disposes and clears it.
    /// </summary>
    private CancellationTokenSource timerCTS;
    /// <summary>
    /// Set around each awaited API call, so a second click while waiting returns at once.
    /// </summary>
    private bool requestInFlight;

    [Header("Privacy")]
    [SerializeField] private Button privacyTextButton;
    [SerializeField] private GameObject privacyPanel;

    [Header("Other")]
    [SerializeField] private Button closeButton;

    void Awake()
    {
        // Forget starts the async handler without awaiting it, so the click listener returns
        // immediately.
        phoneNumberGetOtpButton.onClick.AddListener(() => PhoneNumberGetOtpButtonClick().Forget());
        verifyOtpButton.onClick.AddListener(() => VerifyOtpButtonClick().Forget());
        privacyTextButton.onClick.AddListener(OnClickPrivacy);
        closeButton.onClick.AddListener(OnClickClose);
    }

    void OnEnable()
    {
        // Cancels any loop left from an earlier opening before the UI is cleared; otherwise that
        // loop would keep redrawing the countdown.
        StopOtpTimer();
        ResetOtpUi();
        phoneNumberGetOtpButton.interactable = true;
        AnalyticsManager.LogEvent("lottery_phone_panel_opened");
    }

    void OnDisable()
    {
        StopOtpTimer();
    }

    async UniTaskVoid PhoneNumberGetOtpButtonClick()
    {
        if (requestInFlight)
        {
            return;
        }

        AnalyticsManager.LogEvent("lottery_phone_otp_request_clicked");
        phoneNumberMessageText.gameObject.SetActive(false);

        // IsValidPhone returns the number to send, or null when the input is rejected, in which
        // case no request is made.
        string validatedPhone = Utility.IsValidPhone(phoneNumberInputField.text);
        if (validatedPhone == null)
        {
            ShowMessage(phoneNumberMessageText, "شماره موبایل معتبر نیست");
            return;
        }

        requestInFlight = true;
        // requestInFlight is already true, so any SetSendInteractable(true) from the timer loop
        // keeps the button off until the call returns.
        SetSendInteractable(false);

        // Code entry stays locked while the send is pending and is unlocked only on success.
        otpInputField.interactable = false;
        verifyOtpButton.interactable = false;

        var result = await SelvoroManager.Instance.tokenApi.SendBindPhoneOtpAsync(validatedPhone, CancellationToken.None);

        // Cleared before the result is read, so both the error path and the success path can
        // re-enable the buttons.
        requestInFlight = false;

        if (!result.IsSuccess)
        {
            ShowMessage(phoneNumberMessageText, AuthV2Error.ToFa(result));
            AnalyticsManager.LogEvent("lottery_phone_otp_request_failed");

            var code = AuthV2Error.GetCode(result);
            // Error 1105 still starts a 120 s cooldown; the verify deadline is extended to at least
            // the retry time so the loop runs through the whole cooldown.
            if (code == AuthV2ErrorCodes.OtpCooldown)
            {
                // Example: a cooldown error at time T sets retry to T+120 s; if the previous
                // deadline was earlier, it moves to T+120 s as well.
                otpRetryAt = DateTime.UtcNow.AddSeconds(120);
                if (otpVerifyDeadline < otpRetryAt)
                {
                    otpVerifyDeadline = otpRetryAt;
                }
                StartOtpTimer();
            }
            else
            {
                // Any other failure re-enables sending at once, with no countdown.
                SetSendInteractable(true);
            }
            return;
        }

        otpInputField.interactable = true;
        verifyOtpButton.interactable = true;

        // Uses the server's retry time when one is given; a null value or default DateTime falls
        // back to 120 s from now, and ToUniversalTime keeps it comparable with DateTime.UtcNow.
        otpRetryAt = result.Value == null || result.Value.RetryAt == default
            ? DateTime.UtcNow.AddSeconds(120)
            : result.Value.RetryAt.ToUniversalTime();
        // The code stays usable for 600 s, however long the retry cooldown is.
        otpVerifyDeadline = DateTime.UtcNow.AddSeconds(600);

        AnalyticsManager.LogEvent("lottery_phone_otp_request_success");
        StartOtpTimer();
    }

    async UniTaskVoid VerifyOtpButtonClick()
    {
        if (requestInFlight)
        {
            return;
        }

        otpMessageText.gameObject.SetActive(false);
        AnalyticsManager.LogEvent("lottery_phone_otp_verify_clicked");

        // Quick empty check; full phone validation runs after the code itself has been parsed.
        if (string.IsNullOrEmpty(phoneNumberInputField.text))
        {
            ShowMessage(otpMessageText, "شماره موبایل خالی است");
            return;
        }

        // TryParseOtp decides which code text is accepted; on failure nothing is sent.
        if (!AuthOtpRules.TryParseOtp(otpInputField.text, out int otp))
        {
            ShowMessage(otpMessageText, "کد معتبر نیست");
            AnalyticsManager.LogEvent("lottery_phone_otp_verify_failed");
            return;
        }

        string phone = Utility.IsValidPhone(phoneNumberInputField.text);
        if (phone == null)
        {
            ShowMessage(otpMessageText, "شماره موبایل معتبر نیست");
            return;
        }

        requestInFlight = true;
        verifyOtpButton.interactable = false;

        // Only the code goes to the server; the validated phone is used solely for the local
        // fallback below.
        ApiResult<object> result = await SelvoroManager.Instance.tokenApi.VerifyBindPhoneOtpAsync(otp, CancellationToken.None);

        requestInFlight = false;

        if (!result.IsSuccess)
        {
            ShowMessage(otpMessageText, AuthV2Error.ToFa(result));
            verifyOtpButton.interactable = true;
            // Clears the rejected code so the user types a new one; the timer keeps running.
            otpInputField.text = string.Empty;
            return;
        }

        // Reloads the profile first; if it still has no number, the locally validated one is
        // filled in so the saved file contains it.
        await AuthSession.RefreshMeAsync(SelvoroManager.Instance);
        if (string.IsNullOrEmpty(SelvoroManager.Instance.userData.user.PhoneNumber))
        {
            SelvoroManager.Instance.userData.user.PhoneNumber = phone;
        }
        SelvoroManager.Instance.fileManagerController.fileManager.SaveUserOnFile(SelvoroManager.Instance.userData.user);

        var notification = new NotificationRequest("", "شماره تماس شما با موفقیت ثبت شد", 3f, NotificationRequest.NotificationType.Attention);
        PopupManager.Instance.ShowNotification(notification);

        AnalyticsManager.LogEvent("lottery_phone_otp_verify_success");

        VerifyOtpButtonCallBack?.Invoke();
        // Deactivating triggers OnDisable, which stops the timer.
        gameObject.SetActive(false);
    }

    void StartOtpTimer()
    {
        // Cancelling first keeps at most one loop alive, since each loop only watches the token it
        // was started with.
        StopOtpTimer();
        timerCTS = new CancellationTokenSource();
        RunOtpTimerLoop(timerCTS.Token).Forget();
    }

    void StopOtpTimer()
    {
        if (timerCTS != null)
        {
            timerCTS.Cancel();
            timerCTS.Dispose();
            timerCTS = null;
        }
    }

    /// <summary>
    /// Each tick recomputes both spans from the stored deadlines, so changes to them take effect
    /// without a restart.
    /// </summary>
    async UniTaskVoid RunOtpTimerLoop(CancellationToken token)
    {
        if (otpFillImage != null)
        {
            otpFillImage.gameObject.SetActive(true);
        }

        while (!token.IsCancellationRequested)
        {
            DateTime now = DateTime.UtcNow;
            TimeSpan retry = otpRetryAt - now;
            TimeSpan verify = otpVerifyDeadline - now;

            // Sending reopens once the cooldown ends, but the loop keeps running for the verify
            // window.
            if (retry.TotalSeconds <= 0)
            {
                SetSendInteractable(true);
            }

            // When the window ends, the OTP controls are cleared and the loop exits; its token
            // source is disposed later by the next Start or Stop call.
            if (verify.TotalSeconds <= 0)
            {
                ResetOtpUi();
                SetSendInteractable(true);
                return;
            }

            // The cooldown is shown first, then the verify time. Example: 30 s of retry left shows
            // 00:30 with fill 30/120 = 0.25; later, 400 s of verify left shows 06:40 with fill
            // 400/600 ≈ 0.67.
            TimeSpan active = retry.TotalSeconds > 0 ? retry : verify;

            if (otpExpireTimeText != null)
            {
                otpExpireTimeText.text = $"{active.Minutes:D2}:{active.Seconds:D2}";
            }

            if (otpFillImage != null)
            {
                float fill = retry.TotalSeconds > 0
                    ? (float)(retry.TotalSeconds / 120.0)
                    : (float)(verify.TotalSeconds / 600.0);
                otpFillImage.fillAmount = Mathf.Clamp01(fill);
            }

            // Waits about one second per tick; cancelling the token ends the wait, which is how
            // StopOtpTimer stops the loop.
            await UniTask.Delay(1000, cancellationToken: token);
        }
    }

    void ResetOtpUi()
    {
        if (otpExpireTimeText != null)
        {
            otpExpireTimeText.text = string.Empty;
        }
        if (otpFillImage != null)
        {
            otpFillImage.fillAmount = 0;
            otpFillImage.gameObject.SetActive(false);
        }
        // A reset leaves code entry locked; only a successful send unlocks it.
        verifyOtpButton.interactable = false;
        otpInputField.interactable = false;
        phoneNumberMessageText.gameObject.SetActive(false);
        otpMessageText.gameObject.SetActive(false);
    }

    void SetSendInteractable(bool value)
    {
        // The send button is enabled only when asked and no request is pending.
        phoneNumberGetOtpButton.interactable = value && !requestInFlight;
    }

    void ShowMessage(Text textField, string msg)
    {
        textField.gameObject.SetActive(true);
        textField.text = msg;
    }

    void OnClickPrivacy()
    {
        privacyPanel.SetActive(true);
    }

    void OnClickClose()
    {
        // Closing invokes the same callback as a successful verify.
        VerifyOtpButtonCallBack?.Invoke();
        gameObject.SetActive(false);
    }
}
