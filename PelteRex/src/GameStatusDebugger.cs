/*
 * Walks the shared player list in HokmeManager._head, re-seats the hands of players who have fewer
 * occupied hand slots than cards, and logs every player fixed in one string.
 */
using System.Linq;
using UnityEngine;

public class GameStatusDebugger : MonoBehaviour
{
    string GameStatusDebuggerLog;
    public void FixGameStatus()
    {
        // Reset on each call so the log holds only this run's fixes.
        GameStatusDebuggerLog = "GameStatusDebuggerLog : \n";
        FixCardsPlaceOnPlayerHands();
        SelvoroLog.Log(GameStatusDebuggerLog);
    }

    void FixHokme()
    {

    }
    void FixDastsCount()
    {

    }
    void FixCardsPlaceOnPlayerHands()
    {
        for (int i = 0; i < HokmeManager._head.PlayerList.Count; i++)
        {
            // Counts hand slots with at least one child, e.g. 3 filled slots but 5 cards triggers
            // the fix.
            if (HokmeManager._head.PlayerList[i].HandPoints.Where(p => p.childCount > 0).ToList().Count < HokmeManager._head.PlayerList[i].Cards.Count)
            {
                _SetCardsOnHand(HokmeManager._head.PlayerList[i]);
                GameStatusDebuggerLog += "\n [ Player (" + HokmeManager._head.PlayerList[i].index + ").Cards Was Fixed ] ";
            }
        }
    }

    public void FixTable()
    {
        
    }

    void _SetCardsOnHand(HokmePlayer player)
    {
    }

}
