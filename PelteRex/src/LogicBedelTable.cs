using System.Collections.Generic;

/// <summary>
/// Trick, passing and scoring logic for the offline game.
/// </summary>
public class LogicBedelTable
{
    public BedelLogic server;

    public int maxvalue;

    public BedelLogic.Mode tablemode = BedelLogic.Mode.none;

    public List<LogicBedelCard> tablecards = new List<LogicBedelCard>();

    /// <summary>
    /// Four slots of passed cards, indexed by receiving seat; they start out aliased to tablecards
    /// as placeholders until each pass overwrites its slot.
    /// </summary>
    public List<List<LogicBedelCard>> cards = new List<List<LogicBedelCard>>(4);

    public LogicBedelTable(BedelLogic server)
    {

        cards.AddRange(new List<List<LogicBedelCard>> { tablecards, tablecards, tablecards, tablecards });
        this.server = server;
    }

    /// <summary>
    /// Returns 403 when the card is not active, it is not its owner's turn or the card is no longer
    /// in its owner's hand, -1 while the trick has fewer than 4 cards, and otherwise the index of
    /// the trick winner.
    /// </summary>
    public int PutCardOnTable(int listindex)
    {
        LogicBedelCard logicBedelCard = server.Cards[listindex];
        if (logicBedelCard.isActive && server.Turn == logicBedelCard.Myplayer.index && logicBedelCard.Myplayer.Cards.Contains(logicBedelCard))
        {
            logicBedelCard.Myplayer.Cards.Remove(logicBedelCard);
            tablecards.Add(logicBedelCard);
            server.UselessCards.Add(logicBedelCard);
            if (tablemode == BedelLogic.Mode.none)
            {
                // The first card played in a trick sets the suit that must be followed.
                tablemode = logicBedelCard.mode;
            }

            if (tablecards.Count != 4)
            {
                server.SetPlayerTurns();
                return -1;
            }

            return SetWinner();
        }

        return 403;
    }

    /// <summary>
    /// در صورتی که مد ارسالی با مد روی میز سازگاری نداشته باشد امتیاز خالی دارد 
    /// و در نهایت بیشترین امتیاز برنده می باشد
    /// </summary>
    /// <returns></returns>
    public int SetWinner()
    {
        LogicBedelCard logicBedelCard = tablecards[0];
        foreach (LogicBedelCard tablecard in tablecards)
        {
            // Off-suit cards lose their value for this trick. This overwrites Score on the shared
            // card object itself, until BedelLogic.RestartCards restores it.
            if (tablecard.mode != tablemode && tablecard.Score < 99)
            {
                tablecard.Score = 0;
            }

            if (tablecard.Score > logicBedelCard.Score)
            {
                logicBedelCard = tablecard;
            }

            // Deck index 49 is the Pik card with Score 11.
            if (tablecard.mode == BedelLogic.Mode.Del || tablecard.listindex == 49)
            {
                server.GiveDel = true;
            }
        }

        // The trick winner leads the next trick.
        server.Turn = logicBedelCard.Myplayer.index;
        SetScores(logicBedelCard.Myplayer.index);
        tablecards.Clear();
        tablemode = BedelLogic.Mode.none;
        // Before the round check, so that a new round's hand is not all made playable.
        ActiveCards(server.Players[logicBedelCard.Myplayer.index].Cards);
        CheckToEndRound();
        return logicBedelCard.Myplayer.index;
    }

    /// <summary>
    /// Takes one player's passed cards; after 12 cards (4 x 3) have arrived, hands every slot to
    /// its receiver and returns all hands as indices, and returns null until then.
    /// </summary>
    public List<int> Rotation3Cards(List<int> playercardsint, int index)
    {
        List<LogicBedelCard> playercards = server.GetCards(playercardsint);
        playercards[0].Myplayer.isgiveCard = true;
        // The receiving seat is taken from the passer's GivePlayerCardTurn table for the current
        // GiveCardTurn.
        cards[server.Players[index].GivePlayerCardTurn[server.GiveCardTurn]] = playercards;
        maxvalue += playercards.Count;
        foreach (LogicBedelCard logicBedelCard in playercards)
        {
            logicBedelCard.Myplayer.Cards.Remove(logicBedelCard);
        }

        if (maxvalue >= 12)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                foreach (LogicBedelCard item in cards[i])
                {
                    item.Myplayer = server.Players[i];
                }

                server.Players[i].Cards.AddRange(cards[i]);
                list.AddRange(server.Getlistindex(server.Players[i].Cards));
            }

            // After passing, whoever now holds deck card 13 leads.
            server.Turn = server.Cards[13].Myplayer.index;
            return list;
        }

        return null;
    }



    /// <summary>
    /// Each Del card adds 1 and card 49 adds 13 to the trick winner's score, so a trick holding
    /// three Del cards and card 49 gives 16.
    /// </summary>
    public void SetScores(int playerindex)
    {
        int num = 0;
        foreach (LogicBedelCard tablecard in tablecards)
        {
            if (tablecard.mode == BedelLogic.Mode.Del)
            {
                num++;
            }

            if (tablecard.listindex == 49)
            {
                num += 13;
            }
        }

        server.Players[playerindex].Score += num;
        server.Players[playerindex].Dast++;
    }

    /// <summary>
    /// Enables the cards that follow suit and disables the rest; if the player has none, or no suit
    /// is set yet, every card is enabled.
    /// </summary>
    public void ActiveCards(List<LogicBedelCard> cards)
    {
        bool flag = false;
        if (tablemode != BedelLogic.Mode.none)
        {
            foreach (LogicBedelCard card in cards)
            {
                if (card.mode == tablemode)
                {
                    card.isActive = true;
                    flag = true;
                }
                else
                    card.isActive = false;
            }
        }

        if (!flag || tablemode == BedelLogic.Mode.none)
        {
            foreach (LogicBedelCard card2 in cards)
            {
                card2.isActive = true;
            }
        }
    }


    public void CheckToEndRound()
    {
        server.FinishGame = CheckToEndGame();
        // Every card has been played and nobody has reached MaxScore, so the pass slots are reset
        // and a new round begins.
        if (server.UselessCards.Count == server.Cards.Count && !server.FinishGame)
        {
            maxvalue = 0;
            cards.Clear();
            cards.AddRange(new List<List<LogicBedelCard>> { tablecards, tablecards, tablecards, tablecards });
            server.RestartMatch();
        }

        _ = server.FinishGame;
    }

    /// <summary>
    /// The game ends once any player reaches MaxScore.
    /// </summary>
    public bool CheckToEndGame()
    {
        if (server.Players[0].Score >= server.MaxScore || server.Players[1].Score >= server.MaxScore || server.Players[2].Score >= server.MaxScore || server.Players[3].Score >= server.MaxScore)
        {
            return true;
        }

        return false;
    }



}
