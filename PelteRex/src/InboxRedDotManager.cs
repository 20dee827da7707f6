using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// The inbox badge: shown while any message other than a banner (categories 10 and 11) is unread.
/// </summary>
public class InboxRedDotManager : MonoBehaviour
{
    [SerializeField] private GameObject redDot;

    public async void RefreshFromServer()
    {
        await Refresh();
    }

    public Task RefreshAfterUserOpened() => Refresh();

    private async Task Refresh()
    {
        try
        {
            var items = await new InboxApi(SelvoroManager.Instance).GetInboxItems();
            if (this != null)
                redDot.SetActive(items != null && items.Any(x => !x.isRead && x.category != 10 && x.category != 11));
        }
        catch (Exception ex)
        {
            SelvoroLog.Error("[InboxRedDotManager] Refresh failed: " + ex);
        }
    }
}
