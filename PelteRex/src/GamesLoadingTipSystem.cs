/*
 * Shows one randomly chosen tip from the serialized list in the RTL text on Awake. An empty list
 * or a missing text target logs an error and leaves the text unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using RTLTMPro;

public class GamesLoadingTipSystem : MonoBehaviour
{
    [Header("راهنمایی های اول بازی در لودینگ")]
    [SerializeField] List<string> Tips = new List<string>();
    
    public RTLTextMeshPro tipsBody = default;
    
    private void Awake()
    {
        SetTip();
    }

    void SetTip()
    {
        if (Tips.Count <= 0)
        {
            SelvoroLog.Error("Tips List Was Null !");
            return;
        }
            
        if (tipsBody == null)
        {
            SelvoroLog.Error("Tips RTL_Text Was Null !");
            return;
        }
        
        // The int overload of Random.Range excludes the upper bound, so three tips give index 0, 1
        // or 2.
        tipsBody.text = Tips[Random.Range(0, Tips.Count)];
    }
}
