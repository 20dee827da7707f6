using UnityEngine;
using UnityEngine.UI;

public class UserGem : MonoBehaviour
{
    [SerializeField]
    Text txtGem;

    /// <summary>
    /// A missing value shows as 0, like UserStar.
    /// </summary>
    public void SetGem(long? userGem)
    {
        txtGem.text = $"{userGem ?? 0}";
    }
}
