/*
 * Writes a user's level into an optional text field, showing 0 when the user is null. If no text
 * field is assigned, it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
public class UserLevel : MonoBehaviour
{
    [SerializeField]
    Text TxtCountLevel;

    public void GetLevel(User user)
    {
        if (TxtCountLevel != null)
        {
            if (user!=null)        
            {
                TxtCountLevel.text = $"{user.UserLevel}";
            }
            else
            {
                TxtCountLevel.text = $"0";
            }
        }
    }
}
