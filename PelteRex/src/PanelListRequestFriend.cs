/*
 * Lists incoming friend requests each time the panel is enabled. GetRequestList fetches up to 100
 * requests and stores them as Friend entries with the pre-verify status on the shared user data.
 * It then rebuilds the rows, handing each Friend to the row's UserInfo.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelListRequestFriend : MonoBehaviour
{
    [SerializeField]
    Transform contentParent;
    [SerializeField]
    GameObject friendRequestPrefab;
    [SerializeField]
    GameObject HintNewRequest;
    void Awake()
    {
    }
    private void OnEnable()
    {
        GetRequestList();
    }
    /// <summary>
    /// Turns the hint on when any request is stored; otherwise it hides the hint and also empties
    /// the list.
    /// </summary>
    private void ShowNewRequestFriend()
    {
        if (SelvoroManager.Instance.userData.user.RequestFriends!=null && SelvoroManager.Instance.userData.user.RequestFriends.Count>0)
        {
            HintNewRequest.SetActive(true);
            return;
        }
        HintNewRequest.SetActive(false);
        ClearParentChilds(contentParent);
    }
    /// <summary>
    /// Destroy takes effect at the end of the frame, so indexing up to childCount reaches every
    /// child.
    /// </summary>
    public void ClearParentChilds(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }
    private async void GetRequestList()
    {
        if (SelvoroManager.instance == null) return;
        // The incoming requests (status 4) as the friend API lists them; a failed call gives null.
        var page = await SelvoroManager.Instance.friendApi.GetIncomingRequestsAsync(size: 100);
        // Stops if the panel was destroyed during the await, since Unity's equality treats a
        // destroyed object as null.
        if (this == null) return;
        SelvoroManager.Instance.userData.user.RequestFriends = page.IsSuccess ? page.Value.items.ConvertAll(r => new Friend
        {
            UserId = SelvoroManager.Instance.userData.user.Id, FriendId = r.user.userId, FriendStatusId = (byte)FriendStatusType.PreVerify,
            Username = r.user.username, Name = r.user.name, Avatar = r.user.avatar
        }) : null;

        // Both a failed call (null) and an empty page reach the else branch, which clears every
        // row.
        if (SelvoroManager.Instance.userData.user.RequestFriends != null && SelvoroManager.Instance.userData.user.RequestFriends.Count > 0)
        {

            ClearParentChilds(contentParent);

            for (int i = 0; i < SelvoroManager.Instance.userData.user.RequestFriends.Count; i++)
            {

                GameObject userInfoPrefab = Instantiate(friendRequestPrefab, contentParent, false);
                userInfoPrefab.transform.SetParent(contentParent.transform);
                userInfoPrefab.GetComponent<UserInfo>().SetUserData(SelvoroManager.Instance.userData.user.RequestFriends[i]);

            }
        }
        else
        {
            ClearParentChilds(contentParent);
        }
    }
}
