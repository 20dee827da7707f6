/*
 * Fills a user card's labels, stats and picture from either a Friend row or a User, then sets
 * which friendship buttons are visible. The Friend overload writes the labels, fetches the full
 * user from the server by FriendId for the picture and status, and applies buttons from the row it
 * was given. The User overload fills labels and stats at once, then FriendState(User) asks
 * Friend.GetDataAsync for the relation by user id and stores the result in tempFriend. Both paths
 * end in CheckStatus, which maps FriendStatusId to a set of visible buttons, and every branch that
 * touches panelUserData hides it. The async void methods return to the caller before their awaits
 * finish, so parts of the card change afterwards, in the order the server calls complete.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Card for one user. Each button is shown or hidden by friendship state, and each is null-checked
/// before toggling, so a card layout may leave some of them unassigned.
/// </summary>
public class UserInfo : MonoBehaviour
{
    /// <summary>
    /// The three labels are written on every SetUserData call without a null check, so each must be
    /// assigned in the Inspector.
    /// </summary>
    [SerializeField]
    private Text txtUserName;
    [SerializeField]
    private Text TxtName;
    [SerializeField]
    private Text TxtDescription;
    /// <summary>
    /// Only userStatus is null-checked among these widgets; the star, gem, coin, age and picture
    /// fields are used directly and must be assigned.
    /// </summary>
    [SerializeField]
    private UserStatus userStatus;
    [SerializeField]
    private UserStar userStar;
    [SerializeField]
    private UserGem userGem;
    [SerializeField]
    private UserCoin userCoin;
    [SerializeField]
    private UserAge userAge;
    [SerializeField]
    private ProfileImage profileImage;
    [SerializeField]
    private GameObject MiniProfile;

    [SerializeField]
    private Button BtnVerify;
    [SerializeField]
    private Button BtnCancel;
    [SerializeField]
    private Button BtnSendRequest;
    [SerializeField]
    private Button BtnUnblock;
    [SerializeField]
    private Button BtnBlock;    
    /// <summary>
    /// No method in this class shows this panel; it is only ever set inactive.
    /// </summary>
    [SerializeField]
    private GameObject panelUserData;

    /// <summary>
    /// tempUser holds the user last bound by SetUserData(User); tempFriend holds the last relation,
    /// from the Friend overload or from the server lookup in FriendState(User).
    /// </summary>
    private User tempUser;
    private Friend tempFriend;

    /// <summary>
    /// بایند کردن اطلاعات موجود در جدول دوستی دو کاربر
    /// </summary>
    /// <param name="friend"></param>
    public async void SetUserData(Friend friend)
    {
        // tempFriend.FriendId is read further down, before the first await, so it is still this
        // friend's id when the fetch starts.
        tempFriend = friend;

        // A null or empty field clears the label, so a reused card shows nothing left over from
        // the previous user.
        if (!string.IsNullOrEmpty(friend.Username))
        {
            txtUserName.text = friend.Username;
        }
        else
        {
            txtUserName.text = string.Empty;
        }

        if (!string.IsNullOrEmpty(friend.Name))
        {
            TxtName.text = friend.Name;
        }
        else
        {
            TxtName.text = string.Empty;
        }

        if (!string.IsNullOrEmpty(friend.Description))
        {
            TxtDescription.text = friend.Description;
        }
        else
        {
            TxtDescription.text = string.Empty;
        }

        // The friend row carries only FriendId, so the full user is fetched for picture and online
        // state.
        User user = await SelvoroManager.Instance.userApi.GetUserById(tempFriend.FriendId);

        // Unlike userStatus just below, profileImage has no null check on this path.
        profileImage.SetImageByUser(user);

        if (userStatus != null)
        {
            userStatus.SetStatus(user);
        }

        // Buttons follow the stored friendship row, not the fetched user.
        FriendState(friend);
    }

    /// <summary>
    /// Fills the stats as well, then finds the friendship for this user id from local data.
    /// </summary>
    public void SetUserData(User user)
    {
        // Nothing in this overload awaits, so labels, stats and picture are all set before it
        // returns; only the button state arrives later.
        tempUser = user;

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

        if (userStatus != null)
        {
            userStatus.SetStatus(user);
        }

        // Gem, level, coin and age are set only by this overload, so a card bound through the
        // Friend overload keeps whatever these widgets showed before.
        userGem.SetGem(user.UserGem);

        userStar.SetLevel(user.UserLevel);

        userCoin.SetCoin(user.UserCoin);
      
        userAge.SetAge(user.RegisterDateTime);

        profileImage.SetImageByUser(user);

        // Resolves to FriendState(User), which is async void: this method returns before the
        // relation lookup finishes and the buttons change.
        FriendState(user);
    }
    /// <summary>
    /// With no friend record the two users are strangers, so only the send-request button is shown.
    /// </summary>
    public async void FriendState(User user)
    {
        // The server's relation replaces tempFriend.
        Friend friend = tempFriend = await Friend.GetDataAsync(user.Id);
        // A found record is handed to CheckStatus, so its status id decides the buttons; a null
        // result means no relation is stored for the two users.
        if (friend != null)
        {
            CheckStatus(friend);
        }
        else
        {
            // This branch gives the same state as the Error case in CheckStatus: only send-request
            // visible, the other four buttons hidden.
            if (panelUserData != null)
            {
                panelUserData.SetActive(false);
            }

            if (BtnSendRequest != null)
            {
                BtnSendRequest.gameObject.SetActive(true);
            }
                

            if (BtnCancel != null)
            {
                BtnCancel.gameObject.SetActive(false);
            }
                

            if (BtnVerify != null)
            {
                BtnVerify.gameObject.SetActive(false);
            }

            if (BtnUnblock != null)
            {
                BtnUnblock.gameObject.SetActive(false);
            }

            if (BtnBlock != null)
            {
                BtnBlock.gameObject.SetActive(false);
            }

        }
        // The data panel ends hidden whether or not a record was found.
        if (panelUserData != null)
        {
            panelUserData.SetActive(false);
        }
    }

    /// <summary>
    /// With a null friend nothing happens here, so the card keeps its previous buttons;
    /// CheckStatus's own null branch is never reached through this method.
    /// </summary>
    public void FriendState(Friend friend)
    {
        if (friend != null)
        {
            CheckStatus(friend);
        }
    }

    /// <summary>
    /// A null friend shows only send-request. A null status or an unlisted value leaves every
    /// button as it was. Block and BlockRequest show only Unblock, PreVerify shows Cancel and
    /// Verify, Request and Verify hide all buttons, and Error acts like no record.
    /// </summary>
    public void CheckStatus(Friend friend)
    {
        if (friend != null)
        {
            if (friend.FriendStatusId != null)
            {
            // Cases compare against the enum cast to byte, so stored ids and enum values must
            // share numbering.
            switch (friend.FriendStatusId)
            {
                // Example: a row whose FriendStatusId equals (byte)FriendStatusType.Error lands
                // here and ends with only BtnSendRequest active, the same as having no record.
                case (byte)FriendStatusType.Error:
                    if (panelUserData != null)
                    {
                        panelUserData.SetActive(false);
                    }

                    if (BtnSendRequest != null)
                    {
                        BtnSendRequest.gameObject.SetActive(true);
                    }


                    if (BtnCancel != null)
                    {
                        BtnCancel.gameObject.SetActive(false);
                    }


                    if (BtnVerify != null)
                    {
                        BtnVerify.gameObject.SetActive(false);
                    }

                    if (BtnUnblock != null)
                    {
                        BtnUnblock.gameObject.SetActive(false);
                    }

                    if (BtnBlock != null)
                    {
                        BtnBlock.gameObject.SetActive(false);
                    }
                    break;
                // Request and Verify set identical states; all five buttons end hidden, so the
                // card offers no friendship action for either.
                case (byte)FriendStatusType.Request:
                    if (panelUserData != null)
                    {
                        panelUserData.SetActive(false);
                    }

                    if (BtnSendRequest != null)
                    {
                        BtnSendRequest.gameObject.SetActive(false);
                    }

                    if (BtnCancel != null)
                    {
                        BtnCancel.gameObject.SetActive(false);
                    }

                    if (BtnVerify != null)
                    {
                        BtnVerify.gameObject.SetActive(false);
                    }

                    if (BtnUnblock != null)
                    {
                        BtnUnblock.gameObject.SetActive(false);
                    }

                    if (BtnBlock != null)
                    {
                        BtnBlock.gameObject.SetActive(false);
                    }
                    break;
                case (byte)FriendStatusType.Verify:
                    if (panelUserData != null)
                    {
                        panelUserData.SetActive(false);
                    }

                    if (BtnSendRequest != null)
                    {
                        BtnSendRequest.gameObject.SetActive(false);
                    }

                    if (BtnCancel != null)
                    {
                        BtnCancel.gameObject.SetActive(false);
                    }

                    if (BtnVerify != null)
                    {
                        BtnVerify.gameObject.SetActive(false);
                    }

                    if (BtnUnblock != null)
                    {
                        BtnUnblock.gameObject.SetActive(false);
                    }

                    if (BtnBlock != null)
                    {
                        BtnBlock.gameObject.SetActive(false);
                    }
                    break;
                // This is the only case that shows two buttons together; every other case shows at
                // most one.
                case (byte)FriendStatusType.PreVerify:
                    if (panelUserData != null)
                    {
                        panelUserData.SetActive(false);
                    }

                    if (BtnSendRequest != null)
                    {
                        BtnSendRequest.gameObject.SetActive(false);
                    }

                    if (BtnCancel != null)
                    {
                        BtnCancel.gameObject.SetActive(true);
                    }

                    if (BtnVerify != null)
                    {
                        BtnVerify.gameObject.SetActive(true);
                    }

                    if (BtnUnblock != null)
                    {
                        BtnUnblock.gameObject.SetActive(false);
                    }

                    if (BtnBlock != null)
                    {
                        BtnBlock.gameObject.SetActive(false);
                    }
                    break;
                // No case ever activates BtnBlock; throughout this class it is only set inactive.
                case (byte)FriendStatusType.Block:
                    if (panelUserData != null)
                    {
                        panelUserData.SetActive(false);
                    }

                    if (BtnSendRequest != null)
                    {
                        BtnSendRequest.gameObject.SetActive(false);
                    }

                    if (BtnCancel != null)
                    {
                        BtnCancel.gameObject.SetActive(false);
                    }

                    if (BtnVerify != null)
                    {
                        BtnVerify.gameObject.SetActive(false);
                    }

                    if (BtnUnblock != null)
                    {
                        BtnUnblock.gameObject.SetActive(true);
                    }

                    if (BtnBlock != null)
                    {
                        BtnBlock.gameObject.SetActive(false);
                    }
                    break;
                // BlockRequest gives the same state as Block: Unblock is the single visible
                // button.
                case (byte)FriendStatusType.BlockRequest:
                    if (panelUserData != null)
                    {
                        panelUserData.SetActive(false);
                    }

                    if (BtnSendRequest != null)
                    {
                        BtnSendRequest.gameObject.SetActive(false);
                    }

                    if (BtnCancel != null)
                    {
                        BtnCancel.gameObject.SetActive(false);
                    }

                    if (BtnVerify != null)
                    {
                        BtnVerify.gameObject.SetActive(false);
                    }

                    if (BtnUnblock != null)
                    {
                        BtnUnblock.gameObject.SetActive(true);
                    }

                    if (BtnBlock != null)
                    {
                        BtnBlock.gameObject.SetActive(false);
                    }
                    break;
                // Any other byte value leaves all buttons and the panel as the previous binding
                // set them.
                default:
                    break;
            }
            }
        }
        else
        {
            // This branch leaves Unblock and Block as they were.
            if (panelUserData != null)
            {
                // Apart from leaving Block and Unblock untouched, this produces the same visible
                // state as the Error case.
                panelUserData.SetActive(false);
            }

            if (BtnSendRequest != null)
            {
                BtnSendRequest.gameObject.SetActive(true);
            }

            if (BtnCancel != null)
            {
                BtnCancel.gameObject.SetActive(false);
            }

            if (BtnVerify != null)
            {
                BtnVerify.gameObject.SetActive(false);
            }
        }
    }
}
