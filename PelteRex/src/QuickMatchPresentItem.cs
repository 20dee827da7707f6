/*
 * Shows one quick-match participant's picture and name, starting as a placeholder from Awake.
 * UpdatePresentUi resets to that placeholder on null; otherwise it swaps the loading indicators,
 * loads the user by id if the entry lacks one, and fills in the picture and name.
 */
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

public class QuickMatchPresentItem : MonoBehaviour
{
    public GameObject qucikMatchPresentItemObj;
    public GameObject profileLoadingAnimation;
    public GameObject profileLoadingFull;
    public ProfileImage profileImage;
    public Text usernameText;

    void Awake()
    {
        SetEmpty();
    }
    
    // Update is called once per frame
    void Update()
    {
        
    }

    public async UniTask UpdatePresentUi(Present present)
    {
        if (present != null)
        {
            profileLoadingAnimation.SetActive(false);
            profileLoadingFull.SetActive(true);
            
            if (present.user == null)
            {
                // The fetched user is stored back on the entry, so later calls with the same entry
                // skip the lookup.
                present.user = await SelvoroManager.Instance.userApi.GetUserById(present.UserId);
            }
            
            if (present.user != null)
            {
                profileImage.SetImageByUser(present.user);
                usernameText.text = present.user.Name;
            }
        }
        else
        {
            SetEmpty();
        }
    }

    /// <summary>
    /// Placeholder state: loading animation shown, full frame hidden, picture cleared with a null
    /// user, name set to "?!".
    /// </summary>
    public void SetEmpty()
    {
        profileLoadingAnimation.SetActive(true);
        profileLoadingFull.SetActive(false);
        profileImage.SetImageByUser(null);
        usernameText.text = "?!";
    }
}
