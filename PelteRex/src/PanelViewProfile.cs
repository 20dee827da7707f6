/*
 * Fills a profile page either for the signed-in user or for another user, chosen by
 * uiManager.typeShowProfile each time the panel is enabled. The rows left under parent from an
 * earlier opening are cleared first. Both paths then use SetUserData for the name, description,
 * resources, age, achievements and picture. The friend path shows either a friend-request view or
 * the mute and favorite icons, depending on whether uiManager.friend is set. The own-profile path
 * hides those controls and, for users of TypeUser.User, fetches game levels and builds one score
 * row per listed game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class PanelViewProfile : PanelBase
{
    [Header("------------->  Panel Panel ViewProfile Setting")]
    [SerializeField] Transform parent;
    [SerializeField] ProfileImage profileImage;
    [SerializeField] UserGem userGem;
    [SerializeField] UserCoin userCoin;
    [SerializeField] UserStar userStar;
    [SerializeField] UserAge userAge;
    [SerializeField] UserStatus userStatus;
    [SerializeField] UserAchiveMent userAchiveMent;
    [SerializeField] SideMenuProfileUser SideUser;
    [SerializeField] SideMenuProfileFriend SideFriend;
    [SerializeField] Text txtUserName;
    [SerializeField] Text TxtName;
    [SerializeField] Text TxtDescription;
    [SerializeField] PanelRequestToFriend panelRequestToFriend;
    [SerializeField] GameObject userGamePrefab;
    [SerializeField] GameObject UserResourcePanel;
    [SerializeField] GameObject PanelGames;
    [SerializeField] Sprite[] favorite;
    [SerializeField] Sprite[] mute;
    [SerializeField] Image muteImage;
    [SerializeField] Image favoriteImage;
    private Game game;
    private User user;

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }

    void Awake()
    {
        this.game = new Game();
        this.user = new User();
        this.gamesManager = SelvoroManager.Instance.gamesManager;
    }

    void OnEnable()
    {
        // Rows from the previous opening are queued for removal before either path adds new ones.
        ClearParentChilds(parent);
        // Any other TypeShowProfile value only clears the rows.
        switch (uiManager.typeShowProfile)
        {
            case TypeShowProfile.ViewProfile_User:
                SideUser.uiManager = uiManager;
                InitUser();
                break;
            case TypeShowProfile.ViewProfile_Friend:
                uiManager.sideProfileFriend = SideFriend;
                InitFriend();
                break;
        }
    }

    /// <summary>
    /// InitFriend
    /// </summary>
    private void InitFriend()
    {
        SetUserData(uiManager.user);
        // A null uiManager.friend means the shown user is not a friend yet, so the page offers a
        // friend request instead of the mute and favorite toggles.
        if (uiManager.friend == null)
        {
            muteImage.gameObject.SetActive(false);
            favoriteImage.gameObject.SetActive(false);

            var sideMenuProfileFriend = SideFriend.gameObject.GetComponent<SideMenuProfileFriend>();
            sideMenuProfileFriend.BtnBlock.gameObject.SetActive(true);
            sideMenuProfileFriend.BtnReport.gameObject.SetActive(true);
            sideMenuProfileFriend.BtnRemove.gameObject.SetActive(true);

            // A fresh Friend record that points at the shown user with status NoRequest, which the
            // request panel uses as its starting state.
            panelRequestToFriend.friend = new Friend { FriendId = uiManager.user.Id, FriendStatusId = (byte)FriendStatusEnum.NoRequest };
            panelRequestToFriend.gameObject.SetActive(true);
            panelRequestToFriend.buttonText.text = "Send Request";
            panelRequestToFriend.btnRequest.gameObject.SetActive(true);
            panelRequestToFriend.btnRequest.interactable = true;
            panelRequestToFriend.btnRejectRequest.gameObject.SetActive(false);
            return;
        }

        // From here the shown user is a friend: the request panel only keeps the record and is
        // hidden.
        panelRequestToFriend.friend = uiManager.friend;
        panelRequestToFriend.gameObject.SetActive(false);
        muteImage.gameObject.SetActive(true);
        favoriteImage.gameObject.SetActive(true);

        // Index 1 of each sprite pair is used when the flag is true and index 0 when it is false.
        muteImage.sprite = (uiManager.friend != null) ? uiManager.friend.Mute.Value ? mute[1] : mute[0] : mute[0];
        favoriteImage.sprite = (uiManager.friend != null) ? uiManager.friend.Favorite.Value ? favorite[1] : favorite[0] : favorite[0];
    }

    /// <summary>
    /// InitProfile
    /// </summary>
    private void InitUser()
    {
        // Registered on uiManager before being hidden, so code that reaches it through uiManager
        // gets this instance.
        uiManager.sideProfileUser = SideUser;

        if (SideUser != null) SideUser.gameObject.SetActive(false);

        SetUserData(SelvoroManager.Instance.userData.user);
        favoriteImage.gameObject.SetActive(false);
        muteImage.gameObject.SetActive(false);
        panelRequestToFriend.gameObject.SetActive(false);
        // Game levels are only fetched for accounts of type User.
        if (SelvoroManager.Instance.userData.user.typeUser == TypeUser.User)
        {
            ShowGameLevel();
        }
    }

    private async void ShowGameLevel()
    {
        var user = SelvoroManager.Instance.userData.user;
        // The fetched levels are also stored on the user object, so other code reading that user
        // sees them.
        List<UserGameLevel> userGameLevels = user.UserGameLevel = await this.game.GetUserGameLevels(SelvoroManager.Instance.userData.user);

        // Keeps games whose mode is Multiplayer or Hybrid and whose State is not 0, ordered by
        // ascending Priority; priorities 3, 1 and 2 come out as 1, 2, 3.
        List<Game> tempGame = SelvoroManager.Instance.gamesManager.ServerGames
            .Where(x => (x.GameMode == (byte)GameMode.Multiplayer || x.GameMode == (byte)GameMode.Hybrid) && x.State != 0)
            .OrderBy(g => g.Priority).ToList();

        if (tempGame != null)
        {
            CreateObject(tempGame);
            return;
        }

        if (userGameLevels != null) CreateObject(userGameLevels);

    }

    private void CreateObject(List<UserGameLevel> tempLevels)
    {
        for (int i = 0; i < tempLevels.Count; i++)
        {
            // Each row is parented to parent, and its scale is reset to one and its local position
            // to zero before its data is set.
            var userImageObject = Instantiate(userGamePrefab, parent);
            userImageObject.transform.SetParent(parent);
            userImageObject.transform.localScale = Vector3.one;
            userImageObject.transform.localPosition = Vector3.zero;

            ScoreInfo scoreInfo = userImageObject.GetComponent<ScoreInfo>();

            // Rows without a ScoreInfo component are still created but are left unfilled.
            if (scoreInfo != null)
            {
                scoreInfo.SetData(tempLevels[i]);
            }
        }
    }

    private void CreateObject(List<Game> games)
    {
        for (int i = 0; i < games.Count; i++)
        {
            var userImageObject = Instantiate(userGamePrefab, parent);
            userImageObject.transform.SetParent(parent);
            userImageObject.transform.localScale = Vector3.one;
            userImageObject.transform.localPosition = Vector3.zero;

            // Unlike the level overload, there is no null check here, so the prefab must carry a
            // ScoreInfo for this path.
            userImageObject.GetComponent<ScoreInfo>().SetData(games[i]);
        }
    }

    /// <summary>
    /// Set the user exist
    /// </summary>
    /// <param name="user"></param>
    public void SetUserData(User user)
    {
        // A null user leaves every field as it was.
        if (user is null) return;

        // Null or empty strings are shown as empty text.
        this.txtUserName.text = !string.IsNullOrEmpty(user.Username) ? user.Username : string.Empty;
        this.TxtName.text = !string.IsNullOrEmpty(user.Name) ? user.Name : string.Empty;
        this.TxtDescription.text = !string.IsNullOrEmpty(user.Description) ? user.Description : string.Empty;

        // The status widget is optional; every other widget is used without a check.
        if (userStatus != null)
        {
            this.userStatus.SetStatus(user);
        }

        this.userGem.SetGem(user.UserGem);
        this.userStar.SetLevel(user.UserLevel);
        this.userCoin.SetCoin(user.UserCoin);
        this.userAge.SetAge(user.RegisterDateTime);
        this.userAchiveMent.SetStatusAchivement(user, uiManager);
        this.profileImage.SetImageByUser(user);
    }

    /// <summary>
    /// Clear all childs
    /// </summary>
    public void ClearParentChilds(Transform parent)
    {
        // Destroy is deferred to the end of the frame, so childCount does not shrink during the
        // loop and each child is visited.
        for (int i = 0; i < parent.childCount; i++)
        {
            Destroy(parent.GetChild(i).gameObject);

        }
    }
}
