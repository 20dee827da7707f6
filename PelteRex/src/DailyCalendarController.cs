/*
 * Holds the daily calendar state loaded from the server and exposes load and claim actions, with
 * events for a loaded state, a successful claim, errors and an unavailable feature. OnEnable
 * starts a load. A claim posts through DailyCalendarApi, applies the returned state and refetches
 * the user's main units when a reward was claimed. Each request cancels the previous token source
 * before starting, while IsBusy and _claimInFlight gate claims and the optional button. Optional
 * loading and unavailable panels are toggled as requests start, end or report the feature
 * unavailable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.DailyCalendar;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// کنترلر تقویم روزانه.
/// State، Action و Event تقویم روزانه را نگه می‌دارد.
/// </summary>
public class DailyCalendarController : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private SelvoroManager selvoroManager;

    [Header("Optional UI hooks")]
    [SerializeField] private Button claimButton;
    [SerializeField] private GameObject unavailablePanel;
    [SerializeField] private GameObject loadingPanel;

    private DailyCalendarApi _api;
    private CancellationTokenSource _cts;
    /// <summary>
    /// True from a claim's start until its finally block; RefreshClaimButton reads it.
    /// </summary>
    private bool _claimInFlight;

    /// <summary>
    /// Last applied state; it is null until the first successful load, and ClaimAsync does nothing
    /// while it is null.
    /// </summary>
    public DailyCalendarState State { get; private set; }
    public bool IsBusy { get; private set; }

    public event Action<DailyCalendarState> OnStateLoaded;
    public event Action<DailyCalendarState> OnClaimSucceeded;
    public event Action<int, string> OnError;
    public event Action OnFeatureUnavailable;

    void Awake()
    {
        if (selvoroManager == null)
            selvoroManager = SelvoroManager.Instance;

        _api = new DailyCalendarApi(selvoroManager);

        if (claimButton != null)
        {
            claimButton.onClick.AddListener(() =>
            {
                _ = ClaimAsync();
            });
        }
    }

    /// <summary>
    /// async void so a load starts each time the object is enabled.
    /// </summary>
    async void OnEnable()
    {
        await LoadAsync();
    }

    void OnDisable()
    {
        // Cancels in-flight requests and clears the flags, so disabling mid-request does not leave
        // the controller busy.
        CancelPending();
        _claimInFlight = false;
        IsBusy = false;
    }

    void OnDestroy()
    {
        // RemoveAllListeners clears every listener on the button, not only the one added in Awake.
        if (claimButton != null)
            claimButton.onClick.RemoveAllListeners();

        CancelPending();
    }

    /// <summary>
    /// لود وضعیت از سرور و به‌روزرسانی UI.
    /// </summary>
    public async Task LoadAsync()
    {
        if (_api == null)
            return;

        // Cancels any earlier load or claim so only this load's token is live.
        CancelPending();
        _cts = new CancellationTokenSource();
        IsBusy = true;
        SetLoading(true);
        SetClaimInteractable(false);

        try
        {
            ApiResult<DailyCalendarState> result =
                await _api.GetDailyCalendarAsync(_cts.Token);

            // The component may have been disabled during the await; then nothing is applied,
            // though finally still resets the flags and panels.
            if (!isActiveAndEnabled)
                return;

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
        }
        finally
        {
            // Runs after success, failure, cancellation or an early return.
            IsBusy = false;
            SetLoading(false);
            RefreshClaimButton();
        }
    }

    /// <summary>
    /// ادعای پاداش روز فعلی.
    /// </summary>
    public async Task ClaimAsync()
    {
        // A claim needs a loaded state, permission to claim today and no other request in
        // progress.
        if (_api == null || State == null)
            return;

        if (!State.canClaimToday)
            return;

        if (_claimInFlight || IsBusy)
            return;

        CancelPending();
        _cts = new CancellationTokenSource();
        _claimInFlight = true;
        IsBusy = true;
        SetClaimInteractable(false);
        SetLoading(true);

        try
        {
            ApiResult<DailyCalendarState> result =
                await _api.ClaimDailyCalendarAsync(_cts.Token);

            if (!isActiveAndEnabled)
                return;

            if (!result.IsSuccess)
            {
                HandleFailure(result);

                // When the error id means today is already claimed, the state is reloaded to match
                // the server; a missing id is treated as 0. The flag is cleared first so the
                // reload can re-enable the button.
                if (DailyCalendarErrorCodes.IsAlreadyClaimedToday(
                        DailyCalendarErrorParser.GetErrorId(result) ?? 0))
                {
                    _claimInFlight = false;
                    await LoadAsync();
                }

                return;
            }

            ApplyState(result.Value);
            OnClaimSucceeded?.Invoke(State);

            // Main units are refetched only when the response carries a claimed reward.
            if (State.claimedReward != null)
            {
                await RefreshMainUnitsAsync();
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            _claimInFlight = false;
            IsBusy = false;
            SetLoading(false);
            RefreshClaimButton();
        }
    }

    /// <summary>
    /// Any applied state, including null, hides the unavailable panel and recomputes the button.
    /// </summary>
    public void ApplyState(DailyCalendarState state)
    {
        State = state;
        SetUnavailableVisible(false);
        RefreshClaimButton();
    }

    /// <summary>
    /// Cancelled results raise nothing, and auth failures report id 0. Parsed server errors report
    /// their id and title, falling back to the raw error text for the title; the unavailable panel
    /// is shown first when the id marks the feature unavailable. Anything else reports 0 with the
    /// raw error or a fixed fallback message.
    /// </summary>
    private void HandleFailure(ApiResult<DailyCalendarState> result)
    {
        if (result.ErrorKind == ApiErrorKind.Cancelled)
            return;

        if (result.ErrorKind == ApiErrorKind.Auth)
        {
            OnError?.Invoke(0, "Authentication failed");
            return;
        }

        if (DailyCalendarErrorParser.TryParse(result, out Response response))
        {
            if (DailyCalendarErrorCodes.IsFeatureUnavailable(response.id))
            {
                SetUnavailableVisible(true);
                OnFeatureUnavailable?.Invoke();
            }

            OnError?.Invoke(response.id, response.title ?? result.Error);
            return;
        }

        OnError?.Invoke(0, result.Error ?? "Unknown error");
    }

    private async Task RefreshMainUnitsAsync()
    {
        // Skips when the API or the user is missing. A failure is logged as a warning and not
        // rethrown, and a null list keeps the old one.
        if (selvoroManager?.selvoroApi == null || selvoroManager.userData?.user == null)
            return;

        try
        {
            var list = await selvoroManager.selvoroApi.GetUserMainUnits(
                selvoroManager.userData.user.Id);

            if (list != null)
                selvoroManager.userData.userMainUnit = list;
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[DailyCalendar] MainUnit refresh failed: " + ex.Message);
        }
    }

    private void RefreshClaimButton()
    {
        // Enabled only with a state that allows claiming today and no request running.
        bool canClaim = State != null &&
                        State.canClaimToday &&
                        !_claimInFlight &&
                        !IsBusy;

        SetClaimInteractable(canClaim);
    }

    private void SetClaimInteractable(bool interactable)
    {
        if (claimButton != null)
            claimButton.interactable = interactable;
    }

    private void SetLoading(bool visible)
    {
        if (loadingPanel != null)
            loadingPanel.SetActive(visible);
    }

    private void SetUnavailableVisible(bool visible)
    {
        if (unavailablePanel != null)
            unavailablePanel.SetActive(visible);
    }

    /// <summary>
    /// Cancels and disposes the current source, then nulls it so repeated calls do nothing.
    /// </summary>
    private void CancelPending()
    {
        if (_cts == null)
            return;

        _cts.Cancel();
        _cts.Dispose();
        _cts = null;
    }
}
