/*
 * Builds and runs an Uno game: it creates the 104-card deck, the players and the table, picks a
 * random starting seat, deals hands and the opening card, and moves the turn. The table and each
 * player hold a reference back to this object, and the table calls SetTurn. SetTurn deactivates
 * the outgoing player's cards and has the incoming player recompute its playable cards. The Get
 * methods turn hands into card index lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static LogicUnoModes;
public class UnoLogic
{
    public LogicUnoTable table;
    public Random random = new Random();
    public List<LogicUnoCard> cards = new List<LogicUnoCard>();
    public List<LogicUnoCard> Ussedcards = new List<LogicUnoCard>();
    public List<LogicUnoPlayer> players = new List<LogicUnoPlayer>();
    public int turn = -1;
    /// <summary>
    /// Set by the table when a player empties their hand; -1 while nobody has.
    /// </summary>
    public int FinishGame = -1;
    public UnoLogic(int PlayersCount)
    {
        table = new LogicUnoTable(this);

        CreateCards();
        CreatePlayers(PlayersCount);
        GetTurn();
    }
    public void CreateCards()
    {
        CareateSingleColorsCardsWithZeros();
        CareateSingleColorsCards();

        // Two plain wilds and two +4 wilds; CreateCard turns their values 13 and 14 into
        // abilities.
        CreateCard(13, CardColor.All);
        CreateCard(13, CardColor.All);
        CreateCard(14, CardColor.All);
        CreateCard(14, CardColor.All);

        table.tableStorageCards.AddRange(cards);
    }
    public void CareateSingleColorsCardsWithZeros()
    {
        // Each colour gets one zero and two each of 1-12, making 25 cards. The given zero indices
        // equal the list count at that point, so every card's index is also its position in cards.
        CreateCard(0, CardColor.Yellow, "", 0);
        for (int i = 1; i <= 12; i++)
        {
            CreateCard(i, CardColor.Yellow);
        }

        CreateCard(0, CardColor.Blue, "", 13);
        for (int i = 14; i <= 25; i++)
        {
            CreateCard(i - 13, CardColor.Blue);
        }

        CreateCard(0, CardColor.Red, "", 26);
        for (int i = 27; i <= 38; i++)
        {
            CreateCard(i - 26, CardColor.Red);
        }

        CreateCard(0, CardColor.Green, "", 39);
        for (int i = 40; i <= 51; i++)
        {
            CreateCard(i - 39, CardColor.Green);
        }
    }
    public void CareateSingleColorsCards()
    {
        for (int i = 1; i <= 12; i++)
        {
            CreateCard(i, CardColor.Yellow);
        }

        for (int i = 14; i <= 25; i++)
        {
            CreateCard(i - 13, CardColor.Blue);
        }

        for (int i = 27; i <= 38; i++)
        {
            CreateCard(i - 26, CardColor.Red);
        }

        for (int i = 40; i <= 51; i++)
        {
            CreateCard(i - 39, CardColor.Green);
        }
    }
    public void CreateCard(int value, CardColor color, string name = "", int index = -1)
    {
        LogicUnoCard card = new LogicUnoCard();
        card.value = value;
        card.color = color;

        card.index = cards.Count;
        card.name = name + color.ToString() +"_"+ value.ToString();
        if (index != -1)
        {
            card.index = index;
        }

        cards.Add(card);
        // Values 10-14 become the ability with the same number, for example 12 is Take2Card;
        // values 0-9 keep ability none.
        if (card.value > 9)
        {
            card.ability = (CardAbility)card.value;
        }
    }
    public void CreatePlayers(int PlayersCount)
    {
        for (int i = 0; i < PlayersCount; i++)
        {
            LogicUnoPlayer player = new LogicUnoPlayer();
            player.index = i;
            player.head = this;
            players.Add(player);
        }
    }
    public int GetTurn()
    {
        if (turn == -1) 
        {
            turn = random.Next(0, players.Count);
        }
        return turn;
    }
    public int SetTurn(int newturn = -1, int nubmerPlus = 1, int Zarib = 1)
    {
        Zarib = table.TurnZarib;

        // All of the outgoing player's cards are deactivated, so only the new player's cards can
        // pass SendCardOnTable.
        players[turn].SetCardsActivities(false);
        if (newturn > -1)
        {
            turn = newturn;
        }
        else
        {
            nubmerPlus *= Zarib;
            turn += nubmerPlus;
        }
        // Wraps once past either end. For example, with 4 players, turn 0 and direction -1: 0-1=-1
        // becomes 3.
        if (turn >= players.Count)
        {
            turn -= players.Count;
        }
        else if (turn < 0)
        {
            turn = players.Count + turn;
        }
        // StartTurn resets the draw flag and recomputes playable cards against the current table.
        players[turn].StartTurn();
        return turn;
    }
    public List<int> GiveStartCards(int nubmer)
    {
        // Holds the dealt indices in seat order with the table card last. For example, 4 players
        // with 7 cards each give 29 entries.
        List<int> cardindex = new List<int>();

        for (int i = 0; i < players.Count; i++)
        {
            for (int j = 0; j < nubmer; j++)
            {
                int Seccess = random.Next(0, table.tableStorageCards.Count);
                players[i].AddCard(table.tableStorageCards[Seccess]);
                Ussedcards.Add(table.tableStorageCards[Seccess]);
                cardindex.Add(table.tableStorageCards[Seccess].index);
                table.tableStorageCards.Remove(table.tableStorageCards[Seccess]);
            }
        }
        List<LogicUnoCard> card = table.tableStorageCards.Where(x => x.ability == CardAbility.none).ToList();
        int randomnumber = random.Next(0, card.Count);
        // Activating the card lets SendCardOnTable accept it as a non-player move, which leaves
        // the turn unchanged.
        card[randomnumber].CardActive(true);
        table.SendCardOnTable(card[randomnumber].index);
        Ussedcards.Add(card[randomnumber]);
        cardindex.Add(card[randomnumber].index);
        table.tableStorageCards.Remove(card[randomnumber]);

        // Same seat with a zero step restarts the current player's turn, so its playable cards
        // match the opening card.
        SetTurn(turn, 0);

        return cardindex;
    }
    public List<List<int>> GetPlayersCard()
    {
        List<List<int>> playercards = new List<List<int>>();
        for (int i = 0; i < players.Count; i++)
        {
            List<int> cards = new List<int>();
            cards.Clear();
            for (int j = 0; j < players[i].cards.Count; j++)
            {
                cards.Add(players[i].cards[j].index);
            }
            playercards.Add(cards);
        }
        return playercards;
    }
    public List<List<int>> GetTurnPlayerCards()
    {
        List<List<int>> playercards = new List<List<int>>();
        List<int> cards = new List<int>();
        for (int j = 0; j < players[turn].cards.Count; j++)
        {
            cards.Add(players[turn].cards[j].index);
        }
        playercards.Add(cards);
        return playercards;
    }
    public List<int> PlayersWinSortting()
    {
        List<int> playersIndex = new List<int>();
        List<LogicUnoPlayer> pp = new List<LogicUnoPlayer>();
        // Fewest cards first. OrderBy is stable, so ties keep seat order: for example, hand sizes
        // 3, 0, 3 give 1, 0, 2.
        pp = players.OrderBy(x => x.cards.Count).ToList<LogicUnoPlayer>();
        foreach (LogicUnoPlayer nn in pp)
        {
            playersIndex.Add(nn.index);
        }
        pp.Clear();
        return playersIndex;
    }
}
