/*
 * Binds an email to the account in two steps. A valid address requests an OTP; the entered code is
 * then verified, after which the session user is refreshed and saved to file, and the panel
 * closes. A single once-per-second loop drives a countdown that shows the resend cooldown while it
 * lasts, then the verify deadline, and re-enables sending when both run out. requestInFlight, the
 * two deadline fields and timerCTS are shared between the click handlers and that loop. Enabling
 * or disabling the panel stops the loop, and enabling also resets the OTP controls.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class UserProfileUpdateEmailPanel : PanelBase
{
    [Header("Email Input")]
    [SerializeField] private InputField emailInputField;
    [SerializeField] private Button emailGetOtpButton;
    [SerializeField] private Text emailMessageText;

    [Header("OTP")]
    [SerializeField] private InputField otpInputField;
    [SerializeField] private Button verifyOtpButton;
    /// <summary>
    /// Invoked only after a successful verification, just before the panel hides.
    /// </summary>
    public Func<UniTaskVoid> VerifyOtpButtonCallBack;
    [SerializeField] private Text otpMessageText;

    [Header("OTP Timer UI")]
    [SerializeField] private Text otpExpireTimeText; // (چند ثانیه/الان/۱۰د)
    [SerializeField] private Image otpFillImage;
    private DateTime otpRetryAt;    // ارسال مجدد (۱۲۰ ثانیه)
    private DateTime otpVerifyDeadline; // تایید OTP (۱۰ دقیقه)

    /// <summary>
    /// Owned by StartOtpTimer and StopOtpTimer, so at most one timer loop runs at a time.
    /// </summary>
    private CancellationTokenSource timerCTS;

    /// <summary>
    /// Set for the duration of each server call by both handlers, so a tap during a pending send or
    /// verify is ignored.
    /// </summary>
    private bool requestInFlight;

    [Header("Privacy")]
    [SerializeField] private Button privacyTextButton;
    [SerializeField] private GameObject privacyPanel;

    [Header("Other")]
    [SerializeField] private Button closeButton;

    private void Awake()
    {
        emailGetOtpButton.onClick.AddListener(() => { EmailGetOtpButtonClick().Forget(); });
        verifyOtpButton.onClick.AddListener(() => { VerifyOtpButtonClick().Forget(); });
        privacyTextButton.onClick.AddListener(OnClickPrivacy);
        closeButton.onClick.AddListener(OnClickClose);
    }

    private void OnEnable()
    {
        // Re-enabling starts from a clean state: no countdown, OTP entry disabled and sending
        // allowed.
        StopOtpTimer();
        ResetOtpUi();
        emailGetOtpButton.interactable = true;
    }

    private void OnDisable()
    {
        // Stopping here keeps the loop from updating controls of a hidden panel.
        StopOtpTimer();
    }

    // ---------------------------
    // Actions
    // ---------------------------

    private async UniTaskVoid EmailGetOtpButtonClick()
    {
        if (requestInFlight) return;

        emailMessageText.gameObject.SetActive(false);

        string email = Utility.IsValidEmail(emailInputField.text);
        if (email == null)
        {
            ShowMessage(emailMessageText, "ایمیل معتبر نیست");
            return;
        }

        requestInFlight = true;
        // Sending, code entry and verify are all locked while the request is pending.
        emailGetOtpButton.interactable = false;
        otpInputField.interactable = false;
        verifyOtpButton.interactable = false;

        ApiResult<OtpSendResponse> result =
            await SelvoroManager.Instance.tokenApi.SendBindEmailOtpAsync(email);

        requestInFlight = false;

        if (!result.IsSuccess)
        {
            ShowMessage(emailMessageText, AuthV2Error.ToFa(result));

            // On cooldown the send button stays locked for a fixed 120 seconds until the timer
            // re-enables it. Any other error re-enables it at once.
            if (AuthV2Error.GetCode(result) == AuthV2ErrorCodes.OtpCooldown)
            {
                // COOLDOWN
                otpRetryAt = DateTime.UtcNow.AddSeconds(120);
                StartOtpTimer();
            }
            else
            {
                emailGetOtpButton.interactable = true;
            }

            return;
        }

        SelvoroManager.Instance.userData.user.getOtpType = GetOtpType.EmailAddress;

        otpInputField.interactable = true;
        verifyOtpButton.interactable = true;

        // When present, the server's RetryAt, converted to UTC, sets the resend time; a missing or
        // default value falls back to 120 seconds. Example: a RetryAt 90 seconds ahead first shows
        // 01:30.
        otpRetryAt = result.Value == null || result.Value.RetryAt == default
            ? DateTime.UtcNow.AddSeconds(120)
            : result.Value.RetryAt.ToUniversalTime();

        // تایمر تایید OTP: ۱۰ دقیقه
        otpVerifyDeadline = DateTime.UtcNow.AddSeconds(600);

        StartOtpTimer();
    }
    
    private async UniTaskVoid VerifyOtpButtonClick()
    {
        if (requestInFlight) return;

        otpMessageText.gameObject.SetActive(false);

        // The code must be non-empty and accepted by TryParseOtp, which yields the integer sent to
        // the server.
        if (string.IsNullOrEmpty(otpInputField.text) ||
            !AuthOtpRules.TryParseOtp(otpInputField.text, out int otpInt))
        {
            ShowMessage(otpMessageText, "کد صحیح نیست");
            return;
        }

        // The address is read again from the field. The verify call sends only the code; the
        // address is used below as a fallback.
        string email = Utility.IsValidEmail(emailInputField.text);
        if (email == null)
        {
            ShowMessage(otpMessageText, "ایمیل معتبر نیست");
            return;
        }

        requestInFlight = true;
        verifyOtpButton.interactable = false;

        ApiResult<object> result =
            await SelvoroManager.Instance.tokenApi.VerifyBindEmailOtpAsync(otpInt);

        requestInFlight = false;

        // A failed attempt clears the code and re-enables verify, while the timer keeps running.
        if (!result.IsSuccess)
        {
            ShowMessage(otpMessageText, AuthV2Error.ToFa(result));
            verifyOtpButton.interactable = true;
            otpInputField.text = string.Empty;
            return;
        }

        // The refreshed session user is used. The typed address is filled in only if the refresh
        // left Email empty, and then the user is saved to file.
        await AuthSession.RefreshMeAsync(SelvoroManager.Instance);

        if (string.IsNullOrEmpty(SelvoroManager.Instance.userData.user.Email))
        {
            SelvoroManager.Instance.userData.user.Email = email;
        }
        SelvoroManager.Instance.fileManagerController.fileManager.SaveUserOnFile(SelvoroManager.Instance.userData.user);

        NotificationRequest notReq = new("", "اطلاعات شما با موفقیت ذخیره شد", 3, NotificationRequest.NotificationType.Attention);
        PopupManager.Instance.ShowNotification(notReq);

        VerifyOtpButtonCallBack?.Invoke();
        // Hiding triggers OnDisable, which stops the timer.
        gameObject.SetActive(false);
    }


    // ---------------------------
    // Timer
    // ---------------------------

    private void StartOtpTimer()
    {
        StopOtpTimer();

        timerCTS = new CancellationTokenSource();
        RunOtpTimerLoop(timerCTS.Token).Forget();
    }

    /// <summary>
    /// Cancels and disposes the source. A second call finds it null and does nothing.
    /// </summary>
    private void StopOtpTimer()
    {
        if (timerCTS != null)
        {
            timerCTS.Cancel();
            timerCTS.Dispose();
            timerCTS = null;
        }
    }

    /// <summary>
    /// Each pass recomputes both remaining spans from the clock. The delay counts scaled frame
    /// time, so a slow or paused tick delays only the refresh, not the deadlines.
    /// </summary>
    private async UniTaskVoid RunOtpTimerLoop(CancellationToken token)
    {
        otpFillImage.gameObject.SetActive(true);

        while (!token.IsCancellationRequested)
        {
            var now = DateTime.UtcNow;

            // چون loop فقط وقتی UI فعاله (سند/تایید) اجرا می‌شه:
            // یعنی یا فاز cooldown داریم یا فاز deadline.
            var cooldownLeft = otpRetryAt - now;
            var verifyLeft = otpVerifyDeadline - now;

            // Once the cooldown is over, sending is allowed again unless a request is still
            // pending.
            if (cooldownLeft.TotalSeconds <= 0)
            {
                // فرصت جدید برای ارسال مجدد
                emailGetOtpButton.interactable = !requestInFlight;
            }

            // On a 1105 cooldown the verify deadline may already be past, so the loop ends only
            // once the cooldown has also run out. This resets the UI and re-enables sending.
            if (verifyLeft.TotalSeconds <= 0 && cooldownLeft.TotalSeconds <= 0)
            {
                // کد منقضی شده
                ResetOtpUi();
                emailGetOtpButton.interactable = true;
                return;
            }

            // برای نمایش: اگر هنوز cooldown > 0 نمایش cooldown، وگرنه deadline
            var show = cooldownLeft.TotalSeconds > 0 ? cooldownLeft : verifyLeft;

            // Shows the TimeSpan's minute and second parts: 95 seconds left gives 01:35.
            otpExpireTimeText.text =
                $"{show.Minutes:D2}:{show.Seconds:D2}";

            // الگوی فعلی: نسبت به ۱۲۰ ثانیه (cooldown) یا ۱۰ دقیقه (verify)
            float ratio = cooldownLeft.TotalSeconds > 0
                ? (float)(cooldownLeft.TotalSeconds / 120.0)
                : (float)(verifyLeft.TotalSeconds / 600.0);

            // Example: 60 s of cooldown left gives 0.5, and 300 s of verify time left also gives
            // 0.5. A server RetryAt more than 120 s ahead would give a ratio above 1, which is
            // clamped.
            otpFillImage.fillAmount = Mathf.Clamp01(ratio);

            await UniTask.Delay(
                TimeSpan.FromSeconds(1),
                DelayType.DeltaTime,
                PlayerLoopTiming.Update,
                token
            );
        }
    }

    /// <summary>
    /// Clears the countdown and messages and locks code entry. The send button is left for the
    /// caller to set.
    /// </summary>
    private void ResetOtpUi()
    {
        otpExpireTimeText.text = string.Empty;
        otpFillImage.fillAmount = 0f;
        otpFillImage.gameObject.SetActive(false);

        verifyOtpButton.interactable = false;
        otpInputField.interactable = false;

        emailMessageText.gameObject.SetActive(false);
        otpMessageText.gameObject.SetActive(false);
    }

    // ---------------------------
    // Helpers
    // ---------------------------

    private void ShowMessage(Text textField, string msg)
    {
        textField.gameObject.SetActive(true);
        textField.text = msg;
    }

    private void OnClickPrivacy()
    {
        privacyPanel.SetActive(true);
    }

    /// <summary>
    /// Closing does not invoke VerifyOtpButtonCallBack. OnDisable stops the timer.
    /// </summary>
    private void OnClickClose()
    {
        gameObject.SetActive(false);
    }
}
