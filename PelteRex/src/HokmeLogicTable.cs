/*
 * Runs one trick-taking table for four players on behalf of a HokmeLogic server. PutCardOnTable
 * checks and plays a card, and the fourth card of a trick triggers SetWinner. SetWinner logs the
 * trick in server.Histories, gives the turn to the trick winner, and then calls DastScore,
 * CheckWinRound and CheackWinGame. Those either finish the game or call RestartMatch for a new
 * round. ActiveCards then marks which cards in a hand may be played, following the mode of the
 * trick's first card. Seats 0 and 2 form team 1, and seats 1 and 3 form team 2.
 */
using System.Collections.Generic;

public class HokmeLogicTable
{
    public HokmeLogicTable(HokmeLogic serverlogic)
    {
        server = serverlogic;
    }

    /// <summary>
    /// Holds the users, card list, turn, histories and round settings that this table reads and
    /// changes.
    /// </summary>
    public HokmeLogic server;

    /// <summary>
    /// Mode of the first card played in the current trick; it is none between tricks, when any card
    /// may lead.
    /// </summary>
    public HokmeLogic.CardMode tablemode = HokmeLogic.CardMode.none;
    public List<HokmeLogicCard> tablecards = new List<HokmeLogicCard>();
    /// <summary>
    /// Collects every played card; unlike tablecards, it is not cleared when a trick ends.
    /// </summary>
    public List<HokmeLogicCard> uselesscards = new List<HokmeLogicCard>();
    /// <summary>
    /// Rebuilt from server.Users after every accepted play.
    /// </summary>
    public HokmeLogicPlayersData PlayersCardsData;
    public int team_1_dast;
    public int team_2_dast;
    public int team_1_round;
    public int team_2_round;
    /// <summary>
    /// Stays -1 until a round is won, then holds 1 or 2 for the team that took the most recent
    /// round.
    /// </summary>
    public int team_win_round = -1;
    /// <summary>
    /// Number of tricks a team needs to take a round; CheckWinRound compares with ==, so it fires
    /// exactly on the seventh trick.
    /// </summary>
    public int GameDast = 7;

    /// <summary>
    /// Holds the listindex each seat played in the current trick; each play overwrites its owner's
    /// slot, and _AddHistoryMatch copies all four into a new record.
    /// </summary>
    private HokmeLogicHistoryMatch tempHistoryMatch = new HokmeLogicHistoryMatch(0, 0, 0, 0, 0, 0, 0);

    /// <summary>
    /// Plays the card at server.Cards[listindex]. Returns the winning player's index when this card
    /// completes the trick, -1 when the trick goes on, and 403 when the card is inactive, it is not
    /// its owner's turn, that owner already played this trick, or the card is no longer in its
    /// owner's hand.
    /// </summary>
    public int PutCardOnTable(int listindex)
    {
        HokmeLogicCard card = server.Cards[listindex];

        bool cheack = checkrepitiveMove(card);

        if (card.IsActive && server.UserTurn == card.MyPlayer && cheack && server.Users[card.MyPlayer].Cards.Contains(card))
        {
            // نخ دهی به هیستوری مچ - برای ثبت حرکت های بازی
            _SetCardsIndexToHistoryMatch(card);

            server.Users[card.MyPlayer].Cards.Remove(card);

            tablecards.Add(card);
            uselesscards.Add(card);

            PlayersCardsData = new HokmeLogicPlayersData(server.Users);

            // The first card of a trick fixes the mode that the later cards are judged against.
            if (tablemode == HokmeLogic.CardMode.none)
                tablemode = card.mode;

            // The fourth card ends the trick; SetWinner sets the next turn itself, so
            // SetPlayerTurn is skipped here.
            if (tablecards.Count == 4)
                return SetWinner();
            server.SetPlayerTurn();

            return -1;
        }
        return 403;
    }

    /// <summary>
    /// Picks the trick winner, logs it, gives that player the lead and updates the trick and round
    /// totals; it returns the seat of the winning card's owner.
    /// </summary>
    public int SetWinner()
    {
        // Starting point for the comparison; a table card must score strictly above it to become
        // maxCard.
        HokmeLogicCard maxCard = new HokmeLogicCard();
        foreach (HokmeLogicCard c in tablecards)
        {
            // Off-mode cards scoring under 99 are set to 0 in place, so they cannot win, while
            // cards at 99 or more keep their score whatever their mode. Example: with lead mode A,
            // an off-mode card scoring 12 drops to 0, but an off-mode card scoring 99 can still
            // win.
            if (c.mode != tablemode && c.Score < 99)
                c.Score = 0;
            // Strict > keeps the earlier card on ties.
            if (c.Score > maxCard.Score)
                maxCard = c;
        }

        int winnerPlayerIndex = maxCard.MyPlayer;

        // Must run before tablecards.Clear, because it reads tablecards[0], and before DastScore,
        // because it numbers the trick from the current counts.
        _AddHistoryMatch(winnerPlayerIndex);

        server.UserTurn = maxCard.MyPlayer;
        tablecards.Clear();
        tablemode = HokmeLogic.CardMode.none;

        DastScore(maxCard.MyPlayer);
        CheckWinRound();
        // With tablemode reset to none, this activates every card in the winner's hand for the
        // next lead.
        ActiveCards(server.Users[maxCard.MyPlayer].Cards);

        return winnerPlayerIndex;
    }

    /// <summary>
    /// Seats 0 and 2 score for team 1; every other index scores for team 2.
    /// </summary>
    public void DastScore(int winnerindex)
    {
        if (winnerindex == 0 || winnerindex == 2)
            team_1_dast++;
        else
            team_2_dast++;
    }

