/*
 * Drives a coin-mining screen. It fetches the mining state from the server, keeps it in State
 * together with the realtime moment it arrived, and lets the user claim accumulated coins through
 * an optional button. LoadAsync runs on every enable and on resume from pause, and ClaimAsync runs
 * from the button. Both share one CancellationTokenSource, so starting either cancels any pending
 * request, and both set the busy and claim flags that gate the button. The countdown getters
 * extrapolate the server's second counts by the realtime elapsed since arrival, and outcomes are
 * reported through the four events.
 */
using Selvoro.Model.CoinMining;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

public class CoinMiningController : MonoBehaviour
{
    #region  Variables

    [Header("Dependencies")]
    [SerializeField]
    private SelvoroManager selvoroManager;

    [Header("Optional UI hooks")]
    [SerializeField]
    private Button claimButton;

    [SerializeField]
    private GameObject unavailablePanel;

    [SerializeField]
    private GameObject loadingPanel;

    private CoinMiningApi _api;
    private CancellationTokenSource _cts;
    /// <summary>
    /// Set only while a claim is outstanding and kept apart from IsBusy, because RefreshClaimButton
    /// checks both.
    /// </summary>
    private bool _claimInFlight;

    public CoinMiningState State { get; private set; }

    public event Action<CoinMiningState> OnStateLoaded;
    public event Action<CoinMiningState> OnClaimSucceeded;
    public event Action<int, string> OnError;
    public event Action OnFeatureUnavailable;

    public bool IsBusy { get; private set; }

    public float ReceivedAtRealtime { get; private set; }

    #endregion

    #region  Unity

    private void Awake()
    {
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.Instance;
        }

        _api = new CoinMiningApi(selvoroManager);

