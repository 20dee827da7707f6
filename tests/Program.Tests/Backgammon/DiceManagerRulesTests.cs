using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Program.Tests.Backgammon
{
    // The move rules of BackgamonLogic_DiceManager, driven through BackgamonLogic as the offline game
    // makes it (no bots). White (chair 0) moves up toward 18-23 and bears off past 23; black moves down.
    public sealed class DiceManagerRulesTests
    {
        // SetTurn from the unset turn (-1) gives chair 0 the first roll, so tests need no random starter.
        static BackgamonLogic NewGame()
        {
            var g = new BackgamonLogic(1);
            g.SetTurn();
            return g;
        }

        // White to play on a board that holds only these checkers: each line's number, count and colour (0 white, 1 black).
        static BackgamonLogic Position(List<int> lines, List<int> counts, List<int> colours)
        {
            var g = new BackgamonLogic(1);
            g.board_lines.ForEach(l => { l.nuts.Clear(); l.line_Mode = BackgamonLogic.Nutmode.none; });
            g.nutcreator.ResetNuts(g.board_lines, lines, counts, colours);
            g.SetTurn();
            return g;
        }

        static string Board(BackgamonLogic g) => string.Join("|", g.GetAllLinesData().SelectMany(group => group.Select(l => string.Join(",", l))));
        static int[] Dice(BackgamonLogic g) => g.dice_manager.Active_Dices.Select(d => d.dice).OrderBy(v => v).ToArray();

        [Fact]
        public void RollGivesTwoDiceForThePlayerOnTurn_DoubleGivesFourMoves()
        {
            var g = NewGame();
            var dm = g.dice_manager;
            Assert.False(dm.ClickDice(1, 3, 1));
            Assert.True(dm.ClickDice(0, 3, 1));
            Assert.Equal(new[] { 1, 3 }, Dice(g));
            Assert.False(dm.ClickDice(0, 2, 2));
            Assert.False(dm.ClickDone(0));

            g = NewGame();
            dm = g.dice_manager;
            Assert.True(dm.ClickDice(0, 4, 4));
            Assert.Equal(new[] { 4, 4, 4, 4 }, Dice(g));
            for (int die = 0; die < 4; die++) Assert.True(dm.MoveNut(die, 11));
            Assert.Equal(4, g.board_lines[15].nuts.Count);
            Assert.Single(g.board_lines[11].nuts);
            Assert.False(dm.MoveNut(0, 11));
            Assert.True(dm.ClickDone(0));
            Assert.Equal(1, g.turn);
            Assert.True(dm.ClickDice(1, 2, 5));
            Assert.Equal(new[] { 2, 5 }, Dice(g));
        }

        [Fact]
        public void LegalMoveMovesTheTopChecker_BlockedPointWrongPlayerAndWrongDieAreRefused()
        {
            var g = NewGame();
            var dm = g.dice_manager;
            string start = Board(g);
            Assert.False(dm.MoveNut(0, 11));       // not rolled yet
            Assert.True(dm.ClickDice(0, 5, 3));
            Assert.False(dm.MoveNut(0, 0));        // 0+5 is black's point 5
            Assert.False(dm.MoveNut(0, 18));       // 18+5 is black's point 23
            Assert.False(dm.MoveNut(0, 12));       // black's checkers
            Assert.False(dm.MoveNut(4, 11));       // black's die
            Assert.False(dm.MoveNut(2, 11));       // no third die without a double
            Assert.False(dm.MoveNut(0, 24));       // not white's bar
            Assert.Equal(start, Board(g));
            Assert.Equal(new[] { 3, 5 }, Dice(g));
            int top = g.board_lines[11].nuts.Last().Index;
            Assert.True(dm.MoveNut(0, 11));
            Assert.Equal(top, g.board_lines[16].nuts.Last().Index);
            Assert.Equal(new[] { 4, 4 }, new[] { g.board_lines[11].nuts.Count, g.board_lines[16].nuts.Count });
            Assert.Equal(new[] { 3 }, Dice(g));
            Assert.False(dm.MoveNut(0, 11));       // that die is used
        }

        [Fact]
        public void HitSendsTheCheckerToTheBar_BarIsEnteredFirst_UndoRestoresBoardAndDice_PassOnlyWhenNoDieCanMove()
        {
            var g = NewGame();
            var dm = g.dice_manager;
            Assert.True(dm.ClickDice(0, 3, 1));               // white 0->3, 16->17 leaves blots on 0 and 3
            Assert.True(dm.MoveNut(0, 0));
            Assert.True(dm.MoveNut(1, 16));
            Assert.True(dm.ClickDone(0));
            Assert.Equal(-1, dm.ClickUndo().Nut_Index);    // the new turn has nothing to undo
            Assert.True(dm.ClickDice(1, 5, 2));
            string before = Board(g);
            Assert.True(dm.MoveNut(4, 5));                   // 5->0 hits white's blot
            Assert.Equal(new[] { 28 }, g.dead_lines[0].nuts.Select(n => n.Index));
            Assert.Equal(BackgamonLogic.Nutmode.black, g.board_lines[0].nuts.Single().Mode);
            Assert.Equal(BackgamonLogic.NutState.Dead, g.players[0].state);
            Assert.Equal(28, dm.ClickUndo().Deadnut_Index);
            Assert.Equal(before, Board(g));
            Assert.Equal(new[] { 2, 5 }, Dice(g));
            Assert.False(g.board_lines[5].nuts.Last().Killer);
            Assert.Equal(BackgamonLogic.NutState.InBoard, g.players[0].state);
            Assert.True(dm.MoveNut(4, 5));                   // hits on 0 again
            Assert.True(dm.MoveNut(5, 5));                   // 5->3 hits the second blot
            Assert.Equal(2, g.dead_lines[0].nuts.Count);
            Assert.True(dm.ClickDone(1));
            Assert.True(dm.ClickDice(0, 6, 1));
            Assert.Equal(0, g.turn);                          // the 1 can enter, so no pass
            Assert.False(dm.MoveNut(1, 11));                  // the bar comes first
            Assert.False(dm.MoveNut(0, -1));                  // -1+6 is black's point 5
            Assert.True(dm.MoveNut(1, -1));                   // enters on 0, hitting black's blot
            Assert.Equal(BackgamonLogic.Nutmode.wite, g.board_lines[0].nuts.Single().Mode);
            Assert.Single(g.dead_lines[0].nuts);
            Assert.Single(g.dead_lines[1].nuts);
            Assert.True(dm.ClickDone(0));                     // the 6 still cannot enter
            Assert.True(dm.ClickDice(1, 6, 6));               // black's bar checker: 24-6 is white's point 18
            Assert.Equal(0, g.turn);
            Assert.Empty(dm.Active_Dices);
            Assert.Single(g.dead_lines[1].nuts);
        }

        [Fact]
        public void BearingOffOnlyWhenAllCheckersAreHome_FarthestCheckerFirstForALargerDie()
        {
            // Same counts and colours as the start layout, so each player keeps its own 15 nuts:
            // white 5 on 18, 3 on 20, 5 on 22 and 2 still on 12; black at home on 1, 3, 4, 5.
            var g = Position(new List<int> { 1, 18, 20, 3, 22, 4, 5, 12 },
                new List<int> { 2, 5, 3, 5, 5, 3, 5, 2 }, new List<int> { 1, 0, 0, 1, 0, 1, 1, 0 });
            var dm = g.dice_manager;
            var off = g.players[0].Vectory_line;
            Assert.True(dm.ClickDice(0, 6, 6));
            Assert.False(dm.MoveNut(0, 18));                  // two checkers are still on 12
            Assert.True(dm.MoveNut(0, 12));
            Assert.True(dm.MoveNut(1, 12));
            Assert.Equal(BackgamonLogic.NutState.Win, g.players[0].state);
            string home = Board(g);
            Assert.True(dm.MoveNut(2, 18));
            Assert.Single(off.nuts);
            dm.ClickUndo();
            Assert.Equal(home, Board(g));
            Assert.Equal(new[] { 6, 6 }, Dice(g));
            Assert.False(dm.MoveNut(2, 22));                  // a 6 from 22 only once 18 is empty
            Assert.True(dm.MoveNut(2, 18));
            Assert.True(dm.MoveNut(3, 18));
            Assert.Equal(2, off.nuts.Count);
            Assert.Equal(5, g.board_lines[18].nuts.Count);
        }

        [Fact]
        public void BearingOff_ADieOnlyTheHittingCheckerCouldUseCannotMove_SoTheTurnCanEnd()
        {
            // White at home: 14 on 22, 1 on 18; a black blot on 20, black's other 14 on 0.
            // 2-4: 18->20 hits; the 4 would bear that checker off, which a checker that has just hit may not do.
            var g = Position(new List<int> { 20, 0, 22, 22, 0, 22, 0, 0, 22, 18 },
                new List<int> { 1, 1, 5, 3, 5, 5, 3, 5, 1, 1 }, new List<int> { 1, 1, 0, 0, 1, 0, 1, 1, 0, 0 });
            var dm = g.dice_manager;
            Assert.True(dm.ClickDice(0, 2, 4));
            Assert.True(dm.MoveNut(0, 18));
            Assert.Single(g.dead_lines[1].nuts);
            Assert.False(dm.MoveNut(1, 20));
            Assert.True(dm.ClickDone(0));
            Assert.Equal(1, g.turn);
        }

        [Fact]
        public void BothDiceMustBePlayed_AMoveThatStrandsTheOtherDieIsRefused()
        {
            // White: 13 stuck on 23, singles on 2 and 10; black blocks 3 and 17 (and sits on 5, 12).
            // 6-1: 10->16 leaves no 1 (16->17 and 2->3 are blocked); 2->8 leaves 8->9.
            var g = Position(new List<int> { 17, 23, 23, 3, 23, 12, 5, 10, 2 },
                new List<int> { 2, 5, 3, 5, 5, 3, 5, 1, 1 }, new List<int> { 1, 0, 0, 1, 0, 1, 1, 0, 0 });
            var dm = g.dice_manager;
            Assert.True(dm.ClickDice(0, 6, 1));
            Assert.False(dm.MoveNut(0, 10));
            Assert.True(dm.MoveNut(0, 2));
            Assert.True(dm.MoveNut(1, 8));
            Assert.Empty(dm.Active_Dices);

            // White: 12 on 23, singles on 0, 2 and 10; black blocks 6, 8 and 17. 6-1: the 6 has only 10->16;
            // of the 1's three moves only 10->11 strands the 6, so the 1 is rated against its own three lines.
            g = Position(new List<int> { 17, 23, 23, 6, 23, 0, 8, 13, 10, 2 },
                new List<int> { 2, 5, 3, 5, 4, 1, 3, 5, 1, 1 }, new List<int> { 1, 0, 0, 1, 0, 0, 1, 1, 0, 0 });
            dm = g.dice_manager;
            Assert.True(dm.ClickDice(0, 6, 1));
            Assert.Equal(BackgamonLogic_Dice.DiceProblem.little_Problem, dm.Active_Dices.Single(d => d.dice == 1).problem_mode);
            Assert.False(dm.MoveNut(1, 10));
            Assert.True(dm.MoveNut(1, 0));
            Assert.True(dm.MoveNut(0, 10));
            Assert.Empty(dm.Active_Dices);

            // White: 14 on 23, a single on 10; black blocks 11 and 17. 6-1: the 1 cannot move before or after 10->16,
            // so only the 6 can be played, and it is; then the turn can end.
            g = Position(new List<int> { 11, 23, 23, 5, 23, 17, 12, 0, 23, 10 },
                new List<int> { 2, 5, 3, 5, 5, 2, 1, 5, 1, 1 }, new List<int> { 1, 0, 0, 1, 0, 1, 1, 1, 0, 0 });
            dm = g.dice_manager;
            Assert.True(dm.ClickDice(0, 6, 1));
            Assert.True(dm.MoveNut(0, 10));
            Assert.True(dm.ClickDone(0));
            Assert.Equal(1, g.turn);
        }
    }
}
