/*
 * Shows one player's name and profile picture in a panel entry; SetData stores the given present
 * and fills both, and ignores a null argument.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInPanelEnterRunningGame : MonoBehaviour {
    public ProfileImage profileImage;
    public Text txtUsername;


    [Space(20)]
    public Present present;

    private void Awake() {






    }

    private void OnEnable() {



    }


    public void SetData(Present _present) {
        if (_present != null) {
            present = _present;
            txtUsername.text = present.user.Name;
            profileImage.SetImageByUser(present.user);
        }

    }




}
