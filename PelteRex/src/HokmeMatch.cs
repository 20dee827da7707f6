/*
 * Shows one recorded trick in a history row. Active enables the four card images, copies each
 * seat's card position from the record, sets each image's sprite from the shared PassoreCards list
 * rotated around the local seat, and marks the starter and winner seats. DeActive hides all three
 * image sets and clears IsActive. HokmeMenu fills a row only while IsActive is false, so a row
 * keeps its trick until DeActive runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class HokmeMatch : MonoBehaviour
{
    public List<Image> Cards = new List<Image>();
    public List<Image> Cards_Win = new List<Image>();
    public List<Image> Raw_Image = new List<Image>();
    public List<int> Turns = new List<int>();
    public Text Dast;
    /// <summary>
    /// Positions in HokmeManager._head.PlayerList, not seat ids, of the trick's winner and starter,
    /// as set by ShowWinnerAndStarter.
    /// </summary>
    public int Turnslistindex,Starter;
    /// <summary>
    /// The four fields are positions in HokmeManager._head.PassoreCards of the card each seat
    /// played, copied from the record in Active.
    /// </summary>
    public int Player_0_CardIndex;
    public int Player_1_CardIndex;
    public int Player_2_CardIndex;
    public int Player_3_CardIndex;
    public bool IsActive;
    private List<PassoreCard> passoreCards = new List<PassoreCard>();
    
    public void Active(HokmeLogicHistoryMatch match)
    {
        for (int i = 0; i < Cards.Count; i++)
        {
            Cards[i].enabled = true;
        }
        this.Player_0_CardIndex = match.Player_0_CardIndex;
        this.Player_1_CardIndex = match.Player_1_CardIndex;
        this.Player_2_CardIndex = match.Player_2_CardIndex;
        this.Player_3_CardIndex = match.Player_3_CardIndex;
        // Must run after the four indices above are copied, because the sprite lookup reads them.
        _SetCardsIconsOnHistory();
        ShowWinnerAndStarter(match.starter, match.winner);
        IsActive = true;
    }
    public void DeActive()
    {
        // The count is fixed at 4, so Cards_Win, Raw_Image and Cards each need at least four
        // entries.
        for (int i = 0; i < 4; i++)
        {
            Cards_Win[i].enabled = false;
            Raw_Image[i].enabled = false;
            Cards[i].enabled = false;
        }
        IsActive = false;
    }

    private void ShowWinnerAndStarter(int starter, int winner) {
         // FindIndex turns a seat id into its position in PlayerList, and that position picks the
         // Raw_Image and Cards_Win slot. If no player has that id, it returns -1 and the indexing
         // below throws.
         Turnslistindex = HokmeManager._head.PlayerList.FindIndex(p => p.index == winner);
         Starter = HokmeManager._head.PlayerList.FindIndex(p => p.index == starter);
        Raw_Image[Starter].enabled = true;
        Cards_Win[Turnslistindex].enabled = true;
    }

    private void _SetCardsIconsOnHistory()
    {
        // Slot k shows seat (PlayerList[0].index + k) mod 4, which puts the local seat in slot 0.
        // For example, index 2 fills slots 0 to 3 with seats 2, 3, 0, 1. Any index outside 0 to 3
        // leaves the sprites unchanged.
        switch (HokmeManager._head.PlayerList[0].index)
        {
            case 0:
                Cards[0].sprite = HokmeManager._head.PassoreCards[Player_0_CardIndex].FrontCard.sprite;
	            Cards[1].sprite = HokmeManager._head.PassoreCards[Player_1_CardIndex].FrontCard.sprite;
                Cards[2].sprite = HokmeManager._head.PassoreCards[Player_2_CardIndex].FrontCard.sprite;
                Cards[3].sprite = HokmeManager._head.PassoreCards[Player_3_CardIndex].FrontCard.sprite;
                break;
            case 1:
                Cards[0].sprite = HokmeManager._head.PassoreCards[Player_1_CardIndex].FrontCard.sprite;
	            Cards[1].sprite = HokmeManager._head.PassoreCards[Player_2_CardIndex].FrontCard.sprite;
                Cards[2].sprite = HokmeManager._head.PassoreCards[Player_3_CardIndex].FrontCard.sprite;
                Cards[3].sprite = HokmeManager._head.PassoreCards[Player_0_CardIndex].FrontCard.sprite;
                break;
            case 2:
                Cards[0].sprite = HokmeManager._head.PassoreCards[Player_2_CardIndex].FrontCard.sprite;
	            Cards[1].sprite = HokmeManager._head.PassoreCards[Player_3_CardIndex].FrontCard.sprite;
                Cards[2].sprite = HokmeManager._head.PassoreCards[Player_0_CardIndex].FrontCard.sprite;
                Cards[3].sprite = HokmeManager._head.PassoreCards[Player_1_CardIndex].FrontCard.sprite;
                break;
            case 3:
                Cards[0].sprite = HokmeManager._head.PassoreCards[Player_3_CardIndex].FrontCard.sprite;
	            Cards[1].sprite = HokmeManager._head.PassoreCards[Player_0_CardIndex].FrontCard.sprite;
                Cards[2].sprite = HokmeManager._head.PassoreCards[Player_1_CardIndex].FrontCard.sprite;
                Cards[3].sprite = HokmeManager._head.PassoreCards[Player_2_CardIndex].FrontCard.sprite;
                break;
        }
    }
}
