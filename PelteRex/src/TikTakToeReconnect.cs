/*
 * Resynchronises the local board with a reference state: CheckAndReconnect first refreshes the
 * score texts through the manager, then rebuilds the board, but only when the manager's cellsvalue
 * differs from the supplied list. The rebuild sends both players' items back to their start
 * parents and clears every cell. It then replays each player's cell list through
 * TikTokToeCell.Getvalue, skipping cellIndex, and logs a before/after dump of the cell values. All
 * state lives on the static TikTokToeManager.head.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class TikTakToeReconnect : MonoBehaviour
{
    /// <summary>
    /// Player0Cells and Player1Cells hold the cell indices owned by each side; the cell equal to
    /// cellIndex is left out of the replay.
    /// </summary>
    public void CheckAndReconnect(List<byte> cellsvalue, List<byte> Player0Cells, List<byte> Player1Cells, byte cellIndex)
    {
        _UpdateScores();
        _UpdateCells(cellsvalue, Player0Cells, Player1Cells, cellIndex);
        
    }

    private void _UpdateCells(List<byte> cellsvalue, List<byte> Player0Cells, List<byte> Player1Cells, byte cellIndex)
    {
        // SequenceEqual checks both count and order, so lists of different lengths also count as a
        // mismatch; equal lists leave the board untouched.
        if (!TikTokToeManager.head.cellsvalue.SequenceEqual(cellsvalue))
        {
            string log = "\n Cells [ ";
            
            for (int index = 0; index < cellsvalue.Count; index++)
            {
                log += cellsvalue[index].ToString()+",";
            }
            log += "]\n";
            
            log += "Client[ ";
            
            // Reads the client list using the supplied list's count, so both lists must hold the
            // same number of entries.
            for (int index = 0; index < cellsvalue.Count; index++)
            {
                log += TikTokToeManager.head.cellsvalue[index].ToString()+",";
            }
            log += "]";
            SelvoroLog.Log("In Todo 1105 The server List And Client Cell List is Not Equal TTTNetwork.cs 223");

            // Owned-cell lists are emptied first because Getvalue calls AddCell again for every
            // cell it fills during the replay.
            TikTokToeManager.head.Players[0].playerCell.Clear();
            TikTokToeManager.head.Players[1].playerCell.Clear();
            // Three items per player; setting ReadyForMovement is what lets Getvalue's Find pick
            // each item up again.
            for (int i = 0; i < 3 ; i++)
            {
                TikTokToeManager.head.Players[0].items[i].RectTrans.SetParent(TikTokToeManager.head.Players[0].StartItemsParent);
                TikTokToeManager.head.Players[1].items[i].RectTrans.SetParent(TikTokToeManager.head.Players[1].StartItemsParent);
                TikTokToeManager.head.Players[0].items[i].RectTrans.localPosition = Vector3.zero;
                TikTokToeManager.head.Players[1].items[i].RectTrans.localPosition = Vector3.zero;
                TikTokToeManager.head.Players[0].items[i].ReadyForMovement = true;
                TikTokToeManager.head.Players[1].items[i].ReadyForMovement = true;
            }
            

            for (int index=0;index<TikTokToeManager.head.cells.Count;index++)
            {
                TikTokToeManager.head.cells[index].RestartCell();
            }
            
            
            for(int i=0;i< Player0Cells.Count;i++)
            {
                // Example: Player0Cells {0,4,8} with cellIndex 4 fills cells 0 and 8; cell 4 stays
                // empty after the RestartCell pass above.
                if (Player0Cells[i] != cellIndex)
                {
                    TikTokToeManager.head.cells[Player0Cells[i]].RestartCell();
                    // false is passed on to the item's MoveToCell as itemMoving.
                    TikTokToeManager.head.cells[Player0Cells[i]].Getvalue(0, false);
                }
            }
            for (int i=0;i< Player1Cells.Count;i++)
            {
                if (Player1Cells[i] != cellIndex)
                {
                    TikTokToeManager.head.cells[Player1Cells[i]].RestartCell();
                    TikTokToeManager.head.cells[Player1Cells[i]].Getvalue(1, false);
                }
            }
            log += "\n After [ ";
            for (int index = 0; index < cellsvalue.Count; index++)
            {
                log += TikTokToeManager.head.cellsvalue[index].ToString()+",";
            }
            log += "]";
            SelvoroLog.Log(log);
        }
    }

    private void _UpdateScores()
    {
        TikTokToeManager.head.SetScores();
    }
}
