/*
 * Models one board square. OnClick sends a click either to the offline logic or, online and only
 * on the local player's turn, to the network as an action. Getvalue takes the owning player's
 * first ready item, moves it onto the cell, and writes the value into the manager's shared
 * cellsvalue list and that player's cell list. RestartCell returns the cell and its cellsvalue
 * slot to the none state.
 */
using UnityEngine;
using UnityEngine.UI;

public class TikTokToeCell : MonoBehaviour
{
    public TikTakToeItem                    item;
    public RectTransform                    RectTrans;
    public Image                            Icon;
    public Image                            Glow;
    public Sprite[]                         Icons = new Sprite[2];
    public TikTokToeLogic.mode              CellMode = TikTokToeLogic.mode.none;
    public byte                             index;
    /// <summary>
    /// Set by Getvalue and cleared by RestartCell; in offline mode a set flag makes OnClick ignore
    /// the cell.
    /// </summary>
    public bool                             clicked;

    public void OnClick()
    {
        if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Offline)
        {
            if (!clicked)
            {
                byte PlayerValue = TikTokToeManager.head.OfflineLogic.GetCellClick(index);
                // GetCellClick's return is applied only when it is below mode.none; any other
                // value drops the click.
                if (PlayerValue < (byte)TikTokToeLogic.mode.none)
                {
                    Getvalue(PlayerValue);
                    StartCoroutine(TikTokToeManager.head.CheckWinGame());
                }
            }
        }
        else if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Online)
        {
            if (TikTokToeManager.head.Turn == TikTokToeManager.head.Myplayer.playermode)
            {
                // Online clicks only send the chair number and cell index; nothing is placed
                // locally here.
                TikTokToeManager.head.network.SendAction(TikTokToeManager.head.Myplayer.ChairNumber, index);
            }
        }
    }

    public void Getvalue(byte result, bool itemMoving = true)
    {
        if (result != (byte)TikTokToeLogic.mode.none)
        {
            item = null;
            
            // result also indexes Players, so modes 0 and 1 must match the two player slots; Find
            // yields null once no item is ready, which leaves the cell and cellsvalue unchanged.
            item = TikTokToeManager.head.Players[(byte)result].items.Find(i => i.ReadyForMovement);
            if (item!=null)
            {
                item.MoveToCell(this, itemMoving);
                
                CellMode = (TikTokToeLogic.mode)result;

                // This cell's own index selects its slot in the shared nine-entry list.
                TikTokToeManager.head.cellsvalue[this.index] = (byte)CellMode;

                clicked = true;
                TikTokToeManager.head.Players[(byte)CellMode].AddCell(index);
                TikTokToeManager.head.TableBlocker.SetActive(false);
            }
            else
            {
                SelvoroLog.Error("> item not found");
            }
        }
    }

    public void RestartCell()
    {
        Glow.enabled = false;
        CellMode = TikTokToeLogic.mode.none;
        TikTokToeManager.head.cellsvalue[index] = (byte)TikTokToeLogic.mode.none;
        Icon.gameObject.SetActive(false);
        clicked = false;
        item = null;
    }
}
