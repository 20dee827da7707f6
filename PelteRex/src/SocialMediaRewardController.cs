/*
 * Drives a social media reward panel. It loads the reward list when enabled or resumed, keeps a
 * local copy in _items, opens follow links and sends claims. It reports results through C# events
 * and the optional loading, empty and unavailable panels. Loads and claims share one
 * CancellationTokenSource, so starting either one cancels the request still running, and disabling
 * the component cancels it too. A successful claim replaces the whole list through ApplyState. A
 * failed claim becomes an OnError call in HandleFailure, and then, depending on the error id, the
 * item is marked claimed, dropped, or blocked from further claims.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.SocialMediaReward;
using UnityEngine;

public class SocialMediaRewardController : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField]
    private SelvoroManager selvoroManager;

    [Header("Optional UI hooks")]
    [SerializeField]
    private GameObject emptyPanel;

    [SerializeField]
    private GameObject unavailablePanel;

    [SerializeField]
    private GameObject loadingPanel;

    /// <summary>
    /// OnStateLoaded fires after every list change, including local edits. OnError carries the
    /// parsed error id (0 when there is none) and a message. OnCatalogEmpty and
    /// OnFeatureUnavailable fire together whenever a loaded list is empty.
    /// </summary>
    public event Action<IReadOnlyList<SocialMediaRewardItem>> OnStateLoaded;
    public event Action<SocialMediaRewardItem, IReadOnlyList<SocialMediaRewardItem>> OnClaimSucceeded;
    public event Action<int, string> OnError;
    public event Action OnCatalogEmpty;
    public event Action OnFeatureUnavailable;

    /// <summary>
    /// ApplyState replaces this local copy wholesale, and MarkLocalClaimed and RemoveLocalItem edit
    /// it in place between loads.
    /// </summary>
    private readonly List<SocialMediaRewardItem> _items = new List<SocialMediaRewardItem>();
    /// <summary>
    /// Holds ids whose claim failed with the ShouldDisableClaim error. They stay blocked until the
    /// next ApplyState clears the set.
    /// </summary>
    private readonly HashSet<int> _claimBlockedIds = new HashSet<int>();

    private SocialMediaRewardApi _api;
    /// <summary>
    /// Belongs to whichever load or claim started last. CancelPending cancels and disposes it
    /// before a new one is created.
    /// </summary>
    private CancellationTokenSource _cts;
    /// <summary>
    /// Stops a second claim from starting while one is running. Loads never set it.
    /// </summary>
    private bool _claimInFlight;

    public IReadOnlyList<SocialMediaRewardItem> Items => _items;

    public bool HasLoaded { get; private set; }
    public bool IsBusy { get; private set; }
    /// <summary>
    /// 0 means no claim is running, which works because ClaimAsync rejects ids of 0 or below.
    /// </summary>
    public int ClaimingId { get; private set; }

    private void Awake()
    {
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.Instance;
        }

        _api = new SocialMediaRewardApi(selvoroManager);
        SelvoroLog.Log($"<color=cyan>[SocialReward] Awake initialized. Api is null? {_api == null}</color>");
    }

    /// <summary>
    /// Unity calls this as async void. LoadAsync catches its own exceptions, so none escape here.
    /// </summary>
    private async void OnEnable()
    {
        SelvoroLog.Log("<color=cyan>[SocialReward] OnEnable called -> triggering LoadAsync</color>");
        await LoadAsync();
    }

    private void OnDisable()
    {
        // Cancels a pending load or claim so its late answer is dropped. It also resets the claim
        // state so a re-enabled panel can claim again.
        CancelPending();
        _claimInFlight = false;
        ClaimingId = 0;
        IsBusy = false;
    }

    private void OnDestroy()
    {
        CancelPending();
    }

    private async void OnApplicationPause(bool pauseStatus)
    {
        // Reloads only when the app comes back (pauseStatus false) while the component is still
        // active.
        if (!pauseStatus && isActiveAndEnabled)
        {
            SelvoroLog.Log("<color=cyan>[SocialReward] Resumed from pause -> Reloading</color>");
            await LoadAsync();
        }
    }

    public async Task LoadAsync()
    {
        if (_api == null)
        {
            SelvoroLog.Error("<color=red>[SocialReward] LoadAsync aborted: _api is null!</color>");
            return;
        }

        // A newer load supersedes an older one. The old token is cancelled, so the old response
        // hits the check after the await and is discarded.
        CancelPending();
        _cts = new CancellationTokenSource();
        CancellationToken token = _cts.Token;

        IsBusy = true;
        SetLoading(true);

        SelvoroLog.Log("<color=yellow>[SocialReward] LoadAsync: Sending GET request...</color>");

        try
        {
            ApiResult<List<SocialMediaRewardItem>> result = await _api.GetSocialMediaRewardsAsync(token);

            // The response is dropped if the panel was disabled, or if a newer load or claim
            // cancelled this token during the request. Applying it would overwrite fresher state.
            if (!isActiveAndEnabled || token.IsCancellationRequested)
            {
                SelvoroLog.Log("<color=gray>[SocialReward] Panel was closed/disabled before response arrived (Normal).</color>");
                return;
            }

            if (!result.IsSuccess)
            {
                SelvoroLog.Error($"<color=red>[SocialReward] GET Request Failed! Kind: {result.ErrorKind}, Error: {result.Error}</color>");
                HandleFailure(result);
                return;
            }

            // A success with a null Value counts as 0 items, and ApplyState then treats it as an
            // empty catalog.
            int count = result.Value?.Count ?? 0;
            SelvoroLog.Log($"<color=green>[SocialReward] GET Success! Received {count} items from API.</color>");

            ApplyState(result.Value);
            RaiseLoadedEvents();
        }
        catch (OperationCanceledException)
        {
            SelvoroLog.Log("<color=gray>[SocialReward] LoadAsync operation cancelled.</color>");
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"<color=red>[SocialReward] Unexpected Exception in LoadAsync: {ex.Message}\n{ex.StackTrace}</color>");
        }
        finally
        {
            IsBusy = false;
            // The loading panel is hidden only while the component is active.
            if (isActiveAndEnabled)
            {
                SetLoading(false);
            }
        }
    }

    /// <summary>
    /// Returns false without opening anything when the id is not in the loaded list or the item
    /// reports no valid link.
    /// </summary>
    public bool OpenFollowLink(int id)
    {
        SocialMediaRewardItem item = FindItem(id);
        if (item == null || !item.HasValidLink)
        {
            SelvoroLog.Warning($"<color=orange>[SocialReward] Cannot open link for ID={id}. Item or link invalid.</color>");
            return false;
        }

        SelvoroLog.Log($"<color=cyan>[SocialReward] Opening link for ID={id}.</color>");
        Application.OpenURL(item.link);
        return true;
    }

    /// <summary>
    /// Guards run in order: a positive id, not already claimed, not blocked, and a valid link. An
    /// id missing from _items still goes to the server, because a null item only skips the claimed
    /// and link checks.
    /// </summary>
    public async Task ClaimAsync(int id)
    {
        if (_api == null || id <= 0)
        {
            return;
        }

        SocialMediaRewardItem item = FindItem(id);
        if (item != null && item.claimed)
        {
            SelvoroLog.Warning($"<color=orange>[SocialReward] Claim aborted: ID={id} already claimed.</color>");
            return;
        }

        if (_claimBlockedIds.Contains(id))
        {
            SelvoroLog.Warning($"<color=orange>[SocialReward] Claim aborted: ID={id} is in blocklist.</color>");
            return;
        }

        if (item != null && !item.HasValidLink)
        {
            return;
        }

        // A running load (the reload on return from the followed link) does not block the claim: it is cancelled
        // below, and the claim's answer carries the full list.
        if (_claimInFlight)
        {
            SelvoroLog.Warning("<color=orange>[SocialReward] Claim aborted: Busy or claim in flight.</color>");
            return;
        }

        // Cancels any running load so its older list cannot overwrite the list this claim returns.
        CancelPending();
        _cts = new CancellationTokenSource();

        _claimInFlight = true;
        ClaimingId = id;
        IsBusy = true;
        SetLoading(true);

        SelvoroLog.Log($"<color=yellow>[SocialReward] Starting ClaimAsync for ID: {id}</color>");

        try
        {
            ApiResult<List<SocialMediaRewardItem>> result =
                await _api.ClaimSocialMediaRewardAsync(id, _cts.Token);

            // Once the component is inactive nothing is applied or raised, but the finally block
            // still resets the claim flags.
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (!result.IsSuccess)
            {
                SelvoroLog.Error($"<color=red>[SocialReward] Claim Failed for ID={id}! Error: {result.Error}</color>");
                // HandleFailure raises OnError first. The checks below then add the local
                // follow-up for the three known error ids.
                HandleFailure(result);

                if (SocialMediaRewardErrorParser.IsAlreadyClaimed(result))
                {
                    // The claim flags are cleared before the reload so the item no longer shows as
                    // being claimed while the fresh list loads. The finally block clears them
                    // again afterwards.
                    MarkLocalClaimed(id);
                    _claimInFlight = false;
                    ClaimingId = 0;
                    await LoadAsync();
                    return;
                }

                if (SocialMediaRewardErrorParser.ShouldRefreshCatalog(result))
                {
                    // The item is dropped locally at once, and the reload then brings the current
                    // catalog.
                    RemoveLocalItem(id);
                    _claimInFlight = false;
                    ClaimingId = 0;
                    await LoadAsync();
                    return;
                }

                if (SocialMediaRewardErrorParser.ShouldDisableClaim(result))
                {
                    // The id stays unclaimable until the next ApplyState. Raising OnStateLoaded
                    // lets listeners re-check CanInteract, which now returns false for this id.
                    _claimBlockedIds.Add(id);
                    SelvoroLog.Warning($"[SocialMediaReward] invalid reward config for id={id}");
                    OnStateLoaded?.Invoke(_items);
                    return;
                }

                // Any other failure leaves the list unchanged, and the user sees only the OnError
                // message.
                return;
            }

            SelvoroLog.Log($"<color=green>[SocialReward] Claim Succeeded for ID: {id}!</color>");
            // The claim answer carries the whole list, so it replaces _items and clears the
            // blocklist just as a load does.
            ApplyState(result.Value);

            // The item is looked up after ApplyState so the event gets the updated entry. It is
            // null if the returned list lacks this id.
            SocialMediaRewardItem claimedItem = FindItem(id);
            OnClaimSucceeded?.Invoke(claimedItem, _items);
            RaiseLoadedEvents();

            // Failures in this refresh are only logged, so the claim still counts as successful.
            await RefreshMainUnitsAsync();
        }
        catch (OperationCanceledException)
        {
            SelvoroLog.Warning("<color=orange>[SocialReward] ClaimAsync was cancelled.</color>");
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"<color=red>[SocialReward] Exception in ClaimAsync: {ex.Message}</color>");
        }
        finally
        {
            _claimInFlight = false;
            ClaimingId = 0;
            IsBusy = false;
            SetLoading(false);
        }
    }

    /// <summary>
    /// Blocked ids are refused first. Otherwise the item must be loaded, report CanClaim and have a
    /// valid link.
    /// </summary>
    public bool CanInteract(int id)
    {
        if (_claimBlockedIds.Contains(id))
        {
            return false;
        }

        SocialMediaRewardItem item = FindItem(id);
        return item != null && item.CanClaim && item.HasValidLink;
    }

    /// <summary>
    /// A null list is treated as empty. Every call sets HasLoaded, unblocks all ids and hides the
    /// unavailable panel, and it shows the empty panel only for zero items.
    /// SocialMediaRewardSort.Apply runs on _items, never on the caller's list object.
    /// </summary>
    public void ApplyState(List<SocialMediaRewardItem> items)
    {
        _items.Clear();
        if (items != null)
        {
            _items.AddRange(items);
        }

        SocialMediaRewardSort.Apply(_items);
        HasLoaded = true;
        _claimBlockedIds.Clear();

        bool isEmpty = _items.Count == 0;
        SelvoroLog.Log($"<color=cyan>[SocialReward] ApplyState finished. Items in list: {_items.Count}, IsEmpty: {isEmpty}</color>");

        SetEmptyVisible(isEmpty);
        SetUnavailableVisible(false);
    }

    /// <summary>
    /// Scans linearly and returns the first entry with a matching id, skipping null entries. It
    /// returns null when nothing matches, including before any load.
    /// </summary>
    public SocialMediaRewardItem FindItem(int id)
    {
        for (int i = 0; i < _items.Count; i++)
        {
            SocialMediaRewardItem item = _items[i];
            if (item != null && item.id == id)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// OnStateLoaded always fires, even for an empty list. An empty list then also fires
    /// OnCatalogEmpty and OnFeatureUnavailable.
    /// </summary>
    private void RaiseLoadedEvents()
    {
        int subscribers = OnStateLoaded != null ? OnStateLoaded.GetInvocationList().Length : 0;
        SelvoroLog.Log($"<color=cyan>[SocialReward] RaiseLoadedEvents firing. Subscribers count: {subscribers}</color>");

        OnStateLoaded?.Invoke(_items);

        if (_items.Count == 0)
        {
            SelvoroLog.Warning("<color=orange>[SocialReward] List is empty -> Firing OnCatalogEmpty / OnFeatureUnavailable</color>");
            OnCatalogEmpty?.Invoke();
            OnFeatureUnavailable?.Invoke();
        }
    }

    /// <summary>
    /// Does nothing, and raises no event, when the id is not loaded. An existing claimedDate is
    /// kept; otherwise the current UTC time is stored in the round-trip "o" format.
    /// </summary>
    private void MarkLocalClaimed(int id)
    {
        SocialMediaRewardItem item = FindItem(id);
        if (item == null)
        {
            return;
        }

        item.claimed = true;
        if (string.IsNullOrEmpty(item.claimedDate))
        {
            item.claimedDate = DateTime.UtcNow.ToString("o");
        }

        // SocialMediaRewardSort.Apply runs again after claimed changes, as ApplyState runs it
        // after each list change.
        SocialMediaRewardSort.Apply(_items);
        OnStateLoaded?.Invoke(_items);
    }

    /// <summary>
    /// Removes every entry with that id, duplicates included. The event fires even when nothing was
    /// removed.
    /// </summary>
    private void RemoveLocalItem(int id)
    {
        _items.RemoveAll(item => item != null && item.id == id);
        OnStateLoaded?.Invoke(_items);
    }

    /// <summary>
    /// Cancelled results raise nothing. Auth errors report id 0 with ToFa's text for the result. A
    /// parseable error body reports its id with ToFa's text for that id. Anything else reports id 0
    /// with the raw Error string, or "Unknown error" when that is null.
    /// </summary>
    private void HandleFailure(ApiResult<List<SocialMediaRewardItem>> result)
    {
        SelvoroLog.Error($"<color=red>[SocialReward] HandleFailure triggered: Kind={result.ErrorKind}, StatusCode={result.ErrorCode}, Error={result.Error}</color>");

        if (result.ErrorKind == ApiErrorKind.Cancelled)
        {
            return;
        }

        if (result.ErrorKind == ApiErrorKind.Auth)
        {
            OnError?.Invoke(0, SocialMediaRewardErrorParser.ToFa(result));
            return;
        }

        if (SocialMediaRewardErrorParser.TryParse(result, out Response error))
        {
            OnError?.Invoke(error.id, SocialMediaRewardErrorParser.ToFa(error.id));
            return;
        }

        OnError?.Invoke(0, result.Error ?? "Unknown error");
    }

    /// <summary>
    /// Skipped when the manager, its api or the logged-in user is missing. A null answer keeps the
    /// old units, and exceptions are logged instead of thrown.
    /// </summary>
    private async Task RefreshMainUnitsAsync()
    {
        if (selvoroManager?.selvoroApi == null || selvoroManager.userData?.user == null)
        {
            return;
        }

        try
        {
            System.Collections.Generic.List<UserMainUnit> units =
                await selvoroManager.selvoroApi.GetUserMainUnits(0);

            if (units != null)
            {
                selvoroManager.userData.userMainUnit = units;
            }
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning("[SocialMediaReward] MainUnit refresh failed: " + ex.Message);
        }
    }

    private void SetLoading(bool visible)
    {
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(visible);
        }
    }

    private void SetEmptyVisible(bool visible)
    {
        if (emptyPanel != null)
        {
            emptyPanel.SetActive(visible);
        }
    }

    private void SetUnavailableVisible(bool visible)
    {
        if (unavailablePanel != null)
        {
            unavailablePanel.SetActive(visible);
        }
    }

    /// <summary>
    /// Cancels, disposes and clears the source. Calling it again with no source does nothing.
    /// </summary>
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
}
