/*
 * Panel where the signed-in user types an invite code and submits it. On enable it clears the
 * form, prefills any pending code, and closes at once if ReferralEligibility says entry should not
 * show. Confirm normalizes the code and sends it through the invite API with a cancellable token.
 * On success it clears the pending code, hides entry for the user, refreshes incoming friends,
 * notifies and closes; on failure the error id decides whether entry is hidden and the panel
 * closes. Disabling the panel cancels any request in flight, and closing runs a one-shot callback.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Selvoro.Model.Referral;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

[DefaultExecutionOrder(-100)]
public class UserProfileReferralCodePanel : PanelBase
{
    [Space(20)]
    public InputField referralCodeInputField;

    [Space(20)]
    public RTLTextMeshPro referralCodeMessage;

    [Space(20)]
    public Button confirmButton;
    public Button cancelButton;

    /// <summary>
    /// Blocks a second confirm while a request runs; SetInteractable also reads it.
    /// </summary>
    bool requestInFlight;
    CancellationTokenSource applyCts;
    Action closedCallback;

    void Awake()
    {
        // A panel left at the ERROR type in the inspector is given this panel's own type.
        if (typePanel == PanelType.ERROR)
            typePanel = PanelType.PanelProfileReferralCode208;

        if (confirmButton != null)
            confirmButton.onClick.AddListener(ConfirmButton);
        if (cancelButton != null)
            cancelButton.onClick.AddListener(CancelButton);

        if (referralCodeInputField != null)
            referralCodeInputField.onValueChanged.AddListener(OnReferralCodeChanged);
    }

    void OnEnable()
    {
        AnalyticsManager.LogEvent("UserProfileReferralCodePanel:Start");

        requestInFlight = false;
        // The form is cleared before the prefill, so a pending code replaces the cleared text.
        ResetForm();
        PrefillPendingCode();
        SetInteractable(true);

        // Closing here deactivates the object from inside OnEnable, so the closed callback runs
        // straight away.
        if (!ReferralEligibility.ShouldShowCodeEntry(CurrentUserId()))
            ClosePanel();
    }

    void OnDisable()
    {
        // Cancels the token given to a pending request and removes the loading overlay this panel
        // showed.
        CancelApply();
        SetLoading(false);
        requestInFlight = false;
    }

    void OnDestroy()
    {
        if (confirmButton != null)
            confirmButton.onClick.RemoveListener(ConfirmButton);
        if (cancelButton != null)
            cancelButton.onClick.RemoveListener(CancelButton);
        if (referralCodeInputField != null)
            referralCodeInputField.onValueChanged.RemoveListener(OnReferralCodeChanged);

        CancelApply();
    }

    public void SetButtonClickSetCallback(Action callback)
    {
        closedCallback = callback;
    }

    public void ConfirmButton()
    {
        ConfirmButtonAsync().Forget();
    }

    public void CancelButton()
    {
        AnalyticsManager.LogEvent("UserProfileReferralCodePanel:CancelButton");
        AnalyticsManager.LogEvent("UserProfileReferralCodePanel:End");
        ClosePanel();
    }

    async UniTaskVoid ConfirmButtonAsync()
    {
        if (requestInFlight)
            return;

        HideMessage();

        var code = InviteCode.Normalize(referralCodeInputField != null ? referralCodeInputField.text : null);
        // An empty normalized code is rejected locally with the 2030 message, and no request is
        // sent.
        if (string.IsNullOrEmpty(code))
        {
            ShowMessage(ReferralErrorParser.ToFa(2030));
            return;
        }

        // Writes the normalized form back, so the field shows exactly what is sent.
        if (referralCodeInputField != null)
            referralCodeInputField.text = code;

        var manager = SelvoroManager.Instance;
        // Uses the manager's shared invite API, or builds one on the manager when none is set.
        // With no manager, the generic message shows.
        var api = manager != null ? (manager.inviteApi ?? new InviteApi(manager)) : null;
        if (api == null)
        {
            ShowMessage(ReferralErrorParser.ToFa(0));
            return;
        }

        requestInFlight = true;
        SetInteractable(false);
        SetLoading(true);
        // Any earlier token is cancelled and disposed before a new one is created.
        var cancellationToken = RestartApply();
        AnalyticsManager.LogEvent("UserProfileReferralCodePanel:ConfirmButton");

        try
        {
            var result = await api.ApplyReferralCodeAsync(code, cancellationToken);
            // If the panel closed while awaiting, the result is not handled. The finally block
            // still clears the flag and the loading overlay.
            if (!isActiveAndEnabled)
                return;

            if (!result.IsSuccess)
            {
                HandleApplyFailure(result);
                return;
            }

            ReferralPendingCode.Clear();
            // Entry is hidden before the friend refresh and close, so reopening the panel shuts it
            // at once.
            ReferralEligibility.HideCodeEntry(CurrentUserId());
            await RefreshIncomingFriendsAsync();

            PopupManager.Instance.ShowNotification(new NotificationRequest(
                string.Empty,
                "کد معرفی با موفقیت ثبت شد",
                3f,
                NotificationRequest.NotificationType.Attention));

            AnalyticsManager.LogEvent("UserProfileReferralCodePanel:Done");
            AnalyticsManager.LogEvent("UserProfileReferralCodePanel:End");
            ClosePanel();
        }
        catch (OperationCanceledException)
        {
            // Cancelled intentionally (e.g. panel closed) — not an error.
        }
        finally
        {
            requestInFlight = false;
            SetLoading(false);
            // Controls are re-enabled only if the panel is still open, as after a failure that
            // kept it up.
            if (isActiveAndEnabled && gameObject.activeSelf)
                SetInteractable(true);
        }
    }

    void HandleApplyFailure<T>(ApiResult<T> result)
    {
        // A cancelled result is dropped silently, matching the OperationCanceledException path.
        if (result.ErrorKind == ApiErrorKind.Cancelled)
            return;

        var closePanel = ReferralErrorParser.ShouldHideCodeEntryPermanently(result);
        var keepInput = ReferralErrorParser.ShouldKeepInputForRetry(result);

        // The hide flag is stored per user, so later opens of the panel also close at once.
        if (closePanel)
            ReferralEligibility.HideCodeEntry(CurrentUserId());

        var message = ReferralErrorParser.ToFa(result);
        ShowMessage(message);
        AnalyticsManager.LogEvent("UserProfileReferralCodePanel:Fail");

        // With the id sets shown, 2032 to 2034 close the panel with a notification. 2030, 2031 and
        // 2035 leave the message under the input for another try.
        if (closePanel && !keepInput)
        {
            PopupManager.Instance.ShowNotification(new NotificationRequest(
                string.Empty,
                message,
                3f,
                NotificationRequest.NotificationType.Attention));
            AnalyticsManager.LogEvent("UserProfileReferralCodePanel:End");
            ClosePanel();
        }
    }

    void OnReferralCodeChanged(string _)
    {
        // Typing clears an old error message, but not while a request is running.
        if (!requestInFlight)
            HideMessage();
    }

    void PrefillPendingCode()
    {
        if (referralCodeInputField == null)
            return;

        var pending = ReferralPendingCode.PeekNormalized();
        referralCodeInputField.text = pending ?? string.Empty;
        // A limit of 0 lets the input take text of any length.
        referralCodeInputField.characterLimit = 0;
    }

    void ResetForm()
    {
        HideMessage();
        if (referralCodeInputField != null)
            referralCodeInputField.text = string.Empty;
    }

    void ShowMessage(string message)
    {
        if (referralCodeMessage == null)
            return;

        referralCodeMessage.gameObject.SetActive(true);
        referralCodeMessage.text = message ?? string.Empty;
    }

    void HideMessage()
    {
        if (referralCodeMessage == null)
            return;

        referralCodeMessage.text = string.Empty;
        referralCodeMessage.gameObject.SetActive(false);
    }

    void SetInteractable(bool value)
    {
        // While a request runs, the form stays locked even when true is passed. Cancel stays
        // usable, so the user can always leave.
        var interactable = value && !requestInFlight;

        if (confirmButton != null)
            confirmButton.interactable = interactable;
        if (referralCodeInputField != null)
            referralCodeInputField.interactable = interactable;
        if (cancelButton != null)
            cancelButton.interactable = true;
    }

    void ClosePanel()
    {
        // The callback is taken and cleared first, so it runs at most once per
        // SetButtonClickSetCallback call. SetActive(false) triggers OnDisable, which cancels any
        // request before the callback runs.
        var callback = closedCallback;
        closedCallback = null;
        gameObject.SetActive(false);
        callback?.Invoke();
    }

    async UniTask RefreshIncomingFriendsAsync()
    {
        var friendController = FindFirstObjectByType<FriendController>();
        // The refresh is skipped when no active FriendController exists. Its failures are only
        // logged, so an accepted code still completes the success path.
        if (friendController == null || !friendController.isActiveAndEnabled)
            return;

        try
        {
            await friendController.LoadIncomingAsync(true);
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning($"[Referral] incoming friends refresh failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Prefers the loaded user's id, then the token's. A result of 0 leaves ReferralEligibility
    /// without any stored per-user flags.
    /// </summary>
    static int CurrentUserId()
    {
        var manager = SelvoroManager.Instance;
        if (manager?.userData?.user != null)
            return manager.userData.user.Id;

        if (manager?.userData?.token != null)
            return manager.userData.token.UserId;

        return 0;
    }

    void SetLoading(bool visible)
    {
        if (PopupManager.Instance == null)
            return;

        if (visible)
            PopupManager.Instance.ShowLoading("Loading...", false);
        else
            PopupManager.Instance.HideLoading();
    }

    CancellationToken RestartApply()
    {
        CancelApply();
        applyCts = new CancellationTokenSource();
        return applyCts.Token;
    }

    void CancelApply()
    {
        if (applyCts == null)
            return;

        applyCts.Cancel();
        applyCts.Dispose();
        applyCts = null;
    }
}
