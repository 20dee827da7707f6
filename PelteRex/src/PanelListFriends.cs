/*
 * Fills a scroll list with the user's friends each time the panel is enabled. GetfriendsList asks
 * the friend API for up to 100 friends and turns each item into a Friend stored on the shared user
 * data. It then clears the old rows and instantiates one prefab row per friend, handing the Friend
 * to the row's FriendInfo. Rows are grouped by the Favorite and Mute flags, so favorites come
 * first and muted entries sit last within each group.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PanelListFriends : MonoBehaviour
{
    [SerializeField]
    Transform contentParent;
    [SerializeField]
    GameObject friendPrefab;

    [SerializeField]
    GameObject HintNewFriend;

    void Awake()
    {
       
    }
    private void OnEnable()
    {
        GetfriendsList();
    }
    private void ShowNewNewFriend(List<Friend> oldList, List<Friend> newList)
    {
        if (oldList == null)
        {
            HintNewFriend.SetActive(false);
            return;
        }

        if (newList == null)
        {
            HintNewFriend.SetActive(false);
            return;
        }

        if (oldList.Equals(newList))
        {
            HintNewFriend.SetActive(true);
            return;
        }
        else
        {
            HintNewFriend.SetActive(false);
        }

    }
    private async void GetfriendsList()
    {
        if (SelvoroManager.instance == null) return;
        // The friends (status 1) as the friend API lists them; a failed call gives null.
        var page = await SelvoroManager.Instance.friendApi.GetFriendsAsync(size: 100);
        // Unity's overloaded equality makes a destroyed component compare equal to null, so this
        // stops the work if the panel was destroyed during the await.
        if (this == null) return;
        // Every converted entry is given the verified status and the current user's id as UserId.
        SelvoroManager.Instance.userData.user.Friends = page.IsSuccess ? page.Value.items.ConvertAll(f => new Friend
        {
            UserId = SelvoroManager.Instance.userData.user.Id, FriendId = f.user.userId, FriendStatusId = (byte)FriendStatusType.Verify, Mute = f.isMuted,
            Favorite = f.isFavorite, Username = f.user.username, Name = f.user.name, Avatar = f.user.avatar
        }) : null;
        // After a failed call, the rows already on screen stay as they were.
        if (SelvoroManager.Instance.userData.user.Friends == null) return;

        if (SelvoroManager.Instance.userData.user.Friends!=null && SelvoroManager.Instance.userData.user.Friends.Count>0)
        {

            // Four filtered passes follow in a fixed order: favorite and unmuted, favorite and
            // muted, non-favorite and unmuted, non-favorite and muted. For friends A (favorite), B
            // (muted) and C (favorite and muted), the rows come out A, C, B.
            ClearParentChilds(contentParent);

            List<Friend> currentListFriend = SelvoroManager.Instance.userData.user.Friends.Where(x => x.Favorite == true && x.Mute ==false).ToList();
            
            if (currentListFriend != null && currentListFriend.Count > 0)
            {
                GeneatePrefabList(currentListFriend);
            }
            List<Friend> currentListFriendMuteAndFavorite = SelvoroManager.Instance.userData.user.Friends.Where(x => x.Favorite == true && x.Mute == true).ToList();

            if (currentListFriendMuteAndFavorite != null && currentListFriendMuteAndFavorite.Count > 0)
            {
                GeneatePrefabList(currentListFriendMuteAndFavorite);
            }

            List<Friend> currentListFriend2 = SelvoroManager.Instance.userData.user.Friends.Where(x => x.Favorite == false && x.Mute == false).ToList();

            if (currentListFriend2 != null && currentListFriend2.Count > 0)
            {
                GeneatePrefabList(currentListFriend2);
            }

            List<Friend> currentListFriendMute = SelvoroManager.Instance.userData.user.Friends.Where(x => x.Favorite == false && x.Mute == true).ToList();
            if (currentListFriendMute != null && currentListFriendMute.Count > 0)
            {
                GeneatePrefabList(currentListFriendMute);
            }
        }
        // Only an empty list reaches this clear, because a null list already returned earlier.
        if (SelvoroManager.Instance.userData.user.Friends == null || SelvoroManager.Instance.userData.user.Friends.Count == 0)
        {
            ClearParentChilds(contentParent);
        }
           
    }

    /// <summary>
    /// Appends one row per entry in list order, each parented to contentParent without keeping its
    /// world position.
    /// </summary>
    private void GeneatePrefabList(List<Friend> Favoritelist)
    {
        for (int i = 0; i < Favoritelist.Count; i++)
        {

            GameObject userInfoPrefab = Instantiate(friendPrefab, contentParent, false);
            userInfoPrefab.transform.SetParent(contentParent.transform);
            userInfoPrefab.GetComponent<FriendInfo>().SetUserData(Favoritelist[i]);

        }
    }
    public void ClearParentChilds(Transform parent)
    {
        // Destroy is deferred to the end of the frame, so childCount does not shrink during the
        // loop and every child is visited.
        for (int i = 0; i < parent.childCount; i++)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }
}
