/*
 * Editor helper whose context-menu action assigns candidateFont to every legacy UI Text in the
 * loaded scenes, including inactive ones.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class FontReplaceLegacyText : MonoBehaviour {

    public Font candidateFont;

    void OnEnable()
    {
    }

    [ContextMenu("Run Action")]
    void QuickAction()
    {
        foreach (Text comp in Object.FindObjectsByType<Text>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            comp.font = candidateFont;        
        }
    }
}
