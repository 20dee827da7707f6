/*
 * Controls one board piece: its home and current cell, its movable and win state, and its
 * step-by-step animation along the owner's Nuts_Path. Online, a click sends a move request;
 * MenschNetwork later sets Data and runs Move, which steps one cell every 0.25 s up to
 * Data.My_Cell_PlayerList_Index. GetNutState then applies the server's flags, counts wins and
 * handles captures. Offline, a click advances the logic nut and animates it the same way. Cell
 * occupancy is shared through MenschCell.MyNut, which is cleared on leaving a cell and set on
 * arrival.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenschNut : MonoBehaviour
{
    public Image Glow;

    public MenschCell DefultCell;
    public MenschCell My_Cell;

    public MenschPlayer Myplayer;
    public RectTransform trans;

    /// <summary>
    /// Position of this nut in MenschManager.head.Nuts and logic.Nuts; GetNutState compares it with
    /// network.NutIndex.
    /// </summary>
    public int Nutindex;

    public bool inBoard;
    public bool CanMove;
    public bool GoToWinBoard;
    public bool Win;
    public MenschLogicNut_DataForSend Data;


    /// <summary>
    /// The dice value this nut may move by, or 0 when it cannot move.
    /// </summary>
    public int Dice;

    private void Start()
    {
        #region

        Glow.enabled = false;
        My_Cell = DefultCell;
        #endregion Get Index
    }

    public void OnClick()
    {
        // Only the owning player's turn is accepted. Online also needs CanMove, the server turn
        // matching this player, and the local chair.
        if (MenschManager.head.Turn == Myplayer.index)
        {
            if (MenschManager.head.Mode == MenschManager.GameMode.Offline)
            {
                MenschManager.head.logic.Nuts[Nutindex].Move();
                // The logic nut moves first, and its new data is copied into Data so Move animates
                // to the cell the logic chose.
                Data = MenschManager.head.logic.GetNutsData(new List<MenschLogicNut> { MenschManager.head.logic.Nuts[Nutindex] }).First();
                StartCoroutine(Move());
            }
            else if (MenschManager.head.Mode == MenschManager.GameMode.Online)
            {
                if (CanMove && MenschManager.head.network.Turn == Myplayer.index && MenschManager.head.network.Turn == MenschManager.head.MyPresent.ChairNumber)
                {
                    MenschManager.head.network.SenkNutMoveRequest(Nutindex);
                }
            }
        }
    }
    public IEnumerator Move()
    {
        Myplayer.Timer.value = 0;
        if (MenschManager.head.Mode == MenschManager.GameMode.Offline)
        {
            if (CanMove)
            {
                Myplayer.DeActiveNuts();
                // Steps one path cell at a time until the path index equals the target from Data.
                int NextCell = Myplayer.Nuts_Path.IndexOf(My_Cell);
                int TargetCell = Data.My_Cell_PlayerList_Index;
                My_Cell.MyNut = null;

                while (NextCell != TargetCell)
                {
                    yield return new WaitForSeconds(0.25f);
                    MenschManager.head.PlaySound(MenschManager.head.NutMove);
                    My_Cell = Myplayer.Nuts_Path[++NextCell];
                    trans.SetParent(My_Cell.trans);
                    MenschManager.head.StartNutMove(this, My_Cell.trans);
                    trans.localPosition = Vector3.zero;
                }
                if (NextCell == TargetCell)
                {
                    NextCell = Myplayer.Nuts_Path.IndexOf(My_Cell);
                    // A path index of 37 or more is treated as a win by this check.
                    if (NextCell >= 37)
                    {
                        Win = true;
                        MenschManager.head.PlaySound(MenschManager.head.NutWin);
                    }

                    #region Go To Next Player
                    MenschManager.head.SetTurn(MenschManager.head.logic.Turn);
                    #endregion
                }
                My_Cell.MyNut = this;
                Myplayer.Glow.SetActive(false);

                MenschManager.head.GetAllNutsData();
            }
        }
        else if (MenschManager.head.Mode == MenschManager.GameMode.Online)
        {
            Glow.enabled = false;
            // Uses < so a target at or behind the current index gives no steps and leaves the nut
            // where it is.
            int OldCell = Myplayer.Nuts_Path.IndexOf(My_Cell);

            int TargetCell = Data.My_Cell_PlayerList_Index;
            My_Cell.MyNut = null;

            while (OldCell < TargetCell)
            {
                yield return new WaitForSeconds(0.25f);
                MenschManager.head.PlaySound(MenschManager.head.NutMove);
                My_Cell = Myplayer.Nuts_Path[++OldCell];
                trans.SetParent(My_Cell.trans);
                MenschManager.head.StartNutMove(this, My_Cell.trans);
                trans.localPosition = Vector3.zero;
            }

            moveWithDotween(OldCell, TargetCell);

            #region Go To Next Player
            if (OldCell >= TargetCell)
            {
                // The turn passes to the value the server last sent.
                MenschManager.head.SetTurn(MenschManager.head.network.Turn);
            }
            #endregion
            Myplayer.DeActiveNuts();
            DeActive();
            // The dice is unblocked only when the new turn belongs to the local chair.
            if (MenschManager.head.Turn == MenschManager.head.MyPresent.ChairNumber)
            {
                MenschManager.head.Dice.DiceBlocker.SetActive(false);
            }
        }
    }

    public void moveWithDotween(int NextCell, int targetCell)
    {

    }
    /// <summary>
    /// Sends the nut home: off the board, not heading to the win row, and removed from its cell.
    /// </summary>
    public void Die()
    {
        MenschManager.head.PlaySound(MenschManager.head.NutKill);
        GoToWinBoard = false;
        inBoard = false;
        My_Cell.MyNut = null;
        My_Cell = DefultCell;
        trans.SetParent(DefultCell.trans);
        trans.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Copies Data.CanMove into the glow, CanMove and Dice; the return value lets MenschPlayer.Play
    /// tell whether any nut can move.
    /// </summary>
    public bool PermissionToMove(MenschLogicNut_DataForSend Data)
    {
        if (Data.CanMove)
        {
            Dice = MenschManager.head.Dice.DiceValue;
            Glow.enabled = true;
            CanMove = true;
        }
        else
        {
            Dice = 0;
            Glow.enabled = false;
            CanMove = false;
        }
        return Data.CanMove;
    }

    public void DeActive()
    {
        Glow.enabled = false;
        CanMove = false;
        if (MenschManager.head.Mode == MenschManager.GameMode.Online)
        {
            // Clearing Data.CanMove keeps a later PermissionToMove(Data) from turning the nut back
            // on.
            Data.CanMove = false;
        }
    }

    public void CheckMoveToWin(int Dice)
    {
        this.Dice = 0;
        Glow.enabled = false;
        CanMove = false;

        // Board indices wrap at 40; for example, cell 38 plus a dice of 5 gives 43, which becomes
        // 3.
        var Target_Cell_Index = My_Cell.index + Dice;
        if (Target_Cell_Index >= 40) { Target_Cell_Index -= 40; }

        if (Target_Cell_Index <= Myplayer.WinCell.Last().index)
        {
            // Allowed only when the target win cell is empty.
            if (Myplayer.WinCell.Find(x => x.index == Target_Cell_Index).MyNut == null)
            {
                GoToWinBoard = true;
                this.Dice = Dice;
                Glow.enabled = true;
                CanMove = true;
            }
        }
    }

    /// <summary>
    /// Places the nut on a path cell at once, with no animation.
    /// </summary>
    public void Change_Cell(int playerListIndex)
    {
        My_Cell = Myplayer.Nuts_Path[playerListIndex];
        trans.SetParent(My_Cell.trans);
        trans.localPosition = Vector3.zero;
        My_Cell.MyNut = this;
        Myplayer.Glow.SetActive(false);
    }

    public void GetNutState(MenschLogicNut_DataForSend NewData)
    {
        Data = NewData;
        inBoard = Data.inBoard;

        CanMove = Data.CanMove;
        // Counts a win only when it changes from false to true; for example, Win false and
        // Data.Win true adds one to Nut_Win_Number and plays the sound once.
        if (!Win && Data.Win)
        {
            Myplayer.Nut_Win_Number++;
            MenschManager.head.PlaySound(MenschManager.head.NutWin);
        }
        Win = Data.Win;
        // The server puts the nut in its home cell off the board while it is shown elsewhere, so
        // it was captured.
        if (Data.Defult_Cell_Index == Data.My_Cell_Index && !inBoard)
        {
            if (My_Cell != DefultCell)
            {
                Die();
                return;
            }
        }

        // The nut named in network.NutIndex was already placed by Move and is not snapped again.
        if (Nutindex != MenschManager.head.network.NutIndex)
        {
            if (My_Cell.index != NewData.My_Cell_Index)
            {
                Change_Cell(NewData.My_Cell_PlayerList_Index);
            }
        }
    }
}
