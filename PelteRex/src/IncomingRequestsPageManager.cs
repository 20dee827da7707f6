/*
 * UI page that lists incoming friend requests. While enabled it listens to FriendController's load
 * and relationship events and asks it for a fresh load. Each load clears the rows and builds one
 * prefab row per request.
 */
using Selvoro.Model.Friend;
using System.Collections.Generic;
using UnityEngine;

public class IncomingRequestsPageManager : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private FriendController friendController;

    [Header("UI Elements")]
    [SerializeField] private Transform contentContainer;
    [SerializeField] private GameObject requestRowPrefab;

    private void OnEnable()
    {
        if (friendController == null)
        {
            SelvoroLog.Error("فرمانده! FriendController ست نشده، نمی‌تونیم درخواست‌های دوستی رو بررسی کنیم!");
            return;
        }

        // Handlers are attached before the load starts so the load's result event reaches this
        // page.
        friendController.OnIncomingLoaded += HandleIncomingLoaded;
        friendController.OnRelationshipChanged += HandleRelationshipChanged;

        ClearList();
        friendController.LoadIncomingAsync(true);
    }

    private void OnDisable()
    {
        if (friendController != null)
        {
            // Detaching here pairs with OnEnable, so each enable cycle leaves one subscription per
            // event.
            friendController.OnIncomingLoaded -= HandleIncomingLoaded;
            friendController.OnRelationshipChanged -= HandleRelationshipChanged;
        }
    }


    private void HandleRelationshipChanged()
    {
        SelvoroLog.Log("HandleRelationshipChanged");
        if (gameObject.activeInHierarchy)
        {
            friendController.LoadIncomingAsync(true);
        }
    }

    // --- Logic برای نمایش درخواست‌های ورودی ---
    private void HandleIncomingLoaded(List<FriendRequestDto> incomingRequests)
    {
        // Clearing before the empty check means an empty result removes the old rows.
        ClearList();


        if (incomingRequests == null || incomingRequests.Count == 0) return;

        foreach (var request in incomingRequests)
        {
            GameObject rowInstance = Instantiate(requestRowPrefab, contentContainer);
            FriendListItemView rowView = rowInstance.GetComponent<FriendListItemView>();

            if (rowView != null)
            {
                // After a row's action, the callback reloads the list so handled requests
                // disappear.
                rowView.BindRequest(request, friendController, () => friendController.LoadIncomingAsync(true));
            }
        }
    }

    private void ClearList()
    {
        foreach (Transform child in contentContainer) Destroy(child.gameObject);
    }
}
