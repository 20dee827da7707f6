/*
 * Holds a backgammon position as per-point checker counts plus bar counts, and the result of a
 * move choice: equity, win probability and a list of per-die checker clicks. Opening builds the
 * starting position. MoveDecision.Describe renders all clicks as one Persian-language line, while
 * CheckerClick.ToString gives an English form of a single click.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

namespace CyriDex
{
    public sealed class BackgammonBoard
    {
        /// <summary>
        /// Indexed by point number 1 to 24. Opening leaves index 0 unset, and checkers on the bar
        /// are counted in WhiteBar and BlackBar instead.
        /// </summary>
        public readonly int[] White = new int[25];
        public readonly int[] Black = new int[25];
        public int WhiteBar;
        public int BlackBar;

        public static BackgammonBoard Opening()
        {
            var board = new BackgammonBoard();
            // Each side gets 15 checkers (2+5+3+5). Black's points mirror White's as 25 minus the
            // point, e.g. White 24 pairs with Black 1.
            board.White[24] = 2; board.White[13] = 5; board.White[8] = 3; board.White[6] = 5;
            board.Black[1]  = 2; board.Black[12] = 5; board.Black[17] = 3; board.Black[19] = 5;
            return board;
        }
    }

    public sealed class CheckerClick
    {
        public readonly int Die;
        public readonly int DieIndex;
        /// <summary>
        /// 0 stands for the bar, as both ToString and Describe print it.
        /// </summary>
        public readonly int From;
        /// <summary>
        /// A negative value means the checker is borne off.
        /// </summary>
        public readonly int To; 

        public CheckerClick(int die, int dieIndex, int from, int to)
        {
            Die = die;
            DieIndex = dieIndex;
            From = from;
            To = to;
        }

        public override string ToString()
        {
            string from = From == 0 ? "bar" : From.ToString();
            string to = To < 0 ? "off" : To.ToString();
            return $"die {Die} (slot {DieIndex}): {from} -> {to}";
        }
    }

    public sealed class MoveDecision
    {
        public readonly bool HasMove;
        public readonly float Equity;
        public readonly float WinProbability;
        public readonly IReadOnlyList<CheckerClick> Clicks;

        public MoveDecision(bool hasMove, float equity, float win, CheckerClick[] clicks)
        {
            HasMove = hasMove;
            Equity = equity;
            WinProbability = win;
            // A null array becomes empty, so Describe returns an empty string when HasMove is true
            // but no clicks were given.
            Clicks = clicks ?? new CheckerClick[0];
        }

        public string Describe()
        {
            if (!HasMove)
            {
                return "حرکت قانونی وجود ندارد.";
            }

            var builder = new StringBuilder();
            for (int i = 0; i < Clicks.Count; i++)
            {
                CheckerClick click = Clicks[i];
                string from = click.From == 0 ? "بار" : click.From.ToString();
                string to = click.To < 0 ? "بیرون" : click.To.ToString();
                if (i > 0)
                {
                    builder.Append(" | ");
                }
                builder.Append("تاس ").Append(click.Die).Append(": خانه ").Append(from).Append(" -> ").Append(to);
            }
            return builder.ToString();
        }
    }
}
