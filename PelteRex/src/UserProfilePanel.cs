/*
 * Shows a user's profile. On enable it loads the local player's own data, and SetData switches the
 * action groups and menu items between the own-profile and other-user layouts, fills the text
 * fields and rebuilds one game-level item per nonzero level. Start wires every button once. The
 * menu overlay is opened by the menu button and closed by its backdrop, an edit action,
 * re-enabling or a hardware back press. The displayed User is kept in the user property, which the
 * instant-message handler reads to address the conversation. Back navigation, from the button or
 * hardware back, logs an end event and returns to the main menu panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using WebSocketSharp;

public class UserProfilePanel : PanelBase
{
    [Space(15)]
    [SerializeField] public Button backButton;

    [Space(15)]
    [SerializeField] public Button menuButton;

    [Space(15)]
    [SerializeField] public ProfileImage profileImage;
    [SerializeField] public Button userProfileButton;

    [Space(15)]
    [SerializeField] public GameObject userEditProfile;
    [SerializeField] public Button userEditProfileButton;

    [Space(10)]
    [SerializeField] public GameObject acceptFriendRequest;
    [SerializeField] public Button acceptRequestButton;
    [SerializeField] public Button igonreRequestButton;

    [Space(10)]
    [SerializeField] public GameObject sendFriendRequest;
    [SerializeField] public Button sendRequestButton;

    [Space(10)]
    [SerializeField] public GameObject deleteFriendRequest;
    [SerializeField] public Button deleteRequestButton;

    [Space(10)]
    [SerializeField] public GameObject areFriends;

    [Space(20)]
    [Header("All Send Instance Message")]
    [SerializeField] public Button[] sendMessageButtons;

    [Space(15)]
    [SerializeField] public Button blockButton;
    [SerializeField] public Button unblockButton;

    [SerializeField] public Button muteButton;
    [SerializeField] public Button unmuteButton;

    [SerializeField] public Button favoriteButton;
    [SerializeField] public Button unfavoriteButton;

    [Space(15)]
    [SerializeField] public Button achievementButton;

    [Space(15)]
    [SerializeField] public RTLTextMeshPro usernameText;
    [SerializeField] public RTLTextMeshPro nameText;
    [SerializeField] public RTLTextMeshPro descriptionText;
    [SerializeField] public RTLTextMeshPro descriptionPlaceHolderText;
    [SerializeField] public RTLTextMeshPro ticketText;
    [SerializeField] public RTLTextMeshPro selvoroLevelText;
    [SerializeField] public RTLTextMeshPro ageText;
    [SerializeField] public RTLTextMeshPro timeText;

    [Space(15)]
    [SerializeField] public Button editProfileImageButton;
    [SerializeField] public Button AgePlayTimeButton;
    [SerializeField] public Button PlayTimeButton;
    
    [Space(15)]
    [Header("Room Item To Build")]
    [SerializeField] public UserProfileGameItem userProfileGameItem;
    [SerializeField] public Transform userProfileGameItemParent;
    [SerializeField] public List<UserProfileGameItem> userProfileGameItems;


    [Space(15)]
    [Header("Menu")]

    [SerializeField] public GameObject userProfileMenuPanel;
    [SerializeField] public Button menuBackgroundCloseButton;

    [Space(10)]
    [SerializeField] public Button menuItemEditProfileButton;
    [SerializeField] public Button menuItemSettingButton;

    [SerializeField] public Button menuItemReportButton;
    [SerializeField] public Button menuItemRemoveButton;

    [SerializeField] public Button menuItemBlockButton;
    [SerializeField] public Button menuItemUnBlockButton;

    [SerializeField] public Button menuItemMuteButton, menuItemUnmuteButton;
    [SerializeField] public Button menuItemFavoriteButton, menuItemUnfavoriteButton;

    /// <summary>
    /// Set by SetData and read when building game items and when starting an instant conversation.
    /// After every enable it holds the local player's User.
    /// </summary>
    public User user { get; set; }

    /// <summary>
    /// Start runs only once, after the first OnEnable, so each listener is registered a single time
    /// even though the panel is shown repeatedly.
    /// </summary>
    void Start()
    {
        backButton.onClick.AddListener(BackButtonClick);
        menuButton.onClick.AddListener(MenuButtonClick);
        AgePlayTimeButton.onClick.AddListener(AgePlayTimeClick);
        PlayTimeButton.onClick.AddListener(PlayTimeClick);

        userEditProfileButton.onClick.AddListener(UserEditProfileButtonClick);

        acceptRequestButton.onClick.AddListener(AcceptRequestButtonClick);
        igonreRequestButton.onClick.AddListener(IgonreRequestButtonClick);

        sendRequestButton.onClick.AddListener(SendRequestButtonClick);

        deleteRequestButton.onClick.AddListener(DeleteRequestButtonClick);

        // Every button in the array gets the same handler, so they all message the displayed user.
        for(int i=0; i<sendMessageButtons.Length; i++)
            sendMessageButtons[i].onClick.AddListener(SendMessageButtonClick);

        // The avatar button, the image edit button and the menu's edit item all route to one
        // handler, which closes the menu and opens the profile edit panel.
        userProfileButton.onClick.AddListener(MenuItemEditProfileButtonClick);

        editProfileImageButton.onClick.AddListener(MenuItemEditProfileButtonClick);

        menuBackgroundCloseButton.onClick.AddListener(MenuBackgroundCloseButtonClick);

        menuItemEditProfileButton.onClick.AddListener(MenuItemEditProfileButtonClick);
        menuItemSettingButton.onClick.AddListener(MenuItemSettingButtonClick);

        menuItemReportButton.onClick.AddListener(MenuItemReportButtonClick);
        menuItemRemoveButton.onClick.AddListener(MenuItemRemoveButtonClick);

        menuItemBlockButton.onClick.AddListener(MenuItemBlockButtonClick);
        menuItemUnBlockButton.onClick.AddListener(MenuItemUnBlockButtonClick);

        menuItemMuteButton.onClick.AddListener(MenuItemMuteButtonClick);
        menuItemUnmuteButton.onClick.AddListener(MenuItemUnmuteButtonClick);

        menuItemFavoriteButton.onClick.AddListener(MenuItemFavoriteButtonClick);
        menuItemUnfavoriteButton.onClick.AddListener(MenuItemUnfavoriteButtonClick);
    }

    void OnEnable()
    {
        AnalyticsManager.LogEvent("UserProfilePanel:Start");
        // Every enable resets the panel to the local player's own profile. A caller showing
        // another user must call SetData after activating the panel, because data set before
        // activation is overwritten here.
        SetData(SelvoroManager.Instance.userData.user);
        // The menu overlay always starts closed, even if it was open when the panel was hidden.
        userProfileMenuPanel.SetActive(false);
    }

    void Update()
    {

    }

    /// <summary>
    /// Chooses the layout by comparing the given user's Id with the local player's Id, then fills
    /// the texts and rebuilds the game list. tempUser must not be null, because its Id is read
    /// first.
    /// </summary>
    public void SetData(User tempUser)
    {
        user = tempUser;

        // Own profile: only the edit group and the menu's edit item stay visible. The
        // friend-request groups and every moderation menu item are hidden.
        if(user.Id == SelvoroManager.Instance.userData.user.Id)
        {
            userEditProfile.SetActive(true);
            acceptFriendRequest.SetActive(false);
            sendFriendRequest.SetActive(false);
            deleteFriendRequest.SetActive(false);
            areFriends.SetActive(false);

            menuItemEditProfileButton.gameObject.SetActive(true);
            menuItemSettingButton.gameObject.SetActive(false);
            menuItemReportButton.gameObject.SetActive(false);
            menuItemRemoveButton.gameObject.SetActive(false);

            menuItemBlockButton.gameObject.SetActive(false);
            menuItemUnBlockButton.gameObject.SetActive(false);

            menuItemMuteButton.gameObject.SetActive(false);
            menuItemUnmuteButton.gameObject.SetActive(false);

            menuItemFavoriteButton.gameObject.SetActive(false);
            menuItemUnfavoriteButton.gameObject.SetActive(false);
        }

        else
        {
            // Other user: the friend-request and edit groups are hidden and areFriends is shown.
            // In the menu, report and remove are shown together with both states of block, mute
            // and favorite.
            userEditProfile.SetActive(false);
            acceptFriendRequest.SetActive(false);
            sendFriendRequest.SetActive(false);
            deleteFriendRequest.SetActive(false);
            
            areFriends.SetActive(true);

            menuItemEditProfileButton.gameObject.SetActive(false);
            menuItemSettingButton.gameObject.SetActive(false);
            menuItemReportButton.gameObject.SetActive(true);
            menuItemRemoveButton.gameObject.SetActive(true);

            menuItemBlockButton.gameObject.SetActive(true);
            menuItemUnBlockButton.gameObject.SetActive(true);

            menuItemMuteButton.gameObject.SetActive(true);
            menuItemUnmuteButton.gameObject.SetActive(true);

            menuItemFavoriteButton.gameObject.SetActive(true);
            menuItemUnfavoriteButton.gameObject.SetActive(true);
        }

        profileImage.SetImageByUser(user);
        usernameText.text = user.Username;
        nameText.text = user.Name;
        descriptionText.text = user.Description;

        // The placeholder is shown only when the description is null or empty, so a blank profile
        // still shows a hint.
        if(descriptionText.text.IsNullOrEmpty())
            descriptionPlaceHolderText.gameObject.SetActive(true);
        else
            descriptionPlaceHolderText.gameObject.SetActive(false);

        // Account age in whole days since registration: 3.6 days gives "4d". Math.Round's default
        // midpoint rule rounds 2.5 days to "2d".
        ageText.text = Math.Round((DateTime.UtcNow - user.RegisterDateTime).TotalDays,0) +"d";
        // Another user's level comes from the displayed user; the own level from the local player's
        // unit with Id 5. A null level, missing unit or null Amount shows "0".
        selvoroLevelText.text = user.Id != SelvoroManager.Instance.userData.user.Id ? user.UserLevel.GetValueOrDefault().ToString() : SelvoroManager.Instance.userData.userMainUnit.FirstOrDefault(x => x.Id == 5)?.Amount.GetValueOrDefault().ToString() ?? "0";

        // Runs last so the game list is rebuilt for the user just stored.
        PreparingCreateUserProfileGameItem();
    }

    private void PreparingCreateUserProfileGameItem()
    {
        // Clearing first keeps SetData from stacking a second set of items on top of the previous
        // user's.
        DestroyUserProfileGameItemObject();
        // Game levels are taken from the displayed user.
        CreateUserProfileGameItem(user.UserGameLevel);
    }

    /// <summary>
    /// Destroys the tracked items, then every remaining child of the parent, so objects placed
    /// there outside the list are removed too. Unity defers Destroy to the end of the frame, so the
    /// foreach can walk the children without its enumeration changing.
    /// </summary>
    private void DestroyUserProfileGameItemObject()
    {
        if (userProfileGameItems != null)
        {
            for (int i = 0; i < userProfileGameItems.Count; i++)
            {
                Destroy(userProfileGameItems[i].gameObject);
            }
            userProfileGameItems.Clear();
        }

        foreach (Transform child in userProfileGameItemParent)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Null input creates nothing. The list is copied in descending GameLevel order, so the
    /// caller's list keeps its order and the highest level is instantiated first. Levels equal to 0
    /// are skipped. Example: levels 3, 0, 7 give two items, 7 then 3.
    /// </summary>
    private void CreateUserProfileGameItem(List<UserGameLevel> userGameLevel)
    {
        if (userGameLevel != null)
        {
            userGameLevel = userGameLevel.OrderByDescending(u => u.GameLevel).ToList();
            for (int i = 0; i < userGameLevel.Count; i++)
            {
                if (userGameLevel[i].GameLevel != 0)
                {
                    //Create Obj
                    GameObject temGameObject = Instantiate(userProfileGameItem.gameObject, userProfileGameItemParent);
                    // The name carries the level, user and game Ids so each clone can be
                    // identified in the hierarchy.
                    temGameObject.name = $"UserGameLevel: ID{userGameLevel[i].Id}_U{userGameLevel[i].UserId}_G{userGameLevel[i].GameId}";
                    temGameObject.transform.SetParent(userProfileGameItemParent);
                    temGameObject.transform.localPosition = Vector3.zero;

                    UserProfileGameItem userProfileGameItemu = temGameObject.GetComponent<UserProfileGameItem>();
                    userProfileGameItemu.SetData(userGameLevel[i]);
                    // Tracking the component lets DestroyUserProfileGameItemObject remove this
                    // clone on the next SetData.
                    userProfileGameItems.Add(userProfileGameItemu);
                }
            }
        }
    }

    public void AgePlayTimeClick()
    {
        PopupManager.Instance.ShowToast("سن اکانت شما");
    }

    public void PlayTimeClick()
    {
        PopupManager.Instance.ShowToast("میزان زمان بازی کردن شما");
    }

    protected override bool AllowHardwareBack => true;

    /// <summary>
    /// Returns false while the panel is inactive, leaving the press to other handlers. An open menu
    /// is closed first and consumes the press. Otherwise the press navigates back the same way as
    /// the back button.
    /// </summary>
    public override bool TryHandleHardwareBack()
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
            return false;
        if (userProfileMenuPanel != null && userProfileMenuPanel.activeSelf)
        {
            userProfileMenuPanel.SetActive(false);
            return true;
        }

        BackButtonClick();
        return true;
    }

    /// <summary>
    /// Logs the end of the profile visit and switches to the main menu panel.
    /// </summary>
    public override void BackButtonClick()
    {
        AnalyticsManager.LogEvent("UserProfilePanel:End");
        
        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelMainMenu20);
    }
    void MenuButtonClick()
    {
        // Opened only here. It is closed by the backdrop, the edit actions, OnEnable and hardware
        // back.
        userProfileMenuPanel.SetActive(true);
    }
    void UserEditProfileButtonClick()
    {
        // Same steps as MenuItemEditProfileButtonClick: close the menu, then open the profile edit
        // panel.
        userProfileMenuPanel.SetActive(false);
        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelUserProfileEdit201);
    }
    void AcceptRequestButtonClick()
    {

    }
    void IgonreRequestButtonClick()
    {

    }
    void SendRequestButtonClick()
    {

    }
    void DeleteRequestButtonClick()
    {

    }
    /// <summary>
    /// Starts an instant conversation in the active game and room, when there is one. A null response
    /// is treated as failure. Exceptions are not caught and are lost in this async void.
    /// </summary>
    async void SendMessageButtonClick()
    {
        SocialFeaturesApi socialFeaturesApi = new SocialFeaturesApi(SelvoroManager.instance);
    
        // With no active game both Ids are null and are passed on as null. With a game but no
        // room, only roomId is null.
        var gameService = SelvoroManager.instance.gamesManager.ActiveGame?.Id;
        var roomId = SelvoroManager.instance.gamesManager.ActiveGame?.room?.Id;

        var response = await socialFeaturesApi.CreateInstantConversation(gameService, roomId, user.Id);

        // Only a null response counts as failure. In either case a notification reports the
        // outcome.
        if(response != null)
        {
            NotificationRequest notReq = new("", "پیام شما با موفقیت ارسال شد", 4, NotificationRequest.NotificationType.Attention);
            PopupManager.Instance.ShowNotification(notReq);
        }
        else
        {
            NotificationRequest notReq = new("", "پیام شما ارسال نشد", 4, NotificationRequest.NotificationType.Attention);
            PopupManager.Instance.ShowNotification(notReq);
        }
    }
    void BlockButtonClick()
    {

    }
    void UnblockButtonClick()
    {

    }
    void MuteButtonClick()
    {

    }
    void UnmuteButtonClick()
    {

    }
    void FavoriteButtonClick()
    {

    }
    void UnfavoriteButtonClick()
    {

    }

    void MenuBackgroundCloseButtonClick()
    {
        // Tapping the backdrop only closes the menu overlay.
        userProfileMenuPanel.SetActive(false);
    }

    void MenuItemEditProfileButtonClick()
    {
        userProfileMenuPanel.SetActive(false);
        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelUserProfileEdit201);
    }
    void MenuItemSettingButtonClick()
    {

    }
    void MenuItemReportButtonClick()
    {

    }
    void MenuItemRemoveButtonClick()
    {

    }
    void MenuItemBlockButtonClick()
    {

    }
    void MenuItemUnBlockButtonClick()
    {

    }
    void MenuItemMuteButtonClick()
    {

    }
    void MenuItemUnmuteButtonClick()
    {

    }
    void MenuItemFavoriteButtonClick()
    {

    }
    void MenuItemUnfavoriteButtonClick()
    {

    }
}
