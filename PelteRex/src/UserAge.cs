using System;
using UnityEngine;
using UnityEngine.UI;

public class UserAge : MonoBehaviour
{
    [SerializeField]
    Text txtAge;

    /// <summary>
    /// Shows the account's age in whole days since registration.
    /// </summary>
    public void SetAge(DateTime registerDate)
    {
        txtAge.text = $"{Math.Max(0, (DateTime.UtcNow - registerDate).Days)}";
    }
}
