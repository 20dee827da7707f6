/*
 * Shows the user's muted friends when the panel is enabled. It fetches up to 100 friends and keeps
 * those flagged as muted as Friend entries on the shared user data. It then saves the user to file
 * and rebuilds one row per muted friend through UserInfo.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelMuteUser : MonoBehaviour
{
    [SerializeField]
    Transform contentParent;
    [SerializeField]
    GameObject userPrefab;
    void Awake()
    {

    }
    private async void OnEnable()
    {

        // The muted ones among the friends. The result is saved to file before the null check, so a
        // null reply (a failed call) is written as well.
        var page = await SelvoroManager.Instance.friendApi.GetFriendsAsync(size: 100);
        SelvoroManager.Instance.userData.user.MutedFriends = page.IsSuccess ? page.Value.items.FindAll(f => f.isMuted).ConvertAll(f => new Friend
        {
            UserId = SelvoroManager.Instance.userData.user.Id, FriendId = f.user.userId, FriendStatusId = (byte)FriendStatusType.Verify, Mute = true,
            Favorite = f.isFavorite, Username = f.user.username, Name = f.user.name, Avatar = f.user.avatar
        }) : null;
        SelvoroManager.Instance.fileManagerController.fileManager.SaveUserOnFile(SelvoroManager.Instance.userData.user);

        // A null list leaves the existing rows in place; an empty list clears them and adds none.
        if (SelvoroManager.Instance.userData.user.MutedFriends != null)
        {
            ClearParentChilds(contentParent);

            for (int i = 0; i < SelvoroManager.Instance.userData.user.MutedFriends.Count; i++)
            {
                GameObject userInfoPrefab = Instantiate(userPrefab, contentParent, false);
                userInfoPrefab.transform.SetParent(contentParent.transform);

                userInfoPrefab.GetComponent<UserInfo>().SetUserData(SelvoroManager.Instance.userData.user.MutedFriends[i]);
            }
        }
    }
    public void GoBack()
    {
    }


    /// <summary>
    /// Destroy takes effect at the end of the frame, so indexing up to childCount reaches every
    /// child.
    /// </summary>
    void ClearParentChilds(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }
}
