using System;
using System.Collections.Generic;

/// <summary>
/// Manages dialog popup queue and display with conditional exclusive pump callback
/// </summary>
public class DialogSubManager
{
    /// <summary>
    /// Shows dialogs in either single or multiple mode, set by context.AllowMultipleDialogs, under
    /// the shared exclusion slot.
    /// </summary>
    private readonly PopupContext context;
    private readonly PopupExclusionGroup exclusion;
    private readonly PopupPool<DialogPopup> pool;
    private readonly List<DialogRequest> requestQueue = new();
    private readonly List<DialogPopup> activeDialogs = new();
    private readonly Dictionary<DialogPopup, Action> hideHandlers = new();

    private DialogPopup currentDialog;

    public event Action<PopupBase> OnPopupShown;
    public event Action<PopupBase> OnPopupHidden;

    public int QueueCount => requestQueue.Count;

    public bool HasActiveDialog
    {
        get
        {
            // In single mode activeDialogs is never filled, so only currentDialog is checked.
            if (!context.AllowMultipleDialogs)
            {
                return currentDialog != null;
            }

            return activeDialogs.Count > 0;
        }
    }

    public DialogSubManager(PopupContext context)
    {
        this.context = context;
        exclusion = context.ExclusiveGroup;

        pool = new PopupPool<DialogPopup>(
            context.DialogPrefab,
            context.DialogContainer,
            context.DialogPoolInitialSize,
            context.DialogPoolMaxSize
        );

        exclusion.Register(TryPumpQueue);
    }

    public void Show(DialogRequest request)
    {
        // If multiple dialog mode OR no current dialog, try exclusive show
        if ((context.AllowMultipleDialogs || currentDialog == null) && exclusion.TryAcquire(this))
        {
            CreateAndShow(request);
            return;
        }

        EnqueueByPriority(request);
    }

    /// <summary>
    /// Pump queue when exclusion slot becomes available
    /// </summary>
    private bool TryPumpQueue()
    {
        if (requestQueue.Count == 0)
        {
            return false;
        }

        // Don't pump if single dialog mode and already have a dialog
        if (!context.AllowMultipleDialogs && currentDialog != null)
        {
            return false;
        }

        if (!exclusion.TryAcquire(this))
        {
            return false;
        }

        // If multiple dialog mode, pump ALL pending requests at once
        if (context.AllowMultipleDialogs)
        {
            // Multiple mode shows every queued dialog at once, in priority order.
            while (requestQueue.Count > 0)
            {
                int countBefore = requestQueue.Count;
                var next = requestQueue[0];
                requestQueue.RemoveAt(0);
                CreateAndShow(next);
                if (requestQueue.Count >= countBefore)
                {
                    break;
                }
            }
        }
        else
        {
            // Single dialog mode: pump one at a time
            var next = requestQueue[0];
            requestQueue.RemoveAt(0);
            CreateAndShow(next);
        }

        return true;
    }

    /// <summary>
    /// Enqueue request based on priority
    /// </summary>
    private void EnqueueByPriority(DialogRequest request)
    {
        int insertIndex = requestQueue.Count;
        for (int i = 0; i < requestQueue.Count; i++)
        {
            // Same insertion rule as for banners: higher priority first, and equal priorities keep
            // their arrival order.
            if ((int)requestQueue[i].Priority < (int)request.Priority)
            {
                insertIndex = i;
                break;
            }
        }

        requestQueue.Insert(insertIndex, request);
    }

    /// <summary>
    /// Actually create and show a dialog popup
    /// </summary>
    private void CreateAndShow(DialogRequest request)
    {
        var dialog = pool.Get();
        if (dialog == null)
        {
            // Release the exclusion slot if nothing is showing
            if (currentDialog == null && activeDialogs.Count == 0)
            {
                exclusion.Release(this);
            }
            else
            {
                // Keep the request at the front of the queue until a shown dialog closes
                requestQueue.Insert(0, request);
            }

            return;
        }

        // The most recently shown dialog becomes current
        currentDialog = dialog;

        // Track active dialog
        if (context.AllowMultipleDialogs)
        {
            activeDialogs.Add(dialog);
        }

        Action hideHandler = null;
        hideHandler = () => OnDialogClosed(dialog, hideHandler);
        hideHandlers[dialog] = hideHandler;
        dialog.OnHideCompleted += hideHandler;

        dialog.Setup(request);
        dialog.Show();

        // Play Sound
        PopupSoundManager.Instance?.PlayDialogShow();

        OnPopupShown?.Invoke(dialog);
    }

    private void OnDialogClosed(DialogPopup closedDialog, Action hideHandler)
    {
        if (closedDialog == null)
        {
            return;
        }

        if (hideHandler != null)
        {
            closedDialog.OnHideCompleted -= hideHandler;
        }

        hideHandlers.Remove(closedDialog);

        // Remove from active dialogs
        activeDialogs.Remove(closedDialog);

        // Play Sound
        PopupSoundManager.Instance?.PlayDialogHide();

        OnPopupHidden?.Invoke(closedDialog);
        pool.Return(closedDialog);

        if (currentDialog == closedDialog)
        {
            // In multiple mode, pick another active dialog as current
            if (context.AllowMultipleDialogs)
            {
                // The most recently added dialog that is still open becomes current.
                currentDialog = activeDialogs.Count > 0 ? activeDialogs[^1] : null;
            }
            else
            {
                currentDialog = null;
            }
        }

        // Check if we can pump more (only if no active dialogs left OR single mode and no dialog)
        bool canPump = context.AllowMultipleDialogs
            ? activeDialogs.Count == 0
            : currentDialog == null;

        if (canPump)
        {
            if (requestQueue.Count > 0)
            {
                if (context.AllowMultipleDialogs)
                {
                    // Pump ALL at once
                    while (requestQueue.Count > 0)
                    {
                        int countBefore = requestQueue.Count;
                        var next = requestQueue[0];
                        requestQueue.RemoveAt(0);
                        CreateAndShow(next);
                        if (requestQueue.Count >= countBefore)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    var next = requestQueue[0];
                    requestQueue.RemoveAt(0);
                    CreateAndShow(next);
                }
            }
            else
            {
                // The slot is released only when nothing is open and nothing is queued.
                exclusion.Release(this);
            }
        }
    }

    public void HideCurrent()
    {
        if (!context.AllowMultipleDialogs)
        {
            currentDialog?.Hide();
            return;
        }

        // Hides one dialog, the current one or else the newest, rather than all of them.
        DialogPopup dialog = currentDialog;
        if (dialog == null && activeDialogs.Count > 0)
        {
            dialog = activeDialogs[^1];
        }

        dialog?.Hide();
    }

    public void ClearQueue()
    {
        // Dialogs that are open now stay open.
        requestQueue.Clear();
    }

    public void Dispose()
    {
        // Unsubscribe from all active dialogs
        foreach (var kvp in hideHandlers)
        {
            if (kvp.Key != null)
            {
                kvp.Key.OnHideCompleted -= kvp.Value;
            }
        }

        hideHandlers.Clear();

        activeDialogs.Clear();
        currentDialog = null;
        requestQueue.Clear();
        exclusion.Unregister(TryPumpQueue);
        pool.Clear();
    }
}
