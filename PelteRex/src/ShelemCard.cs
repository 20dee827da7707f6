

/// <summary>
/// Models one card of the Shelem deck: its suit, rank, point value, where it lies and which player
/// holds it. The constructor fixes the id, suit and score. BecomingHokm raises the rank of trump
/// cards and the Move methods update the position. Reset returns the card to storage with its base
/// rank, so the same deck is reused each round.
/// </summary>
public class ShelemCard
{
    public byte id { get; private set; }
    private byte score;
    public enum CardType : byte
    {
        Hearts = 0,
        Clubs = 1,
        Diamonds = 2,
        Spades = 3,
        Joker = 4,
        None = 5
    }
    public enum Rank : byte
    {
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
        Nine = 9,
        Ten = 10,
        Jack = 11,
        Queen = 12,
        King = 13,
        Ace = 14,
        BlackJoker = 150,
        RedJoker = 160
    }
    public enum Position : byte
    {
        InStorage = 0,
        InKingsSixExtraCards = 1,
        InPlayersHand = 2,
        OnTable = 3,
        InUsedCards = 4
    }
    public Position position { get; private set; }
    public CardType type { get; private set; }
    public Rank basicRank { get; private set; }
    public int rank { get; private set; }
    public bool IsHokm { get; private set; }
    public ShelemPlayer player { get; private set; }
    public bool IsActive;

    public ShelemCard(CardType Type, Rank basicRank, byte Id)
    {
        type = Type;
        this.basicRank = basicRank;
        // rank starts at the enum value and is later scaled: jokers by 10 (black 1500, red 1600)
        // and trumps by 100 through BecomingHokm. A trump ace at 1400 therefore still ranks below
        // either joker.
        rank = (byte)this.basicRank;
        if (type == CardType.Joker)
        {
            rank *= 10;
            IsHokm = true;
        }
        position = Position.InStorage;
        id = Id;
        SetScore();
    }

    private void SetScore()
    {
        if (score > 0)
        {
            return;
        }

        // Only fives (5 points), tens and aces (10) and the jokers (15 and 20) carry points; every
        // other card stays at 0.
        if (basicRank == Rank.Five)
        {
            score = 5;
        }
        if (basicRank == Rank.Ten || basicRank == Rank.Ace)
        {
            score = 10;
        }
        if (basicRank == Rank.BlackJoker)
        {
            score = 15;
        }
        if (basicRank == Rank.RedJoker)
        {
            score = 20;
        }
    }

    public void BecomingHokm()
    {
        // Jokers are hokm from creation, and repeated calls are ignored, so rank is never
        // multiplied twice.
        if (IsHokm)
        {
            return;
        }
        rank *= 100;
        IsHokm = true;
    }

    public byte GetScore()
    {
        return score;
    }

    public void MoveToExtraKingCards()
    {
        position = Position.InKingsSixExtraCards;
    }
    public void MoveToTable(ShelemTable Table)
    {
        position = Position.OnTable;
        // Uses the holder set by MoveToPlayerHand, so the card must have been dealt before it is
        // played.
        player.cards.Remove(this);
        Table.GetNewCardToTable(this);
    }
    public void MoveToPlayerHand(ShelemPlayer player)
    {
        this.player = player;
        position = Position.InPlayersHand;
    }
    public void MoveToUsedCards()
    {
        position = Position.InUsedCards;
    }
    public void MoveToStorageCards()
    {
        position = Position.InStorage;
    }

    public void Reset()
    {
        player = null;
        position = Position.InStorage;
        // Jokers keep their scaled rank and hokm flag across rounds; other cards drop back to
        // their base rank.
        if (type != CardType.Joker)
        {
            IsHokm = false;
            rank = (byte)basicRank;
        }
    }
}
