/*
 * Runs the Uno table: the played pile, the draw pile and the state a play leaves behind (top value
 * and colour, pending draw count, colour-choice flag and turn direction). SendCardOnTable
 * validates a play, takes the card out of its owner's hand, and either advances the turn or
 * applies the card's ability through UseCardAbility. PlayerTakeCard and ChangeTableColor complete
 * the turns that a pending draw or a wild card leave open. Turn changes go back through
 * UnoLogic.SetTurn.
 */
using System.Collections.Generic;
using System.Linq;
using static LogicUnoModes;

public class LogicUnoTable
{
    public UnoLogic head;
    public List<LogicUnoCard> tableCards = new List<LogicUnoCard>();
    public List<LogicUnoCard> tableStorageCards = new List<LogicUnoCard>();

    public int tableValue;
    /// <summary>
    /// Cards the next player must draw. +2 and +4 add to it, so stacked cards sum: for example, +2
    /// then +4 gives 6.
    /// </summary>
    public int tableTakeCardValue;
    /// <summary>
    /// True while a wild card waits for its colour; the turn does not move until ChangeTableColor
    /// clears it.
    /// </summary>
    public bool ChangeColorPanel = false;
    public CardColor tableColor;
    public LogicUnoCard tablecard;

    /// <summary>
    /// Direction multiplier, 1 or -1; ReturnTurn flips it and SetTurn reads it.
    /// </summary>
    public int TurnZarib = 1;

    public LogicUnoTable(UnoLogic Head)
    {
        head = Head;
    }

    public bool SendCardOnTable(int cardindex, bool IsPlayerMove = false)
    {

        // cardindex is a position in head.cards, which equals the card's index field.
        if (cardindex < 0 || cardindex >= head.cards.Count)
        {
            return false;
        }
        LogicUnoCard card = head.cards[cardindex];
       // Only cards marked active by SetCardsActivities can be played, and a player cannot play
       // while a colour is still being chosen.
       bool status = card.active && !(IsPlayerMove && ChangeColorPanel);
        if (status)
        {
            // Non-player moves, such as the opening card from GiveStartCards, skip the turn-owner
            // check.
            if ((IsPlayerMove && card.myPlayer != null && head.turn == card.myPlayer.index) || (!IsPlayerMove)) // check is player turn or not
            {
                tableCards.Add(card);
                tableValue = tableCards.Last().value;
                tableColor = tableCards.Last().color;
                if (card.myPlayer != null)
                {
                    card.myPlayer.RemoveCard(card);
                    if (card.myPlayer.cards.Count == 0)
                    {
                        // Emptying a hand records that player's index as the game's finisher.
                        head.FinishGame = card.myPlayer.index;
                    }
                    card.myPlayer = null;
                 }
                // A plain card from a player passes the turn. Ability cards and non-player moves
                // go through UseCardAbility, where ability none changes nothing, so the opening
                // card leaves the turn where it is.
                if (IsPlayerMove && card.ability == CardAbility.none)
                {
                    head.SetTurn();
                }
                else
                {
                    UseCardAbility(card.ability);
                }
                   
            }
            else
            {
                status = false;
            }
        }
        if (tableStorageCards.Count == 0)
        {
            // Refills the draw pile from the played cards once it runs out, whether or not this
            // play was accepted.
            BorZadan();
        }
        tablecard = card;
        return status;
    }
    /// <summary>
    /// Moves every played card except the top one back into the draw pile. Only the top card stays
    /// in tableCards.
    /// </summary>
    public void BorZadan()
    {
        tableStorageCards.AddRange(tableCards);
        tableStorageCards.Remove(tableCards.Last());
        tableCards.RemoveRange(0, tableCards.Count - 1);
    }
    public List<int> PlayerTakeCard(int PlayerIndex)
    {
        List<int> TaggetCards = new List<int>();
        // Only the player whose turn it is may draw, and only once per turn; StartTurn clears the
        // flag again.
        if (!head.players[PlayerIndex].IsPlayerTakeCard && head.turn == PlayerIndex)
        {
            head.players[PlayerIndex].IsPlayerTakeCard = true;

            if (tableStorageCards.Count == 0)
            {
                BorZadan();
            }
            if (tableTakeCardValue == 0)
            {
                tableTakeCardValue = 1;
            }
            if (tableStorageCards.Count < tableTakeCardValue)
            {
                // The count is capped by the pile: for example, 6 pending with 4 cards left draws
                // 4.
                tableTakeCardValue = tableStorageCards.Count;
            }
            if (tableTakeCardValue > 0)
            {
                for (int i = 0; i < tableTakeCardValue;i++)
                {
                    LogicUnoCard card = tableStorageCards[head.random.Next(0, tableStorageCards.Count)];
                    head.players[head.turn].AddCard(card);
                    tableStorageCards.Remove(card);
                    TaggetCards.Add(card.index);
                }
                tableTakeCardValue = 0;
            }
            // The turn passes after any draw, so a drawn card cannot be played in the same turn.
            head.SetTurn();
        }
        return TaggetCards;
    }
    public int ChangeTableColor(CardColor new_tableColor)
    {
        // Works only while a wild card is waiting for its colour; otherwise it returns -1 and
        // leaves the turn unchanged.
        if (ChangeColorPanel)
        {
            tableColor = new_tableColor;
            ChangeColorPanel = false;
            head.SetTurn();
            return (int)tableColor;
        }
        return -1;
    }
    public void UseCardAbility(CardAbility ability)
    {
        switch (ability)
        {
            case CardAbility.ReturnTurn:
                // Reverse flips the direction, then steps once in the new direction.
                TurnZarib *= -1;
                head.SetTurn();
                break;
            case CardAbility.DeletNextTurn:
                // Moves two seats, skipping one player. For example, with 4 players, turn 3 and
                // direction 1: 3+2=5, which wraps to 1.
                head.SetTurn(-1, 2);
                break;
            case CardAbility.ChangeColor:
                ChangeColorPanel = true;
                break;
            case CardAbility.Take2Card:
                tableTakeCardValue += 2;
                head.SetTurn();
                break;
            case CardAbility.Take4CardAndChangeColor:
                // Adds four to the pending draw and also waits for a colour, so the turn moves
                // only in ChangeTableColor.
                tableTakeCardValue += 4;
                ChangeColorPanel = true;
                break;
        }
    }
}
