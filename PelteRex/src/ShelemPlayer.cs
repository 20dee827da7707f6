/*
 * Holds one seat's hand and bidding state, and decides which of its cards may be played. A pass
 * blocks further bids until ResetBid or ResetRound. StartTurn reads the shared ShelemLogic state.
 * During card play or hokm declaration it marks cards active from the lead card of the table's
 * current match. GetData packs this state into a ShelemPlayerData.
 */
using System.Collections.Generic;
using System.Linq;


public class ShelemPlayer
{
    public byte id { get; private set; }
    public byte teamId { get; private set; }
    public bool IsPlayerPass = false;
    public bool IsKing = false;
    public byte biddingValue { get; private set; }
    public List<ShelemCard> cards = new List<ShelemCard>();
    ShelemLogic logic;
    public ShelemTeam team;
    public ShelemBot bot;
    #region constructors
    public ShelemPlayer(byte id, byte teamId, ShelemLogic _logic)
    {
        this.id = id;
        this.teamId = teamId;
        logic = _logic;
        bot = new ShelemBot(logic, this);
    }
    #endregion
    /// <summary>
    /// Only a pass blocks the bid; newBid is not compared with any other bid.
    /// </summary>
    public bool ApplyNewBid(byte newBid)
    {
        if (IsPlayerPass)
        {
            return false;
        }
        else
        {
            biddingValue = newBid;
            return true;
        }
    }
    public bool PassBidding()
    {
        biddingValue = 0;
        IsPlayerPass = true;
        IsKing = false;
        return true;
    }
    public void ResetBid()
    {
        biddingValue = 0;
        IsPlayerPass = false;
        IsKing = false;
    }
    public void AddCard(List<ShelemCard> Cards)
    {
        foreach (var item in Cards)
        {
            item.MoveToPlayerHand(this);
        }
        cards.AddRange(Cards);
    }

    /// <summary>
    /// Before Hokme is set, only the king may play. Any card must also be in this hand and active,
    /// so this depends on SetCardsActivity having run.
    /// </summary>
    public bool CanPlayCard(ShelemCard selectedCard, ShelemTable table)
    {
        if (table.Hokme == ShelemCard.CardType.None && !IsKing)
            return false;

        // بررسی سالم بودن کارت
        if (!cards.Contains(selectedCard) || selectedCard.position != ShelemCard.Position.InPlayersHand
        || !selectedCard.IsActive)
            return false;

        return true;
    }

    public void StartTurn()
    {
        if (logic.gameState == ShelemLogic.State.PlayingCard || logic.gameState == ShelemLogic.State.DeclaringHokm)
        {
            SetCardsActivity();
        }

    }

    private void SetCardsActivity()
    {
        byte LeadCardId;
        if (logic.table.currentMatch.cardsPlayed == null || logic.table.currentMatch.cardsPlayed.Count == 0)
        {
            foreach (ShelemCard c in cards)
            {
                c.IsActive = true;
            }
            return;
        }
        LeadCardId = logic.table.currentMatch.cardsPlayed[0];
        ShelemCard leadCard = logic.cards[LeadCardId];

        // If the hand holds a card of the lead type, or a Joker when the lead card is hokm, only
        // those cards stay active; with none of them, every card is active.
        if (cards.Any(c => c.type == logic.table.currentMatch.backgroundType
        || (leadCard.IsHokm && c.type == ShelemCard.CardType.Joker)))
        {
            foreach (ShelemCard c in cards)
            {
                if (c.type == logic.table.currentMatch.backgroundType
                || (leadCard.IsHokm && c.type == ShelemCard.CardType.Joker))
                {
                    c.IsActive = true;
                }
                else
                {
                    c.IsActive = false;
                }
            }
        }
        else
        {
            foreach (ShelemCard c in cards)
            {
                c.IsActive = true;
            }
        }
    }

    /// <summary>
    /// Also passes the bid to team, so team must be set first.
    /// </summary>
    public void SetKing()
    {
        IsKing = true;
        team.SetTeamKing(biddingValue);
    }

    public ShelemPlayerData GetData(ShelemLogic logic)
    {
        ShelemPlayerData data = new ShelemPlayerData { id = id, bidValue = biddingValue };

        // Convert cards to byte list
        data.cards = new List<byte>();
        foreach (ShelemCard c in this.cards)
        {
            data.cards.Add(c.id);
        }

        // Bits are 0 turn, 1 king, 2 passed and 3 team 1; for example, a passed team-1 player not
        // on turn packs to 4 + 8 = 12.
        data.IsTurn_IsKing_IsPassBid_Team = (byte)((logic.turn == id ? 1 : 0) | (IsKing ? 1 : 0) << 1 | (IsPlayerPass ? 1 : 0) << 2 | (teamId == 1 ? 1 : 0) << 3);

        return data;
    }

    public void ResetMatch()
    {

    }
    /// <summary>
    /// Clears the hand and bidding flags; id, team and bot are kept.
    /// </summary>
    public void ResetRound()
    {
        cards.Clear();
        IsKing = false;
        IsPlayerPass = false;
        biddingValue = 0;
    }


}
