/*
 * Drives the history panel. Opening it online asks the network for history. Offline, it fills rows
 * from the server's Histories list whether the panel is opening or closing. The list overload
 * fills rows that are already placed, by position, and skips rows that already show a trick. The
 * single-record overload creates a new row instead. ClearHistory deactivates every row so the next
 * fill writes them again.
 */
using System.Collections.Generic;
using UnityEngine;


public class HokmeMenu : MonoBehaviour
{
    #region History 

    [Header("History")] public GameObject HistoryPanel;

    public GameObject HistoryGrid;
    public GameObject Match;



    public void HistoryPanelActivity(bool active)
    {
        HistoryPanel.SetActive(active);
        if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
        {
            if (active)
            {
                HokmeManager._head.network.GetHistoryRequest();
            }
                
        }
        else
        {
            if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
            {
                CreateMatch(HokmeManager._head.server.Histories);
            }
        }
        
    }

    public void CreateMatch(HokmeLogicHistoryMatch historymatch)
    {
        
        
            GameObject match = Instantiate(Match);
            // SetParent keeps the world transform, so the local scale can change. The next line
            // restores the prefab's scale.
            match.transform.SetParent(HistoryGrid.transform);
            match.transform.localScale = Match.transform.localScale;
            match.GetComponent<HokmeMatch>().Active(historymatch);
            list.Add(match);
        
            
        
        
    }

    public void CreateMatch(List<HokmeLogicHistoryMatch> list_historymatch)
    {
        for (int i = 0; i < list_historymatch.Count; i++)
        {
            // Record i always goes to row i, so historymatches needs at least as many rows as
            // there are records.
            if (!historymatches[i].IsActive)
            {
                historymatches[i].Active(list_historymatch[i]);
            }
           
        }
    }

    public List<HokmeMatch> historymatches = new List<HokmeMatch>();

    public void ClearHistory()
    {
        
        foreach (var VARIABLE in historymatches)
        {
            VARIABLE.DeActive();
        }
    }
    private List<GameObject> list = new List<GameObject>();
    #endregion
}
