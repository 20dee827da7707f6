using Selvoro.Model.Social;
using RTLTMPro;
using TMPro;
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

/// <summary>
/// One conversation row. Tapping the row opens the chat. A dedicated menu
/// button reveals the server-backed delete action.
/// Delete is role-aware and always asks for confirmation.
/// </summary>
public class ConversationUIItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Header("UI Elements")]
    public RTLTextMeshPro nameText;       
    public RTLTextMeshPro lastMessageText; 
    public RTLTextMeshPro unreadCountText;
    public GameObject unreadBadgeObj;      
    public GameObject avatarImage;        
    public RTLTextMeshPro timeText;        // Shows the time of the last message

    public ConversationDto _currentData;

    [SerializeField, Min(0.1f)] private float longPressSeconds = 1.5f;
    [SerializeField, Min(1f)] private float movementTolerance = 20f;

    // The delete button is the reveal target when present; otherwise the
    // action panel is used.
    [Header("Delete on long press")]
    [SerializeField] private Button deleteButton;
    [SerializeField] private RectTransform deleteAction;
    private bool deletePending;
    private bool suppressNextClick;
    private PointerEventData activePress;
    private Vector2 pressPosition;
    private float pressStartedAt;
    /// <summary>
    /// When deleteButton is unassigned this reads deleteAction, so deleteAction must be assigned or
    /// every caller throws despite their null checks.
    /// </summary>
    private GameObject DeleteActionObject => deleteButton != null ? deleteButton.gameObject : deleteAction.gameObject;

    void Awake()
    {
        if (deleteButton != null)
        {
            deleteButton.onClick.AddListener(OnClickDeleteConversation);
        }

        // Rows start with the delete action hidden; it is only revealed through the menu button.
        if (DeleteActionObject != null)DeleteActionObjectActivity(false);

        if (conversationUIItemButton != null)
        {
            conversationUIItemButton.onClick.AddListener(OnClickItem);
        }

        if (menuButton != null)
        {
            menuButton.onClick.AddListener(() => { DeleteActionObjectActivity(true); });
        }
    }

    void OnDestroy()
    {
        if (deleteButton != null)
        {
            deleteButton.onClick.RemoveListener(OnClickDeleteConversation);
        }
    }

    private void OnDisable()
    {
        activePress = null;
        suppressNextClick = false;
        if (DeleteActionObject != null) DeleteActionObjectActivity(false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    [Header("Delete on Click menu")]
    [SerializeField] private Button conversationUIItemButton;
    [SerializeField] private Button menuButton;
    [SerializeField] private Button menuExitButton;
    [SerializeField] private RectTransform deleteActionParent;
    /// <summary>
    /// Requires deleteAction, menuExitButton and deleteActionParent to be set; none are
    /// null-checked here.
    /// </summary>
    public void DeleteActionObjectActivity(bool activity)
    {
        DeleteActionObject.SetActive(activity);
        deleteAction.gameObject.SetActive(activity);
        menuExitButton.gameObject.SetActive(activity);
        
        if (activity)
        {
            // While open, the delete action is moved under the exit button, so the shared exit
            // overlay and the action show together; worldPositionStays keeps it visually in place.
            deleteAction.SetParent(menuExitButton.transform, true);
            // The exit button is shared across rows through Setup, so old listeners are cleared
            // first, or closing would also fire for rows opened earlier.
            menuExitButton.onClick.RemoveAllListeners();
            menuExitButton.onClick.AddListener(() => { DeleteActionObjectActivity(false); });
        }
        else
        {
            // Closing puts the delete action back under its own row, so a reused exit button never
            // carries another row's action.
            deleteAction.SetParent(deleteActionParent, true);
            menuExitButton.onClick.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Rows are reused for new data, so press state and the open menu are reset before filling in
    /// the fields.
    /// </summary>
    public void Setup(ConversationDto data, Button exit)
    {
        menuExitButton = exit;
        
        _currentData = data;

        activePress = null;
        suppressNextClick = false;
        if (DeleteActionObject != null) DeleteActionObjectActivity(false);
        
        string displayName = (data.Type == "PrivateChat" && !string.IsNullOrEmpty(data.OtherUserName)) 
            ? data.OtherUserName 
            : data.Name;

        if (nameText != null) nameText.text = displayName;
        // Previews longer than 30 characters are cut to 30 plus "...", e.g. 42 characters show as
        // 33.
        string preview = string.IsNullOrEmpty(data.LastMessagePreview) ? "بدون پیام" : data.LastMessagePreview;
        if (preview.Length > 30)
        {
            preview = preview.Substring(0, 30) + "...";
        }
        if (lastMessageText != null) lastMessageText.text = preview;
    
    if (timeText != null)
    {
        // The parsed value is treated as UTC and shifted by a fixed +3:30 with no daylight-saving
        // rule; 21:00 UTC shows as 00:30.
        if (!string.IsNullOrEmpty(data.LastMessageAt) && DateTime.TryParse(data.LastMessageAt, out DateTime updateTimeUtc))
        {
            DateTime iranTime = updateTimeUtc.AddHours(3).AddMinutes(30);
            timeText.text = iranTime.ToString("HH:mm");
        }
        else
        {
            timeText.text = ""; // Clear or show default if missing
        }
    }
        // The badge is only touched when both the text and the badge object exist.
        if (unreadCountText != null && unreadBadgeObj != null)
        {
            if (data.UnreadCount > 0)
            {
                unreadBadgeObj.SetActive(true);
                unreadCountText.text = data.UnreadCount.ToString();
            }
            else
            {
                unreadBadgeObj.SetActive(false);
            }
        }

        // Avatars load only for rows with another user; rows with no OtherUserId keep whatever
        // image was there before.
        if(data.OtherUserId.HasValue && avatarImage != null)
        {
            User otherUser = new User
            {
                Avatar = data.OtherUserAvatar,
                Id = data.OtherUserId ?? 0
            };
            avatarImage.GetComponent<ProfileImage>().SetImageByUser(otherUser);
        }
    }

    public void OnClickItem()
    {
        // A click flagged by suppressNextClick is swallowed once, then clicks work again.
        if (suppressNextClick)
        {
            suppressNextClick = false;
            return;
        }
        if (_currentData == null) return;

        ChatPageController controller = null;

        // The controller is looked up in order: SocialUIManager, SocketChatManager, the static
        // ActiveInstance, then any ChatPageController, inactive objects included.
        SocialUIManager socialManager = FindFirstObjectByType<SocialUIManager>(FindObjectsInactive.Include);
        if (socialManager != null) controller = socialManager.chatPageController;
        
        if (controller == null)
        {
            SocketChatManager chatManager = FindFirstObjectByType<SocketChatManager>(FindObjectsInactive.Include);
            if (chatManager != null) controller = chatManager.chatPageController;
        }

        if (controller == null) controller = ChatPageController.ActiveInstance;
        if (controller == null) controller = FindFirstObjectByType<ChatPageController>(FindObjectsInactive.Include);

        if (controller != null)
        {

            // can open chat page after load history to send message
            controller.OpenConversation(_currentData.Id, nameText != null ? nameText.text : _currentData.Name, _currentData.OtherUserAvatar ?? _currentData.AvatarPic, _currentData.OtherUserId, _currentData.PeerLeft);
        }
        else
        {
            SelvoroLog.Error("[ConversationUIItem] ChatPageController not found.");
        }
    }

    /// <summary>
    /// async void: exceptions from the members request are not observed by callers. deletePending
    /// blocks double taps while the member check runs.
    /// </summary>
    public async void OnClickDeleteConversation()
    {
        var data = _currentData;
        // Conversations with TypeId 4 can never be deleted from this row.
        if (data == null || data.TypeId == 4 || deletePending) return;
        deletePending = true;
        // Only a member with UserRole 1 in a TypeId 2 or 3 chat gets the everyone warning.
        bool warnEveryone = (data.TypeId == 2 || data.TypeId == 3) && data.UserRole == 1;
        if (warnEveryone)
        {
            var members = await new SocialFeaturesApi(SelvoroManager.Instance)
                .GetConversationMembersAsync(data.Id);
            // The row may be destroyed during the await; Unity's null check stops work on a dead
            // object.
            if (this == null) return;
            // The warning is dropped if any other active member with RoleId 1 exists; if the
            // request fails, the warning stays.
            if (members.IsSuccess && members.Value != null)
                warnEveryone = !members.Value.Exists(m => m != null && !m.IsRemoved
                    && m.RoleId == 1 && m.UserId != 0
                    && m.UserId != SelvoroManager.Instance.userData.user.Id);
        }

        // Cleared before the popup, so the confirm callback can set it again in
        // DeleteConversation.
        deletePending = false;
        // If the row was set up with other data during the await, the popup is skipped so the
        // wrong chat is not offered for deletion.
        if (_currentData != data || PopupManager.Instance == null) return;
        string message = warnEveryone
            ? "اگر مدیر دیگری وجود نداشته باشد، این گفتگو برای همه حذف خواهد شد. آیا ادامه می دهید؟"
            : "آیا از حذف این گفتگو مطمئن هستید؟";
        PopupManager.Instance.ShowConfirm(
            "حذف گفتگو",
            message,
            () => DeleteConversation(data),
            null,
            "حذف",
            "انصراف");
        DeleteActionObjectActivity(false);
    }
    
    private async void DeleteConversation(ConversationDto data)
    {
        // The same guards are checked again because the confirm can run after the row changed
        // state.
        if (deletePending || data == null || data.TypeId == 4)
        {
            return;
        }
        deletePending = true;

        // The manager is found before the await, while this row still surely exists.
        SocialUIManager manager = GetComponentInParent<SocialUIManager>();
        if (manager == null)
        {
            manager = FindFirstObjectByType<SocialUIManager>(FindObjectsInactive.Include);
        }

        var result = await new SocialFeaturesApi(SelvoroManager.Instance)
            .DeleteConversationAsync(data.Id);
        // deletePending is only cleared while the row is alive; the result is still handled if it
        // was destroyed.
        if (this != null) deletePending = false;
        // A forbidden/not-found result means another client removed or changed
        // the chat between listing and delete; remove the stale row locally.
        if (result.IsSuccess || (result.HttpStatus == 403 && result.ErrorCode == 2005)
            || (result.HttpStatus == 404 && result.ErrorCode == 2020))
        {
            // The manager removes the row by id; the row only destroys itself when no manager
            // exists and it is still alive.
            if (manager != null)
            {
                manager.RemoveConversation(data.Id);
            }
            else if (this != null)
            {
                Destroy(gameObject);
            }
        }
        else if (PopupManager.Instance != null)
        {
            PopupManager.Instance.ShowErrorToast("حذف گفتگو انجام نشد. دوباره تلاش کنید.", 3f);
        }
    }

    /// <summary>
    /// Updates the row's last-message preview, unread badge, and timestamp
    /// in place—used after a single-chat reload so we don't have to rebuild
    /// every row of the list.
    /// </summary>
    public void UpdateLastMessage(string messagePreview, int unreadCount, DateTime? messageTime = null)
    {
        if (_currentData != null)
        {
            _currentData.LastMessagePreview = messagePreview;
            _currentData.UnreadCount = unreadCount;
            if (messageTime.HasValue)
                _currentData.LastMessageAt = messageTime.Value.ToString("o");
        }

        string preview = messagePreview;
        // The same 30-character cut as Setup; null or empty shows the no-message text.
        if (!string.IsNullOrEmpty(messagePreview) && messagePreview.Length > 30)
            preview = messagePreview.Substring(0, 30) + "...";

        if (lastMessageText != null)
            lastMessageText.text = string.IsNullOrEmpty(preview) ? "بدون پیام" : preview;

        if (unreadCountText != null && unreadBadgeObj != null)
        {
            if (unreadCount > 0)
            {
                unreadBadgeObj.SetActive(true);
                unreadCountText.text = unreadCount.ToString();
            }
            else
            {
                unreadBadgeObj.SetActive(false);
            }
        }

        if (timeText != null && messageTime.HasValue)
        {
            // Convert to Iran Time (UTC+3:30) for display
            DateTime iranTime = messageTime.Value.AddHours(3).AddMinutes(30);
            timeText.text = iranTime.ToString("HH:mm");
        }
    }
}
