/*
 * Labels and colors a user's status marker. Blocked takes precedence over online: a blocked user
 * shows Blocked in blue even if online. An online user shows green, and any other combination
 * shows Offline in black.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserStatus : MonoBehaviour
{
    [SerializeField]
    Text txtUserStatus;
    [SerializeField]
    Image imgUserStatus;
    public void SetStatus(User user)
    {
        if (user.IsBlocked == true)
        {
            txtUserStatus.text ="Blocked";
            imgUserStatus.color = Color.blue;
        }
        else if (user.IsOnline == true)
        {
            txtUserStatus.text = "Online";
            imgUserStatus.color = Color.green;
        }
        else
        {
            txtUserStatus.text = "Offline";
            imgUserStatus.color = Color.black;
        }
    }

}
