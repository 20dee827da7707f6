/*
 * Shows a nullable level value as text in txtStar, writing 0 when the value is null. Awake is
 * empty, so no setup happens before the first SetLevel call.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserStar : MonoBehaviour
{
    [SerializeField]
    Image icon;
    [SerializeField]
    Text txtStar;
    [SerializeField]
    Sprite spriteIcon;

    public void SetLevel(long? userLevel)
    {
        if (userLevel != null)
        {
            txtStar.text = $"{userLevel}";
        }
        else
        {
            txtStar.text = $"0";
        }
    }

    public void Awake()
    {
    }
}
