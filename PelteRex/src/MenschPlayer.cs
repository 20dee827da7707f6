/*
 * Holds one seat's nuts, its path and win cells, and its turn glow and timer. At the start of a
 * turn, Play decides whether any nut can move. Offline, it reads the logic snapshot; if nothing
 * can move and the game is not over, it passes the turn and hides the glow. A bot seat then clicks
 * its first movable nut after one second. Online, it reads each nut's Data as last set by
 * MenschNetwork.
 */
using RTLTMPro;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenschPlayer : MonoBehaviour
{
    public List<MenschNut> Nuts = new List<MenschNut>();
    /// <summary>
    /// The ordered cells this seat's nuts walk; MenschNut indexes it with My_Cell_PlayerList_Index.
    /// </summary>
    public List<MenschCell> Nuts_Path = new List<MenschCell>();
    public List<MenschCell> WinCell = new List<MenschCell>();

    public List<MenschLogicNut_DataForSend> Nuts_Data = new List<MenschLogicNut_DataForSend>();

    public int index;
    public int Nut_Win_Number;
    public bool Offline_Bot;
    public GameObject Glow;
    public RTLTextMeshPro Name;
    public Slider Timer;
    //----------------------------------------------------------
    //online
    //---------------------------------------------------------
    public MenschCell changeStrit;
    public Present MyPresent;

    public void Play()
    {   //------------------------------------------------offline
        if (MenschManager.head.Mode == MenschManager.GameMode.Offline)
        {
            bool hasmove = false;
            // The snapshot is read by position, so entry i must describe Nuts[i].
            var tempNutsdata = MenschManager.head.logic.GetNutsData(MenschManager.head.logic.players[MenschManager.head.logic.Turn].Nuts);
            for (int i = 0; i < Nuts.Count; i++)
            {
                if (Nuts[i].PermissionToMove(tempNutsdata[i]))
                {
                    hasmove = true;
                }
            }

            // With no possible move, the turn goes to whatever logic.Turn now holds.
            if (!hasmove && !MenschManager.head.VictoryPanel.finishgame)
            {
                MenschManager.head.SetTurn(MenschManager.head.logic.Turn);
                Glow.SetActive(false);
            }
            //-----------------------------------------Ai
            else if (Offline_Bot && !MenschManager.head.VictoryPanel.finishgame)
            {
                StartCoroutine(PlayOfflineBot());
            }
        }//-----------------------------------------Online
        else if (MenschManager.head.Mode == MenschManager.GameMode.Online)
        {
            bool hasmove = false;
            for (int i = 0; i < Nuts.Count; i++)
            {
                if (Nuts[i].PermissionToMove(Nuts[i].Data))
                {
                    hasmove = true;
                    // Hidden as soon as at least one nut may move.
                    MenschManager.head.BlockPanel.SetActive(false);
                }
            }
            if (!hasmove)
            {
                MenschManager.head.SetTurn(MenschManager.head.network.Turn);
                //---------------------------hiden
                Glow.SetActive(false);
            }
        }
    }
    public void ActiveTurn()
    {
        Glow.SetActive(true);
    }
    public void DeActiveNuts()
    {
        foreach (MenschNut nut in Nuts)
        {
            nut.DeActive();
        }
    }
    //------------------------------------------------------------------
    public IEnumerator PlayOfflineBot()
    {
        // The bot is started only when some nut can move, and it clicks the first nut whose
        // CanMove is set.
        yield return new WaitForSeconds(1);
        Nuts.Find(n => n.CanMove).OnClick();
    }
}
