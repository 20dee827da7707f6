/*
 * Runs the table side of a Shelem round: dealing, the king's extra cards, collecting played cards
 * into matches, scoring teams and ending rounds or the game. GetNewCardToTable feeds each card in.
 * The fourth card closes the current match, gives its score to the winner's team and lets the
 * winner lead. At 13 stored matches, which can include the one MakeExtraCardsMatch adds, round
 * scores are computed and recorded. CheckFinishGame then sets a win state on the shared
 * ShelemLogic or asks it to reset the round.
 */
using System;
using System.Collections.Generic;
using System.Linq;


public class ShelemTable
{
    public ShelemCard.CardType Hokme { get; private set; } = ShelemCard.CardType.None;
    public List<ShelemCard> kingExtraCards { get; private set; } = new List<ShelemCard>();
    public ShelemMatch currentMatch { get; private set; } = new ShelemMatch();
    public List<ShelemMatch> matches { get; private set; } = new List<ShelemMatch>();
    public List<ShelemRoundScoreData> reoundScores { get; private set; } = new List<ShelemRoundScoreData>();
    ShelemLogic _logic;
    public ShelemTeam team0;
    public ShelemTeam team1;

    private Random random = new Random();

    #region constructor
    /// <summary>
    /// Seats 0 and 2 join team0 and seats 1 and 3 join team1, the same parity used when scoring;
    /// logic.players must already hold four players.
    /// </summary>
    public ShelemTable(ShelemLogic logic)
    {
        this._logic = logic;
        team0 = new ShelemTeam { id = 0 };
        team1 = new ShelemTeam { id = 1 };

        logic.players[0].team = team0;
        logic.players[1].team = team1;
        logic.players[2].team = team0;
        logic.players[3].team = team1;
    }
    #endregion
    /// <summary>
    /// With no card in the current match and no finished match, Last throws.
    /// </summary>
    public ShelemMatch GetLastMatchData()
    {


        if (currentMatch.cardsPlayed.Count > 0)
            return currentMatch;
        else
            return matches.Last();
    }
    #region BroadCastCards
    /// <summary>
    /// Deals from a copy, so the caller's list keeps its contents; with n cards and four players, n
    /// - 48 cards are left for kingExtraCards.
    /// </summary>
    public void BroadCastCardsForStart(List<ShelemPlayer> players, List<ShelemCard> cards)
    {
        List<ShelemCard> poolCards = new List<ShelemCard>(cards);

        // تقسیم 12 کارت اول بین بازیکنان
        for (int i = 0; i < players.Count; i++)
        {
            List<ShelemCard> playerCards = new List<ShelemCard>();

            // انتخاب 12 کارت برای هر بازیکن
            for (int j = 0; j < 12; j++)
            {
                // انتخاب تصادفی کارت
                ShelemCard card = poolCards[random.Next(0, poolCards.Count)];

                // انتقال به دست بازیکن
                card.MoveToPlayerHand(players[i]);
                playerCards.Add(card);

                // حذف از استخر اصلی
                poolCards.Remove(card);
            }

            // افزودن به بازیکن
            players[i].AddCard(playerCards);
        }

        // کارت‌های باقی‌مانده به extraCards
        foreach (ShelemCard card in poolCards)
        {
            card.MoveToExtraKingCards();
        }

        kingExtraCards.AddRange(poolCards);
    }
    /// <summary>
    /// Needs the king and exactly six cards. Chosen cards in his hand are discarded as used, and
    /// the chosen six replace kingExtraCards. matches is emptied so the round count starts from
    /// here.
    /// </summary>
    public bool RemoveSelectedExtraCards(ShelemPlayer king, List<ShelemCard> extraCards)
    {
        if (!king.IsKing || extraCards.Count != 6)
            return false;

        foreach (var item in extraCards)
        {
            if (king.cards.Contains(item))
            {
                king.cards.Remove(item);
                item.MoveToUsedCards();
            }

        }
        foreach (var item in king.cards)
        {
            item.MoveToPlayerHand(king);
        }
        kingExtraCards.Clear();
        kingExtraCards.AddRange(extraCards);
        matches.Clear();
        return true;


    }

    /// <summary>
    /// Scores 5 plus each extra card's score for the king's team through GetExtraCardsScore, which
    /// adds points without counting a won match.
    /// </summary>
    public void MakeExtraCardsMatch(ShelemPlayer King)
    {
        ShelemMatch extraMatch = new ShelemMatch();
        extraMatch.backgroundType = ShelemCard.CardType.None;
        extraMatch.winnerPlayerId = King.id;
        extraMatch.score = 5;

        foreach (var item in kingExtraCards)
        {
            item.MoveToUsedCards();
            extraMatch.cardsPlayed.Add(item.id);
            extraMatch.score = (byte)(extraMatch.score + item.GetScore());

        }

        if (extraMatch.winnerPlayerId == 0 || extraMatch.winnerPlayerId == 2)
            team0.GetExtraCardsScore(extraMatch.score);
        else
            team1.GetExtraCardsScore(extraMatch.score);

        matches.Add(extraMatch);
        kingExtraCards.Clear();
    }
    #endregion
    public void GetNewCardToTable(ShelemCard card)
    {
        currentMatch.cardsPlayed.Add(card.id);

        // The first card sets the match's lead type; a leading Joker takes Hokme instead.
        if (currentMatch.cardsPlayed.Count == 1)
        {
            currentMatch.backgroundType = card.type;
            if (card.type == ShelemCard.CardType.Joker)
            {
                currentMatch.backgroundType = Hokme;
            }
        }
        CollectingMatch();

    }
    #region MatchMethods
    private void CollectingMatch()
    {
        // Under four cards, the turn just advances via ChangeTurn(255).
        if (currentMatch.cardsPlayed.Count < 4)
        {
            _logic.ChangeTurn(255);
            return;
        }

        SetMatchWinnerId();
        SetMatchWinnerScore(currentMatch.cardsPlayed);
        GiveScoreToWinnerTeam(currentMatch.winnerPlayerId.Value, currentMatch.score);

        // currentMatch is archived and replaced before CheckFinishRound, which reads the winner
        // from matches.Last().
        matches.Add(currentMatch);

        currentMatch = new ShelemMatch();

        CheckFinishRound();


    }

