/*
 * Logic-side seat: its hand, index 0-3, total Score, tricks won this match (Dast), pass flag and
 * pass targets.
 */
using System.Collections.Generic;

public class LogicBedelPlayer
{


    //For Logic

    public List<LogicBedelCard> Cards = new List<LogicBedelCard>();




    //For Play

    public int index;

    public int Score;

    public int Dast;

    public bool isgiveCard;

    public List<int> GivePlayerCardTurn = new List<int>();

    public LogicBedelPlayer(int index)
    {
        this.index = index;
        FillGivePlayerCardTurn();
    }

    /// <summary>
    /// Counts down from index with wraparound; index 1 gives [0, 3, 2, 1].
    /// </summary>
    public void FillGivePlayerCardTurn()
    {
        int num = index;
        while (GivePlayerCardTurn.Count < 4)
        {
            num--;
            if (num < 0)
            {
                num = 3;
            }
            GivePlayerCardTurn.Add(num);
        }
    }

}
