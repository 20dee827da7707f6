/*
 * Switches between the people sub-panels by showing one child and hiding the rest, and it tags
 * itself as the People panel when the UI manager initializes it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;


public class PanelPeopel : PanelBase
{
    [SerializeField]
    private List<GameObject> ChildPanels;

    [SerializeField]
    private GameObject Side;


    public override void InitPanel(UiManager uiManager)
    {

        base.InitPanel(uiManager);
        typePanel = PanelType.People;
    }
    void OnEnable()
    {
    }
    /// <summary>
    /// Each Show method hides every child first, so exactly one is active afterwards; ChildPanels
    /// needs at least three entries.
    /// </summary>
    public void ShowPanelListFriends()
    {
        HideAllPanels();
        ChildPanels[0].SetActive(true);
    }
    public void ShowPanelListRequestFriends()
    {
        HideAllPanels();
        ChildPanels[1].SetActive(true);
    }
    public void ShowPanelFindFriends()
    {
        HideAllPanels();
        ChildPanels[2].SetActive(true);
    }
    public void HideAllPanels()
    {
        if (ChildPanels != null)
        {
            for (int i = 0; i < ChildPanels.Count; i++)
            {
                ChildPanels[i].SetActive(false);
            }
        }
    }
}
