/*
 * Shows a compact profile of another user, with text fields, stat widgets and buttons to send a
 * friend request, block or unblock. There are two entry points. SetData(User) looks up the
 * relation through Friend.GetDataAsync. SetData(Friend) fetches the user through the user API.
 * Both keep the user and the relation in fields that the action methods and OnEnable reuse.
 * FriendState turns the relation's numeric status into which buttons and panels are visible; each
 * action calls the friend API, adjusts the status locally on success and redraws through
 * FriendState.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PanelMiniProfile : MonoBehaviour
{

    [SerializeField]
    Text txtUserName;
    [SerializeField]
    Text TxtName;
    [SerializeField]
    Text TxtDescription;

    [SerializeField]
    UserStatus userStatus;
    [SerializeField]
    UserGem userGem;
    [SerializeField]
    UserStar userLevels;
    [SerializeField]
    UserCoin userCoin;
    [SerializeField]
    UserAge userAge;
    [SerializeField]
    ProfileImage profileImage;

    [SerializeField]
    Button BtnSendRequest;
    [SerializeField]
    Button BtnBlockUser;
    [SerializeField]
    Button BtnUnBlockUser;
    [SerializeField]
    Button BtnFullProfile;

    [SerializeField]
    Transform PanelScoreUser;
    [SerializeField]
    Transform PanelButton;

    private User user;
    /// <summary>
    /// The relation to the shown user. The action methods read its FriendId, so a SetData call has
    /// to run before any of them.
    /// </summary>
    private Friend friend;

    readonly int? id = null;

    public string parentPanelName;

    public static TutorialManager Instance { get; private set; }

    /// <summary>
    /// On re-enable, the buttons are rebuilt from the stored relation; with none stored, the
    /// stranger layout is shown, with request and block visible and unblock hidden.
    /// </summary>
    private void OnEnable()
    {
        if (friend != null)
        {
            FriendState(friend);
        }
        else
        {
            PanelButton.gameObject.SetActive(true);
            PanelScoreUser.gameObject.SetActive(true);
            BtnSendRequest.gameObject.SetActive(true);
            BtnBlockUser.gameObject.SetActive(true);
            BtnUnBlockUser.gameObject.SetActive(false);

        }

    }
    /// <summary>
    /// Codes 2 and 4 change only the three buttons and leave PanelButton as it already was.
    /// </summary>
    private void FriendState(Friend friend)
    {
        PanelScoreUser.gameObject.SetActive(true);
        if (friend != null)
        {
            // Status codes 3, 5, 6 and 7 leave the buttons as they are. Code 8 shows only unblock
            // and hides the score and button panels, so AddToBlock passes a block status to reach
            // this state; every other state shows the score panel again.
            switch (friend.FriendStatusId)
            {
                case 3:
                    break;
                case 5:
                    break;
                case 6:
                    break;
                case 7:
                    break;
                // Code 0 gives the same layout as a null friend: request and block shown, unblock
                // hidden.
                case 0:
                    BtnUnBlockUser.gameObject.SetActive(false);
                    BtnBlockUser.gameObject.SetActive(true);
                    BtnSendRequest.gameObject.SetActive(true);
                    PanelButton.gameObject.SetActive(true);
                    break;
                // Code 1 differs from code 0 only in hiding the request button.
                case 1:
                    BtnUnBlockUser.gameObject.SetActive(false);
                    BtnBlockUser.gameObject.SetActive(true);
                    BtnSendRequest.gameObject.SetActive(false);
                    PanelButton.gameObject.SetActive(true);
                    break;
                case 2:
                    BtnSendRequest.gameObject.SetActive(false);
                    BtnUnBlockUser.gameObject.SetActive(false);
                    BtnBlockUser.gameObject.SetActive(true);
                    break;
                case 4:
                    BtnSendRequest.gameObject.SetActive(false);
                    BtnUnBlockUser.gameObject.SetActive(false);
                    BtnBlockUser.gameObject.SetActive(true);
                    break;
                case 8:
                    BtnUnBlockUser.gameObject.SetActive(true);
                    BtnBlockUser.gameObject.SetActive(false);
                    BtnSendRequest.gameObject.SetActive(false);
                    PanelScoreUser.gameObject.SetActive(false);
                    PanelButton.gameObject.SetActive(false);
                    break;
            }
        }
        else
        {
            BtnUnBlockUser.gameObject.SetActive(false);
            BtnBlockUser.gameObject.SetActive(true);
            BtnSendRequest.gameObject.SetActive(true);
            PanelButton.gameObject.SetActive(true);

        }
    }
    /// <summary>
    /// Applies the button state from the server's relation, then keeps that relation (a new Friend when
    /// there is none) with this user's id.
    /// </summary>
    public async void SetData(User user)
    {
        if (user!=null)
        {
            friend = await Friend.GetDataAsync(user.Id);
            if (friend!= null)
            {
                FriendState(friend);
            }
            else
            {
                PanelButton.gameObject.SetActive(true);
                PanelScoreUser.gameObject.SetActive(true);
                BtnSendRequest.gameObject.SetActive(true);
                BtnBlockUser.gameObject.SetActive(true);
                BtnUnBlockUser.gameObject.SetActive(false);

            }
        }

        this.user = new User();
        this.friend ??= new Friend();
        this.user = user;

        // FriendId is pointed at the shown user, so the action methods target this profile even
        // when no relation was found.
        friend.FriendId = user.Id;


        // Each missing or empty text is blanked rather than left showing the previous profile.
        if (!string.IsNullOrEmpty(user.Username))
        {
            txtUserName.text = user.Username;
        }
        else
        {
            txtUserName.text = string.Empty;
        }

        if (!string.IsNullOrEmpty(user.Name))
        {
            TxtName.text = user.Name;
        }
        else
        {
            TxtName.text = string.Empty;
        }

        if (!string.IsNullOrEmpty(user.Description))
        {
            TxtDescription.text = user.Description;
        }
        else
        {
            TxtDescription.text = string.Empty;
        }

        userStatus.SetStatus(user);
        userGem.SetGem(user.UserGem);
        userLevels.SetLevel(user.UserLevel);
        userCoin.SetCoin(user.UserCoin);
        // The age widget receives the registration date rather than a ready-made age.
        userAge.SetAge(user.RegisterDateTime);
        profileImage.SetImageByUser(user);

    }
    /// <summary>
    /// Loads the full user for a known relation and, unlike the User overload, does not call
    /// FriendState, so the buttons change only on the next OnEnable. When the lookup returns null
    /// it stops before storing the relation or touching the texts, though the user field is already
    /// null by then.
    /// </summary>
    public async void SetData(Friend friend)
    {
        User userRemain = await SelvoroManager.Instance.userApi.GetUserById(friend.FriendId);
        user = userRemain;

        if (user == null)
        {
            return;
        }

        this.friend = friend;

        this.friend.FriendId = friend.FriendId;


        if (!string.IsNullOrEmpty(user.Username))
        {
            txtUserName.text = user.Username;
        }
        else
        {
            txtUserName.text = string.Empty;
        }

        if (!string.IsNullOrEmpty(user.Name))
        {
            TxtName.text = user.Name;
        }
        else
        {
            TxtName.text = string.Empty;
        }

        if (!string.IsNullOrEmpty(user.Description))
        {
            TxtDescription.text = user.Description;
        }
        else
        {
            TxtDescription.text = string.Empty;
        }

        userStatus.SetStatus(user);
        userGem.SetGem(user.UserGem);
        userLevels.SetLevel(user.UserLevel);
        userCoin.SetCoin(user.UserCoin);
        userAge.SetAge(user.RegisterDateTime);
        profileImage.SetImageByUser(user);
    }

    public void CloseMiniProfile()
    {
    }

    /// <summary>
    /// On success the relation is marked as requested locally; FriendState runs either way, so
    /// after a failure the buttons are redrawn from the unchanged status.
    /// </summary>
    public async void SendRequestNewFriend()
    {
        if ((await SelvoroManager.Instance.friendApi.SendRequestAsync(friend.FriendId)).IsSuccess)
        {
            friend.FriendStatusId = (byte)FriendStatusType.Request;
            userStatus.SetStatus(user);
        }

        FriendState(friend);
    }

    /// <summary>
    /// Shows the blocked-state buttons even when the block call fails, since it builds a
    /// block-status friend for FriendState.
    /// </summary>
    public async void AddToBlock()
    {
        if ((await SelvoroManager.Instance.friendApi.BlockAsync(friend.FriendId)).IsSuccess)
        {
            userStatus.SetStatus(user);
            BtnBlockUser.gameObject.SetActive(false);
        }

        // The temporary friend is used only for drawing, so the stored relation keeps its previous
        // status.
        Friend friendTemp = new Friend()
        {
            FriendId = user.Id,
            FriendStatusId = (byte)FriendStatusType.Block
        };

        FriendState(friendTemp);
    }

    public async void RemoveFromBlock()
    {
        if ((await SelvoroManager.Instance.friendApi.UnblockAsync(friend.FriendId)).IsSuccess)
        {
            // A successful unblock sets the relation to the Error status value before the buttons
            // are redrawn from it.
            friend.FriendStatusId = (byte)FriendStatusType.Error;
            userStatus.SetStatus(user);
        }

        FriendState(friend);
    }

    public void ShowFullProfile()
    {
        if (user != null)
        {
            CloseMiniProfile();
        }
        else
        {
            return;
        }
    }
}
