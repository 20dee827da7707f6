/*
 * Holds one Uno player's hand and works out which of its cards may be played. SetCardsActivities
 * reads the table's top value, colour and pending draw count. It marks the matching cards active
 * and stores their count, which the bot and SendCardOnTable rely on.
 */
using System.Collections.Generic;
using System.Linq;
public class LogicUnoPlayer
{
    public UnoLogic head;
    public LogicPlyerBot bot;
    public List<LogicUnoCard> cards = new List<LogicUnoCard>();
    public List<LogicUnoCard> accessCards = new List<LogicUnoCard>();
    public bool IsPlayerTakeCard;

    public int index;
    public int cardAccessCount;
    public LogicUnoPlayer() 
    {
        bot = new LogicPlyerBot(this);
    }
    public void StartTurn()
    {
        // Cleared so that PlayerTakeCard allows one draw in this new turn.
        IsPlayerTakeCard = false;
        SetCardsActivities();
    }
    public void AddCard(LogicUnoCard card)
    {
        // The owner link lets the table check turn order and take the card out of this hand when
        // it is played.
        card.myPlayer = this;
        cards.Add(card);
    }

    public void RemoveCard(LogicUnoCard card)
    {
        cards.Remove(card);
    }
    public void SetCardsActivities(bool active = true)
    {
        cardAccessCount = 0;
        foreach (LogicUnoCard card in cards)
        {
            // Every card is cleared first, so with active false the player is left with no
            // playable cards.
            card.CardActive(false);
        }
        if (active)
        {
            accessCards.Clear();
            // With no pending draw, a card matches on value or colour, and wild cards always
            // match.
            if (head.table.tableTakeCardValue == 0)
            {
               accessCards.AddRange(cards.Where(
                        card => (card.value == head.table.tableValue || card.color == head.table.tableColor 
                        || card.ability == LogicUnoModes.CardAbility.ChangeColor || card.ability == LogicUnoModes.CardAbility.Take4CardAndChangeColor)).ToList<LogicUnoCard>());
            }
            else if (head.table.tableCards.Last().ability == LogicUnoModes.CardAbility.Take2Card)
            {
                // A pending draw from a +2 can only be answered with another +2 or a +4.
                accessCards.AddRange(cards.Where
                    (card => card.ability == LogicUnoModes.CardAbility.Take2Card || card.ability == LogicUnoModes.CardAbility.Take4CardAndChangeColor).ToList<LogicUnoCard>());
            }
            else if (head.table.tableCards.Last().ability == LogicUnoModes.CardAbility.Take4CardAndChangeColor)
            {
                // After a +4, only another +4 may be stacked.
                accessCards.AddRange(cards.Where
                    (card => card.ability == LogicUnoModes.CardAbility.Take4CardAndChangeColor).ToList<LogicUnoCard>());
            }
            foreach(LogicUnoCard card in accessCards)
            {
                card.CardActive(true);
            }
            cardAccessCount = accessCards.Count;
        }
    }
}
