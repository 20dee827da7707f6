/*
 * Models a four-player card game without any UI. It builds a fixed 52-card deck, deals 13 random
 * cards to each player, and tracks whose turn it is, the dealing rotation and the end-of-game
 * flag. LogicBedelTable plays the tricks and calls back into SetPlayerTurns and RestartMatch.
 * Cards is the master list, and a card's listindex is its position in it, so cards can be passed
 * around as plain ints.
 */
using System;
using System.Collections.Generic;

public class BedelLogic
{


    public enum Mode
    {
        Pik,
        Khesht,
        Ghishniz,
        Del,
        /// <summary>
        /// none (-1) means no suit has been led yet; the table resets to it after each trick and at
        /// each new match.
        /// </summary>
        none = -1
    };


    public LogicBedelTable table;

    /// <summary>
    /// CheckToEndGame ends the game once any player's Score reaches this value.
    /// </summary>
    public int MaxScore;

    public int Turn;

    /// <summary>
    /// Cycles 0-3, one step per match, and picks which entry of a player's GivePlayerCardTurn
    /// receives the passed cards; at 3 that entry is the player's own index.
    /// </summary>
    public int GiveCardTurn;

    public bool FinishGame;

    public bool GiveDel;

    public List<LogicBedelPlayer> Players = new List<LogicBedelPlayer>();

    public List<LogicBedelCard> Cards = new List<LogicBedelCard>();

    /// <summary>
    /// Undealt pool: refilled from Cards and drawn down by GiveCard, so it is empty once all 52
    /// cards are dealt.
    /// </summary>
    public List<LogicBedelCard> PlayersCards = new List<LogicBedelCard>();

    /// <summary>
    /// Every card played this round; once it holds all 52, LogicBedelTable.CheckToEndRound starts a
    /// new match.
    /// </summary>
    public List<LogicBedelCard> UselessCards = new List<LogicBedelCard>();


    public BedelLogic(int Score)
    {
        // The table is created and the deck built before dealing, because SetPlayersCard needs
        // both Players and a full PlayersCards.
        table = new LogicBedelTable(this);
        MaxScore = Score;
        CreateCards();
        FillPlayers();
        SetPlayersCard();
    }


    public void FillPlayers()
    {
        for (int i = 0; i < 4; i++)
        {
            LogicBedelPlayer obj = new LogicBedelPlayer(i);
            Players.Add(obj);
        }
    }

    public void CreateCards()
    {
        // Deck order fixes listindex: 0-12 Del, 13-25 Ghishniz, 26-38 Khesht, 39-51 Pik, each with
        // Score 1-13; for example i = 30 gives Khesht with Score 5.
        for (int i = 0; i < 13; i++)
        {
            LogicBedelCard item = new LogicBedelCard(i + 1, Mode.Del, i);
            Cards.Add(item);
            item.listindex = Cards.Count - 1;
        }
        for (int i = 13; i < 26; i++)
        {
            LogicBedelCard item2 = new LogicBedelCard(i - 12, Mode.Ghishniz, i);
            Cards.Add(item2);
        }
        for (int i = 26; i < 39; i++)
        {
            LogicBedelCard item3 = new LogicBedelCard(i - 25, Mode.Khesht, i);
            Cards.Add(item3);
        }
        for (int i = 39; i < 52; i++)
        {
            LogicBedelCard item4 = new LogicBedelCard(i - 38, Mode.Pik, i);
            Cards.Add(item4);
        }

        PlayersCards.AddRange(Cards);
    }

    public void SetPlayersCard()
    {
        for (int i = 0; i < 4; i++)
            GiveCard(Players[i], 13);

        // After a deal, the card at index 13 (Ghishniz, Score 1) is marked playable.
        Cards[13].isActive = true;
    }


    /// <summary>
    /// Draws value cards at random without replacement and sets their owner; PlayersCards must
    /// still hold at least value cards, or the index is out of range.
    /// </summary>
    void GiveCard(LogicBedelPlayer Hand, int value)
    {
        System.Random random = new System.Random();
        for (int i = 0; i < value; i++)
        {
            int num = random.Next(0, PlayersCards.Count);
            PlayersCards[num].Myplayer = Hand;
            Hand.Cards.Add(PlayersCards[num]);
            PlayersCards.RemoveAt(num);
        }
    }

    /// <summary>
    /// Getlistindex and GetCards convert between cards and their positions in Cards, in opposite
    /// directions.
    /// </summary>
    public List<int> Getlistindex(List<LogicBedelCard> list)
    {
        List<int> list2 = new List<int>();
        foreach (LogicBedelCard item in list)
        {
            list2.Add(item.listindex);
        }
        return list2;
    }

    public List<LogicBedelCard> GetCards(List<int> list)
    {
        List<LogicBedelCard> list2 = new List<LogicBedelCard>();
        foreach (int item in list)
        {
            list2.Add(Cards[item]);
        }

        return list2;
    }


    public void SetPlayerTurns()
    {
        // Turn wraps from 3 back to 0; then only the new player's follow-suit cards are enabled.
        Turn++;
        if (Turn == 4)
        {
            Turn = 0;
        }

        table.ActiveCards(Players[Turn].Cards);
    }




    public void RestartMatch()
    {
        GiveDel = false;
        // GiveCardTurn goes 0, 1, 2, 3, 0. Pass flags (isgiveCard) are kept when the new value is
        // 3.
        GiveCardTurn++;
        if (GiveCardTurn == 4)
        {
            GiveCardTurn = 0;
        }

        foreach (LogicBedelPlayer player in Players)
        {
            player.Dast = 0;
            if (GiveCardTurn != 3)
            {
                player.isgiveCard = false;
            }
        }

        table.tablemode = Mode.none;
        RestartCards();
        StartNewRound();
    }

    public void RestartCards()
    {
        PlayersCards.Clear();
        UselessCards.Clear();
        PlayersCards.AddRange(Cards);
        // For example, listindex 27 gives 27 % 13 + 1 = 2, the same Score CreateCards gave that
        // Khesht card.
        foreach (LogicBedelCard card in Cards)
        {
            card.Myplayer = null;
            card.isActive = false;
            // SetWinner zeroes off-suit Scores; each card gets its rank 1-13 back.
            card.Score = card.listindex % 13 + 1;
        }

    }

    public void StartNewRound()
    {
        FinishGame = false;
        GiveDel = false;
        // RestartCards must run before this so the deal draws from a full pool; at GiveCardTurn 3
        // the holder of card 13 leads.
        SetPlayersCard();
        if (GiveCardTurn == 3)
        {
            Turn = Cards[13].Myplayer.index;
        }
    }


}
