/*
 * A tabbed store panel that shows one entry of panels at a time and opens on the first one, the
 * free-coin tab.
 */
using UnityEngine;
using UnityEngine.UI;
public class PanelStore : PanelBase
{
    [Header("----------------------------->  Panel Store Application")]
    public Transform[] panels;

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);

    }

    void Start()
    {
        ShowPanelGetFreeCoin();
    }
    void HideAllPanels()
    {
        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].gameObject.SetActive(false);
        }
    }

    public void ShowPanelGetFreeCoin()
    {
        HideAllPanels();
        ShowPanelStore(0);
    }

    public void ShowPanelStore(int index)
    {
        // An index at or past the end is ignored, and the current tab stays visible.
        if (index >= panels.Length) return;
        HideAllPanels();
        if (panels[index].gameObject != null)
            panels[index].gameObject.SetActive(true);
    }
}
