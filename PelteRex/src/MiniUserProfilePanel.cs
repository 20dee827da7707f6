/*
 * A singleton popup showing another user's mini profile. SetData fills in the names, avatar,
 * description and level. It loads the friend relationship through a FriendController to pick which
 * request buttons and menu actions are visible, and when a game is given it shows that user's
 * stats for the game with a cached icon. Friend actions call the controller and show a toast, and
 * all but reporting then redraw through SetData and notify the controller. SetData must run before
 * any handler, because the handlers read the user and the pending request id that it stores.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using TMPro;
using RTLTMPro;

public class MiniUserProfilePanel : PanelBase
{
    /// <summary>
    /// The single live instance, set in Awake. A second copy destroys its own GameObject and leaves
    /// this one in place.
    /// </summary>
    private static MiniUserProfilePanel instance;
    public static MiniUserProfilePanel Instance { get { return instance; } }

   
    [Space(15)]
    [SerializeField] public GameObject miniProfileCanvas;
    [Space(15)]
    [SerializeField] public Button backgroundButtonClick;
    public Button closeButton;

    [Space(15)]
    [Header("Menu")]
    [SerializeField] public GameObject menuPanel;
    public Button backMenuButton;
    [SerializeField] public Button menuButton;
    [SerializeField] public Button reportUserButton;
    public Button unfriendUserButton;
    public Button blockUserButton;
    public Button unblockUserButton;
    public Button MuteUserButton;
    public Button UnMuteUserButton;

    /// <summary>
    /// The last user passed to SetData. Every action handler reads its Id, so SetData must have run
    /// before any button is used.
    /// </summary>
    public User user { get; set; }



    [Space(15)]
    [SerializeField] public ProfileImage userProfileImage;
    public Button userProfileButton;



    [Space(15)]
    [SerializeField] public RTLTextMeshPro usernameText;
    [SerializeField] public RTLTextMeshPro nameText;
    [Space(15)]
    [SerializeField] public RTLTextMeshPro descriptionText;
    [SerializeField] public RTLTextMeshPro descriptionPlaceHolderText;


    [Space(15)]
    [SerializeField] public Button fullProfileButton;
    [SerializeField] public RTLTextMeshPro userLevelText;
    [SerializeField] public Image userLevelLine;

    [Space(15)]
    [SerializeField] public GameObject userEditProfile;
    public Button userEditProfileButton;

    [Space(10)]
    [SerializeField] public GameObject acceptFriendRequest;
    public Button acceptRequestButton;
    public Button igonreRequestButton;

    [Space(10)]
    [SerializeField] public GameObject sendFriendRequest;
    public Button sendRequestButton;

    [Space(10)]
    [SerializeField] public GameObject deleteFriendRequest;
    public Button deleteRequestButton;

    [Space(10)]
    [SerializeField] public GameObject areFriends;


    [Space(20)]
    [Header("All Send Instance Message")]
    [SerializeField] public Button[] sendMessageButtons;






    [Header("MiniUserProfileGamePanelFrame")]
    public GameObject miniUserProfileGamePanelFrame;
    [Space(10)]
    [SerializeField] public RawImage gameIconImage;
    [Space(10)]
    [SerializeField] public RTLTextMeshPro userGameLeveltext;
    [SerializeField] public Image userGameLevelCircle;
    [Space(10)]
    [SerializeField] public RTLTextMeshPro rankPositionImageText;
    [Space(10)]
    [SerializeField] public RTLTextMeshPro userGameRankText;
    [Space(10)]
    [SerializeField] public RTLTextMeshPro userGamePlayCounterText;
    [Space(10)]
    [SerializeField] public RTLTextMeshPro userGameWinText;






    private void Awake()
    {
        // Keeps one panel across scenes: a duplicate that comes in with another scene removes
        // itself before it registers.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        // The panel starts hidden. ShowPanel only toggles visibility, so the content always comes
        // from SetData.
        HidePanel();
    }

    /// <summary>
    /// The pending friend request id from the loaded relationship. Accept, ignore and cancel return
    /// silently while it has no value.
    /// </summary>
    private long? currentPendingRequestId;
        private FriendController friendController;

    private void Start()
    {
        // Looked up once here and may be null. In that case SetData skips the relationship data
        // and every friend handler returns without acting.
        friendController = FindObjectOfType<FriendController>();

        backgroundButtonClick.onClick.AddListener(CloseButtonClick);
        closeButton.onClick.AddListener(CloseButtonClick);

        backMenuButton.onClick.AddListener(backMenuButtonClick);
        menuButton.onClick.AddListener(menuButtonClick);
        reportUserButton.onClick.AddListener(ReportUserButtonClick);
        unfriendUserButton.onClick.AddListener(UnfriendUserButtonClick);
        blockUserButton.onClick.AddListener(BlockUserButtonClick);
        unblockUserButton.onClick.AddListener(UnblockUserButtonClick);
        MuteUserButton.onClick.AddListener(MuteUserButtonClick);
        UnMuteUserButton.onClick.AddListener(UnMuteUserButtonClick);

        userProfileImage.profileImageButton.onClick.AddListener(UserProfileButtonClick);
        fullProfileButton.onClick.AddListener(FullProfileButtonClick);
        userEditProfileButton.onClick.AddListener(UserEditProfileButtonClick);

        acceptRequestButton.onClick.AddListener(AcceptRequestButtonClick);
        igonreRequestButton.onClick.AddListener(IgonreRequestButtonClick);
        sendRequestButton.onClick.AddListener(SendRequestButtonClick);
        deleteRequestButton.onClick.AddListener(DeleteRequestButtonClick);

        // Every instant-message button shares one handler, which messages the user currently
        // shown.
        for (int i = 0; i < sendMessageButtons.Length; i++)
        {
            sendMessageButtons[i].onClick.AddListener(SendMessageButtonClick);
        }
    }

    /// <summary>
    /// Opens with the menu closed, whatever state the menu was left in.
    /// </summary>
    public void ShowPanel()
    {
        AnalyticsManager.LogEvent("UserMiniProfilePanel:Start");
        miniProfileCanvas.SetActive(true);
        menuPanel.SetActive(false);
    }

    public void HidePanel()
    {
        miniProfileCanvas.SetActive(false);
        menuPanel.SetActive(false);
    }

    protected override bool AllowHardwareBack => true;

    /// <summary>
    /// A back press closes one layer at a time: an open menu first, then the whole panel. It
    /// returns false when the canvas is missing or not shown, which leaves the press unhandled
    /// here.
    /// </summary>
    public override bool TryHandleHardwareBack()
    {
        if (miniProfileCanvas == null || !miniProfileCanvas.activeInHierarchy)
            return false;

        if (menuPanel != null && menuPanel.activeSelf)
        {
            menuPanel.SetActive(false);
            return true;
        }

        HidePanel();
        return true;
    }

    public void backMenuButtonClick()
    {
        menuPanel.SetActive(false);
    }

    public void menuButtonClick()
    {
        menuPanel.SetActive(true);
    }

    /// <summary>
    /// Draws the profile in stages around awaits: first the relationship from the network, then the
    /// fixed fields and button visibility, then the optional game stats. Because the method awaits,
    /// a later call can overlap an earlier one, and both write the same fields.
    /// </summary>
    public async UniTask SetData(User tempuser, Game game = null)
    {
        user = tempuser;

        // These default to the passed User. They are replaced by the relationship's user names
        // when the controller returns them.
        string displayName = user.Name;
        string displayUsername = user.Username;

        if (friendController != null)
        {
            // CurrentRelationship is read after this await, so at this point it holds the result
            // for user.Id. It is read again further down.
            await friendController.LoadRelationshipAsync(user.Id);
            Selvoro.Model.Friend.RelationshipDto rel = friendController.CurrentRelationship;
            if (rel != null)
            {
                if (rel.user != null)
                {
                    displayName = rel.user.name;
                    displayUsername = rel.user.username;
                }
                currentPendingRequestId = rel.pendingRequestId;
            }
        }

        usernameText.text = displayUsername;
        nameText.text = displayName;
        userProfileImage.SetImageByUser(user);
        descriptionText.text = user.Description ?? "";
        // The placeholder shows only when the description is empty. A null description is turned
        // into an empty string first, so null also shows it.
        descriptionPlaceHolderText.gameObject.SetActive(string.IsNullOrEmpty(descriptionText.text));

        // Shows the level of the user shown (never the signed-in player); a null level reads as "0".
        userLevelText.text = user.UserLevel.GetValueOrDefault().ToString();
        userLevelLine.fillAmount = 1;

        // Everything that depends on the relationship is switched off before the switch turns on
        // at most one group, so nothing from a previously shown user lingers.
        userEditProfile.SetActive(false);
        acceptFriendRequest.SetActive(false);
        sendFriendRequest.SetActive(false);
        deleteFriendRequest.SetActive(false);
        areFriends.SetActive(false);
        // The id is cleared here and set again from the relationship below. With no controller or
        // no relationship it stays null, and the request actions then do nothing.
        currentPendingRequestId = null;

        // Report is offered for every user, whatever the relationship.
        reportUserButton.gameObject.SetActive(true);
        unfriendUserButton.gameObject.SetActive(false);
        blockUserButton.gameObject.SetActive(false);
        unblockUserButton.gameObject.SetActive(false);
        MuteUserButton.gameObject.SetActive(false);
        UnMuteUserButton.gameObject.SetActive(false);

        if (friendController != null)
        {
            Selvoro.Model.Friend.RelationshipDto rel = friendController.CurrentRelationship;
            if (rel != null)
            {
                currentPendingRequestId = rel.pendingRequestId;
                // For example, RequestReceived shows the accept/ignore group plus Block, while
                // Blocked shows only Unblock and no Block button. A null relationship leaves every
                // group hidden.
                switch (rel.status)
                {
                    case Selvoro.Model.Friend.RelationshipStatus.None:
                        sendFriendRequest.SetActive(true);
                        blockUserButton.gameObject.SetActive(true);
                        break;
                    case Selvoro.Model.Friend.RelationshipStatus.RequestSent:
                        deleteFriendRequest.SetActive(true);
                        blockUserButton.gameObject.SetActive(true);
                        break;
                    case Selvoro.Model.Friend.RelationshipStatus.RequestReceived:
                        acceptFriendRequest.SetActive(true);
                        blockUserButton.gameObject.SetActive(true);
                        break;
                    case Selvoro.Model.Friend.RelationshipStatus.Friends:
                        areFriends.SetActive(true);
                        unfriendUserButton.gameObject.SetActive(true);
                        blockUserButton.gameObject.SetActive(true);
                        // A null isMuted counts as not muted, so the Mute button is the one shown.
                        bool isMuted = rel.isMuted.HasValue && rel.isMuted.Value;

                        if (isMuted)
                             UnMuteUserButton.gameObject.SetActive(true);
                        else 
                         MuteUserButton.gameObject.SetActive(true);
                        break;
                    case Selvoro.Model.Friend.RelationshipStatus.Blocked:
                        unblockUserButton.gameObject.SetActive(true);
                        break;
                }
            }
        }

        // A null game, which is what NotifyAndRefreshAsync passes, hides the game frame and ends
        // the method here.
        if (game == null)
        {
            miniUserProfileGamePanelFrame.SetActive(false);
            return;
        }

        // The ?. makes a null level list behave the same as having no entry for this game.
        // Otherwise the first entry whose GameId matches is used.
        UserGameLevel userGameLevel = (await SelvoroManager.Instance.userApi.GetUserGameLevels(user.Id))?.Find(x => x.GameId == game.Id);

        if (userGameLevel == null)
        {
            miniUserProfileGamePanelFrame.SetActive(false);
            return;
        }

        miniUserProfileGamePanelFrame.SetActive(true);

        userGameLeveltext.text = userGameLevel.GameLevel.ToString();
        // Both level fills are set to full, whatever the level value.
        userGameLevelCircle.fillAmount = 1;
        // The rank-position badge is hidden by turning off its parent, and its text is set to "-".
        rankPositionImageText.transform.parent.gameObject.SetActive(false);
        rankPositionImageText.text = "-";
        userGameRankText.text = userGameLevel.GameRank.ToString();
        userGamePlayCounterText.text = userGameLevel.Played.ToString();
        userGameWinText.text = userGameLevel.Winner.ToString();

        if (!string.IsNullOrEmpty(game.Icon))
        {
            // Icons are cached under persistentDataPath by the name the game grid writes and reads;
            // a miss downloads the image and saves it so the next open reads the file.
            string filePath = Application.persistentDataPath + "\\\\" + game.Icon;
            FileManager fileManager = SelvoroManager.Instance.fileManagerController.fileManager;

            if (fileManager.CheckForExistFile(filePath))
            {
                fileManager.GetRawImageFromFile(gameIconImage, filePath);
            }
            else
            {
                byte[] iconByte = await SelvoroManager.Instance.appApi.DownloadImageAsync(game.Icon);
                // If the download returns null, the icon keeps its previous texture and nothing is
                // written to the cache.
                if (iconByte != null)
                {
                    gameIconImage.texture = Utility.ByteToTexture(iconByte);
                    fileManager.SaveByte(filePath, iconByte);
                }
            }
        }
    }

    void CloseButtonClick()
    {
        HidePanel();
    }

    /// <summary>
    /// Redraws without a game, so the game stats frame is hidden after any friend action. The
    /// controller is notified only after the panel already shows the new state.
    /// </summary>
    private async UniTask NotifyAndRefreshAsync()
    {
        await SetData(user, null);
        if (friendController != null)
            friendController.NotifyRelationshipChanged();
    }

    async void AcceptRequestButtonClick()
    {
        if (friendController == null || !currentPendingRequestId.HasValue) return;
        // The button is disabled while the request is awaited, so repeated taps are blocked. The
        // toast appears once the call returns.
        acceptRequestButton.interactable = false;
        await friendController.AcceptRequestAsync(currentPendingRequestId.Value);
        acceptRequestButton.interactable = true;
        PopupManager.Instance.ShowSuccessToast("درخواست دوستی پذیرفته شد.");
        await NotifyAndRefreshAsync();
    }

    async void IgonreRequestButtonClick()
    {
        if (friendController == null || !currentPendingRequestId.HasValue) return;
            igonreRequestButton.interactable = false;
        // Rejecting passes the user id as well as the request id, unlike accepting and cancelling.
        await friendController.RejectRequestAsync(currentPendingRequestId.Value, user.Id);
        igonreRequestButton.interactable = true;
        PopupManager.Instance.ShowSuccessToast("درخواست دوستی رد شد.");
        await NotifyAndRefreshAsync();
    }

    async void SendRequestButtonClick()
    {
        // Sending needs no pending request id, only the controller and the shown user.
        if (friendController == null) return;
        sendRequestButton.interactable = false;
        await friendController.SendRequestAsync(user.Id);
        sendRequestButton.interactable = true;
        PopupManager.Instance.ShowSuccessToast("درخواست دوستی ارسال شد.");
        await NotifyAndRefreshAsync();
    }

    async void DeleteRequestButtonClick()
    {
        if (friendController == null || !currentPendingRequestId.HasValue) return;
        deleteRequestButton.interactable = false;
        await friendController.CancelRequestAsync(currentPendingRequestId.Value);
        deleteRequestButton.interactable = true;
        PopupManager.Instance.ShowSuccessToast("درخواست دوستی لغو شد.");
        await NotifyAndRefreshAsync();
    }

    public async void ReportUserButtonClick()
    {
        if (friendController == null || user == null) return;
        menuPanel.SetActive(false);
        reportUserButton.interactable = false;
        // Files the report under the Other category with Profile as its source, a null fourth
        // argument and a fixed note. The panel is not redrawn, since the relationship is
        // unchanged.
        await friendController.SubmitReportAsync(user.Id, Selvoro.Model.Friend.ReportCategory.Other, Selvoro.Model.Friend.ReportSourceType.Profile, null, "گزارش از پروفایل");
        reportUserButton.interactable = true;
        PopupManager.Instance.ShowSuccessToast("گزارش شما ثبت شد.");
    }

    void UnfriendUserButtonClick()
    {
        if (friendController == null || user == null) return;
        menuPanel.SetActive(false);
        // The action runs only after the user confirms, and cancelling does nothing. The name
        // comes from nameText, so it is the relationship's name whenever one was loaded.
        PopupManager.Instance.ShowConfirm("حذف دوست", "آیا مطمئن هستید که می‌خواهید " + nameText.text + " را از لیست دوستان خود حذف کنید؟", async () =>
        {
            unfriendUserButton.interactable = false;
            await friendController.UnfriendAsync(user.Id);
            unfriendUserButton.interactable = true;
            PopupManager.Instance.ShowSuccessToast("از لیست دوستان حذف شد.");
            await NotifyAndRefreshAsync();
        }, () => { }, "بله، حذف شود", "انصراف");
    }

    void BlockUserButtonClick()
    {
        if (friendController == null || user == null) return;
        menuPanel.SetActive(false);
        // Uses the same confirm flow as unfriending. The redraw then shows only the Unblock
        // option.
        PopupManager.Instance.ShowConfirm("مسدود کردن", "آیا مطمئن هستید که می‌خواهید " + nameText.text + " را مسدود کنید؟", async () =>
        {
            blockUserButton.interactable = false;
            await friendController.BlockAsync(user.Id);
            blockUserButton.interactable = true;
            PopupManager.Instance.ShowSuccessToast("کاربر مسدود شد.");
            await NotifyAndRefreshAsync();
        }, () => { }, "بله، مسدود کن", "انصراف");
    }

   async void UnblockUserButtonClick()
    {
        if (friendController == null || user == null) return;
        menuPanel.SetActive(false);
        // Unblocking runs straight away, with no confirmation step.
        unblockUserButton.interactable = false;
        await friendController.UnblockAsync(user.Id);
        unblockUserButton.interactable = true;
        PopupManager.Instance.ShowSuccessToast("کاربر از مسدودیت خارج شد.");
        await NotifyAndRefreshAsync();
    }

    async void MuteUserButtonClick()
    {
        if (friendController == null || user == null) return;
        menuPanel.SetActive(false);
        MuteUserButton.interactable = false;
        // The finally re-enables the button even if the request or the redraw throws.
        try
        {
            await friendController.SetMuteAsync(user.Id, true);
            PopupManager.Instance.ShowSuccessToast("کاربر بی‌صدا شد.");
            await NotifyAndRefreshAsync();
        }
        finally
        {
            MuteUserButton.interactable = true;
        }
    }

    async void UnMuteUserButtonClick()
    {
        if (friendController == null || user == null) return;
        menuPanel.SetActive(false);
        UnMuteUserButton.interactable = false;
        try
        {
            await friendController.SetMuteAsync(user.Id, false);
            PopupManager.Instance.ShowSuccessToast("صدا فعال شد.");
            await NotifyAndRefreshAsync();
        }
        finally
        {
            UnMuteUserButton.interactable = true;
        }
    }

    void UserProfileButtonClick()
    {
    }

    async void FullProfileButtonClick()
    {
        // The panel is hidden before the awaits, so it closes at once while the full user and the
        // friend record load.
        HidePanel();
        // The viewer shows the whole user (a row hands on only its id and avatar) and reads a friend's record
        // (mute, favourite) from uiManager.friend; none for a player not a friend.
        SelvoroManager.Instance.uiManager.user = await SelvoroManager.Instance.userApi.GetUserById(user.Id) ?? user;
        Friend friend = await Friend.GetDataAsync(user.Id);
        // The friend record is kept only when its FriendStatusId equals Verify. Any other status,
        // or no record at all, leaves null.
        SelvoroManager.Instance.uiManager.friend = friend?.FriendStatusId == (byte)FriendStatusType.Verify ? friend : null;
        // The mode is set before ShowPanel so the viewer opens in its friend view.
        SelvoroManager.Instance.uiManager.typeShowProfile = TypeShowProfile.ViewProfile_Friend;
        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelViewProfile);
    }

    void UserEditProfileButtonClick()
    {

    }

    private async void SendMessageButtonClick()
    {
        // A new api object is created on each tap, built from SelvoroManager.instance.
        SocialFeaturesApi _socialFeaturesApi = new SocialFeaturesApi(SelvoroManager.instance);

        // The active game and room ids are passed when a game is active and are null otherwise. A
        // non-null result counts as success, and the panel closes after the notification.
        if (await _socialFeaturesApi.CreateInstantConversation(SelvoroManager.instance.gamesManager.ActiveGame?.Id, SelvoroManager.instance.gamesManager.ActiveGame?.room?.Id, user.Id) != null)
        {
            NotificationRequest notificationRequest = new NotificationRequest("", "پیام شما با موفقیت ارسال شد", 4, NotificationRequest.NotificationType.Attention);
            PopupManager.Instance.ShowNotification(notificationRequest);
            HidePanel();
        }
        else
        {
            // On failure the panel stays open, so the message can be sent again.
            NotificationRequest notificationRequest = new NotificationRequest("", "پیام شما ارسال نشد", 4, NotificationRequest.NotificationType.Attention);
            PopupManager.Instance.ShowNotification(notificationRequest);
        }
    }
}
