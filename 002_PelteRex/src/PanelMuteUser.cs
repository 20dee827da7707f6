using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fetches the muted users, saves the user to file, then rebuilds the rows.
/// </summary>
public class PanelMuteUser : MonoBehaviour
{
    [SerializeField]
    Transform contentParent;
    [SerializeField]
    GameObject userPrefab;
    void Awake()
    {

    }
    private void OnEnable()
    {

        // The result is saved to file before the null check, so a null reply is written as well.
        SelvoroManager.Instance.userData.user.MutedFriends = SelvoroManager.Instance.friendApi.GetFriends(1, "mute", true);
        SelvoroManager.Instance.fileManagerController.fileManager.SaveUserOnFile(SelvoroManager.Instance.userData.user);

        // A null reply leaves the old rows in place; an empty list clears them.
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


    void ClearParentChilds(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }
}
