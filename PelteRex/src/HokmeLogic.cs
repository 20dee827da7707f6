/*
 * Runs the state of a four-seat trick-taking card game: it builds a 52-card deck, deals 13 cards
 * to each seat, chooses the king seat and the trump mode, advances turns and asks the bot for a
 * card. Cards are identified by listindex, their position in Cards, and the player-data snapshot
 * and the bot pass these indexes around instead of card objects. A card's strength lives in its
 * Score. PickNormalHokme multiplies trump Scores by 100, Naras reverses rank order, and
 * RestartCards restores BasicScore before a fresh deal. Seats 0 and 2 form team 1 and seats 1 and
 * 3 form team 2, so a seat's teammate sits two places on.
 */
using System;
using System.Collections.Generic;


/// <summary>
/// Record of one trick: the card index each seat played, the seat that started and the seat that
/// won, plus the trick's number.
/// </summary>
public class HokmeLogicHistoryMatch
{
    public int Player_0_CardIndex;
    public int Player_1_CardIndex;
    public int Player_2_CardIndex;
    public int Player_3_CardIndex;
    public int starter;
    public int winner;
    public int MatchNumber;
    public HokmeLogicHistoryMatch(int Player_0_CardIndex=0,int Player_1_CardIndex=0,int Player_2_CardIndex=0,int Player_3_CardIndex = 0,int starter=0,int winner=0,int matchNumber=0)
    {
        this.Player_0_CardIndex = Player_0_CardIndex;
        this.Player_1_CardIndex = Player_1_CardIndex;
        this.Player_2_CardIndex = Player_2_CardIndex;
        this.Player_3_CardIndex = Player_3_CardIndex;
        this.starter = starter;
        this.winner = winner;
        this.MatchNumber = matchNumber;
    }

}
/// <summary>
/// Snapshot of the four hands as listindex values, one list per seat, taken at construction and not
/// updated afterwards.
/// </summary>
public class HokmeLogicPlayersData
{
    public List<int> Player_0_Cardindex = new List<int>();
    public List<int> Player_1_Cardindex = new List<int>();
    public List<int> Player_2_Cardindex = new List<int>();
    public List<int> Player_3_Cardindex = new List<int>();
    public HokmeLogicPlayersData(List<HokmeLogicUser> Players)
    {
        // Expects at least four users; indexes 0 to 3 are read directly.
        List<List<HokmeLogicCard>> PlayersCards = new List<List<HokmeLogicCard>> { Players[0].Cards, Players[1].Cards, Players[2].Cards, Players[3].Cards };
        List<List<int>> PlayersCardsIndex = new List<List<int>> { Player_0_Cardindex, Player_1_Cardindex, Player_2_Cardindex, Player_3_Cardindex };
        for (int i = 0; i < PlayersCards.Count; i++)
        {
            for (int f = 0; f < PlayersCards[i].Count; f++)
            {
                PlayersCardsIndex[i].Add(PlayersCards[i][f].listindex);
            }
        }
    }
}
public class HokmeLogic
{
    public HokmeLogicTable table;
    public HokmeLogicBotPlayer Bot;
    public List<HokmeLogicUser> Users = new List<HokmeLogicUser>();
    public List<HokmeLogicCard> Cards = new List<HokmeLogicCard>();
    public List<HokmeLogicCard> PlayersCard = new List<HokmeLogicCard>();
    public List<HokmeLogicHistoryMatch> Histories = new List<HokmeLogicHistoryMatch>();
    public List<string> logs = new List<string>();
    public enum CardMode
    {
        /// <summary>
        /// none marks that no trump has been chosen; the other values 0 to 3 are the suit codes
        /// that CreateCards passes to fillMethods.
        /// </summary>
        none = -1,
        Pik,Khesht,Ghishniz,Del
    }
    /// <summary>
    /// Stays -1 until PostTurnTime draws a random king seat.
    /// </summary>
    public int KingPlayer = -1;
    public CardMode Hokme = CardMode.none;
    /// <summary>
    /// 1 means seats 0 and 2, 2 means seats 1 and 3, and -1 means not set yet.
    /// </summary>
    public int teamking = -1;
    public int? Round = 7;
    public bool isHokmePiked;
    public bool FinishGame;
    public bool SarasOrNaras;
    public int UserTurn;
    /// <summary>
    /// The table is built first because it receives this instance. Players must exist before
    /// SetPlayersCard deals. The bot gets Cards in listindex order, so its AllCards[listindex] is
    /// the same card.
    /// </summary>
    public HokmeLogic(int Round)
    {
        this.Round = Round;
        table = new HokmeLogicTable(this);
        CreateCards();
        CreatePlayers();
        SetPlayersCard();
        Bot = new HokmeLogicBotPlayer(Cards);
    }
    public int BotPlay()
    {
        // Teammate seat is two places on, wrapped to 0 to 3: seat 2 gives 4, then 0, and seat 3
        // gives 5, then 1.
        int Index_PlayerWhoDid_Hokme = UserTurn + 2;
        if (Index_PlayerWhoDid_Hokme == 4)
        {
            Index_PlayerWhoDid_Hokme = 0;
        }
        if (Index_PlayerWhoDid_Hokme == 5) 
        {
            Index_PlayerWhoDid_Hokme = 1;
        }

        // The number of cards already on the table tells the bot its position in the trick, from 0
        // for the lead to 3 for the last card.
        int result = Bot.BotMove(table.tablecards.Count, Users[UserTurn].Cards, Users[Index_PlayerWhoDid_Hokme].Cards, table.tablecards);
        return result;
    }
    /// <summary>
    /// Builds four blocks of 13 with Score 1 to 13 and suit codes 3, 2, 1, 0 in that order. For
    /// example, Cards[14] has Score 2 and suit code 2 (Ghishniz).
    /// </summary>
    public void CreateCards()
    {
        for (int i = 0; i < 13; i++)
        {
            HokmeLogicCard Card = new HokmeLogicCard();
            Card.fillMethods(i + 1, -1, 3);
            Cards.Add(Card);
            Card.listindex = Cards.Count - 1;
        }
        for (int i = 13; i < 26; i++)
        {
            HokmeLogicCard Card = new HokmeLogicCard();
            Card.fillMethods(i - 13 + 1, -1, 2);
            Cards.Add(Card);
            Card.listindex = Cards.Count - 1;
        }
        for (int i = 26; i < 39; i++)
        {
            HokmeLogicCard Card = new HokmeLogicCard();
            Card.fillMethods(i - 26 + 1, -1, 1);
            Cards.Add(Card);
            Card.listindex = Cards.Count - 1;
        }
        for (int i = 39; i < 52; i++)
        {
            HokmeLogicCard Card = new HokmeLogicCard();
            Card.fillMethods(i - 39 + 1, -1, 0);
            Cards.Add(Card);
            Card.listindex = Cards.Count - 1;
        }
        // PlayersCard is the undealt pool that GiveCard draws from and shrinks.
        PlayersCard.AddRange(Cards);
    }
    public void RestartCards()
    {
        foreach (HokmeLogicCard card in Cards)
        {
            // Restores Score from BasicScore, which undoes the trump ×100 and the Naras reversal,
            // and resets MyPlayer to -1 and IsActive to false.
            card.fillMethods(card.BasicScore, -1, (int)card.mode);
        }
        foreach (HokmeLogicUser User in Users)
        {
            User.Cards.Clear();
        }
        PlayersCard.Clear();
        table.uselesscards.Clear();
        PlayersCard.AddRange(Cards);
    }
    public void StartNewRound()
    {
        Histories.Clear();
        isHokmePiked = false;
        // The team that won the last round keeps the crown; SetKing uses this value to move the
        // king.
        teamking = table.team_win_round;
        // Deals from PlayersCard, so RestartCards must refill the pool first; each deal takes 52
        // cards.
        SetPlayersCard();
    }