    /// <summary>
    /// Only cards of the lead type or marked hokm compete, compared by rank alone; the holder of
    /// the highest card wins.
    /// </summary>
    private void SetMatchWinnerId()
    {
        List<ShelemCard> cardTypes = new List<ShelemCard>();
        foreach (var item in currentMatch.cardsPlayed)
        {
            _logic.cards[item].MoveToUsedCards();
            if (_logic.cards[item].type == currentMatch.backgroundType || _logic.cards[item].IsHokm)
            {
                cardTypes.Add(_logic.cards[item]);
            }

        }
        cardTypes = cardTypes.OrderBy(c => c.rank).ToList();
        currentMatch.winnerPlayerId = cardTypes.OrderBy(c => c.rank).Last().player.id;
    }

    private void SetMatchWinnerScore(List<byte> cards)
    {
        // A base of 5 plus GetScore of each of the four cards; for example, cards scoring 10, 0, 5
        // and 0 give 20.
        currentMatch.score = 5;

        foreach (var item in cards)
        {
            _logic.cards[item].MoveToUsedCards();
            currentMatch.score = (byte)(currentMatch.score + _logic.cards[item].GetScore());

        }
    }

    private void GiveScoreToWinnerTeam(byte WinnerPlayerId, byte Score)
    {
        if (WinnerPlayerId == 0 || WinnerPlayerId == 2)
        {
            team0.WinMatch(Score);
        }
        else if (WinnerPlayerId == 1 || WinnerPlayerId == 3)
        {
            team1.WinMatch(Score);

        }

    }
    #endregion
    /// <summary>
    /// Joker or None leave Hokme unchanged, yet every card of the passed type still gets
    /// BecomingHokm.
    /// </summary>
    public void SetHokme(ShelemCard.CardType hokme)
    {
        if (hokme != ShelemCard.CardType.None && hokme != ShelemCard.CardType.Joker)
        {
            this.Hokme = hokme;
        }


        foreach (var item in _logic.cards)
        {
            if (item.type == hokme)
            {
                item.BecomingHokm();
            }
        }
    }

    #region roundScoreData
    /// <summary>
    /// crownIconTeam stays at its default when neither team is king; id is the entry's list
    /// position, 0 for the first round.
    /// </summary>
    private void CreateShelemRoundScoreData()
    {
        ShelemRoundScoreData shelemRoundScoreData = new ShelemRoundScoreData
        {
            team0PastTotalScore = team0.PreviousTotalScore,
            team1PastTotalScore = team1.PreviousTotalScore,
            team0TotalScore = team0.TotalScore,
            team1TotalScore = team1.TotalScore,
            selectedBid = _logic.BidValue()
        };
        if (team0.IsKing) shelemRoundScoreData.crownIconTeam = 0;
        else if (team1.IsKing) shelemRoundScoreData.crownIconTeam = 1;
        shelemRoundScoreData.id = reoundScores.Count;
        reoundScores.Add(shelemRoundScoreData);
    }

    #endregion
    /// <summary>
    /// Clears team round state, the match in progress, Hokme and extra cards; matches and
    /// reoundScores are kept.
    /// </summary>
    public void Reset()
    {
        //teams
        team0.ResetRound();
        team1.ResetRound();
        //matches
        currentMatch = new ShelemMatch();
        Hokme = ShelemCard.CardType.None;
        kingExtraCards.Clear();
    }
    private void CheckFinishRound()
    {

        if (matches.Count >= 13)
        {
            team0.CalculateRoundScore();
            team1.CalculateRoundScore();
            CreateShelemRoundScoreData();
            CheckFinishGame();
        }
        else
        {
            byte FirstMatchPlayerTurn = matches.Last().winnerPlayerId.Value;
            _logic.ChangeTurn(FirstMatchPlayerTurn);
        }

    }


    /// <summary>
    /// team0 is checked first, so if both teams reach ScoreValueToWin, team0 wins. Otherwise
    /// IsNeedToResetRound is set before ResetRound runs.
    /// </summary>
    public void CheckFinishGame()
    {
        if (team0.TotalScore >= _logic.ScoreValueToWin)
        {
            _logic.RoundCount++;
            _logic.gameState = ShelemLogic.State.Team0Win;
        }
        else if (team1.TotalScore >= _logic.ScoreValueToWin)
        {
            _logic.RoundCount++;
            _logic.gameState = ShelemLogic.State.Team1Win;
        }
        else
        {
            _logic.IsNeedToResetRound = true;
            _logic.ResetRound();
        }
    }


}
