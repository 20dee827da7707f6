/*
 * Drives a referral screen: it fetches the player's invite dashboard and invite history through
 * InviteApi, lets the player copy or share their own code, apply another player's code and claim
 * accumulated rewards. Enabling the component plays an entrance tween and calls RefreshHubAsync,
 * which runs the dashboard load, the history load and a coin-balance refresh in parallel, and
 * resuming the app repeats that refresh. Each request kind owns a CancellationTokenSource, so a
 * newer call of one kind cancels the older one of that kind. A shared busy counter keeps the
 * loading overlay up while requests are pending. Apply and claim refresh the hub again after
 * success, failures surface through OnError, and disabling cancels the requests and kills the
 * tweens the class started on its targets.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DG.Tweening;
using Selvoro.Model.Referral;
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;
using TMPro;

/// <summary>
/// WHO  : Player
/// WHAT : Binds UGUI to <see cref="InviteApi"/>: dashboard (GetMe), apply code,
///        and claim rewards (MainUnit refresh + animation).
/// HOW  : Host calls RefreshHubAsync / LoadMeAsync / ApplyAsync / ClaimAsync.
/// </summary>
public class ReferralController : MonoBehaviour
{
    // =========================================================================
    // INSPECTOR
    // =========================================================================

    [Header("Dependencies")]
    [SerializeField] private SelvoroManager selvoroManager;
    /// <summary>
    /// Optional; when unassigned, RefreshIncomingFriendsAsync falls back to the first
    /// FriendController found in the scene after a successful apply.
    /// </summary>
    [SerializeField] private FriendController friendController;

    [Header("UI Hooks")]
    [SerializeField] private GameObject codeEntryPanel;
    [Tooltip("Opens the referral-code entry panel when the account can still apply a code.")]
    [SerializeField] private Button enterReferralCodeButton;
    /// <summary>
    /// Interactable only while History reports a positive claimable sum and no claim is in flight;
    /// Awake leaves it disabled because History starts out null.
    /// </summary>
    [SerializeField] private Button claimButton;
    /// <summary>
    /// Shows the claimable sum and is the preferred origin point for the coin-fly animation after a
    /// claim.
    /// </summary>
    [SerializeField] private RTLTextMeshPro claimSumText;
    [SerializeField] private RTLTextMeshPro myReferralCodeText;

    [Header("Copy & Share")]
    [SerializeField] private Button copyCodeButton;
    [SerializeField] private Button shareCodeButton;

    /// <summary>
    /// Composite format string whose {0} receives the normalized referral code; a blank value makes
    /// FormatShareMessage use its built-in template instead.
    /// </summary>
    [SerializeField, TextArea(2, 4)]
    private string shareMessageTemplate = "کد معرف من در بازی: {0}\nهمین حالا وارد شو و جایزه بگیر!";

    /// <summary>
    /// A blank value falls back to a built-in subject through ShareSubject.
    /// </summary>
    [SerializeField] private string shareSubject = "دعوت به بازی";

    [Header("Entrance Animation Settings")]
    [SerializeField] private bool animateOnEnable = true;
    /// <summary>
    /// Seconds for the panel and item scale-in; the panel fade uses 75% of it, so 0.35 gives a
    /// 0.2625 second fade.
    /// </summary>
    [SerializeField] private float animationDuration = 0.35f;
    [SerializeField] private Ease animationEase = Ease.OutBack;
    /// <summary>
    /// Extra delay per staggered item index, added on top of a fixed 0.08 second lead-in.
    /// </summary>
    [SerializeField] private float staggerDelayStep = 0.05f;

    [Tooltip("المان‌هایی که می‌خواهید به‌صورت پله‌ای و نوبتی وارد شوند (مثل باکس کد، کارت کلیم و...)")]
    [SerializeField] private Transform[] staggeredItems;

    /// <summary>
    /// Target of the entrance scale tween; this object's own transform is used when it is
    /// unassigned.
    /// </summary>
    [SerializeField] private Transform panelContainer;
    /// <summary>
    /// Faded in on enable; Awake falls back to a CanvasGroup on this object, and without one the
    /// fade step is skipped.
    /// </summary>
    [SerializeField] private CanvasGroup panelCanvasGroup;

    // =========================================================================
    // RUNTIME STATE
    // =========================================================================

    private InviteApi _api;
    /// <summary>
    /// One cancellation source per request kind, so restarting a request cancels only the older
    /// request of that same kind.
    /// </summary>
    private CancellationTokenSource _meCts;
    private CancellationTokenSource _historyCts;
    private CancellationTokenSource _applyCts;
    private CancellationTokenSource _claimCts;
    /// <summary>
    /// Number of requests between BeginBusy and EndBusy; the loading overlay stays up while it is
    /// above zero.
    /// </summary>
    private int _busyCount;

    /// <summary>
    /// Rest scale of the enter-code button; the heartbeat loops between this and the heartbeat
    /// scale, and stopping it snaps back here.
    /// </summary>
    private const float EnterReferralCodeButtonBaseScale = 1.5f;
    private const float EnterReferralCodeHeartbeatScale = 1.62f;

    public InviteMeDto Me { get; private set; }

    public InviteHistoryDto History { get; private set; }

    public bool IsBusy => _busyCount > 0;

    public bool IsApplyInFlight { get; private set; }

    public bool IsClaimInFlight { get; private set; }

    /// <summary>
    /// Reads 0 until a history load succeeds.
    /// </summary>
    public long ClaimableSum => History?.claimableSum ?? 0;

    // =========================================================================
    // EVENTS
    // =========================================================================

    public event Action<InviteMeDto> OnMeLoaded;
    public event Action<InviteHistoryDto> OnHistoryLoaded;
    public event Action<InviteClaimResultDto> OnClaimSucceeded;
    public event Action OnApplySucceeded;
    public event Action OnCodeEntryHidden;
    /// <summary>
    /// Carries an error id and a message; the id is 0 when ReferralErrorParser finds none in a
    /// failed result, and 2030 when ApplyAsync rejects a code that normalizes to empty.
    /// </summary>
    public event Action<int, string> OnError;

    // =========================================================================
    // UNITY
    // =========================================================================

    private void Awake()
    {
        // An inspector reference wins; otherwise the SelvoroManager singleton is used.
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.Instance;
        }

        // Prefers the manager's shared InviteApi and builds one when it has none; without a
        // manager _api stays null and dashboard, history, apply and claim calls return
        // immediately.
        _api = selvoroManager != null ? selvoroManager.inviteApi ?? new InviteApi(selvoroManager) : null;

        if (panelCanvasGroup == null)
        {
            panelCanvasGroup = GetComponent<CanvasGroup>();
        }

        if (claimButton != null)
        {
            claimButton.onClick.AddListener(OnClaimButtonClicked);
        }

        if (enterReferralCodeButton != null)
        {
            enterReferralCodeButton.onClick.AddListener(OnEnterReferralCodeButtonClicked);
        }

        if (copyCodeButton != null)
        {
            copyCodeButton.onClick.AddListener(CopyReferralCode);
        }

        if (shareCodeButton != null)
        {
            shareCodeButton.onClick.AddListener(ShareReferralCode);
        }

        // Code input visibility is governed by ReferralEligibility (account + limits), not dashboard flags.
        RefreshCodeEntryVisible();
        // History is still null here, so this leaves the claim button non-interactable until a
        // history load finds something to claim.
        RefreshClaimButton();
    }

    /// <summary>
    /// Async void because Unity calls it as a message; the entrance animation and button state are
    /// set synchronously before the network refresh starts, so the panel animates while data loads.
    /// </summary>
    private async void OnEnable()
    {
        PlayEntranceAnimation();
        RefreshEnterReferralCodeButton();
        await RefreshHubAsync();
    }

    private void OnDisable()
    {
        KillAllTweens();
        CancelPending();
        // Cancelled requests only run their finally blocks later, so the in-flight flags and the
        // busy counter are reset here to release the overlay and buttons at once.
        IsApplyInFlight = false;
        IsClaimInFlight = false;

        _busyCount = 0;
        SetLoading(false);
        RefreshClaimButton();
    }

    private async void OnApplicationPause(bool pauseStatus)
    {
        // pauseStatus is true when the app goes to the background; only a resume on an active,
        // enabled component triggers a refresh.
        if (pauseStatus || !isActiveAndEnabled)
        {
            return;
        }

        await RefreshHubAsync();
    }

    private void OnDestroy()
    {
        // Removes the four listeners Awake added, using the same method groups so each removal
        // matches its registration.
        if (claimButton != null)
        {
            claimButton.onClick.RemoveListener(OnClaimButtonClicked);
        }

        if (enterReferralCodeButton != null)
        {
            enterReferralCodeButton.onClick.RemoveListener(OnEnterReferralCodeButtonClicked);
        }

        if (copyCodeButton != null)
        {
            copyCodeButton.onClick.RemoveListener(CopyReferralCode);
        }

        if (shareCodeButton != null)
        {
            shareCodeButton.onClick.RemoveListener(ShareReferralCode);
        }

        KillAllTweens();
        CancelPending();
    }


    #region "Animation"

    private void PlayEntranceAnimation()
    {
        if (!animateOnEnable) return;

        var targetTransform = panelContainer != null ? panelContainer : transform;

        // جلوگیری از کرش دابل‌تن
        targetTransform.DOKill();
        // Starts at 82% size and scales to full over animationDuration; SetUpdate(true) runs the
        // tween on unscaled time, so it still plays when Time.timeScale is zero.
        targetTransform.localScale = Vector3.one * 0.82f;
        targetTransform.DOScale(Vector3.one, animationDuration)
            .SetEase(animationEase)
            .SetUpdate(true);

        if (panelCanvasGroup != null)
        {
            panelCanvasGroup.DOKill();
            panelCanvasGroup.alpha = 0f;
            panelCanvasGroup.DOFade(1f, animationDuration * 0.75f)
                .SetEase(Ease.OutQuad)
                .SetUpdate(true);
        }

        if (staggeredItems != null && staggeredItems.Length > 0)
        {
            for (int i = 0; i < staggeredItems.Length; i++)
            {
                var item = staggeredItems[i];
                if (item == null) continue;

                item.DOKill();
                item.localScale = Vector3.zero;
                // Item i waits 0.08 + i * staggerDelayStep seconds, so with a 0.05 step the third
                // item starts at 0.18 s; null entries are skipped but keep their index, so later
                // items keep their timing.
                item.DOScale(Vector3.one, animationDuration)
                    .SetEase(Ease.OutBack)
                    .SetDelay(0.08f + (i * staggerDelayStep))
                    .SetUpdate(true);
            }
        }
    }

    /// <summary>
    /// Kills tweens on each object this class animates, including the endless heartbeat on the
    /// enter-code button, so none keep running after disable or destroy.
    /// </summary>
    private void KillAllTweens()
    {
        var targetTransform = panelContainer != null ? panelContainer : transform;
        if (targetTransform != null) targetTransform.DOKill();
        if (panelCanvasGroup != null) panelCanvasGroup.DOKill();

        if (claimButton != null) claimButton.transform.DOKill();
        if (copyCodeButton != null) copyCodeButton.transform.DOKill();
        if (shareCodeButton != null) shareCodeButton.transform.DOKill();
        if (enterReferralCodeButton != null) enterReferralCodeButton.transform.DOKill();
        if (claimSumText != null) claimSumText.transform.DOKill();
        if (codeEntryPanel != null) codeEntryPanel.transform.DOKill();

        if (staggeredItems != null)
        {
            for (int i = 0; i < staggeredItems.Length; i++)
            {
                if (staggeredItems[i] != null) staggeredItems[i].DOKill();
            }
        }
    }
    #endregion



    // =========================================================================
    // UI EVENTS
    // =========================================================================

    private async void OnClaimButtonClicked()
    {
        // Async void button handler; ClaimAsync itself ignores clicks while a claim is in flight
        // or nothing is claimable.
        await ClaimAsync();
    }

    private void OnEnterReferralCodeButtonClicked()
    {
        // Eligibility is checked again at click time; if it has changed, the refresh hides the
        // button instead of opening anything.
        if (!ShouldShowCodeEntry())
        {
            RefreshEnterReferralCodeButton();
            return;
        }

        var ui = selvoroManager != null ? selvoroManager.uiManager : null;
        // The UI manager's referral-code panel is used only when it is registered and its
        // dictionary entry is non-null.
        if (ui != null && ui.PanelDictionary != null
            && ui.PanelDictionary.ContainsKey(PanelType.PanelProfileReferralCode208)
            && ui.PanelDictionary[PanelType.PanelProfileReferralCode208] != null)
        {
            ui.ShowPanelOnThisPanel(PanelType.PanelProfileReferralCode208);
            return;
        }

        // Fallback: local code-entry panel when the UI manager panel is unavailable.
        if (codeEntryPanel != null)
        {
            codeEntryPanel.SetActive(true);
            // Restores full scale because HideCodeEntryForCurrentUser shrinks this panel to zero
            // before deactivating it.
            codeEntryPanel.transform.localScale = Vector3.one;
        }
    }

    /// WHY: Manual input is valid only when an account is logged in or signing up, and no referrer is sent yet.
    public bool ShouldShowCodeEntry()
    {
        // Passes the id from CurrentUserId, which is 0 when neither a user nor a token is loaded.
        return ReferralEligibility.ShouldShowCodeEntry(CurrentUserId());
    }

    // =========================================================================
    // COPY & SHARE
    // =========================================================================

    public void CopyReferralCode()
    {
        // Empty until LoadMeAsync has stored a dashboard with a code, so copying does nothing
        // before then.
        var code = GetReferralCode();
        if (string.IsNullOrEmpty(code)) return;

        GUIUtility.systemCopyBuffer = code;

        if (copyCodeButton != null)
        {
            // Completing the previous punch first stops repeated taps from stacking scale offsets
            // on the button.
            copyCodeButton.transform.DOComplete();
            copyCodeButton.transform.DOPunchScale(new Vector3(0.15f, 0.15f, 0.15f), 0.25f, 5, 1f)
                .SetUpdate(true);
        }

        PopupManager.Instance.ShowToast("کد با موفقیت کپی شد!", 2f);
        SelvoroLog.Info("[Referral] Code copied: " + code);
    }

    public void ShareReferralCode()
    {
        var code = GetReferralCode();
        if (string.IsNullOrEmpty(code)) return;

        if (shareCodeButton != null)
        {
            shareCodeButton.transform.DOComplete();
            shareCodeButton.transform.DOPunchScale(new Vector3(0.15f, 0.15f, 0.15f), 0.25f, 5, 1f)
                .SetUpdate(true);
        }

        // Copy puts the bare code on the clipboard, while share puts the full formatted message
        // there.
        var shareBody = FormatShareMessage(code);
        ShareTextNative(ShareSubject, shareBody);
    }

    public string FormatShareMessage(string referralCode)
    {
        var template = string.IsNullOrWhiteSpace(shareMessageTemplate)
            ? "کد معرف من در بازی: {0}\nهمین حالا وارد شو و جایزه بگیر!"
            : shareMessageTemplate;

        // Uses the normalized code when InviteCode.Normalize returns one, otherwise the trimmed
        // input, and an empty string when the input is null.
        var normalized = InviteCode.Normalize(referralCode) ?? referralCode?.Trim() ?? "";
        return string.Format(template, normalized);
    }

    public string ShareSubject => string.IsNullOrWhiteSpace(shareSubject) ? "دعوت به بازی" : shareSubject;

    /// <summary>
    /// Places the body on the system clipboard, then shows a toast and logs the message.
    /// </summary>
    private void ShareTextNative(string subject, string body)
    {
        GUIUtility.systemCopyBuffer = body;
        PopupManager.Instance.ShowToast("پیام اشتراک گذاری با موفقیت کپی شد!", 2f);

        SelvoroLog.Info("[Referral] Share simulated (Copied to clipboard):\n" + body);
    }

    private string GetReferralCode()
    {
        // Returns empty rather than null when no dashboard or code is loaded; copy and share treat
        // empty as nothing to do.
        if (Me == null || string.IsNullOrEmpty(Me.referralCode)) return string.Empty;
        return Me.referralCode;
    }

    // =========================================================================
    // PUBLIC API
    // =========================================================================

    /// <summary>WHY: Player/invite status can change while the app is backgrounded; keep counters and eligibility fresh.</summary>
    public async Task RefreshHubAsync()
    {
        // The three loads run concurrently and WhenAll waits for all of them; each reports its own
        // API failures, so one failing load does not stop the others from binding.
        await Task.WhenAll(LoadMeAsync(), LoadHistoryAsync(), RefreshCoinMainUnitAsync());
    }

    public async Task LoadMeAsync()
    {
        if (_api == null) return;

        // Cancels any earlier dashboard request still pending; that cancellation is swallowed
        // below, so only the newest response gets bound.
        var token = Restart(ref _meCts);
        BeginBusy();

        try
        {
            var result = await _api.GetMyInvitesAsync(token);
            // Results that arrive after the component was disabled are dropped without binding or
            // raising events, while the finally block still balances the busy counter.
            if (!isActiveAndEnabled) return;

            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            Me = result.Value;
            BindMyCodeLabel();
            OnMeLoaded?.Invoke(Me);
        }
        catch (OperationCanceledException)
        {
            // نادیده گرفتن کنسل شدن
        }
        finally
        {
            EndBusy();
        }
    }

    public async Task LoadHistoryAsync()
    {
        if (_api == null) return;

        var token = Restart(ref _historyCts);
        BeginBusy();

        try
        {
            var result = await _api.GetInviteHistoryAsync(token);
            if (!isActiveAndEnabled) return;

            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            // A successful response with no body is replaced by a new InviteHistoryDto, so History
            // is not null after any successful load.
            History = result.Value ?? new InviteHistoryDto();
            BindClaimSumLabel();
            RefreshClaimButton();
            OnHistoryLoaded?.Invoke(History);
        }
        catch (OperationCanceledException)
        {
            // نادیده گرفتن کنسل شدن
        }
        finally
        {
            EndBusy();
        }
    }

    public async Task ClaimAsync()
    {
        // IsClaimInFlight blocks a second claim while one is pending; zero or negative sums are
        // never sent to the server.
        if (_api == null || IsClaimInFlight)
        {
            return;
        }

        if (History == null || History.claimableSum <= 0)
        {
            return;
        }

        // ثبت مقدار جایزه قبل از ریست شدن History
        long claimedTotal = History.claimableSum;

        var token = Restart(ref _claimCts);
        // Set before BeginBusy so the RefreshClaimButton call inside it already disables the
        // button for the duration of the request.
        IsClaimInFlight = true;
        BeginBusy();

        try
        {
            var result = await _api.ClaimInviteRewardsAsync(token);
            if (!isActiveAndEnabled) return;

            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            var claim = result.Value ?? new InviteClaimResultDto();
            // Listeners get the claim result before the coin animation and the refresh; for
            // example, a captured history sum of 500 with a returned claimedSum of 0 animates 500,
            // while a returned 480 animates 480.
            OnClaimSucceeded?.Invoke(claim);

            // استفاده از مبلغ برگشت داده شده یا مقدار ثبت شده قبل از رفرش
            long amountToAnimate = claim.claimedSum > 0 ? claim.claimedSum : claimedTotal;

            // پخش مستقیم انیمیشن پرتاب شدن سکه‌ها از دکمه کلیم
            PlayClaimAnimation(amountToAnimate);

            // Runs while IsClaimInFlight is still true, so the button stays disabled until the
            // refreshed history is in and the finally block clears the flag and re-evaluates it.
            await RefreshHubAsync();
        }
        catch (OperationCanceledException)
        {
            // نادیده گرفتن کنسل شدن
        }
        finally
        {
            IsClaimInFlight = false;
            EndBusy();
        }
    }

    private void PlayClaimAnimation(long claimedAmount)
    {
        // ۱. پرتاب سکه‌های طلایی از روی دکمه به سمت نمایشگر سکه‌ها در Toolbar
        if (CurrencyAnimationManager.Instance != null && claimedAmount > 0)
        {
            // Origin prefers the claim-sum label, then the claim button, then this object.
            Vector3 originPos = claimSumText != null
                ? claimSumText.transform.position
                : (claimButton != null ? claimButton.transform.position : transform.position);

            // Read from the main-unit list as it stands before ClaimAsync's follow-up refresh,
            // which starts only after this animation is launched.
            long currentTotalCoins = GetCurrentCoinBalance();

            CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos(
                CurrencyType.Coin,
                originPos,
                15, // تعداد سکه‌های پرتاب شده در صحنه
                (int)claimedAmount,
                currentTotalCoins
            );
        }

        // ۲. افکت تکان خوردن دکمه کلیم (یا عدد کلیم اگر دکمه نباشد)
        Transform punchTarget = claimButton != null
            ? claimButton.transform
            : (claimSumText != null ? claimSumText.transform : null);

        if (punchTarget != null)
        {
            punchTarget.DOComplete();
            punchTarget.DOPunchScale(new Vector3(0.12f, 0.12f, 0.12f), 0.35f, 7, 1f)
                .SetUpdate(true);
        }
    }

    /// <summary>
    /// Returns 0 when user data or a matching entry is missing; with several entries whose
    /// IdMainUnit is 1, the first one supplies the amount.
    /// </summary>
    private long GetCurrentCoinBalance()
    {
        var mainUnits = selvoroManager?.userData?.userMainUnit;
        if (mainUnits == null) return 0;

        var coin = mainUnits.FirstOrDefault(x => x.IdMainUnit == 1);
        return coin?.Amount ?? 0;
    }

    public async Task ApplyAsync(string code)
    {
        if (_api == null || IsApplyInFlight) return;

        // A code that normalizes to null or empty fails locally with error 2030, and no request is
        // sent.
        var normalized = InviteCode.Normalize(code);
        if (string.IsNullOrEmpty(normalized))
        {
            OnError?.Invoke(2030, ReferralErrorParser.ToFa(2030));
            return;
        }

        var token = Restart(ref _applyCts);
        // Repeated submits return at the top of this method until the flag is cleared in the
        // finally block.
        IsApplyInFlight = true;
        BeginBusy();

        try
        {
            var result = await _api.ApplyReferralCodeAsync(normalized, token);
            if (!isActiveAndEnabled) return;

            if (!result.IsSuccess)
            {
                HandleApplyFailure(result);
                return;
            }
            // By the time OnApplySucceeded fires, the pending code is cleared, the entry hide has
            // started and incoming friends have been reloaded; the hub refresh follows after the
            // event.
            ReferralPendingCode.Clear();
            HideCodeEntryForCurrentUser();
            await RefreshIncomingFriendsAsync();
            OnApplySucceeded?.Invoke();
            await RefreshHubAsync();
        }
        catch (OperationCanceledException)
        {
            // نادیده گرفتن کنسل شدن
        }
        finally
        {
            IsApplyInFlight = false;
            EndBusy();
        }
    }

    // =========================================================================
    // INTERNAL
    // =========================================================================

    private void HandleApplyFailure(ApiResult<object> result)
    {
        // Only failures the parser classifies as permanent hide the entry; the failure is still
        // reported through HandleFailure in both cases.
        if (ReferralErrorParser.ShouldHideCodeEntryPermanently(result))
        {
            HideCodeEntryForCurrentUser();
        }

        HandleFailure(result);
    }

    private void HandleFailure<T>(ApiResult<T> result)
    {
        // Cancelled results are dropped silently, matching the swallowed
        // OperationCanceledException paths in the callers.
        if (result.ErrorKind == ApiErrorKind.Cancelled) return;

        // Falls back to id 0 when the parser returns no id.
        var errorId = ReferralErrorParser.GetErrorId(result) ?? 0;
        var message = ReferralErrorParser.ToFa(result);

        OnError?.Invoke(errorId, message);
    }

    /// WHY: Successful apply (or terminal error) should persist locally so app restart never shows the box again.
    private void HideCodeEntryForCurrentUser()
    {
        // The hidden state is recorded for the current user id first, so the visibility refresh
        // below reads the updated eligibility.
        ReferralEligibility.HideCodeEntry(CurrentUserId());

        if (codeEntryPanel != null && codeEntryPanel.activeSelf)
        {
            // An open panel shrinks to zero over 0.25 seconds and only then is refreshed and
            // OnCodeEntryHidden raised; a closed panel gets both immediately.
            codeEntryPanel.transform.DOKill();
            codeEntryPanel.transform.DOScale(Vector3.zero, 0.25f)
                .SetEase(Ease.InBack)
                .SetUpdate(true)
                .OnComplete(() =>
                {
                    RefreshCodeEntryVisible();
                    OnCodeEntryHidden?.Invoke();
                });
        }
        else
        {
            RefreshCodeEntryVisible();
            OnCodeEntryHidden?.Invoke();
        }
    }

    private void RefreshCodeEntryVisible()
    {
        RefreshEnterReferralCodeButton();

        if (codeEntryPanel == null)
        {
            return;
        }

        // This only hides the panel; showing it is left to the enter-code button click.
        if (!ShouldShowCodeEntry())
        {
            codeEntryPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Shows and pulses the enter-code button while the current user may still enter a code, and
    /// otherwise stops the pulse and hides the button.
    /// </summary>
    private void RefreshEnterReferralCodeButton() {
        if (enterReferralCodeButton == null)
        {
            return;
        }

        if (!ShouldShowCodeEntry())
        {
            StopEnterReferralCodeHeartbeat();
            enterReferralCodeButton.gameObject.SetActive(false);
            return;
        }

        enterReferralCodeButton.gameObject.SetActive(true);
        enterReferralCodeButton.interactable = true;
        PlayEnterReferralCodeHeartbeat();
    }

    private void PlayEnterReferralCodeHeartbeat()
    {
        if (enterReferralCodeButton == null)
        {
            return;
        }

        var t = enterReferralCodeButton.transform;
        // Killing first and resetting to the 1.5 base scale keeps repeated calls from stacking
        // loops; the endless yoyo then swings between 1.5 and 1.62 every 0.55 seconds on unscaled
        // time.
        t.DOKill();
        t.localScale = Vector3.one * EnterReferralCodeButtonBaseScale;
        t.DOScale(EnterReferralCodeHeartbeatScale, 0.55f)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo)
            .SetUpdate(true);
    }

    private void StopEnterReferralCodeHeartbeat()
    {
        if (enterReferralCodeButton == null)
        {
            return;
        }

        var t = enterReferralCodeButton.transform;
        t.DOKill();
        t.localScale = Vector3.one * EnterReferralCodeButtonBaseScale;
    }

    private async Task RefreshIncomingFriendsAsync()
    {
        // Uses the inspector reference, else the first FriendController found in the scene; a
        // missing or inactive controller skips the reload.
        var friends = friendController != null ? friendController : FindFirstObjectByType<FriendController>();
        if (friends == null || !friends.isActiveAndEnabled)
        {
            return;
        }

        // Exceptions are logged rather than rethrown, so ApplyAsync still raises OnApplySucceeded
        // and refreshes the hub when this reload fails.
        try
        {
            await friends.LoadIncomingAsync(true);
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[Referral] incoming friends refresh failed: " + ex.Message);
        }
    }

    private async Task RefreshCoinMainUnitAsync()
    {
        // Skips silently without an API client or a loaded user, because the request needs the
        // user id.
        if (selvoroManager?.selvoroApi == null || selvoroManager.userData?.user == null)
        {
            return;
        }

        try
        {
            var mainUnits = await selvoroManager.selvoroApi.GetUserMainUnits(selvoroManager.userData.user.Id);
            // A null response leaves the cached main units unchanged, and exceptions are logged
            // and swallowed so this part never faults RefreshHubAsync.
            if (mainUnits != null)
            {
                selvoroManager.userData.userMainUnit = mainUnits;
            }
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[Referral] MainUnit refresh failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Prefers the loaded user's id, then the id carried by the token, and returns 0 when neither
    /// is available.
    /// </summary>
    private int CurrentUserId()
    {
        if (selvoroManager?.userData?.user != null)
        {
            return selvoroManager.userData.user.Id;
        }

        if (selvoroManager?.userData?.token != null)
        {
            return selvoroManager.userData.token.UserId;
        }

        return 0;
    }

    /// <summary>
    /// Each BeginBusy is paired with an EndBusy in a finally block; RefreshHubAsync raises the
    /// count to 2 for the dashboard and history loads, and the overlay hides only when the second
    /// one finishes.
    /// </summary>
    private void BeginBusy()
    {
        _busyCount++;
        SetLoading(true);
        RefreshClaimButton();
    }

    private void EndBusy()
    {
        _busyCount--;
        // Clamped because OnDisable zeroes the counter while cancelled requests still reach their
        // finally blocks and call this afterwards.
        if (_busyCount < 0) _busyCount = 0;
        if (_busyCount == 0)
        {
            SetLoading(false);
        }
        RefreshClaimButton();
    }

    private void RefreshClaimButton()
    {
        bool hasClaimable = History != null && History.claimableSum > 0 && !IsClaimInFlight;
        if (claimButton != null)
        {
            claimButton.interactable = hasClaimable;
        }
    }

    private void BindClaimSumLabel()
    {
        if (claimSumText == null) return;
        long claim = ClaimableSum;
        // N0 formats with group separators and no decimals under the current culture, so 12500
        // shows as 12,500 in an English culture; zero or negative sums show 0.
        claimSumText.text = claim > 0 ? claim.ToString("N0") : "0";
    }

    private void BindMyCodeLabel()
    {
        if (myReferralCodeText == null) return;
        myReferralCodeText.text = GetReferralCode();
    }

    private void SetLoading(bool visible)
    {
        // Without a PopupManager no overlay is shown, and busy tracking continues unchanged.
        if (PopupManager.Instance != null)
        {
            if (visible)
            {
                PopupManager.Instance.ShowLoading("Loading...");
            }
            else
            {
                PopupManager.Instance.HideLoading();
            }
        }
    }

    /// <summary>
    /// Cancels and disposes the previous source before replacing it, so the older request of the
    /// same kind is signalled to stop; the returned token belongs to the fresh source.
    /// </summary>
    private static CancellationToken Restart(ref CancellationTokenSource cts)
    {
        if (cts != null)
        {
            cts.Cancel();
            cts.Dispose();
        }
        cts = new CancellationTokenSource();
        return cts.Token;
    }

    private void CancelPending()
    {
        CancelOne(ref _meCts);
        CancelOne(ref _historyCts);
        CancelOne(ref _applyCts);
        CancelOne(ref _claimCts);
    }

    private static void CancelOne(ref CancellationTokenSource cts)
    {
        if (cts == null) return;
        cts.Cancel();
        cts.Dispose();
        // Nulling the field lets a later Restart skip this source instead of cancelling one that
        // is already disposed.
        cts = null;
    }
}
