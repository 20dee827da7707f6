/*
 * Provides inspector context-menu actions that call InboxApi for the inbox list or one item's
 * detail and log each field through SelvoroLog. Awake builds the API from the serialized
 * SelvoroManager. The two Fetch methods only forward to it, and the Test methods catch and log any
 * exception from the call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Selvoro.Model.Inbox;
using UnityEngine;

public class InboxApiTester : MonoBehaviour
{
    [SerializeField]
    private SelvoroManager selvoroManager;

    /// <summary>
    /// The id TestGetInboxItemDetail requests; set it in the inspector.
    /// </summary>
    [SerializeField]
    private long testInboxId = -2147483644L;
    private InboxApi _inboxApi;

    /// <summary>
    /// Built in Awake, so the Fetch methods are usable only after Awake has run.
    /// </summary>
    private void Awake()
    {
        _inboxApi = new InboxApi(selvoroManager);
    }

    public async Task<List<InboxItemDto>> FetchInboxItems()
    {
        return await _inboxApi.GetInboxItems();
    }

    public async Task<InboxItemDto> FetchInboxItem(long id)
    {
        return await _inboxApi.GetInboxItemDetail(id);
    }

    [ContextMenu("Test Get Inbox Items")]
    public async void TestGetInboxItems()
    {
        try
        {
            List<InboxItemDto> items = await FetchInboxItems();

            if (items == null)
            {
                SelvoroLog.Warning("Inbox items result is null.");
                return;
            }

            SelvoroLog.Log($"Inbox items count: {items.Count}");

            for (int i = 0; i < items.Count; i++)
            {
                InboxItemDto item = items[i];

                SelvoroLog.Log(
                    $"[{i}] id={item.id}, title={item.title}, category={item.category}, " +
                    $"isRead={item.isRead}, createdAt={item.createdAt}, description={item.description}"
                );
            }
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Error($"TestGetInboxItems failed: {ex}");
        }
    }

    [ContextMenu("Test Get Inbox Item Detail")]
    public async void TestGetInboxItemDetail()
    {
        try
        {
            InboxItemDto item = await FetchInboxItem(testInboxId);

            if (item == null)
            {
                SelvoroLog.Warning("Inbox item detail is null.");
                return;
            }

            SelvoroLog.Log(
                $"Inbox Detail => id={item.id}, title={item.title}, category={item.category}, " +
                $"isRead={item.isRead}, createdAt={item.createdAt}, description={item.description}"
            );

            // An item with a missing or empty content list logs a message and stops before the
            // per-entry loop.
            if (item.listItem == null || item.listItem.Count == 0)
            {
                SelvoroLog.Log("No list items found.");
                return;
            }

            for (int i = 0; i < item.listItem.Count; i++)
            {
                InboxContentDto content = item.listItem[i];

                SelvoroLog.Log(
                    $"listItem[{i}] => type={content.type}, value={content.value}"
                );
            }
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Error($"TestGetInboxItemDetail failed: {ex}");
        }
    }
}
