/*
 * Holds one seat's data and UI: mode, chair, score, owned cells, movable items and timer colours.
 * It keeps the rolling window of owned cells that makes old marks disappear. PlayBot lets an
 * offline bot move when this seat's turn comes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class TikTokToePlayer : MonoBehaviour
{
    public List<Image> Down_Panel;
    public TikTokToeLogic.mode playermode = TikTokToeLogic.mode.none;
    public byte Score;
    public long id;
    public byte ChairNumber;
    public List<TikTokToeCell> playerCell = new List<TikTokToeCell>();
    public List<TikTakToeItem> items = new List<TikTakToeItem>();
    public bool BotPower;

    public RectTransform StartItemsParent;

    [Space]
    [Header("_____________Timer 00:00_____________")]
    public Slider Timer;
    public Color StartColor;
    public Color MiddleColor;
    public Color FinishColor;

    public void AddCell(int cellindex)
    {

        // Keeps at most three marks. With three already held, adding a fourth resets and removes
        // the oldest, so the list never grows past three through this method.
        playerCell.Add(TikTokToeManager.head.cells[cellindex]);
        if (playerCell.Count > 3)
        {
            playerCell[0].RestartCell();
            playerCell.RemoveAt(0);
        }

        if (playerCell.Count > 2)
        {
            // With three cells held, only the local player sees the oldest one glow.
            if (this == TikTokToeManager.head.Myplayer)
            {
                playerCell[0].Glow.enabled = true;
            }
        }

        if (playerCell.Count < 4)
        {
            // Hides one panel image per held cell: the second cell hides Down_Panel[1].
            Down_Panel[playerCell.Count - 1].enabled = false;
        }
    }

    public void SetReadyItemForMove(int Itemindex)
    {
        // Hands the movable flag to the next item, wrapping around: with 3 items, index 2 passes
        // it to index 0.
        items[Itemindex].ReadyForMovement = false;
        Itemindex++;
        if (Itemindex >= items.Count)
        {
            Itemindex = 0;
        }
        items[Itemindex].ReadyForMovement = true;
    }

    public IEnumerator PlayBot() // دیگر نباید استفاده شود 
    {
        if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Offline)
        {
            if (BotPower && TikTokToeManager.head.Turn == playermode)
            {
                TikTokToeManager.head.TableBlocker.SetActive(true);
                yield return new WaitForSeconds(1);
                byte BotIndex = TikTokToeManager.head.OfflineLogic.bot.Play(TikTokToeManager.head.OfflineLogic.Cells, TikTokToeManager.head.OfflineLogic.Players[1].PlayerCells, TikTokToeManager.head.OfflineLogic.Players[0].PlayerCells);
                TikTokToeManager.head.cells[BotIndex].OnClick();
                SelvoroLog.Log("Bot Play : " + BotIndex.ToString());
            }
        }
    }


}
