/*
 * Holds one seat's UI state in a Shelem game: its hand cards, bid, pass, king and turn flags and
 * its team, and works through the shared ShelemUIManager singleton. StartTurn sets up the glow and
 * the timer, then branches on the game state: it opens the bid panel, marks this seat as king, or
 * enables only the cards the seat may play. EndTurn undoes that setup. Refresh unpacks a bit field
 * into the flags and then updates the crown and the bid badge. Cards move between the hand and the
 * king's six extra cards through ShelemUIRemoveExtraCards, and the sorting system is updated in
 * the tween callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;
using JetBrains.Annotations;

public class ShelemUIPlayer : MonoBehaviour
{
    /// <summary>
    /// Chair id; other classes match it against first-turn, winner and actor ids, and it is passed
    /// to the bid panel.
    /// </summary>
    public byte id;
    public List<ShelemUICard> cards = new List<ShelemUICard>();
    public bool isOwner;
    /// <summary>
    /// Z angle that ShelemUISetTurn uses as the arrow's final direction when this seat starts.
    /// </summary>
    public float setTurnDirection;
    public ProfileImage inGameProfile;

    [Header("data")]
    public byte team;
    public byte bidValue;
    public bool isPassedBid;
    public bool isKing;
    public bool isTurn;
    public Present present;
    public ShelemSortingCardsSystem sortingCardsSystem;
    public Slider timer;

    [Header("Bid")]
    public GameObject bidObject;
    public RTLTextMeshPro bidText;
    public RectTransform crownPlace;




    #region Play Card
    [Header("Play Card")]
    public ShelemUIPlayerGlow glow;
    public RectTransform matchTarget;
    public RectTransform tablePlace;
    /// <summary>
    /// Cleared at each StartTurn; in SitCardOnTable, a selected card that differs from the one
    /// placed is sent back to the hand.
    /// </summary>
    public ShelemUICard selectectCardToRequest;

    #endregion

    #region Action

    /// <summary>
    /// The pass flag is set before ShowBid because ShowBid reads it to choose between "Pass" and
    /// the number.
    /// </summary>
    public void PlayAction_Bid(byte SelectedBid, bool IsActorPass)
    {
        isPassedBid = IsActorPass;
        ShowBid(SelectedBid);
        isTurn = false;
    }

    public void ShowBid(byte bid)
    {
        // A zero bid without a pass means no bid yet, so the badge is left as it is rather than
        // hidden.
        if (bid == 0 && !isPassedBid) return;

        if (isPassedBid)
            bidText.text = "Pass";
        else
            bidText.text = bid.ToString();

        bidObject.SetActive(true);
    }

    public void HideBid()
    {
        bidObject.SetActive(false);
    }

    private void _setKing()
    {
        isKing = true;
    }

    public void AddCards(List<ShelemUICard> newCards)
    {
        // Each card's player back-reference is set so that table code can reach this seat's
        // tablePlace and hand.
        cards.AddRange(newCards);
        foreach (ShelemUICard card in newCards)
            card.player = this;
        sortingCardsSystem.AddCards(newCards);
    }

    public void RemoveCard(ShelemUICard card)
    {
        cards.Remove(card);
        sortingCardsSystem.RemoveUsedCards();
    }

    public void MoveCardExtraToHand(ShelemUICard newCard)
    {
        // The card rejoins the hand list at once, but it leaves the extra panel only in the
        // sorting callback, so the panel count and the done button change after the animation.
        newCard.position = ShelemCard.Position.InPlayersHand;
        cards.Add(newCard);
        sortingCardsSystem.AddCardInSpecificPosition(newCard, () =>
        {
            ShelemUIManager.Instance.removeExtraCards.RemoveCard(newCard);
        });
    }

    public void MoveCardHandToExtra(ShelemUICard newCard)
    {
        // IsExtraCardsFull starts true, so this move is refused until at least one extra card has
        // gone back to the hand.
        if (ShelemUIManager.Instance.removeExtraCards.IsExtraCardsFull)
            return;

        newCard.position = ShelemCard.Position.InKingsSixExtraCards;

        // The index is taken before removal so the sorting system can close the gap at the card's
        // old slot once the tween ends.
        int index = cards.IndexOf(newCard);
        cards.Remove(newCard);
        ShelemUIManager.Instance.removeExtraCards.AddCard(newCard, () =>
        {
            sortingCardsSystem.RemoveCardInSpecificPosition(index);
        });
    }

    /// <summary>
    /// The cards parameter holds ids that index the manager's card collection, not this seat's
    /// hand; it hides the field of the same name.
    /// </summary>
    public IEnumerator CollectingCardsFromTable(List<byte> cards, [CanBeNull] System.Action afterMoveAction = null)
    {
        foreach (var item in cards)//Move Cards To Center
        {
            ShelemUIManager.Instance.cards[item].MoveToTarget(0.3f, matchTarget);
        }

        // Waits 0.4 s, which is longer than the 0.3 s move to the center, so the cards arrive
        // before they are sent to used storage.
        yield return new WaitForSeconds(0.4f);

        foreach (var item in cards)//Move Cards To Used Storage
        {
            ShelemUIManager.Instance.cards[item].MoveToUsedCards();
        }

        afterMoveAction?.Invoke();
    }

    /// <summary>
    /// Enforces following suit. On an empty table, all cards are enabled only when it is this
    /// seat's turn; otherwise nothing changes. With a lead card, if the hand holds any card of
    /// currentMatch.backgroundType, or a Joker while hokme was led, only those cards stay enabled.
    /// Otherwise every card is enabled.
    /// </summary>
    public void SetCardsActivity()
    {
        if (ShelemUIManager.Instance.table.tableCards.Count == 0)
        {
            if (isTurn)
            {
                foreach (ShelemUICard card in cards)
                {
                    card.ChangeCardActivity(true);
                }
            }
            return;
        }

        ShelemUICard leadCard = ShelemUIManager.Instance.table.tableCards[0];

        if (cards.Any(c => (c.type == ShelemUIManager.Instance.table.currentMatch.backgroundType) || (leadCard.type == ShelemUIManager.Instance.table.hokme && c.type == ShelemCard.CardType.Joker)))
        {
            foreach (var card in cards)
            {
                // && binds tighter than ||, so this reads as: matches backgroundType, or is a
                // Joker when the lead is hokme or a Joker. Example: hokme led, and the hand holds
                // no backgroundType card but one Joker, so only the Joker is enabled.
                if (card.type == ShelemUIManager.Instance.table.currentMatch.backgroundType || (leadCard.type == ShelemUIManager.Instance.table.hokme || leadCard.type == ShelemCard.CardType.Joker) && card.type == ShelemCard.CardType.Joker)
                {
                    card.ChangeCardActivity(true);
                }
                else
                {
                    card.ChangeCardActivity(false);
                }
            }
        }
        else
        {
            foreach (var card in cards)
            {
                card.ChangeCardActivity(true);
            }
        }
    }

    public void ResetCardsAtEndTurn()
    {
        foreach (ShelemUICard card in cards)
            card.ResetActivity();
    }

    public void sortCardsByHokme()
    {
        sortingCardsSystem.SortCards();
    }

    public void StartTurn(ShelemLogic.State gameState)
    {
        isTurn = true;
        glow.StartAnimation();
        selectectCardToRequest = null;
        timerActivity(true);

        switch (gameState)
        {
            case ShelemLogic.State.Bidding:
                HideBid();
                ShelemUIManager.Instance.bidPanel.SetBidPanelActivity(id);
                break;
            case ShelemLogic.State.RemoveExtraCards:
                SetCardsActivity();
                HideBid();
                // In this state, the seat whose turn it is gets isKing set locally.
                _setKing();

                break;
            case ShelemLogic.State.DeclaringHokm:
            case ShelemLogic.State.PlayingCard:
                SetCardsActivity();
                sortingCardsSystem.MakeSpaceForAccessCards();
                break;
        }
    }

    public void EndTurn()
    {
        timerActivity(false);
        ResetCardsAtEndTurn();
        glow.stopAnimation();
        isTurn = false;
        // The gap for access cards is removed based on the manager's state when the turn ends, not
        // the state in which it started.
        if (ShelemUIManager.Instance.gameState == ShelemLogic.State.PlayingCard)
            sortingCardsSystem.RemoveSpaceForAccessCards();
    }

    /// <summary>
    /// Only seats other than the owner show or hide the timer's parent object; the countdown starts
    /// from the network turn object's length and start time for every seat.
    /// </summary>
    private void timerActivity(bool state)
    {
        if (state)
        {
            if (!isOwner)
            {
                timer.transform.parent.gameObject.SetActive(true);
            }
            ShelemUIManager.Instance.timerManager
            .StartTimer(ShelemUIManager.Instance.network.turnObject.LengthTurnMiliSeconds,
             ShelemUIManager.Instance.network.turnObject.StartTurnDateTime,
              timer);
        }
        else
        {
            if (!isOwner)
            {
                timer.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    public void Refresh(ShelemPlayerData data)
    {
        bidValue = data.bidValue;
        // Bit layout: bit 0 is turn, bit 1 is king, bit 2 is passed bid, bits 3 to 4 are team.
        // Example: a value of 11 (binary 01011) gives turn true, king true, pass false, team 1.
        isTurn = ((data.IsTurn_IsKing_IsPassBid_Team >> 0) & 1) == 1;
        isKing = ((data.IsTurn_IsKing_IsPassBid_Team >> 1) & 1) == 1;
        isPassedBid = ((data.IsTurn_IsKing_IsPassBid_Team >> 2) & 1) == 1;
        team = (byte)((data.IsTurn_IsKing_IsPassBid_Team >> 3) & 3);
        // The flags must be set before RefreshKing and RefreshState, because both read them.
        RefreshKing();
        RefreshState(ShelemUIManager.Instance.gameState);
    }
    private void RefreshState(ShelemLogic.State state)
    {
        // During bidding, seats that are not on turn show their stored bid; the seat on turn keeps
        // the badge hidden, as StartTurn does.
        if (state == ShelemLogic.State.Bidding && !isTurn)
        {
            ShowBid(bidValue);
        }
    }

    private void RefreshKing()
    {
        if (!isKing) return;
        // The crown is moved only if it sits under another parent or is offset within crownPlace,
        // so a seat that already holds it centered triggers no repeat move.
        if (ShelemUIManager.Instance.crown.parent != crownPlace || (ShelemUIManager.Instance.crown.parent == crownPlace && ShelemUIManager.Instance.crown.localPosition != Vector3.zero))
        {
            ShelemUIManager.Instance.MoveCrown(crownPlace);
        }
    }

    public void ResetRound()
    {
        // isKing and team are not cleared here; StartTurn and Refresh set them again.
        cards.Clear();
        isTurn = false;
        isPassedBid = false;
        bidValue = 0;
    }

    #endregion
}
