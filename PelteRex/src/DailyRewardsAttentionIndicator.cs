/*
 * Keeps a badge visible while the daily calendar can be claimed, mined coins have reached a
 * threshold, or the wallet holds a unit with the id in LuckySpinnerMainUnitId. A refresh fetches
 * all three sources in parallel and sets HasPendingAttention from them. Refreshes are triggered by
 * enabling, by the static NotifyRewardsChanged, by the watched panel closing, by app resume, or
 * from the context menu. Overlapping requests are merged: a call made during a running refresh
 * only marks it to run one more pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.CoinMining;
using Selvoro.Model.DailyCalendar;
using UnityEngine;

/// <summary>
/// Renders a red dot on the home daily rewards icon when calendar, mining, or spinner rewards are still available.
/// </summary>
public class DailyRewardsAttentionIndicator : MonoBehaviour
{
    /// <summary>
    /// Wallet main-unit id that HasUnusedLuckySpinnerTicket looks for.
    /// </summary>
    private const byte LuckySpinnerMainUnitId = 6;

    [Header("Dependencies")]
    [SerializeField] private SelvoroManager selvoroManager;

    [Header("UI")]
    [Tooltip("Red badge / icon GameObject. Active when any reward is still available.")]
    [SerializeField] private GameObject attentionIcon;

    [Tooltip("Optional: daily rewards hub panel. When it closes, status is refreshed.")]
    [SerializeField] private GameObject dailyRewardsPanel;

    [Header("Rules")]
    [Tooltip("Mining attention only when accrued coins are at least this amount.")]
    [SerializeField] private int miningCoinsThreshold = 50;

    [Tooltip("Also refresh when the app returns from background.")]
    [SerializeField] private bool refreshOnAppResume = true;

    private DailyCalendarApi _calendarApi;
    private CoinMiningApi _miningApi;
    private CancellationTokenSource _cts;
    private bool _wasDailyRewardsPanelActive;
    private bool _refreshRunning;
    /// <summary>
    /// Set by calls that arrive during a refresh. The do-while loop reads it to run exactly one
    /// more pass, however many calls came in.
    /// </summary>
    private bool _refreshQueued;

    /// <summary>
    /// The event is static, so one NotifyRewardsChanged call refreshes every enabled indicator in
    /// the scene.
    /// </summary>
    private static event Action Changed;

    public bool HasPendingAttention { get; private set; }

    public static void NotifyRewardsChanged()
    {
        Changed?.Invoke();
    }

    private void Awake()
    {
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.Instance;
        }

        if (selvoroManager != null)
        {
            _calendarApi = new DailyCalendarApi(selvoroManager);
            _miningApi = new CoinMiningApi(selvoroManager);
        }

        SetIconActive(false);
    }

    private async void OnEnable()
    {
        Changed += OnRewardsChanged;

        if (dailyRewardsPanel != null)
        {
            // Records the panel's starting state so that Update only reacts to a true transition
            // from active to inactive.
            _wasDailyRewardsPanelActive = dailyRewardsPanel.activeInHierarchy;
        }

        await RefreshAsync();
    }

    private void OnDisable()
    {
        Changed -= OnRewardsChanged;
        CancelPending();
    }

    private void OnDestroy()
    {
        Changed -= OnRewardsChanged;
        CancelPending();
    }

    private async void OnRewardsChanged()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        await RefreshAsync();
    }

    private async void Update()
    {
        if (dailyRewardsPanel == null)
        {
            return;
        }

        bool isActive = dailyRewardsPanel.activeInHierarchy;
        // Refreshes once, on the frame the panel becomes inactive.
        if (_wasDailyRewardsPanelActive && !isActive)
        {
            await RefreshAsync();
        }

        _wasDailyRewardsPanelActive = isActive;
    }

    private async void OnApplicationPause(bool pauseStatus)
    {
        // pauseStatus is false when the app returns to the foreground, which is the only case that
        // refreshes.
        if (pauseStatus || !refreshOnAppResume || !isActiveAndEnabled)
        {
            return;
        }

        await RefreshAsync();
    }

    [ContextMenu("Refresh Attention")]
    public async void RefreshFromContextMenu()
    {
        await RefreshAsync();
    }

    public async Task RefreshAsync()
    {
        // Example: three notifications arrive during one fetch. They set this flag three times,
        // which leads to a single extra pass.
        if (_refreshRunning)
        {
            _refreshQueued = true;
            return;
        }

        // These checks come before _refreshRunning is set, so a failed check hides the badge
        // without blocking later refreshes.
        if (_calendarApi == null || _miningApi == null || selvoroManager == null)
        {
            SetIconActive(false);
            return;
        }

        if (selvoroManager.userData?.user == null)
        {
            SetIconActive(false);
            return;
        }

        _refreshRunning = true;
        CancelPending();
        _cts = new CancellationTokenSource();
        CancellationToken ct = _cts.Token;

        try
        {
            do
            {
                _refreshQueued = false;

                Task<ApiResult<DailyCalendarState>> calendarTask = _calendarApi.GetDailyCalendarAsync(ct);
                Task<ApiResult<CoinMiningState>> miningTask = _miningApi.GetCoinMiningAsync(ct);
                Task<List<UserMainUnit>> walletTask = selvoroManager.selvoroApi != null
                    ? selvoroManager.selvoroApi.GetUserMainUnits(selvoroManager.userData.user.Id)
                    : Task.FromResult<List<UserMainUnit>>(null);

                // WhenAll throws if any of the three tasks faults. The catch below logs that, and
                // the badge keeps its previous state.
                await Task.WhenAll(calendarTask, miningTask, walletTask);

                // Stops without touching the badge if the indicator was disabled or cancelled
                // during the fetch.
                if (!isActiveAndEnabled || ct.IsCancellationRequested)
                {
                    return;
                }

                List<UserMainUnit> units = await walletTask;
                if (units != null)
                {
                    // A null wallet result keeps the previously stored unit list, and the spinner
                    // check below reads from that list.
                    selvoroManager.userData.userMainUnit = units;
                }

                bool calendarPending = false;
                ApiResult<DailyCalendarState> calendarResult = await calendarTask;
                if (calendarResult.IsSuccess && calendarResult.Value != null)
                {
                    calendarPending = calendarResult.Value.canClaimToday;
                }

                bool miningPending = false;
                ApiResult<CoinMiningState> miningResult = await miningTask;
                if (miningResult.IsSuccess && miningResult.Value != null)
                {
                    CoinMiningState state = miningResult.Value;
                    // Example: with canClaim true, 49 coins and a threshold of 50, mining is not
                    // pending.
                    miningPending = state.canClaim && state.currentCoins >= miningCoinsThreshold;
                }

                bool spinnerPending = HasUnusedLuckySpinnerTicket(selvoroManager.userData.userMainUnit);

                HasPendingAttention = calendarPending || miningPending || spinnerPending;
                SetIconActive(HasPendingAttention);
            }
            while (_refreshQueued && isActiveAndEnabled && !ct.IsCancellationRequested);
        }
        catch (OperationCanceledException)
        {
            // Ignore cancellation
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning($"[DailyRewardsAttention] Refresh failed: {ex.Message}");
        }
        finally
        {
            _refreshRunning = false;
        }
    }

    private static bool HasUnusedLuckySpinnerTicket(List<UserMainUnit> units)
    {
        if (units == null || units.Count == 0)
        {
            return false;
        }

        UserMainUnit ticketUnit = units.FirstOrDefault(u => u != null && u.IdMainUnit == LuckySpinnerMainUnitId);
        // A missing unit, or a null Amount, counts as zero tickets.
        return ticketUnit != null && (ticketUnit.Amount ?? 0L) > 0L;
    }

    private void SetIconActive(bool active)
    {
        if (attentionIcon != null)
        {
            attentionIcon.SetActive(active);
        }
    }

    private void CancelPending()
    {
        if (_cts == null)
        {
            return;
        }

        // Cancelling makes any in-flight pass stop at its post-await check, and the pass's finally
        // block then clears _refreshRunning.
        _cts.Cancel();
        _cts.Dispose();
        _cts = null;
    }
}
