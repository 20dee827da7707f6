/*
 * Shows one room member as a list row: name, score and picture from present.user, plus an icon
 * marking a seated player or a viewer.
 */
using UnityEngine;
using UnityEngine.UI;

public class PresentListItem : MonoBehaviour {
    public ProfileImage profileImage;
    public Text usernameText;
    public Text userLevelText;
    public GameObject isSeatImage;
    public GameObject isViewerImage;

    [Space(20)]
    public Button removeButton;

    [Space(20)]
    public Present present;

    private void Awake() {
        removeButton.onClick.AddListener(RemoveButtonClick);
    }

    private void Start() {

    }

    private void Update() {

    }

    /// <summary>
    /// A null argument leaves the row unchanged; a present without a loaded user gets a blank name,
    /// score 0 and an image set from null.
    /// </summary>
    public void SetData(Present presentTemp) {
        if(presentTemp != null) {
            present = presentTemp;
            if(present.user != null) {
                profileImage.SetImageByUser(present.user);

                usernameText.text = present.user.Name;

                userLevelText.text = string.Format("{0}" ,present.user.UserScore);
            } else {

                profileImage.SetImageByUser(null);

                usernameText.text = "";

                userLevelText.text ="0";
            }

            // When IsSeat is null neither icon is touched, so both keep their previous state.
            if(present.IsSeat.HasValue) {
                if(present.IsSeat == true) {
                    isSeatImage.SetActive(true);
                    isViewerImage.SetActive(false);
                } else {
                    isSeatImage.SetActive(false);
                    isViewerImage.SetActive(true);
                }
            }

        }
    }


    public void RemoveButtonClick() {

    }
}
