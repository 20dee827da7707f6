/*
 * Shows a 14-day daily reward calendar whose day blocks are filled from server state and whose
 * current day can be claimed, with a fade in and out and a countdown label. Awake creates the API
 * client and gives each block its day number and the claim callback. OnEnable fades the panel in
 * and starts one fetch, which applies the state to the blocks, updates the countdown and plays a
 * staggered intro. A claim sends the request, shows the block's success effect, reapplies the
 * returned state and signals DailyRewardsAttentionIndicator. _cts ties requests to the enabled
 * lifetime, and _remainingCts does the same for the countdown loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DG.Tweening;
using RTLTMPro;
using Selvoro.Model.DailyCalendar;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyCalendarPanelController : MonoBehaviour
{
    [Header("Dependencies")] [SerializeField]
    private SelvoroManager selvoroManager;

    [Header("Panel Fade")] [SerializeField]
    private float fadeDuration = 0.25f;

    [Header("Day Blocks (1..14)")] [SerializeField]
    private List<DailyCalendarDayBlockView> blocks = new List<DailyCalendarDayBlockView>(14);

    [Header("Animation Settings")] [SerializeField]
    private float staggerDelay = 0.05f;

    [Header("Reset Time")] [SerializeField]
    private int resetHour = 23;

    [SerializeField] private int resetMinute = 0;
    [SerializeField] private int resetSecond = 0;

    private DailyCalendarApi _api;
    private CancellationTokenSource _cts;
    private DailyCalendarState _lastState;
    /// <summary>
    /// Blocks a second fetch from OnEnable while one is still running. OnDisable clears it, so a
    /// quick re-enable can start a new fetch even if the old task, now cancelled, has not yet
    /// finished.
    /// </summary>
    private bool _refreshRunning;
    private CanvasGroup _canvasGroup;
    private Tween _fadeTween;
    private RectTransform _rectTransform;
    [SerializeField] private RTLTextMeshPro remaining;
    private CancellationTokenSource _remainingCts;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        // If no manager is found, Awake stops before _canvasGroup and _api are set. OnEnable then
        // skips the fade, and RefreshFromServer returns without fetching.
        if (selvoroManager == null)
        {
            selvoroManager = FindFirstObjectByType<SelvoroManager>();
        }

        if (selvoroManager == null)
        {
            SelvoroLog.Error("[DailyCalendarPanel] SelvoroManager پیدا نشد.");
            return;
        }

        _canvasGroup = GetComponent<CanvasGroup>();
        if (_canvasGroup == null)
        {
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        _api = new DailyCalendarApi(selvoroManager);

        for (int i = 0; i < blocks.Count; i++)
        {
            int dayNumber = i + 1;
            if (blocks[i] != null)
            {
                // Each block reports its own day number back to OnClaimClicked, which checks it
                // against the server's currentDay.
                blocks[i].Setup(dayNumber, OnClaimClicked);
            }
        }
    }

    private void OnEnable()
    {
        // Kill(false) does not fire OnComplete, so a close fade still running when the panel is
        // reopened cannot deactivate the panel afterwards.
        _fadeTween?.Kill(false);
        transform.localScale = Vector3.one; // ریست Scale که ممکن است بوسیله DOTween مقیاس شده باشد
        // پیش‌آماده‌سازی بلوک‌ها برای ورود (حالت نامرئی/دور)
        foreach (var block in blocks)
        {
            if (block != null) block.PrepareIntroAnimation();
        }

        // Each enable gets a fresh token, created before the fetch starts, because
        // RefreshFromServer does nothing while _cts is null.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = new CancellationTokenSource();

        if (_canvasGroup != null)
        {
            _canvasGroup.DOKill();
            _canvasGroup.alpha = 0f;
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            // SetUpdate(true) runs the fade on unscaled time, so it still plays while
            // Time.timeScale is 0.
            _fadeTween = _canvasGroup.DOFade(1f, fadeDuration).SetUpdate(true);
        }

        if (!_refreshRunning)
        {
            _refreshRunning = true;
            _ = OnEnableAsync();
        }
    }

    public void CloseWithFade()
    {
        _fadeTween?.Kill(false);
        if (_canvasGroup == null)
        {
            gameObject.SetActive(false);
            return;
        }

        _canvasGroup.DOKill();
        // The GameObject is only deactivated after the fade reaches zero, and OnDisable then
        // cancels the pending work.
        _fadeTween = _canvasGroup.DOFade(0f, fadeDuration)
            .SetUpdate(true)
            .OnComplete(() => { gameObject.SetActive(false); });
    }

    private async Task OnEnableAsync()
    {
        try
        {
            await RefreshFromServer(playIntro: true);
        }
        finally
        {
            // Runs even when the fetch throws or is cancelled, so a later OnEnable can fetch
            // again.
            _refreshRunning = false;
        }
    }

    private void OnDisable()
    {
        StopRemainingTimer();
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
        _refreshRunning = false;
    }

    private void OnDestroy()
    {
        StopRemainingTimer();
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }

    [ContextMenu("Refresh From Server")]
    public async Task RefreshFromServer(bool playIntro = false)
    {
        // Returns quietly when Awake found no SelvoroManager or the panel is disabled, since both
        // leave one of these null.
        if (_api == null || _cts == null) return;

        try
        {
            ApiResult<DailyCalendarState> result = await _api.GetDailyCalendarAsync(_cts.Token);
            if (result.IsSuccess && result.Value != null)
            {
                _lastState = result.Value;
                // A plain fetch always passes isInitialSetup true, and only claim results pass
                // false.
                ApplyStateToUI(_lastState, isInitialSetup: true);
                UpdateRemainingState(_lastState);

                // اجرای انیمیشن کشویی (Cascade) در هر باز شدن پنل
                if (playIntro || blocks.Any(block => block != null && block.IntroPending))
                {
                    // A block can still have an intro pending from an earlier open whose fetch
                    // failed or was cancelled, so the intro also runs without playIntro.
                    PlayCascadeIntroAnimation();
                }
            }
            else
            {
                SelvoroLog.Error(
                    $"[DailyCalendarPanel] GetDailyCalendar failed. " +
                    $"IsSuccess={result.IsSuccess}, " +
                    $"ValueNull={result.Value == null}, " +
                    $"Error={(result.Error != null ? result.Error.ToString() : "null")}");
            }
        }
        catch (OperationCanceledException)
        {
            // Ignore cancellation
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"[DailyCalendarPanel] RefreshFromServer Exception: {ex.Message}");
        }
    }

    private void PlayCascadeIntroAnimation()
    {
        // اجرای انیمیشن پدیدار شدن با تاخیر پلکانی (Cascade Delay)
        for (int i = 0; i < blocks.Count; i++)
        {
            if (blocks[i] == null) continue;
            // Each block starts staggerDelay later than the block before it. With 0.05 s, day 14
            // at index 13 starts after 0.65 s.
            float delay = i * staggerDelay;
            blocks[i].PlayIntroAnimation(delay);
        }
    }

    private async Task OnClaimClicked(int dayNumber)
    {
        if (_lastState == null) return;

        // Only the server's current day can be claimed, and only while canClaimToday is true. Any
        // other click is logged and changes nothing.
        if (dayNumber != _lastState.currentDay || !_lastState.canClaimToday)
        {
            SelvoroLog.Warning($"[DailyCalendarPanel] Claim غیرمجاز: day={dayNumber}, currentDay={_lastState.currentDay}, canClaimToday={_lastState.canClaimToday}");
            return;
        }

        SelvoroLog.Log($"[DailyCalendarPanel] در حال Claim روز {dayNumber}...");
        // Disables every block's button while the request is in flight. ApplyStateToUI on each
        // exit path then redraws the blocks from state.
        SetAllButtonsInteractable(false);

        try
        {
            ApiResult<DailyCalendarState> result = await _api.ClaimDailyCalendarAsync(_cts.Token);
            if (result.IsSuccess && result.Value != null)
            {
                _lastState = result.Value;

                // پخش انیمیشن Claim روز هدف پیش از رفرش
                DailyCalendarDayBlockView targetBlock = blocks.FirstOrDefault(b => b != null && b.DayNumber == dayNumber);
                if (targetBlock != null)
                {
                    targetBlock.PlayClaimSuccessEffect();
                    // This delay is not tied to _cts, so the redraw below still runs 350 ms later.
                    await Task.Delay(350); // کمی تاخیر برای دیدن انیمیشن قبل از رفرش
                }

                ApplyStateToUI(_lastState, isInitialSetup: false);
                UpdateRemainingState(_lastState);
                DailyRewardsAttentionIndicator.NotifyRewardsChanged();
                if (_lastState.claimedReward != null)
                {
                    SelvoroLog.Log(
                        $"[DailyCalendarPanel] Claim OK: day={_lastState.claimedReward.day} " +
                        $"unit={_lastState.claimedReward.mainUnitId} value={_lastState.claimedReward.value}");
                }
            }
            else
            {
                // On refusal, _lastState is unchanged, so the blocks are redrawn from the state
                // the panel had before the click.
                ApplyStateToUI(_lastState, isInitialSetup: false);
                UpdateRemainingState(_lastState);

                // An already-claimed refusal tells the badge to recheck.
                if (DailyCalendarErrorCodes.IsAlreadyClaimedToday(result.ErrorCode))
                {
                    SelvoroLog.Warning("[DailyCalendarPanel] جایزه امروز قبلاً دریافت شده.");
                    DailyRewardsAttentionIndicator.NotifyRewardsChanged();
                }
                else
                {
                    SelvoroLog.Error("[DailyCalendarPanel] Claim failed.");
                }
            }
        }
        catch (OperationCanceledException)
        {
            SelvoroLog.Warning("[DailyCalendarPanel] Claim canceled.");
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"[DailyCalendarPanel] Claim exception: {ex.Message}");
            ApplyStateToUI(_lastState, isInitialSetup: false);
            UpdateRemainingState(_lastState);
        }
    }
    
    private void ApplyStateToUI(DailyCalendarState state, bool isInitialSetup)
    {
        if (state == null) return;

        // ToDictionary throws if two entries share a day number. The callers' catch blocks log
        // that exception.
        Dictionary<int, DailyCalendarDay> dayMap = state.days != null
            ? state.days.ToDictionary(d => d.day, d => d)
            : new Dictionary<int, DailyCalendarDay>();

        for (int i = 0; i < blocks.Count; i++)
        {
            int dayNumber = i + 1;
            // A day missing from the server list leaves dayInfo null, and the block still receives
            // that null.
            dayMap.TryGetValue(dayNumber, out DailyCalendarDay dayInfo);

            if (blocks[i] != null)
            {
                blocks[i].ApplyState(dayInfo, state.currentDay, state.canClaimToday, isInitialSetup);
            }
        }
    }

    private void UpdateRemainingState(DailyCalendarState state)
    {
        // Always stops the previous countdown first, so at most one timer loop writes to the
        // label.
        StopRemainingTimer();

        if (remaining == null)
        {
            return;
        }

        if (state == null)
        {
            remaining.text = string.Empty;
            return;
        }

        // A claimable day shows a fixed label and starts no timer.
        if (state.canClaimToday)
        {
            remaining.text = "آماده دریافت";
            return;
        }

        _remainingCts = new CancellationTokenSource();
        _ = RunRemainingTimerAsync(_remainingCts.Token);
    }

    private async Task RunRemainingTimerAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            // The time is recomputed every second from the clock rather than counted down, so
            // ticks that are late or skipped do not cause drift.
            TimeSpan remainingTime = GetTimeUntilNextReset();
            if (remainingTime.TotalSeconds < 0)
            {
                remainingTime = TimeSpan.Zero;
            }

            if (remaining != null)
            {
                remaining.text = $" {FormatTimeSpan(remainingTime)}";
            }

            if (remainingTime <= TimeSpan.Zero)
            {
                break;
            }

            try
            {
                await Task.Delay(1000, token);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    private TimeSpan GetTimeUntilNextReset()
    {
        DateTime now = DateTime.Now;
        DateTime today = new DateTime(now.Year, now.Month, now.Day, resetHour, resetMinute, resetSecond);
        // Example with a 23:00:00 reset: at 22:30 the result is 30 minutes. At 23:10 it is 23 h 50
        // m, because the next reset is tomorrow. At exactly 23:00 the result is a full 24 hours,
        // since now < today is false.
        DateTime nextReset = now < today ? today : today.AddDays(1);

        return nextReset - now;
    }

    private string FormatTimeSpan(TimeSpan timeSpan)
    {
        // TotalHours is used so that spans of one day or more are not wrapped. For example, 24 h
        // gives 24:00:00 rather than 00:00:00.
        int hours = Mathf.Max(0, (int)timeSpan.TotalHours);
        int minutes = Mathf.Max(0, timeSpan.Minutes);
        int seconds = Mathf.Max(0, timeSpan.Seconds);

        return $"{hours:00}:{minutes:00}:{seconds:00}";
    }

    private void StopRemainingTimer()
    {
        if (_remainingCts != null)
        {
            _remainingCts.Cancel();
            _remainingCts.Dispose();
            _remainingCts = null;
        }
    }

    private void SetAllButtonsInteractable(bool interactable)
    {
        foreach (var block in blocks)
        {
            if (block == null) continue;

            // دسترسی به دکمه برای غیرفعال کردن موقت
            Button btn = block.GetComponentInChildren<Button>();
            // Only the first Button found under each block is toggled.
            if (btn != null)
            {
                btn.interactable = interactable;
            }
        }
    }
}
