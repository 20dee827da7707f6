/*
 * Assigns candidateFont to every loaded RTLTextMeshPro when Run Action is chosen from the
 * component's context menu, logging how many were found and each object's name.
 */
using RTLTMPro;
using TMPro;
using UnityEngine;

[ExecuteInEditMode]
public class FontReplaceRTLTextMeshPro : MonoBehaviour
{
    public TMP_FontAsset candidateFont;
    
    void OnEnable()
    {
    }

    [ContextMenu("Run Action")]
    void RunAction()
    {
        // FindObjectsInactive.Include also returns components on inactive GameObjects, and
        // FindObjectsSortMode.None leaves their order unspecified.
        var all = FindObjectsByType<RTLTextMeshPro>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        
        SelvoroLog.Log("Find: " + all.Length + " RTLTextMeshPro");

        foreach (var obj in all)
        {
            obj.font = candidateFont;
            
            SelvoroLog.Log(obj.gameObject.name); 
        }
        
        SelvoroLog.Log("Replace font of RTLTextMeshPro");
    }
}
