using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The visible card of the game; listindex is its deck index, the same as its LogicBedelCard's.
/// </summary>
public class BedelCard : MonoBehaviour
{
    /// <summary>
    /// Same values as BedelLogic.Mode, so the two can be cast.
    /// </summary>
    public enum CardMode
    {
        Pik = 0,
        Khesht = 1,
        Ghishniz = 2,
        Del = 3,
        none = -1
    }

    public RectTransform trans;
    public Image FrontCard;
    public Image blockedcard;
    public CardMode mode;
    public int Score;
    public int Cardvalue;
    public int listindex;
    public bool isactive;
    public BedelPlayer Myplayer;

    /// <summary>
    /// Before its player has passed, the card is chosen for passing and the third choice hands the
    /// three on. Afterwards a playable card is played when the logic accepts it: the fourth card of
    /// a trick starts the table's winner check, an earlier one passes the turn on.
    /// </summary>
    public void OnClick()
    {
        if (!Myplayer.Isgived)
        {
            if (Myplayer.GiveCard.Contains(this))
                return;
            Myplayer.GiveCard.Add(this);
            blockedcard.gameObject.SetActive(true);
            if (Myplayer.GiveCard.Count == 3)
            {
                List<BedelCard> given = new List<BedelCard>(Myplayer.GiveCard);
                Myplayer.GiveCard.Clear();
                BeDelManager._head.rotation.SetRotationCards(given, Myplayer.index);
            }
            return;
        }

        if (Myplayer.isused || !isactive)
            return;
        int result = BeDelManager._head.server.table.PutCardOnTable(listindex);
        if (result == 403)
            return;
        BedelTable table = Myplayer.table;
        if (table.TableMode == CardMode.none)
            table.TableMode = mode;
        FrontCard.enabled = true;
        transform.SetParent(Myplayer.TablePlace);
        trans.anchoredPosition = Vector2.zero;
        table.Cards.Add(this);
        Myplayer.Cards.Remove(this);
        Myplayer.ResetCardsActivity();
        Myplayer.UnBlocked();
        if (result == -1)
            BeDelManager._head.SetTurnOnTable();
        else
            // Run on the table, since removing the trick hides this card.
            table.StartCoroutine(table.setwinner());
    }
}
