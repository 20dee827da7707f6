using UnityEngine;
using UnityEngine.UI;

public class UserCoin : MonoBehaviour
{
    [SerializeField]
    Text txtCoin;

    /// <summary>
    /// A missing value shows as 0, like UserStar.
    /// </summary>
    public void SetCoin(long? userCoin)
    {
        txtCoin.text = $"{userCoin ?? 0}";
    }
}
