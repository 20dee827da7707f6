/*
 * Fills one friend's entry in a friend list UI and routes its buttons to the Friend model.
 * SetUserData stores the friend, awaits that user's record from the user API, fills the image,
 * status and three texts, then sets the mute and favorite sprites and the buttons for the friend's
 * status. The mute and favorite buttons keep their on/off state only in their current sprite. The
 * toggle handlers read that sprite to choose the new value, and redraw it only after the model
 * accepts the change.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendInfo : MonoBehaviour
{
    [SerializeField]
    Text txtUserName,
        TxtName,
        TxtDescription;
    [SerializeField]
    UserStatus userStatus;
    [SerializeField]
    ProfileImage profileImage;
    [SerializeField]
    GameObject MiniProfile;
    [SerializeField]
    Button BtnMute,
        BtnFavorite,
        BtnBlock,
        BtnUnBlock;
    [SerializeField]
    Sprite activeFavoriteImage,
        deactiveFavoriteImage,
        activeMuteImage,
        deactiveMuteImage;

    User user;

    Friend friend;

    private void Awake()
    {
        // Gives the handlers a non-null Friend before SetUserData runs, so a button pressed early
        // reaches an empty model rather than null.
        friend = new Friend();
    }

    /// <summary>
    /// Because this is async void, callers cannot await it, and every step after the GetUserById
    /// await runs only once that request completes.
    /// </summary>
    public async void SetUserData(Friend friend)
    {
        this.friend = friend;
        user = await SelvoroManager.Instance.userApi.GetUserById(friend.FriendId);

        profileImage.SetImageByUser(user);

        userStatus.SetStatus(user);

        // Each text is overwritten even when the field is null or empty, so a reused entry never
        // keeps the previous user's text.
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

        CheckMuteButton(friend);
        CheckFavoriteButton(friend);
        FriendState(friend);
    }

    private void CheckFavoriteButton(Friend friend)
    {
        if (friend.Favorite.Value)
            BtnFavorite.image.sprite = activeFavoriteImage;
        else
            BtnFavorite.image.sprite = deactiveFavoriteImage;
    }

    private void CheckMuteButton(Friend friend)
    {
        if (friend.Mute.Value)
            BtnMute.image.sprite = activeMuteImage;
        else
            BtnMute.image.sprite = deactiveMuteImage;
    }

    private void FriendState(Friend friend)
    {
        if (friend != null)
        {
            // Only status 1 changes the buttons: mute, favorite and block are shown and unblock is
            // hidden. Every other status leaves them as the prefab or an earlier call left them.
            switch (friend.FriendStatusId)
            {
                case 0:
                    break;
                case 1:
                    BtnMute.gameObject.SetActive(true);
                    BtnFavorite.gameObject.SetActive(true);
                    BtnBlock.gameObject.SetActive(true);
                    BtnUnBlock.gameObject.SetActive(false);
                    break;
                case 2:
                    break;
                case 8:
                    break;
                default:
                    break;
            }
        }
    }

    public void ShowProfile()
    {
    }

    public void MuteFriend()
    {
        // The sprite is the toggle state, so the deactive sprite means mute should be turned on.
        // If SetMute returns false the sprite is not redrawn and still shows the last state
        // applied by CheckMuteButton.
        if (BtnMute.image.sprite == deactiveMuteImage)
        {
            if (friend.SetMute(true))
                CheckMuteButton(friend);
        }
        else if (BtnMute.image.sprite == activeMuteImage)
        {
            if (friend.SetMute(false))
                CheckMuteButton(friend);
        }
    }

    public void FavoriteFriend()
    {
        if (BtnFavorite.image.sprite == deactiveFavoriteImage)
        {
            if (friend.SetFavorite(true))
                CheckFavoriteButton(friend);
        }
        else if (BtnFavorite.image.sprite == activeFavoriteImage)
        {
            if (friend.SetFavorite(false))
                CheckFavoriteButton(friend);
        }
    }

    public void BlockFriend()
    {
        friend.Block(friend);
    }

    public void UnBlockFriend()
    {
        friend.UnBlock();
    }
}
