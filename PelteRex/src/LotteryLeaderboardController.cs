/*
 * Shows the leaderboard for one lottery: a scrolling list of top entries, a separate row for the
 * current player, and loading, empty and error panels. Every load goes through LoadAsync, which
 * runs when the object is enabled, on SetLotteryId or on Refresh. Each call takes a new request
 * version, and its response is applied only if no newer call or disable happened meanwhile. The
 * last list built for a lottery is kept as a snapshot, so a failed refresh of that lottery leaves
 * it visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LotteryLeaderboardController : MonoBehaviour
{
    [Header("Source")]
    [SerializeField] private SelvoroManager selvoroManager;
    [SerializeField] private LotteryEventController lotteryEvent;

    [Header("List")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Transform listContainer;
    [SerializeField] private LotteryLeaderboardItemView itemPrefab;

    [Header("Current Player")]
    [SerializeField] private LotteryLeaderboardItemView meItem;

    [Header("States")]
    [SerializeField] private GameObject loadingRoot;
    [SerializeField] private GameObject emptyRoot;
    [SerializeField] private GameObject errorRoot;

    private readonly List<LotteryLeaderboardItemView> _rows = new List<LotteryLeaderboardItemView>();
    private SelvoroApi _selvoroApi;
    private int _lotteryId;
    /// <summary>
    /// Id of the lottery whose rows are on screen, or 0 when none; a load for a different id clears
    /// the rows before fetching.
    /// </summary>
    private int _shownLotteryId;
    private bool _hasSnapshot;
    /// <summary>
    /// Incremented by each load and by OnDisable; after the await, a load compares its own number
    /// with this field to know whether it is still the latest.
    /// </summary>
    private int _requestVersion;

    private void Awake()
    {
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.instance;
        }
        
        if (selvoroManager != null)
        {
            _selvoroApi = new SelvoroApi(selvoroManager);
        }
    }

    private async void OnEnable()
    {
        await LoadAsync();
    }

    private void OnDisable()
    {
        // Invalidate any in-flight request so it cannot touch a deactivated view.
        _requestVersion++;
    }

    public void SetLotteryId(int lotteryId)
    {
        _lotteryId = lotteryId;
        // Loads only while active; otherwise the stored id is used by the load that OnEnable
        // starts.
        if (isActiveAndEnabled)
        {
            LoadAsync();
        }
    }
    
    public void Refresh()
    {
        if (isActiveAndEnabled)
        {
            LoadAsync();
        }
    }

    private async System.Threading.Tasks.Task LoadAsync()
    {
        int lotteryId = ResolveLotteryId();
        int version = ++_requestVersion;

        if (lotteryId <= 0)
        {
            ClearRows();
            HideMe();
            _hasSnapshot = false;
            _shownLotteryId = 0;
            ShowState(loading: false, empty: false, error: true);
            return;
        }

        // Switching lotteries removes the old rows and the player row at once, so they are never
        // shown under the new lottery while it loads.
        if (_shownLotteryId != lotteryId)
        {
            ClearRows();
            HideMe();
            _hasSnapshot = false;
            _shownLotteryId = 0;
        }

        // For the same lottery, the old rows stay visible under the loading panel during a
        // refresh.
        ShowState(loading: true, empty: false, error: false);

        // If Awake found no manager, the client is created here on first use.
        if (_selvoroApi == null)
        {
            if (selvoroManager == null)
            {
                selvoroManager = SelvoroManager.instance;
            }

            if (selvoroManager != null)
            {
                _selvoroApi = new SelvoroApi(selvoroManager);
            }
        }

        LotteryLeaderboardResponse response = null;
        if (_selvoroApi != null)
        {
            response = await _selvoroApi.GetLotteryLeaderboard(lotteryId);
        }

        if (version != _requestVersion || !isActiveAndEnabled)
        {
            return;
        }

        if (response == null)
        {
            // When an earlier list for this lottery is on screen, a failed fetch only hides the
            // loading panel and keeps that list.
            if (_hasSnapshot)
            {
                if (loadingRoot != null) loadingRoot.SetActive(false);
                return;
            }

            ShowState(loading: false, empty: false, error: true);
            return;
        }

        if (itemPrefab == null || listContainer == null)
        {
            SelvoroLog.Warning("[LotteryLeaderboardController] Assign the scroll content and the row prefab.");
            ShowState(loading: false, empty: false, error: true);
            return;
        }

        Build(response, lotteryId);
    }

    private int ResolveLotteryId()
    {
        // The event's current lottery takes precedence; the id given to SetLotteryId is used only
        // when the event is missing or reports no positive id.
        if (lotteryEvent != null && lotteryEvent.CurrentLotteryId > 0)
        {
            return lotteryEvent.CurrentLotteryId;
        }

        return _lotteryId;
    }

    private void Build(LotteryLeaderboardResponse response, int lotteryId)
    {
        ClearRows();

        LotteryLeaderboardEntry[] entries = response.Top ?? System.Array.Empty<LotteryLeaderboardEntry>();
        int currentUserId = CurrentUserId();

        for (int i = 0; i < entries.Length; i++)
        {
            LotteryLeaderboardEntry entry = entries[i];
            if (entry == null)
            {
                continue;
            }

            LotteryLeaderboardItemView row = Instantiate(itemPrefab, listContainer);
            row.gameObject.SetActive(true);

            // An unresolved user gives id 0, and the extra check stops an entry with user id 0
            // from being marked as the player. Example: with no user data, every row binds with
            // isMe false.
            bool isMe = entry.User != null && entry.User.Id == currentUserId && currentUserId != 0;
            row.BindEntry(entry, isMe);
            _rows.Add(row);
        }

        BindMe(response.Me);

        _hasSnapshot = true;
        _shownLotteryId = lotteryId;

        // Only the top list decides the empty state; the player row alone does not count.
        bool isEmpty = _rows.Count == 0;
        ShowState(loading: false, empty: isEmpty, error: false);

        RebuildScroll();
    }

    private void BindMe(LotteryLeaderboardMe me)
    {
        if (meItem == null)
        {
            return;
        }

        if (me == null)
        {
            HideMe();
            return;
        }

        meItem.gameObject.SetActive(true);
        meItem.BindMe(me, selvoroManager != null && selvoroManager.userData != null ? selvoroManager.userData.user : null);
    }

    private int CurrentUserId()
    {
        if (selvoroManager == null || selvoroManager.userData == null || selvoroManager.userData.user == null)
        {
            return 0;
        }

        return selvoroManager.userData.user.Id;
    }

    private void ClearRows()
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            if (_rows[i] != null)
            {
                Destroy(_rows[i].gameObject);
            }
        }

        _rows.Clear();
    }

    private void HideMe()
    {
        if (meItem != null)
        {
            meItem.Clear();
            meItem.gameObject.SetActive(false);
        }
    }

    private void ShowState(bool loading, bool empty, bool error)
    {
        if (loadingRoot != null) loadingRoot.SetActive(loading);
        if (emptyRoot != null) emptyRoot.SetActive(empty);
        if (errorRoot != null) errorRoot.SetActive(error);
    }

    private void RebuildScroll()
    {
        RectTransform contentRect = listContainer as RectTransform;
        if (contentRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
        }

        if (scrollRect != null)
        {
            // A normalized vertical position of 1 is the top of the ScrollRect, so each rebuild
            // starts at the first entry.
            scrollRect.verticalNormalizedPosition = 1f;
        }
    }
}