        if (claimButton != null)
        {
            // The lambda discards the returned Task, so a click starts the claim without waiting
            // for it; ClaimAsync's own guards reject repeat clicks while it runs.
            claimButton.onClick.AddListener(() => { ClaimAsync(); });
        }
    }

    private async void OnEnable()
    {
        await LoadAsync();
    }

    private void OnDisable()
    {
        // Cancelling and clearing both flags lets the next OnEnable start clean; a request still
        // returning sees isActiveAndEnabled false and drops its result.
        CancelPending();
        _claimInFlight = false;
        IsBusy = false;
    }

    private void OnDestroy()
    {
        if (claimButton != null)
        {
            // RemoveAllListeners drops every listener added from script on this button, not only
            // the one added in Awake.
            claimButton.onClick.RemoveAllListeners();
        }

        CancelPending();
    }

    private async void OnApplicationPause(bool pauseStatus)
    {
        // Only resuming (pauseStatus false) reloads, and only while the component is active.
        if (!pauseStatus && isActiveAndEnabled)
        {
            await LoadAsync();
        }
    }

    #endregion

    #region  Methods

    public async Task LoadAsync()
    {
        if (_api == null)
        {
            return;
        }

        // The newest request wins. A cancelled one ends either in the OperationCanceledException
        // catch or as a Cancelled result that HandleFailure ignores.
        CancelPending();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        IsBusy = true;
        SetLoading(true);
        SetClaimInteractable(false);

        try
        {
            var result = await _api.GetCoinMiningAsync(ct);
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            ApplyState(result.Value);
            OnStateLoaded?.Invoke(State);
        }
        catch (OperationCanceledException)
        {
            //ignore
        }
        finally
        {
            // The finally block runs on every exit, including the early returns, so the loading
            // panel hides and the button is recomputed from State.
            IsBusy = false;
            SetLoading(false);
            RefreshClaimButton();
        }
    }

    public async Task ClaimAsync()
    {
        if (_api == null || State == null)
        {
            return;
        }

        // These guards repeat the RefreshClaimButton condition, so a call from code obeys the same
        // rules as the button.
        if (!State.canClaim || State.currentCoins <= 0)
        {
            return;
        }

        if (_claimInFlight || IsBusy)
        {
            return;
        }

        CancelPending();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        _claimInFlight = true;
        IsBusy = true;
        SetClaimInteractable(false);
        SetLoading(true);

        try
        {
            var result = await _api.ClaimCoinMiningAsync(ct);
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (!result.IsSuccess)
            {
                HandleFailure(result);

                var errorId = CoinMiningErrorParser.GetErrorId(result);
                // For error id 1701 the state is reloaded after the failure is reported.
                // _claimInFlight is cleared first, so the reload's closing RefreshClaimButton is
                // not blocked by it.
                if (errorId == 1701)
                {
                    _claimInFlight = false;
                    await LoadAsync();
                }

                return;
            }

            ApplyState(result.Value);
            OnClaimSucceeded?.Invoke(State);

            DailyRewardsAttentionIndicator.NotifyRewardsChanged();

            // Main units are refetched only when the reply carries a claimed amount; a failure
            // there is logged and is not reported through OnError.
            if (State.HasClaimedAmount)
            {
                await RefreshCoinMainUnitAsync();
            }
        }
        catch (OperationCanceledException)
        {
            //ignore
        }
        finally
        {
            _claimInFlight = false;
            IsBusy = false;
            SetLoading(false);
            RefreshClaimButton();
        }
    }

    public void ApplyState(CoinMiningState state)
    {
        State = state;
        // This stamp lets the countdown getters tick between server replies; realtimeSinceStartup
        // keeps running when Time.timeScale is zero.
        ReceivedAtRealtime = Time.realtimeSinceStartup;

        // A successful state hides the unavailable panel that HandleFailure may have shown for
        // error 1702.
        SetUnavailableVisible(false);
        RefreshClaimButton();
    }

    public int GetRemainingSecondsToNextCoin()
    {
        if (State == null)
        {
            return 0;
        }

        // Example: secondsToNextCoin 30 with 12.4 s of realtime since arrival gives 17.6, rounded
        // up to 18; after 30 s the result clamps to 0.
        var elapsed = Time.realtimeSinceStartup - ReceivedAtRealtime;
        return Mathf.Max(0, Mathf.CeilToInt(State.secondsToNextCoin - elapsed));
    }

    public int GetRemainingSecondsToFull()
    {
        if (State == null)
        {
            return 0;
        }

        var elapsed = Time.realtimeSinceStartup - ReceivedAtRealtime;
        return Mathf.Max(0, Mathf.CeilToInt(State.secondsToFull - elapsed));
    }

    public int GetRemainingBoostSeconds()
    {
        if (State == null
            || string.IsNullOrEmpty(State.boostExpiresAt)
            || string.IsNullOrEmpty(State.serverUtcNow))
        {
            return 0;
        }

        if (!TryParseUtc(State.boostExpiresAt, out var expires)
            || !TryParseUtc(State.serverUtcNow, out var serverNow))
        {
            return 0;
        }

        // The remaining boost comes from two server timestamps, so the device clock plays no part.
        // An expiry 600 s after serverUtcNow with 100.2 s elapsed gives 499.8, rounded up to 500.
        var fromServer = (expires - serverNow).TotalSeconds;
        var elapsed = Time.realtimeSinceStartup - ReceivedAtRealtime;
        return Mathf.Max(0, Mathf.CeilToInt((float)(fromServer - elapsed)));
    }

    private void HandleFailure(ApiResult<CoinMiningState> result)
    {
        // A cancelled request reports nothing, and an auth failure reports id 0 with a fixed text.
        if (result.ErrorKind == ApiErrorKind.Cancelled)
        {
            return;
        }

        if (result.ErrorKind == ApiErrorKind.Auth)
        {
            OnError?.Invoke(0, "Authentication failed");
            return;
        }

        if (CoinMiningErrorParser.TryParse(result, out var error))
        {
            // Id 1702 is the only case that shows the unavailable panel and fires
            // OnFeatureUnavailable. OnError still follows with the parsed title, or with the raw
            // error text when the title is null.
            if (error.id == 1702)
            {
                SetUnavailableVisible(true);
                OnFeatureUnavailable?.Invoke();
            }

            OnError?.Invoke(error.id, error.title ?? result.Error);
            return;
        }

        // Without a parseable error body the reported id is 0.
        OnError?.Invoke(0, result.Error ?? "Unknown error");
    }

    private async Task RefreshCoinMainUnitAsync()
    {
        // Skipped without a logged-in user; a null reply leaves the stored main units unchanged.
        if (selvoroManager?.selvoroApi == null || selvoroManager.userData?.user == null)
        {
            return;
        }

        try
        {
            var units = await selvoroManager.selvoroApi
                .GetUserMainUnits(selvoroManager.userData.user.Id);

            if (units != null)
            {
                selvoroManager.userData.userMainUnit = units;
            }
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[CoinMining] MainUnit refresh failed: " + ex.Message,null);
        }
    }

    private void RefreshClaimButton()
    {
        // The button is usable only with a loaded, claimable state holding at least one coin and
        // no request running.
        var interactable = State != null
                           && State.canClaim
                           && State.currentCoins > 0
                           && !_claimInFlight
                           && !IsBusy;

        SetClaimInteractable(interactable);
    }

    private void SetClaimInteractable(bool interactable)
    {
        if (claimButton != null)
        {
            claimButton.interactable = interactable;
        }
    }

    private void SetLoading(bool visible)
    {
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(visible);
        }
    }

    private void SetUnavailableVisible(bool visible)
    {
        if (unavailablePanel != null)
        {
            unavailablePanel.SetActive(visible);
        }
    }

    private void CancelPending()
    {
        if (_cts == null)
        {
            return;
        }

        _cts.Cancel();
        _cts.Dispose();
        _cts = null;
    }

    private static bool TryParseUtc(string value, out DateTime utc)
    {
        // AssumeUniversal reads a string with no zone as UTC, and AdjustToUniversal converts one
        // with an offset to UTC, so both timestamps compare on one basis. A failed parse makes the
        // boost countdown 0.
        return DateTime.TryParse(
            value,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out utc);
    }

    #endregion
}
