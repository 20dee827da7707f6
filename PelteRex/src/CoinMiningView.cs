/*
 * Shows a coin-mining box. When the object is enabled it plays a panel intro animation and fetches
 * the box state through CoinMiningApi. ApplyState then stores that state with the realtime it
 * arrived and fills the texts, slider and claim button. Each frame, Update counts down the wait to
 * the next coin and any boost window locally from that snapshot, and calls Refresh once when the
 * wait reaches zero. A claim click posts to the server and applies the returned state; a positive
 * claimed amount also shows a timed message, raises OnCoinsClaimed and plays currency effects.
 * Tweens are targeted at this component so OnDisable can stop them together while cancelling
 * requests.
 */
using DG.Tweening;
using Selvoro.Model.CoinMining;
using RTLTMPro;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// View کاملاً مستقل برای ماینینگ سکه (Coin Mining).
/// فقط در صورت فعال بودن GameObject داده بارگیری می‌کند (با OnEnable/Refresh فراخوانی می‌شود).
/// </summary>
public class CoinMiningView : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private RTLTextMeshPro coinsText;       // سکه‌های فعلی
    [SerializeField] private RTLTextMeshPro capacityText;    // سقف موجودی
    [SerializeField] private RTLTextMeshPro rateText;        // نرخ در ساعت (سکه/ساعت)
    [SerializeField] private RTLTextMeshPro statusText;      // وضعیت (در حال پر شدن / کامل / ...)
    [SerializeField] private RTLTextMeshPro boostText;       // تایمر تقویت‌کننده (اختیاری)
    [SerializeField] private Slider fillSlider;              // پر شدن صندوق (0..1)
    [SerializeField] private Button claimButton;             // دکمه دریافت

    [Header("Panel Animation")]
    [SerializeField] private RectTransform panelRect;
    [SerializeField] private CanvasGroup panelCanvasGroup;   // اختیاری برای fade
    [SerializeField] private float panelInDuration = 0.35f;
    [SerializeField] private Ease panelInEase = Ease.OutBack;
    [SerializeField] private float panelStartScale = 0.85f;

    [Header("References")]
    [SerializeField] private SelvoroManager selvoroManager;        // اگر خالی بود، FindObjectOfType می‌شود

    /// <summary>
    /// Built in Awake from the resolved manager; every load and claim request goes through it.
    /// </summary>
    private CoinMiningApi coinMiningApi;

    /// <summary>
    /// Last server snapshot. It is null until the first applied state, and Update and UpdateAllUI
    /// do nothing while it is null.
    /// </summary>
    private CoinMiningState currentState;

    // ذخیره معادل realtimeSinceStartup هنگام رسیدن پاسخ سرور
    private float receivedAtRealtime;

    /// <summary>
    /// Created in OnEnable, cancelled and disposed in OnDisable, and recreated by Refresh when
    /// missing or cancelled; its token is passed to loads and claims.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;

    /// <summary>
    /// Set while a claim request is outstanding. It blocks repeat clicks, keeps the button disabled
    /// and makes the per-frame status show a claiming message.
    /// </summary>
    private bool claimInProgress;
    /// <summary>
    /// Guards the automatic refresh in UpdateTimerAndStatus so a countdown reaching zero starts
    /// only one load, until that load finishes or a state is applied.
    /// </summary>
    private bool pendingTimerRefresh;
    /// <summary>
    /// Claimable value from the previous UpdateClaimButton call, so the button pulse plays only
    /// when it changes from false to true.
    /// </summary>
    private bool lastCanClaim;
    /// <summary>
    /// Realtime until which the per-frame status update leaves the claim result message on screen;
    /// set two seconds ahead after a successful claim.
    /// </summary>
    private float claimMessageUntilRealtime;

    /// <summary>
    /// Kept so a new intro can kill the previous one before starting.
    /// </summary>
    private Sequence panelSequence;

    // Event اختیاری برای نمایش افکت/آنیمیشن بیرون از این اسکریپت
    public event Action<long> OnCoinsClaimed;
    /// <summary>
    /// Resolves the manager by scene search when none is assigned, builds the API wrapper and hooks
    /// the claim button once for the object's lifetime.
    /// </summary>
    private void Awake()
    {
        if (selvoroManager == null)
        {
            selvoroManager = FindObjectOfType<SelvoroManager>();
        }

        coinMiningApi = new CoinMiningApi(selvoroManager);

        if (claimButton != null)
        {
            claimButton.onClick.AddListener(OnClaimButtonClicked);
        }
    }

    private void OnEnable()
    {
        // A fresh token source for each enabled period, so requests from an earlier period stay
        // cancelled.
        cancellationTokenSource = new CancellationTokenSource();
        AnimatePanelIn();

        // The returned task is not awaited; LoadCoinMiningAsync catches its own exceptions.
        LoadCoinMiningAsync(cancellationTokenSource.Token);

    }

    /// <summary>
    /// Kills every tween targeted at this component (panel intro, slider, button pulse, text punch)
    /// before cancelling outstanding requests.
    /// </summary>
    private void OnDisable()
    {
        // ریست کردن پنل هنگام بسته شدن
        DOTween.Kill(this);

        // Cancelling makes pending loads return at their cancellation check; disposing and nulling
        // lets Refresh or the next OnEnable create a new source.
        cancellationTokenSource?.Cancel();
        cancellationTokenSource?.Dispose();
        cancellationTokenSource = null;
    }

    private void Update()
    {
        // Nothing ticks until a state has been applied.
        if (currentState == null)
            return;

        UpdateTimerAndStatus();
        UpdateBoostTimer();
    }
    /// <summary>
    /// Puts the panel at the start scale and zero alpha, then scales to 1 and fades to 1 together
    /// over panelInDuration. Without panelRect nothing animates, and without a canvas group only
    /// the scale runs.
    /// </summary>
    private void AnimatePanelIn()
    {
        if (panelRect == null)
            return;

        // حالت شروع
        panelRect.localScale = Vector3.one * panelStartScale;

        if (panelCanvasGroup != null)
            panelCanvasGroup.alpha = 0f;

        // Kill(false) stops a running intro without jumping it to its end values.
        panelSequence?.Kill(false);

        // Targeting this lets DOTween.Kill(this) in OnDisable stop the sequence.
        panelSequence = DOTween.Sequence()
            .SetTarget(this)
            .Join(panelRect.DOScale(1f, panelInDuration)
                .SetEase(panelInEase));

        if (panelCanvasGroup != null)
        {
            panelSequence.Join(panelCanvasGroup
                .DOFade(1f, panelInDuration)
                .SetEase(Ease.OutQuad));
        }

        panelSequence.Play();
    }
    #region Network

    /// <summary>
    /// بارگیری وضعیت صندوق از سرور
    /// </summary>
    private async Task LoadCoinMiningAsync(CancellationToken ct)
    {
        // Shows a loading message and disables the claim button until a state is applied.
        SetLoadingState();

        try
        {
            ApiResult<CoinMiningState> result =
                await coinMiningApi.GetCoinMiningAsync(ct);

            // A cancelled token after the await means the view was disabled, so nothing is written
            // to the UI.
            if (ct.IsCancellationRequested)
                return;

            // A failed result returns without applying a state or setting error text.
            if (!result.IsSuccess)
            {
                return;
            }

            ApplyState(result.Value);
        }

        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            SelvoroLog.Error(ex, this);
            SetError("خطا در دریافت وضعیت صندوق");
        }
        finally
        {
            // Clearing the flag here lets a later countdown expiry trigger another refresh,
            // whether this load succeeded, failed or was cancelled.
            pendingTimerRefresh = false;
        }
    }

    /// <summary>
    /// کلیک روی دکمه دریافت سکه‌ها
    /// </summary>
    private async void OnClaimButtonClicked()
    {
        if (claimInProgress)
            return;

        // The local snapshot is checked first; without a claimable state no request is sent and
        // only a message is shown.
        if (currentState == null || !currentState.canClaim)
        {
            SetStatus("هنوز سکه‌ای برای دریافت وجود ندارد");
            UpdateClaimButton();
            return;
        }

        // Set before the await so repeat clicks are ignored and the button stays disabled while
        // the request is out.
        claimInProgress = true;
        UpdateClaimButton();

        try
        {
            // Uses the current token source when there is one, otherwise an uncancellable token.
            ApiResult<CoinMiningState> result =
                await coinMiningApi.ClaimCoinMiningAsync(
                    cancellationTokenSource != null
                        ? cancellationTokenSource.Token
                        : CancellationToken.None);

            if (!result.IsSuccess)
            {
                return;
            }

            CoinMiningState newState = result.Value;
            ApplyState(newState);

            // A missing or zero claimed amount still applies the new state but shows no message,
            // raises no events and plays no effects.
            if (newState.claimedAmount.HasValue && newState.claimedAmount.Value > 0)
            {
                long amount = newState.claimedAmount.Value;
                // UpdateTimerAndStatus leaves this message in place for two seconds.
                claimMessageUntilRealtime = Time.realtimeSinceStartup + 2f;
                SetStatus($"+{amount:N0} سکه دریافت شد");

                OnCoinsClaimed?.Invoke(amount);
                DailyRewardsAttentionIndicator.NotifyRewardsChanged();

                PlayClaimEffect(amount);
            }
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            SelvoroLog.Error(ex, this);
            SetError("خطا در دریافت سکه‌ها");
        }
        finally
        {
            // Runs after success, failure or cancellation, so the button always reflects the
            // latest state once the claim ends.
            claimInProgress = false;
            UpdateClaimButton();
        }
    }

    #endregion

    #region UI

    /// <summary>
    /// اعمال وضعیت جدید روی View
    /// </summary>
    private void ApplyState(CoinMiningState state)
    {
        // A null state shows an error and keeps the previous snapshot.
        if (state == null)
        {
            SetError("پاسخ سرور نامعتبر است");
            return;
        }

        currentState = state;
        // This arrival time is the base for every local countdown: secondsToNextCoin and
        // serverUtcNow are read relative to it.
        receivedAtRealtime = Time.realtimeSinceStartup;
        // Cleared so the next countdown expiry can trigger a refresh.
        pendingTimerRefresh = false;

        UpdateAllUI();
        UpdateTimerAndStatus();
    }

    private void UpdateAllUI()
    {
        if (currentState == null)
            return;

        // سکه‌ها
        if (coinsText != null)
        {
            coinsText.text = currentState.currentCoins.ToString("N0");
        }

        // سقف
        if (capacityText != null)
        {
            capacityText.text = currentState.cap.ToString("N0");
        }

        // نرخ
        if (rateText != null)
        {
            // The effective rate is shown only when a boost adds extra rate; otherwise the base
            // hourly rate is shown.
            rateText.text = currentState.boostExtraRate > 0 ? $"+{currentState.effectiveRateCoinsPerHour:N0}" : $"+{currentState.rateCoinsPerHour:N0}";
        }

        // نوار پر شدن
        if (fillSlider != null)
        {
            // The range is forced to 0..1 so FillRatio maps straight onto the slider, which tweens
            // to it over 0.3 seconds.
            fillSlider.minValue = 0f;
            fillSlider.maxValue = 1f;
            fillSlider
                .DOValue(currentState.FillRatio, 0.30f)
                .SetEase(Ease.OutQuad)
                .SetTarget(this);
        }

        // دکمه
        UpdateClaimButton();

        // Boost
        UpdateBoostTimer();
    }

    /// <summary>
    /// وضعیت دکمه دریافت
    /// </summary>
    private void UpdateClaimButton()
    {
        if (claimButton == null)
            return;

        // Claimable requires no claim in flight, a state, the server's canClaim flag and a
        // positive coin count.
        bool canClaim =
            !claimInProgress &&
            currentState != null &&
            currentState.canClaim &&
            currentState.currentCoins > 0;

        claimButton.interactable = canClaim;

        // The pulse plays only on the rising edge, for example false on the last call and true
        // now. The shrink back to 1 starts when the first tween completes.
        if (canClaim && !lastCanClaim)
        {
            claimButton.transform
                .DOScale(4f, 0.12f)
                .SetEase(Ease.OutQuad)
                .OnComplete(() =>
                {
                    claimButton.transform
                        .DOScale(1f, 0.15f)
                        .SetEase(Ease.OutQuad)
                        .SetTarget(this);
                })
                .SetTarget(this);
        }

        lastCanClaim = canClaim;
    }

    /// <summary>
    /// مدیریت وضعیت هر فریم
    ///
    /// این متد روی هر فریم صدا زده می‌شود تا شمارش
    /// سکه‌ها و وضعیت صندوق به‌صورت زنده بروزرسانی شوند
    /// </summary>
    private void UpdateTimerAndStatus()
    {
        // Called every frame from Update and once from ApplyState.
        if (currentState == null || statusText == null)
            return;

        if (claimInProgress)
        {
            statusText.text = "در حال دریافت...";
            return;
        }

        // While the claim message window is open, the status text is left alone.
        if (claimMessageUntilRealtime > Time.realtimeSinceStartup)
            return;

        // Example: secondsToNextCoin of 10 and 3.4 seconds since arrival gives ceil(6.6) = 7; once
        // past the target the value is clamped to 0.
        float elapsed = Time.realtimeSinceStartup - receivedAtRealtime;

        int remainingSeconds =
            Mathf.Max(0,
                Mathf.CeilToInt(
                    currentState.secondsToNextCoin - elapsed));

        // Full and claimable states take precedence over the countdown, so neither of them
        // triggers a refresh.
        if (currentState.isFull)
        {
            statusText.text = "صندوق پر است";
            return;
        }

        if (currentState.canClaim)
        {
            statusText.text = "آماده دریافت";
            return;
        }

        // وقتی شمارنده تمام می‌شود، یک‌بار سرور را رفرش می‌کنیم
        if (remainingSeconds <= 0)
        {
            statusText.text = "در حال به‌روزرسانی...";

            // The flag stops a new load from starting every frame while the status stays at zero.
            if (!pendingTimerRefresh && !claimInProgress)
            {
                pendingTimerRefresh = true;
                Refresh();
            }

            return;
        }

        statusText.text = FormatLtrTime(remainingSeconds) ?? "";
    }

    /// <summary>
    /// تایمر تقویت‌کننده
    ///
    /// بدون درخواست جدید به سرور
    /// فقط بر اساس داده‌های دریافت‌شده قبلی محاسبه می‌شود
    /// </summary>
    private void UpdateBoostTimer()
    {
        if (boostText == null || currentState == null)
            return;

        // The boost text is hidden when there is no boost window or the expiry string does not
        // parse.
        if (!currentState.HasBoostWindow)
        {
            boostText.gameObject.SetActive(false);
            return;
        }

        // Both timestamps are read as UTC; strings without an offset are assumed to be UTC.
        if (!DateTime.TryParse(
                currentState.boostExpiresAt,
                null,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out DateTime boostEndsAt))
        {
            boostText.gameObject.SetActive(false);
            return;
        }

        float elapsed =
            Time.realtimeSinceStartup - receivedAtRealtime;

        DateTime estimatedNow;

        // Server time plus the realtime elapsed since arrival estimates the server clock; if the
        // server time does not parse, the device UTC clock is used instead.
        if (DateTime.TryParse(currentState.serverUtcNow, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime parsedServerNow))
        {
            estimatedNow = parsedServerNow.AddSeconds(elapsed);
        }
        else
        {
            estimatedNow = DateTime.UtcNow;
        }

        // Example: an expiry 30 seconds after the server time with 5 seconds elapsed leaves 25
        // seconds, shown as 00:25.
        TimeSpan remainingBoost = boostEndsAt - estimatedNow;

        if (remainingBoost.TotalSeconds <= 0)
        {
            boostText.gameObject.SetActive(false);
            return;
        }

        boostText.text = FormatLtrTime(Mathf.CeilToInt((float)remainingBoost.TotalSeconds));
        boostText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Formats as mm:ss, or hh:mm:ss from one hour up. For example, 3725 gives 01:02:05, 65 gives
    /// 01:05, and negative values become 00:00.
    /// </summary>
    private string FormatLtrTime(int totalSeconds)
    {
        totalSeconds = Mathf.Max(0, totalSeconds);

        int hours = totalSeconds / 3600;
        int minutes = (totalSeconds % 3600) / 60;
        int seconds = totalSeconds % 60;

        string time = hours > 0
            ? $"{hours:00}:{minutes:00}:{seconds:00}"
            : $"{minutes:00}:{seconds:00}";

        // Left-to-right embedding and pop-directional-formatting marks keep the digits in order
        // inside right-to-left text.
        return "\u202A" + time + "\u202C";
    }

    #endregion

    #region UI helpers

    private void SetLoadingState()
    {
        if (statusText != null)
            statusText.text = "در حال دریافت وضعیت صندوق...";

        if (claimButton != null)
            claimButton.interactable = false;
    }

    /// <summary>
    /// Like SetStatus but also disables the claim button.
    /// </summary>
    private void SetError(string message)
    {
        if (statusText != null)
            statusText.text = message;

        if (claimButton != null)
            claimButton.interactable = false;
    }

    private void SetStatus(string message)
    {
        if (statusText != null)
            statusText.text = message;
    }

    #endregion


    private void PlayClaimEffect(long amount)
    {
        // One to ten effect items: an amount of 3 gives 3, and 250 gives 10.
        int effectCount =
            (int)Mathf.Clamp(amount, 1, 10);

        // The effect starts at this view's position and is given the player's current value for
        // main unit 1.
        CurrencyAnimationManager.Instance
            .PlayFromTransformToDefaultCurrencyPos(
                CurrencyType.Coin,
                transform.position,
                effectCount,
                amount,
                GetCurrentPlayerValue(mainUnitId: 1),
                null);

        if (coinsText != null)
        {
            coinsText.transform
                .DOPunchScale(
                    Vector3.one * 0.35f,
                    0.35f,
                    10,
                    0.5f)
                .SetEase(Ease.OutQuad)
                .SetTarget(this);
        }

        SelvoroLog.Log(
            $"Coin Mining Claim Reward: {amount}");
    }

    /// <summary>
    /// Returns the Amount of the entry with the given id from the manager singleton's user data, or
    /// 0 when any step is null or no entry matches.
    /// </summary>
    private long GetCurrentPlayerValue(int mainUnitId)
    {
        var mainUnits =
            SelvoroManager.Instance?.userData?.userMainUnit;

        if (mainUnits == null)
            return 0;

        var mainUnit =
            mainUnits.FirstOrDefault(x =>
                x.IdMainUnit == mainUnitId);

        if (mainUnit == null)
            return 0;

        return mainUnit.Amount ?? 0;
    }

    /// <summary>
    /// Public reload that is ignored while the component is inactive. It recreates the token source
    /// when it is missing or cancelled, so the new load is not cancelled from the start.
    /// </summary>
    public void Refresh()
    {
        if (!isActiveAndEnabled)
            return;

        if (cancellationTokenSource == null ||
            cancellationTokenSource.IsCancellationRequested)
        {
            cancellationTokenSource =
                new CancellationTokenSource();
        }

        // The task is discarded; LoadCoinMiningAsync catches its own exceptions.
        _ = LoadCoinMiningAsync(cancellationTokenSource.Token);
    }
}