    public void SetKing()
    {
        // If the king's team is not teamking, the crown passes to the next seat. For example, king
        // 2 with teamking 2 becomes 3, and king 3 with teamking 1 becomes 4 and then wraps to 0.
        if ((KingPlayer == 0 || KingPlayer == 2) && teamking == 2 ||( KingPlayer == 1 || KingPlayer == 3) && teamking==1)
        {
            KingPlayer += 1;
        }
        if (KingPlayer == 4)
        {
            KingPlayer = 0;
        }
        UserTurn = KingPlayer;
    }
    public void CreatePlayers()
    {
        for (int i = 0; i < 4; i++)
        {
            HokmeLogicUser User = new HokmeLogicUser();
            User.index = i;
            Users.Add(User);
        }
    }

    public int PostTurnTime()
    {
        // The first call picks a random king seat from 0 to 3; later calls keep the existing king.
        if (KingPlayer == -1f)
        {
            System.Random random = new System.Random();
            KingPlayer = random.Next(0, 4);
            this.UserTurn = KingPlayer;
        }
        if (KingPlayer == 0 || KingPlayer == 2)
        {
            teamking = 1;
        }
        else
        {
            teamking = 2;
        }
        return KingPlayer;
    }
    public int SetPlayerTurn()
    {
        // Seats advance 0, 1, 2, 3 and then back to 0.
        UserTurn += 1;
        if (UserTurn == 4)
        {
            UserTurn = 0;
        }
        table.ActiveCards(Users[UserTurn].Cards);
        return UserTurn;
    }
    
