/*
 * Runs the friends page: each time it is enabled it shows the main panel and reloads the summary
 * and friends from FriendController, rebuilding rows from a prefab. Typing in the search box waits
 * 500 ms after the last change before calling SearchAsync, and results arriving through
 * OnSearchLoaded are drawn only when they belong to the newest search; blank text restores the
 * cached friends list. Relationship changes refresh the page while it is active, and the hardware
 * back key closes the request panel. _searchCts marks the newest typed search and
 * _runningSearchCts the one whose SearchAsync is awaiting; results are accepted only when both are
 * the same source.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using RTLTMPro;
using System.Threading;
using System.Threading.Tasks;
using DG.Tweening;
using Selvoro.Model.Friend;

public class FriendPageManager : MonoBehaviour, IHardwareBackHandler
{
    [SerializeField] private FriendController friendController;

    [Header("Summary UI")]
    [SerializeField] private RTLTextMeshPro summaryRequestCountText;
    [SerializeField] private GameObject summaryRequestCountObject;
    [SerializeField] private GameObject mainPanel;
    [SerializeField] private GameObject requestPanel;

    [Header("Friends List UI")]
    [SerializeField] private Transform friendsContentParent;
    [SerializeField] private FriendListItemView friendItemPrefab;
    [SerializeField] private LoadingPopup loadingPopup;

    [Header("Search UI")]
    [SerializeField] private TMP_InputField searchInput;

    [Header("Empty State UI")]
    [SerializeField] private GameObject emptyListObject;
    [SerializeField] private RTLTextMeshPro emptyListText;

    private CancellationTokenSource _searchCts;
    private CancellationTokenSource _runningSearchCts;
    /// <summary>
    /// Stops a second refresh from starting while one is still awaiting.
    /// </summary>
    private bool _isLoading = false;
    /// <summary>
    /// Rows created by this page; they are destroyed before each rebuild.
    /// </summary>
    private readonly List<GameObject> _spawnedFriendItems = new List<GameObject>();

    /// <summary>
    /// Runs before OnEnable and Start, so both can use the controller found here.
    /// </summary>
    private void Awake()
    {
        if (friendController == null)
            friendController = FindFirstObjectByType<FriendController>();
    }

    private void Start()
    {
        if (searchInput != null)
        {
            searchInput.onValueChanged.AddListener(OnSearchInputChanged);
        }
        if (friendController != null)
        {
            // Kept for the object's whole life and removed in OnDestroy, unlike the relationship
            // handler, which follows enable and disable.
            friendController.OnSearchLoaded += SetupSearchResultsUI;
        }
    }

    private void OnEnable()
    {
        if (friendController == null) return;

        friendController.OnRelationshipChanged += HandleRelationshipChanged;
        // Reopening the page always returns to the main panel and refreshes.
        OpenMainPanel();
    }

    private void OnDisable()
    {
        if (friendController != null)
            friendController.OnRelationshipChanged -= HandleRelationshipChanged;

        // Stops any pending debounce when the page hides.
        CancelSearch();
    }

    private void OnDestroy()
    {
        if (searchInput != null)
        {
            searchInput.onValueChanged.RemoveListener(OnSearchInputChanged);
        }
        if (friendController != null)
        {
            friendController.OnSearchLoaded -= SetupSearchResultsUI;
            friendController.OnRelationshipChanged -= HandleRelationshipChanged;
        }

        CancelSearch();
    }

    private void HandleRelationshipChanged()
    {
        // RefreshAsync is not awaited; it returns at once when a refresh is already running.
        if (gameObject.activeInHierarchy)
            RefreshAsync();
    }

    private async void OnSearchInputChanged(string text)
    {
        // Every change cancels the previous wait, so typing "ab" quickly searches only "ab".
        CancelSearch();

        if (string.IsNullOrWhiteSpace(text))
        {
            // Blank text shows the cached list without a network call.
            SetupFriendsUI(friendController.Friends);
            return;
        }

        _searchCts = new CancellationTokenSource();
        // A local copy lets the finally block below compare against this search even after
        // _searchCts is replaced.
        var cts = _searchCts;
        var token = _searchCts.Token;

        try
        {
            // Cancelled by a newer change, this throws TaskCanceledException, which the catch
            // below swallows.
            await Task.Delay(500, token);

            if (!token.IsCancellationRequested)
            {
                loadingPopup.Show();
                // Marked before SearchAsync so results raised during the call pass the check in
                // SetupSearchResultsUI.
                _runningSearchCts = cts;
                try
                {
                    await friendController.SearchAsync(text, true);
                }
                finally
                {
                    // Cleared only if no newer search has taken the slot.
                    if (_runningSearchCts == cts) _runningSearchCts = null;
                    loadingPopup.Hide();
                }
            }
        }
        catch (TaskCanceledException)
        {
            // no-op
        }
    }

    /// <summary>
    /// After this _searchCts is null, so a still-running search's _runningSearchCts no longer
    /// matches it and its late results are dropped.
    /// </summary>
    private void CancelSearch()
    {
        if (_searchCts != null)
        {
            _searchCts.Cancel();
            _searchCts.Dispose();
            _searchCts = null;
        }
    }

    /// <summary>
    /// Null entries are skipped and do not advance the animation index.
    /// </summary>
    private void SetupSearchResultsUI(List<UserSearchResultDto> results)
    {
        // Results belong only to the search started for the current text.
        if (_runningSearchCts == null || _runningSearchCts != _searchCts) return;

        ClearFriendItems();

        if (results == null || results.Count == 0)
        {
            ShowEmptyState(true, "کسی با این مشخصات پیدا نشد.");
            return;
        }

        ShowEmptyState(false, "");
        int index = 0;
        foreach (var user in results)
        {
            if (user != null)
            {
                var item = Instantiate(friendItemPrefab, friendsContentParent);
                // Bound with no state callback, so sending or cancelling a request does not redraw
                // the list.
                item.Bind(user, friendController);

                AnimateItem(item.gameObject, index);
                _spawnedFriendItems.Add(item.gameObject);
                index++;
            }
        }
    }

    private void SetupSummaryUI(FriendSummaryDto summary)
    {
        // A null summary counts as zero, which hides the badge; the text changes only when the
        // count is positive.
        int count = summary != null ? summary.incomingRequestCount : 0;
        summaryRequestCountObject.SetActive(count > 0);

        if (count > 0)
        {
            summaryRequestCountText.text = summary.incomingRequestCount.ToString();
        }
    }

    private void ShowEmptyState(bool show, string message)
    {
        if (emptyListObject != null) emptyListObject.SetActive(show);
        if (show && emptyListText != null) emptyListText.text = message;
    }

    /// <summary>
    /// An empty or null list shows the empty-state message instead of rows.
    /// </summary>
    private void SetupFriendsUI(List<FriendDto> friends)
    {
        ClearFriendItems();

        if (friends == null || friends.Count == 0)
        {
            ShowEmptyState(true, "شما هنوز هیچ دوستی اضافه نکردید");
            return;
        }

        ShowEmptyState(false, "");
        int index = 0;
        foreach (var friend in friends)
        {
            if (friend != null)
            {
                var item = Instantiate(friendItemPrefab, friendsContentParent);
                item.Bind(friend, friendController);

                AnimateItem(item.gameObject, index);
                _spawnedFriendItems.Add(item.gameObject);
                index++;
            }
        }
    }

    public void OpenRequestPanel()
    {
        mainPanel.SetActive(false);
        requestPanel.SetActive(true);
    }

    public void OpenMainPanel()
    {
        mainPanel.SetActive(true);
        requestPanel.SetActive(false);
        RefreshAsync();
    }

    /// <summary>
    /// Returns false when the page is not active or the request panel is not showing, leaving the
    /// back press to another handler.
    /// </summary>
    public bool TryHandleHardwareBack()
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
            return false;

        if (requestPanel == null || !requestPanel.activeInHierarchy)
            return false;

        OpenMainPanel();
        return true;
    }

    /// <summary>
    /// Clears the search text without notifying, so no search starts, then loads the summary and
    /// the friends one after the other. If the page is disabled during the awaits, the rows are not
    /// rebuilt, but finally still resets the flag and hides the loading overlay.
    /// </summary>
    private async Task RefreshAsync()
    {
        if (friendController == null || _isLoading) return;
        _isLoading = true;

        try
        {
            PopupManager.Instance.ShowLoading("Loading...");

            if (searchInput != null)
            {
                searchInput.SetTextWithoutNotify("");
            }
            await friendController.LoadSummaryAsync();
            await friendController.LoadFriendsAsync(true);

            if (!isActiveAndEnabled) return;
            SetupSummaryUI(friendController.Summary);
            SetupFriendsUI(friendController.Friends);
        }
        finally
        {
            _isLoading = false;
            PopupManager.Instance.HideLoading();
        }
    }

    /// <summary>
    /// Rows grow from scale 0 to 1 over 0.4 s, staggered by 0.05 s each, so the fifth row (index 4)
    /// starts after 0.2 s.
    /// </summary>
    private void AnimateItem(GameObject item, int index)
    {
        item.transform.localScale = Vector3.zero;
        item.transform.DOScale(Vector3.one, 0.4f)
             .SetEase(Ease.OutBack)
             .SetDelay(index * 0.05f);
    }

    private void ClearFriendItems()
    {
        foreach (var item in _spawnedFriendItems)
        {
            if (item != null)
            {
                // Stops the row's pending scale tween before the object is destroyed.
                item.transform.DOKill();
                Destroy(item);
            }
        }
        _spawnedFriendItems.Clear();
    }
}
