/*
 * Produces a default action for a bot seat when its turn timer runs out. The result is a list of
 * bytes that starts with the player's id and is followed by what the current state needs: nothing
 * more while removing extra cards, 0 (a pass) while bidding, or a card id, plus a suit when no
 * hokm has been set yet.
 */
using System.Collections.Generic;

public class ShelemBot
{
    private ShelemPlayer _myPlayer;
    private ShelemLogic _logic;
    public ShelemBot(ShelemLogic logic, ShelemPlayer myPlayer)
    {
        _myPlayer = myPlayer;
        _logic = logic;
    }

    public List<byte> OnTimerEnd(byte turn)
    {
        // Returns an empty list when it is not this bot's turn or when the state has no timed
        // action.
        if (turn != _myPlayer.id)
        {
            return new List<byte>();
        }
        switch (_logic.gameState)
        {
            case ShelemLogic.State.Bidding:
                return EndTimer_OnBidding();
            case ShelemLogic.State.RemoveExtraCards:
                return EndTimer_OnRemovingExtraCards();
            case ShelemLogic.State.DeclaringHokm:
            case ShelemLogic.State.PlayingCard:
                return EndTimer_PlayCard();
            default:
                return new List<byte>();
        }
    }

    private List<byte> EndTimer_OnBidding()
    {
        List<byte> actions = new List<byte>();
        actions.Add(_myPlayer.id);
        actions.Add(0);
        return actions;
    }
    private List<byte> EndTimer_OnRemovingExtraCards()
    {
        List<byte> actions = new List<byte>();
        // Sends no card ids; ShelemLogic.ApplyExtraCardsAndStartPlayFirstCard treats an empty list
        // as the king's current extra cards.
        actions.Add(_myPlayer.id);
        return actions;
    }
    private List<byte> EndTimer_PlayCard()
    {
        if (_logic.table.Hokme != ShelemCard.CardType.None)
        {
            byte cardToPlayId = _myPlayer.cards.Find(c => c.IsActive).id;
            List<byte> results = new List<byte>();
            results.Add(_myPlayer.id);
            results.Add(cardToPlayId);
            return results;
        }
        else
        {
            // Before a hokm exists, the first active non-joker card is played and its own suit is
            // sent as the hokm, so the suit byte is always one of the four plain suits.
            ShelemCard cardToPlay = _myPlayer.cards.Find(c => c.IsActive && c.type != ShelemCard.CardType.Joker);
            List<byte> results = new List<byte>();
            results.Add(_myPlayer.id);
            results.Add(cardToPlay.id);
            results.Add((byte)cardToPlay.type);

            return results;
        }
    }
}