    /// <summary>
    /// Awards round points once a team reaches GameDast tricks. The team gets 1 point if the other
    /// team took any trick; if not, it gets 2 when its number equals server.teamking and 3 when it
    /// does not. Example: team 2 reaches 7 while team 1 has 0 and teamking is 1, so team_2_round +=
    /// 3.
    /// </summary>
    public void CheckWinRound()
    {
        if (team_1_dast == GameDast && team_2_dast != 0)
        {
            team_win_round = 1;
            team_1_round += 1;
            CheackWinGame();
        }
        else if (team_1_dast == GameDast && team_2_dast == 0 && server.teamking == 1)
        {
            team_win_round = 1;
            team_1_round += 2;
            CheackWinGame();
        }
        else if (team_1_dast == GameDast && team_2_dast == 0 && server.teamking == 2)
        {
            team_win_round = 1;
            team_1_round += 3;
            CheackWinGame();
        }
        else if (team_2_dast == GameDast && team_1_dast != 0)
        {
            team_win_round = 2;
            team_2_round += 1;
            CheackWinGame();
        }
        else if (team_2_dast == GameDast && team_1_dast == 0 && server.teamking == 2)
        {
            team_win_round = 2;
            team_2_round += 2;
            CheackWinGame();
        }
        else if (team_2_dast == GameDast && team_1_dast == 0 && server.teamking == 1)
        {
            team_win_round = 2;
            team_2_round += 3;
            CheackWinGame();
        }
    }

    /// <summary>
    /// Ends the game when either team's round total reaches server.Round; otherwise it starts the
    /// next round through RestartMatch.
    /// </summary>
    public void CheackWinGame()
    {
        if (team_1_round >= server.Round || team_2_round >= server.Round)
        {
            server.Hokme = HokmeLogic.CardMode.none;
            tablemode = HokmeLogic.CardMode.none;
            server.FinishGame = true;
        }
        else
        {
            RestartMatch();
        }
    }

    /// <summary>
    /// Clears the per-round state on this table and the server, then calls RestartCards,
    /// StartNewRound and SetKing on the server in that order.
    /// </summary>
    public void RestartMatch()
    {
        server.SarasOrNaras = false;
        team_1_dast = 0;
        team_2_dast = 0;
        server.Hokme = HokmeLogic.CardMode.none;
        tablemode = HokmeLogic.CardMode.none;
        server.RestartCards();
        server.StartNewRound();
        server.SetKing();
    }

    /// <summary>
    /// Marks cards that match tablemode as active and the rest as inactive. When there is no mode,
    /// no matching card or no card on the table, every card is activated. Example: the trick leads
    /// mode A and the hand holds no mode A card, so all cards become playable.
    /// </summary>
    public void ActiveCards(List<HokmeLogicCard> Cards)
    {
        bool hasActiveCard = false;
        if (tablemode != HokmeLogic.CardMode.none)
        {
            foreach (HokmeLogicCard card in Cards)
            {
                if (card.mode == tablemode)
                {
                    card.IsActive = true;
                    hasActiveCard = true;
                }
                else
                    card.IsActive = false;
            }
        }

        if (!hasActiveCard || tablemode == HokmeLogic.CardMode.none || tablecards.Count == 0)
            foreach (HokmeLogicCard card in Cards)
                card.IsActive = true;
    }

    /// <summary>
    /// Returns false when the card's owner already has a card in the current trick, so no player
    /// can play twice in one trick.
    /// </summary>
    public bool checkrepitiveMove(HokmeLogicCard card)
    {
        if (tablecards.Count > 0)
        {
            foreach (HokmeLogicCard c in tablecards)
            {
                if (card.MyPlayer == c.MyPlayer)
                    return false;
            }
            return true;
        }
        return true;
    }

    #region History

    /// <summary>
    /// A seat outside 0 to 3 leaves the record unchanged.
    /// </summary>
    private void _SetCardsIndexToHistoryMatch(HokmeLogicCard card)
    {
        if (card.MyPlayer == 0)
            tempHistoryMatch.Player_0_CardIndex = card.listindex;
        else if (card.MyPlayer == 1)
            tempHistoryMatch.Player_1_CardIndex = card.listindex;
        else if (card.MyPlayer == 2)
            tempHistoryMatch.Player_2_CardIndex = card.listindex;
        else if (card.MyPlayer == 3)
            tempHistoryMatch.Player_3_CardIndex = card.listindex;
    }

    /// <summary>
    /// Builds a fresh record so that later tricks do not change it. starter is the owner of the
    /// first table card, and MatchNumber is the tricks already counted plus one, e.g. 3 + 2 + 1 = 6
    /// for the sixth trick.
    /// </summary>
    private void _AddHistoryMatch(int WinnerPlayerIndex)
    {
        HokmeLogicHistoryMatch historyMatch = new HokmeLogicHistoryMatch(0, 0, 0, 0, 0, 0, 0);
        historyMatch.starter = tablecards[0].MyPlayer;
        historyMatch.winner = WinnerPlayerIndex;
        historyMatch.MatchNumber = team_1_dast + team_2_dast + 1;
        historyMatch.Player_0_CardIndex = tempHistoryMatch.Player_0_CardIndex;
        historyMatch.Player_1_CardIndex = tempHistoryMatch.Player_1_CardIndex;
        historyMatch.Player_2_CardIndex = tempHistoryMatch.Player_2_CardIndex;
        historyMatch.Player_3_CardIndex = tempHistoryMatch.Player_3_CardIndex;

        server.Histories.Add(historyMatch);
    }

    #endregion
}
