/*
 * Drives a four-player Shelem game from dealing through bidding, the king's exchange of extra
 * cards, declaring the hokm and playing cards. Moves arrive through ChangeBidderTurn,
 * GetExtraCards, ApplyExtraCardsAndStartPlayFirstCard and PlayCard. Each of these checks gameState
 * and turn before handing the work to ShelemBidding, ShelemTable or ShelemPlayer. Cards are
 * addressed by byte id, which equals their index in cards. The two team-win states are terminal:
 * every public entry returns early once gameState reaches Team0Win.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class ShelemLogic
{
    public int ScoreValueToWin { get; private set; }
    public ShelemTable table;
    public ShelemBidding bidManager;
    public enum State : byte
    {
        WaitingForPlayers = 0,
        Bidding = 1,
        RemoveExtraCards = 2,
        DeclaringHokm = 3,
        PlayingCard = 4,
        Team0Win = 5,
        Team1Win = 6
    }
    public State gameState;
    public byte turn { get; private set; }
    public List<ShelemPlayer> players = new List<ShelemPlayer>();
    public List<ShelemCard> cards = new List<ShelemCard>();
    public int RoundCount { get; set; }
    public bool IsNeedToResetRound;
    private Random random = new Random();

    /// <summary>
    /// scoreValueToWin defaults to 400 and is stored apart from ShelemBidding's own
    /// ScoreValueToWin.
    /// </summary>
    public ShelemLogic(int scoreValueToWin = 400)
    {
        ScoreValueToWin = scoreValueToWin;
        bidManager = new ShelemBidding();
        CreateCards();
        CreatePlayers();
        table = new ShelemTable(this);
    }
    private void CreateCards()
    {        
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 13; j++)
            {
                ShelemCard.Rank cardRank = (ShelemCard.Rank)(byte)(j + 2);
                // Ids follow creation order as suit × 13 + (rank − 2), so the Diamonds (2) Ace
                // (14) gets 2 × 13 + 12 = 38. The jokers then take 52 and 53, for 54 cards in all.
                ShelemCard shelemCard = new ShelemCard((ShelemCard.CardType)(byte)(i),cardRank, (byte)cards.Count);
                cards.Add(shelemCard);
            }
        }
        
        ShelemCard cardJocker = new ShelemCard(ShelemCard.CardType.Joker,ShelemCard.Rank.BlackJoker, (byte)cards.Count);
        cards.Add(cardJocker);
        ShelemCard cardJocker2 = new ShelemCard(ShelemCard.CardType.Joker, ShelemCard.Rank.RedJoker, (byte)cards.Count);
        cards.Add(cardJocker2);        
    }
    private void CreatePlayers()
    {
        // Seats 0 and 2 get 0 as the second argument and seats 1 and 3 get 1, so the value
        // alternates around the table.
        ShelemPlayer p1 = new ShelemPlayer(0, 0, this);
        ShelemPlayer p2 = new ShelemPlayer(1, 1, this);
        ShelemPlayer p3 = new ShelemPlayer(2, 0, this);
        ShelemPlayer p4 = new ShelemPlayer(3, 1, this);

        players = new List<ShelemPlayer>() { p1, p2, p3, p4 };

    }

    public void StartBidding()
    {
        if ((byte)gameState >= (byte)State.Team0Win)
        {
            return;
        }

        // Deals first, then resets the bids and picks the opener, whose seat becomes the turn.
        table.BroadCastCardsForStart(players, cards); 
        bidManager.StartBidding(players);
        turn = bidManager.firstBidderTurn;        

        gameState = State.Bidding;
    }
    public byte BidValue()
    {
        return bidManager.bid;
    }
    public bool ChangeBidderTurn(byte actor, byte newBid)
    {
        if ((byte)gameState >= (byte)State.Team0Win)
        {
            return false;
        }
        if (actor != turn)
        {
            return false;
        }
        // PlayerAct may switch gameState to RemoveExtraCards through the ref argument when bidding
        // ends. In that case the ChangeTurn below hands the turn to the new king rather than to
        // the next bidder.
        bool isBidAccepted = bidManager.PlayerAct(players, ref gameState, players[actor], newBid);

        if (isBidAccepted)
        {
            ChangeTurn();
        }
        return isBidAccepted;
    }
    public int GetKing()
    {
        if (players.Any(p => p.IsKing))
        {
            return players.Find(p => p.IsKing).id;
        }
        // -1 means no king has been chosen yet.
        return -1;
    }
    public List<byte> GetExtraCards(byte actor)
    {
        if ((byte)gameState >= (byte)State.Team0Win)
        {
            return new List<byte>();
        }
        List<byte> bytes = new List<byte>();
        if (actor >= players.Count || !players[actor].IsKing)
        {
            return bytes;
        }

        bytes = ConvertCardClassToByte(table.kingExtraCards);
        // Extra cards are added only while the king holds exactly 12 cards, so calling this again
        // returns the ids without adding the cards twice.
        if (players[actor].cards.Count == 12)
        {
            players[actor].AddCard(table.kingExtraCards);
        }

        return bytes;
    }
    public List<byte> ApplyExtraCardsAndStartPlayFirstCard(byte actor, List<byte> extraCards)
    {
        // An empty selection means the king discards the current extra cards unchanged; the
        // caller's own list is filled in.
        if (extraCards.Count == 0)
        {
            extraCards.AddRange(ConvertCardClassToByte(table.kingExtraCards));
        }
        if ((byte)gameState >= (byte)State.Team0Win)
        {
            return new List<byte>();
        }
        if (actor >= players.Count || !players[actor].IsKing)
        {
            return new List<byte>();
        }
        // Ids of 54 or more would index past cards, so they are rejected before conversion.
        if (extraCards.Any(id => id >= cards.Count))
        {
            return new List<byte>();
        }
        List<ShelemCard> selectedCards = ConvertCardByteToClass(extraCards);
        bool isRemovingSuccessfull = table.RemoveSelectedExtraCards(players[actor], selectedCards);
        // The returned ids reflect the extra cards after the removal attempt, whether or not it
        // succeeded.
        List<byte> bytes = ConvertCardClassToByte(table.kingExtraCards);
        if (isRemovingSuccessfull)
        {
            table.MakeExtraCardsMatch(players[actor]);
            StartPlayingCard();
        }
        return bytes;
    }
    private void StartPlayingCard()
    {
        if ((byte)gameState >= (byte)State.Team0Win)
        {
            return;
        }
        // In DeclaringHokm, ChangeTurn gives the turn to the king, whose first play must also
        // carry a hokm.
        gameState = State.DeclaringHokm;
        ChangeTurn();
    }
    public bool PlayCard(byte actorId, byte cardId, byte? hokme)
    {
        if ((byte)gameState >= (byte)State.Team0Win)
        {
            return false;
        }
        // Until a hokm is set, only the king may play, and he must pass a hokme; once it is set,
        // the hokme argument is ignored.
        if (actorId != turn || (table.Hokme == ShelemCard.CardType.None && (!hokme.HasValue || !players[actorId].IsKing)))
        {
            return false;
        }
        if (cardId >= cards.Count)
        {
            return false;
        }


        if (players[actorId].CanPlayCard(cards[cardId], table))
        {
            // The card moves to the table only if a hokm exists after this call; the king's first
            // play sets it and switches the state to PlayingCard.
            bool isAbleToPlay = DeclaringHokme(actorId, hokme);
            if (isAbleToPlay)
            {
                cards[cardId].MoveToTable(table);
            }
            return isAbleToPlay;
        }
        else
        {
            return false;
        }

    }
    private bool DeclaringHokme(byte actorId, byte? hokme)
    {
        if ((byte)gameState >= (byte)State.Team0Win)
        {
            return false;
        }
        if (hokme.HasValue && players[actorId].IsKing && table.Hokme == ShelemCard.CardType.None)
        {
            table.SetHokme((ShelemCard.CardType)hokme.Value);
            gameState = State.PlayingCard;
        }
        if (table.Hokme == ShelemCard.CardType.None)
        {
            return false;
        }
        return true;
    }
    public ShelemMatch GetCurrentMatch()
    {
        return table.GetLastMatchData();
    }

    public void ResetRound()
    {
        if ((byte)gameState >= (byte)State.Team0Win)
        {
            return;
        }

        // Does nothing unless IsNeedToResetRound has been set from outside. firstBidderTurn is not
        // reset here, so the next round's opener rotates.
        if (!IsNeedToResetRound)
        {
            return;
        }

        table.Reset();
        bidManager.Reset();

        foreach (var c in cards)
        {
            c.Reset();
        }
        foreach (var p in players)
        {
            p.ResetRound();
        }
        RoundCount++;
    }
    public List<ShelemPlayerData> GetPlayersData()
    {
        List<ShelemPlayerData> playersData = new List<ShelemPlayerData>();

        foreach (var p in players)
        {
            playersData.Add(p.GetData(this));
        }

        return playersData;
    }
    public List<List<byte>> GetPlayersCards()
    {
        List<List<byte>> playersCards = new List<List<byte>>();

        foreach (var p in players)
        {
            playersCards.Add(ConvertCardClassToByte(p.cards));
        }
        return playersCards;
    }

    private List<byte> ConvertCardClassToByte(List<ShelemCard> selectedCards)
    {
        List<byte> cards = new List<byte>();
        foreach (var card in selectedCards)
        {
            cards.Add(card.id);
        }
        return cards;
    }
    private List<ShelemCard> ConvertCardByteToClass(List<byte> selectedIdes)
    {
        List<ShelemCard> cards = new List<ShelemCard>();
        foreach (var id in selectedIdes)
        {
            // Indexes directly by id, relying on ids matching positions in cards.
            cards.Add(this.cards[id]);
        }
        return cards;
    }
    public void ChangeTurn(byte newTurn = 255)
    {
        if ((byte)gameState >= (byte)State.Team0Win)
        {
            return;
        }

        // Bidding skips players who passed, and the king's phases always give the turn to the
        // king. Card play takes newTurn if one is given, or else the next seat, wrapping from 3 to
        // 0; 255 is the marker for no value given.
        if (gameState == State.Bidding)
        {
            turn = bidManager.ChangeBidderTurn(players, turn);
        }
        else if (gameState == State.RemoveExtraCards || gameState == State.DeclaringHokm)
        {
            turn = players.Find(p => p.IsKing).id;
        }
        else if (gameState == State.PlayingCard)
        {
            if (newTurn != 255)
            {
                turn = newTurn;
            }
            else
            {
                turn++;
                if (turn >= players.Count)
                {
                    turn = 0;
                }
            }              
        }
                
        // StartTurn runs in every non-terminal state, including WaitingForPlayers, where the turn
        // itself does not change.
        players[turn].StartTurn();
    }

}
