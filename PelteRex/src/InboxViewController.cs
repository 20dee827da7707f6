/*
 * Loads the inbox from the server, drops two banner categories, shows the rest newest first as
 * animated rows, and switches to a detail panel when a row is clicked. OpenInbox and OnEnable fade
 * the whole view in and call ShowInboxList, which calls LoadInboxList, which fetches and filters
 * into _items and then calls RenderInboxList. A row click runs OnInboxItemClicked, which fetches
 * that item's detail, fades the list out and shows the detail panel; returning from the detail
 * runs OnBackFromDetail, which reloads the list. Each server call is wrapped in the shared loading
 * popup. The canvas groups created in Awake are used without null checks afterwards, so Awake must
 * have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Selvoro.Model.Inbox;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]

public class InboxViewController : MonoBehaviour
{
    /// <summary>
    /// Items whose category equals either constant are removed in LoadInboxList before anything is
    /// shown.
    /// </summary>
    private const int BannerCategory = 10;
    private const int ShopBannerCategory = 11;

    [Header("Dependencies")]
    [SerializeField] private SelvoroManager selvoroManager;

    [Header("Buttons")]
    [SerializeField] private Button InboxPanelBackgroudCloseButton;

    [Header("Panels")]
    [SerializeField] private GameObject inboxListPanel;
    [SerializeField] private InboxDetailPanel inboxDetailPanel;

    [Header("Empty / Error State")]
    [SerializeField] private GameObject emptyStatePanel;
    [SerializeField] private RTLTextMeshPro emptyStateText;

    [Header("Animation Settings")]
    [SerializeField] private float fadeDuration = 0.25f;
    [SerializeField] private float itemStaggerDelay = 0.04f;

    [Header("List ScrollView")]
    [SerializeField] private Transform listContainer;
    [SerializeField] private GameObject inboxItemPrefab;

    [SerializeField] private InboxRedDotManager redDotManager;
    /// <summary>
    /// Holds the last filtered and sorted list; each load replaces it, and a null server reply
    /// becomes an empty list.
    /// </summary>
    private List<InboxItemDto> _items = new List<InboxItemDto>();


    private InboxApi _inboxApi;
    private CanvasGroup _canvasGroup;
    private CanvasGroup _listCanvasGroup;
    private CanvasGroup _emptyStateCanvasGroup;

    /// <summary>
    /// Makes sure the list and empty-state panels have CanvasGroups, adding them at runtime when
    /// the prefab lacks one, because later fades use these groups without null checks; the empty
    /// state starts hidden.
    /// </summary>
    private void Awake()
    {
        _inboxApi = new InboxApi(selvoroManager);
        _canvasGroup = GetComponent<CanvasGroup>();

        if (inboxListPanel != null)
        {
            _listCanvasGroup = inboxListPanel.GetComponent<CanvasGroup>();
            if (_listCanvasGroup == null)
            {
                _listCanvasGroup = inboxListPanel.AddComponent<CanvasGroup>();
            }
        }

        if (emptyStatePanel != null)
        {
            _emptyStateCanvasGroup = emptyStatePanel.GetComponent<CanvasGroup>();
            if (_emptyStateCanvasGroup == null)
            {
                _emptyStateCanvasGroup = emptyStatePanel.AddComponent<CanvasGroup>();
            }
            
            emptyStatePanel.SetActive(false);
        }

        if (InboxPanelBackgroudCloseButton != null)
        {
            InboxPanelBackgroudCloseButton.onClick.AddListener(CloseInbox);
        }
    }

    private async void OnEnable()
    {
        _canvasGroup.alpha = 0f;
        // SetUpdate(true) runs the tween on unscaled time, so the fade still plays while
        // Time.timeScale is 0.
        _canvasGroup.DOFade(1f, fadeDuration).SetUpdate(true);
        await ShowInboxList();
    }

    public async void OpenInbox()
    {
        gameObject.SetActive(true);
        _canvasGroup.alpha = 0f;
        _canvasGroup.DOFade(1f, fadeDuration).SetUpdate(true);
        await ShowInboxList();
    }

    public void CloseInbox()
    {
        // The object is deactivated only when the fade finishes, so it stays visible while fading;
        // the detail panel is hidden as well, so the next open starts on the list.
        _canvasGroup.DOFade(0f, fadeDuration).SetUpdate(true).OnComplete(() =>
        {
            gameObject.SetActive(false);
            inboxDetailPanel.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// The list fades in from alpha 0 before the data arrives; rows are filled in afterwards by
    /// LoadInboxList.
    /// </summary>
    public async Task ShowInboxList()
    {
        inboxDetailPanel.Hide();
        inboxListPanel.SetActive(true);
        _listCanvasGroup.alpha = 0f;
        _listCanvasGroup.DOFade(1f, fadeDuration).SetUpdate(true);

        await LoadInboxList();
    }

    /// <summary>
    /// The loading popup covers the whole call, and the finally block hides it on every path,
    /// including the early return and the exception path.
    /// </summary>
    public async Task LoadInboxList()
    {

        SetLoading(true);
        HideEmptyState();

        try
        {
            List<InboxItemDto> items = await _inboxApi.GetInboxItems();

            _items = items ?? new List<InboxItemDto>();

            // For example, items of category 3, 10 and 11 leave only the category 3 item; the
            // remaining items are ordered by createdAt, latest first.
            _items = _items
                .Where(x => x.category != BannerCategory && x.category != ShopBannerCategory)
                .OrderByDescending(x => x.createdAt)
                .ToList();
            if (_items.Count == 0)
            {
                // An empty render still clears rows left from an earlier load before the
                // empty-state message is shown.
                RenderInboxList(new List<InboxItemDto>());
                ShowEmptyState("صندوق پیام‌های شما خالی است.");
                return;
            }

            RenderInboxList(_items);
        }
        catch (Exception ex)
        {
            SelvoroLog.Error("LoadInboxList failed: " + ex);
            // Any failure, including one thrown while filtering, clears the rows and shows the
            // connection error text in the empty-state panel instead of the list.
            RenderInboxList(new List<InboxItemDto>());
            ShowEmptyState("خطا در دریافت اطلاعات. لطفا اتصال اینترنت خود را بررسی کنید.");
        }
        finally
        {
            SetLoading(false);
        }
    }

    /// <summary>
    /// Destroys the previous rows, then creates one prefab per item. A row without InboxItemUI is
    /// still shown and animated, but it gets no click callback.
    /// </summary>
    private void RenderInboxList(List<InboxItemDto> items)
    {
        ClearList();

        if (items == null || items.Count == 0)
        {
            return;
        }

        for (int i = 0; i < items.Count; i++)
        {
            InboxItemDto item = items[i];

            GameObject itemObj = Instantiate(inboxItemPrefab, listContainer);
            InboxItemUI itemUI = itemObj.GetComponent<InboxItemUI>();

            if (itemUI != null)
            {
                itemUI.Setup(item, OnInboxItemClicked);
            }

            CanvasGroup itemCanvasGroup = itemObj.GetComponent<CanvasGroup>();
            if (itemCanvasGroup == null)
            {
                itemCanvasGroup = itemObj.AddComponent<CanvasGroup>();
            }

            // Each row starts invisible at 85% scale and then tweens to full opacity and full
            // size.
            itemCanvasGroup.alpha = 0f;
            itemObj.transform.localScale = Vector3.one * 0.85f;

            // Staggers the rows: with itemStaggerDelay 0.04, the row at i = 3 starts after 0.12
            // seconds.
            float delay = i * itemStaggerDelay;

            itemCanvasGroup
                .DOFade(1f, fadeDuration)
                .SetDelay(delay)
                .SetUpdate(true);

            // OutBack overshoots past scale 1 slightly before settling, which gives each row a
            // small pop.
            itemObj.transform
                .DOScale(Vector3.one, fadeDuration)
                .SetDelay(delay)
                .SetEase(Ease.OutBack)
                .SetUpdate(true);
        }
    }

    /// <summary>
    /// Fetches the full detail by id instead of using the list entry. A null detail logs a warning
    /// and leaves the list on screen. The loading popup stays up until the red-dot refresh has also
    /// finished.
    /// </summary>
    private async void OnInboxItemClicked(long itemId)
    {
        SetLoading(true);
        try
        {
            InboxItemDto item = await _inboxApi.GetInboxItemDetail(itemId);
            if (item == null)
            {
                SelvoroLog.Warning("Inbox detail is null for id=" + itemId);
                return;
            }

            // The list panel is deactivated only after its fade-out completes, while the detail
            // panel is shown at once.
            _listCanvasGroup.DOFade(0f, fadeDuration)
                .SetUpdate(true)
                .OnComplete(() =>
                {
                    inboxListPanel.SetActive(false);
                });

            inboxDetailPanel.Show(item, OnBackFromDetail);

            if (redDotManager != null)
            {
                await redDotManager.RefreshAfterUserOpened();
            }
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"OnInboxItemClicked failed for id={itemId}: {ex}");
        }
        finally
        {
            SetLoading(false);
        }
    }

    /// <summary>
    /// Fades the list back in and fetches the whole list from the server again instead of reusing
    /// _items.
    /// </summary>
    private async void OnBackFromDetail()
    {
        inboxListPanel.SetActive(true);
        _listCanvasGroup.alpha = 0f;
        _listCanvasGroup.DOFade(1f, fadeDuration).SetUpdate(true);

        await LoadInboxList();
    }

    private void ClearList()
    {
        // Loops from the last child down to index 0 so the indexes stay valid while rows are
        // removed.
        for (int i = listContainer.childCount - 1; i >= 0; i--)
        {
            Transform child = listContainer.GetChild(i);

            // Stops tweens that target the row's transform, such as the scale-in, without jumping
            // them to their end, before the row is destroyed.
            child.DOKill(false);
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Does nothing when no panel is assigned. Killing the running tweens first stops a fade-out
    /// started by HideEmptyState, so its OnComplete cannot deactivate the panel after it has been
    /// shown again.
    /// </summary>
    private void ShowEmptyState(string message)
    {
        if (emptyStatePanel == null)
        {
            return;
        }

        if (emptyStateText != null)
        {
            emptyStateText.text = message;
        }

        emptyStatePanel.SetActive(true);

        _emptyStateCanvasGroup.DOKill(false);
        _emptyStateCanvasGroup.alpha = 0f;

        _emptyStateCanvasGroup
            .DOFade(1f, fadeDuration)
            .SetUpdate(true);
    }

    /// <summary>
    /// Returns early when the panel is already inactive; otherwise it fades the panel out and
    /// deactivates it at the end of the fade.
    /// </summary>
    private void HideEmptyState()
    {
        if (emptyStatePanel == null || !emptyStatePanel.activeSelf)
        {
            return;
        }

        _emptyStateCanvasGroup.DOKill(false);

        _emptyStateCanvasGroup
            .DOFade(0f, fadeDuration)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                emptyStatePanel.SetActive(false);
            });
    }
    /// <summary>
    /// Shows or hides the loading popup through the PopupManager singleton.
    /// </summary>
    private void SetLoading(bool isLoading)
    {
        if (isLoading)
        {
            PopupManager.Instance.ShowLoading("Loading...");
            return;
        }

        PopupManager.Instance.HideLoading();
    }
}
