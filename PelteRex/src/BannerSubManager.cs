using System;
using System.Collections.Generic;

/// <summary>
/// Manages banner popup queue and display with per-instance hide handler cleanup
/// </summary>
public class BannerSubManager
{
    /// <summary>
    /// Shows one banner at a time; the others wait in a priority queue and share an exclusion slot
    /// with other popup kinds.
    /// </summary>
    private readonly PopupContext context;
    private readonly PopupExclusionGroup exclusion;
    private readonly PopupPool<BannerPopup> pool;
    private readonly List<BannerRequest> requestQueue = new();
    private readonly Dictionary<BannerPopup, Action> hideHandlers = new();

    private BannerPopup currentBanner;

    public event Action<PopupBase> OnPopupShown;
    public event Action<PopupBase> OnPopupHidden;

    /// <summary>Number of requests waiting in queue</summary>
    public int QueueCount => requestQueue.Count;

    /// <summary>Whether a banner is currently showing</summary>
    public bool HasActiveBanner => currentBanner != null;

    public BannerSubManager(PopupContext context)
    {
        this.context = context;
        exclusion = context.ExclusiveGroup;

        // Initialize pool
        pool = new PopupPool<BannerPopup>(
            context.BannerPrefab,
            context.BannerContainer,
            context.BannerPoolInitialSize,
            context.BannerPoolMaxSize
        );

        // Register pump callback with the exclusion group
        exclusion.Register(TryPumpQueue);
    }

    /// <summary>
    /// Show a banner popup with the given request (queues if busy)
    /// </summary>
    public void Show(BannerRequest request)
    {
        // A null request is ignored.
        if (request == null)
        {
            return;
        }

        // Fast path: if no banner is active, try to acquire exclusive slot and show directly
        if (currentBanner == null && exclusion.TryAcquire(this))
        {
            CreateAndShow(request);
        }
        else
        {
            // Add to queue if current banner is active or slot is busy
            EnqueueByPriority(request);
        }
    }

    /// <summary>
    /// Show a banner popup with just image and optional click action
    /// </summary>
    public void Show(UnityEngine.Sprite image, Action onClick = null)
    {
        Show(new BannerRequest(image, onClick));
    }

    /// <summary>
    /// Enqueue request based on priority (higher priority goes first)
    /// </summary>
    private void EnqueueByPriority(BannerRequest request)
    {
        int insertIndex = requestQueue.Count;
        for (int i = 0; i < requestQueue.Count; i++)
        {
            // Inserts before the first request with a lower priority and after those with equal
            // priority, so equal priorities stay in arrival order (FIFO). Example: queue [High,
            // Normal] plus a new Normal gives [High, Normal, new].
            if ((int)requestQueue[i].Priority < (int)request.Priority)
            {
                insertIndex = i;
                break;
            }
        }

        requestQueue.Insert(insertIndex, request);
    }

    /// <summary>
    /// Callback from exclusion group to pump the queue
    /// </summary>
    private bool TryPumpQueue()
    {
        // If we already have a banner running, don't start another
        if (currentBanner != null || requestQueue.Count == 0)
        {
            return false;
        }

        // Ensure we can acquire the exclusive slot
        if (!exclusion.TryAcquire(this))
        {
            return false;
        }

        var next = requestQueue[0];
        requestQueue.RemoveAt(0);
        CreateAndShow(next);
        return true;
    }

    /// <summary>
    /// Actually spawn and show a banner popup
    /// </summary>
    private void CreateAndShow(BannerRequest request)
    {
        var banner = pool.Get();
        if (banner == null)
        {
            // If the pool has nothing to give, the slot is released so other managers are not
            // blocked.
            exclusion.Release(this);
            return;
        }

        currentBanner = banner;

        // Subscribe to hide event
        Action hideHandler = null;
        // The handler captures itself so it can unsubscribe on close; the dictionary lets Dispose
        // unsubscribe banners that are still open.
        hideHandler = () => OnBannerClosed(banner, hideHandler);
        hideHandlers[banner] = hideHandler;
        banner.OnHideCompleted += hideHandler;

        // Initialize
        banner.Setup(request);
        banner.Show();

        // Play Sound
        PopupSoundManager.Instance?.PlayBannerShow();

        OnPopupShown?.Invoke(banner);
    }

    /// <summary>
    /// Called when a banner closes
    /// </summary>
    private void OnBannerClosed(BannerPopup closedBanner, Action hideHandler)
    {
        if (closedBanner == null)
        {
            return;
        }

        if (hideHandler != null)
        {
            closedBanner.OnHideCompleted -= hideHandler;
        }

        hideHandlers.Remove(closedBanner);

        // Play Sound
        PopupSoundManager.Instance?.PlayBannerHide();

        // Listeners hear about the close before the banner goes back to the pool.
        OnPopupHidden?.Invoke(closedBanner);
        pool.Return(closedBanner);

        if (currentBanner == closedBanner)
        {
            currentBanner = null;
        }

        // Try to show next banner in queue
        if (currentBanner != null)
        {
            return;
        }

        // The next queued banner is shown while the slot is still held, so other groups cannot
        // come in between.
        if (requestQueue.Count > 0)
        {
            var next = requestQueue[0];
            requestQueue.RemoveAt(0);
            CreateAndShow(next);
            return;
        }

        // The slot is released only when the queue is empty.
        exclusion.Release(this);
    }

    /// <summary>Hide the current banner</summary>
    public void HideCurrent()
    {
        currentBanner?.Hide();
    }

    /// <summary>Clear all pending requests from queue</summary>
    public void ClearQueue()
    {
        // Leaves the banner that is showing now in place.
        requestQueue.Clear();
    }

    /// <summary>
    /// Dispose of all resources
    /// </summary>
    public void Dispose()
    {
        // Unsubscribe from all active banners
        foreach (var kvp in hideHandlers)
        {
            if (kvp.Key != null)
            {
                kvp.Key.OnHideCompleted -= kvp.Value;
            }
        }

        hideHandlers.Clear();

        requestQueue.Clear();
        currentBanner = null;

        exclusion.Unregister(TryPumpQueue);
        pool.Clear();
    }
}