    public bool ActiveHokmePanle(int index)
    {
        return index == KingPlayer;
        

    }
    public int PickNormalHokme(int mode)
    {
        int result;
        if (mode == -2)
        {
            result = Naras();
        }
        else if (mode == -1)
        {
            result = Saras();
        }
        else
        {
            // Trump cards go from 1–13 to 100–1300, which is why the bot treats any Score above 99
            // as trump. Calling this twice multiplies again, until RestartCards resets the Scores.
            Hokme = (CardMode)mode;
            foreach (HokmeLogicCard card in Cards)
            {
                if (card.mode == Hokme)
                {
                    card.Score *= 100;
                }
            }
            table.ActiveCards(Users[UserTurn].Cards);
            result = (int)Hokme;
        }
        return result;
    }
    public int Naras()
    {
        SarasOrNaras = true;
        int Score = 13;
        // Scores count down within each 13-card block, so the card with BasicScore 1 gets 13 and
        // BasicScore 13 gets 1. The counter restarts at 13 for the next suit.
        for (int i = 0; i < Cards.Count; i++)
        {
            Cards[i].Score = Score;
            Score -= 1;
            if (Score == 0)
            {
                Score = 13;
            }
        }
        table.ActiveCards(Users[UserTurn].Cards);
        return -2;
    }
    public int Saras()
    {
        table.ActiveCards(Users[UserTurn].Cards);
        SarasOrNaras = true;
        return -1;
    }
    public List<int> GetPlayersCard(int value)
    {
        List<int> names = new List<int>();
        foreach (HokmeLogicUser User in Users)
        {
            for (int i = 0; i < value; i++)
            {
                // Takes the first value cards of each seat, in seat order; a value above a hand's
                // size throws.
                names.Add(User.Cards[i].listindex);

            }
        }
        return names;
    }
    public List<int> GetPlayersMaximomCard()
    {
        List<int> names = new List<int>();
        foreach (HokmeLogicUser User in Users)
        {
            for (int i = 0; i < User.Cards.Count; i++)
            {
                names.Add(User.Cards[i].listindex);

            }
        }
        return names;
    }
    public void SetPlayersCard()
    {
        for (int i = 0; i < 4; i++)
        {
            GiveCard(Users[i], 13);

        }
    }
    void GiveCard(HokmeLogicUser Hand, int value)
    {
        System.Random random = new System.Random();
        for (int i = 0; i < value; i++)
        {
            // Draws a random card from the pool without replacement and marks its owner seat.
            int index = random.Next(0, PlayersCard.Count);
            PlayersCard[index].MyPlayer = Hand.index;
            Hand.Cards.Add(PlayersCard[index]);
            PlayersCard.RemoveAt(index);
        }
    }
    public List<int> GetCardlistindexs(List<HokmeLogicCard> cards)
    {
        List<int> result = new List<int>();
        foreach (HokmeLogicCard card in cards)
        {
            result.Add(card.listindex);
        }
        return result;
    }
    public List<int> GetTableCards()
    {
        List<int> result = new List<int>();
        if (table.tablecards.Count > 0)
        {
            foreach (HokmeLogicCard card in table.tablecards)
            {
                result.Add(card.listindex);
            }
        }
        return result;
    }
}

/// <summary>
/// One playing card. BasicScore keeps the printed rank 1 to 13, while Score is the current strength
/// used for comparisons.
/// </summary>
public class HokmeLogicCard
{
    public int listindex;
    public int BasicScore;
    public int Score;
    /// <summary>
    /// -1 means the card is not dealt; otherwise it holds the owning seat index.
    /// </summary>
    public int MyPlayer;
    public HokmeLogic.CardMode mode;
    public bool IsActive;
    public void fillMethods(int _Score, int _MyPlayer, int _mode, bool _IsActive = false)
    {
        Score = _Score;
        BasicScore = _Score;
        MyPlayer = _MyPlayer;
        mode = (HokmeLogic.CardMode)_mode;
        IsActive = _IsActive;
    }
}
