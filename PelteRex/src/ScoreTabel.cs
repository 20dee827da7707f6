/*
 * Holds serialized Text references for coin, gem, level and age.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreTabel : MonoBehaviour
{
    [SerializeField]
    Text txtCoin, txtGem, txtLevel, txtAge;

  
}
