/*
 * Turns the one assigned panel GameObject on or off through ShowPanel and HidePanel, with nothing
 * run at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReportBugPanelManager : MonoBehaviour
{
    public GameObject ReportPanelBug;

    private void Start()
    {
    }

    //--------------------------------------------------------------->

    public void ShowPanel()
    {
        ReportPanelBug.SetActive(true);
    }

    public void HidePanel()
    {
        ReportPanelBug.SetActive(false);
    }
}
