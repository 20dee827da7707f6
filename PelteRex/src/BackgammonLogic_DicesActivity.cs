/*
 * Decides, for each rolled dice of the player whose turn it is, whether that dice can move any
 * nut, and marks it Active or CantMove through the context. The player's state picks one of three
 * checks: nuts on the board, nuts on the dead line, or bearing off from the home lines. Each check
 * calls ActiveLines for one dice and then reads which lines were activated, so the result depends
 * on the line activation logic behind the context. The biggest movable dice is then selected and
 * its lines are activated again, and CheckPass runs last so it sees the final dice modes.
 */
using System.Collections.Generic;
using System.Linq;

public class BackgammonLogic_DicesActivity
{
    private readonly IBackgammonDiceActivityContext _context;

    public BackgammonLogic_DicesActivity(IBackgammonDiceActivityContext context)
    {
        _context = context;
    }

    public void Check_Dice_Mode()
    {
        switch (_context.PlayerState)
        {
            case BackgammonDicePlayState.InBoard:
                On_InBoard();
                break;
            case BackgammonDicePlayState.Dead:
                On_Dead();
                break;
            case BackgammonDicePlayState.Win:
                On_Win();
                break;
        }

        _context.CheckPass();
    }

    private void On_InBoard()
    {
        // Lines activated for one dice are read right after its ActiveLines call; the final
        // activation is set again by SelectBiggestActiveDice.
        for (var index = 0; index < _context.ActiveDiceCount; index++)
        {
            var dice = _context.GetDiceValue(index);
            _context.ActiveLines(dice);

            var hasMove = _context.AnyOccupiedBoardLineActive();
            _context.SetDiceCanMove(index, hasMove);
        }

        SelectBiggestActiveDice();
    }

    private void On_Dead()
    {
        for (var index = 0; index < _context.ActiveDiceCount; index++)
        {
            var dice = _context.GetDiceValue(index);
            _context.ActiveLines(dice);

            // Only the current player's dead line is checked here, not the board lines.
            var hasMove = _context.AnyOccupiedDeadLineActive();

            _context.SetDiceCanMove(index, hasMove);
        }

        SelectBiggestActiveDice();
    }

    // Bearing-off: a dice can move a nut when some nut is at least that far
    // from the off position and its target is the off position or open;
    // when every nut is closer than the dice, any nut may use it.
    private void On_Win()
    {
        // Turn 0 moves up toward off index 24, and the other player moves down toward -1.
        var direction = _context.Turn == 0 ? 1 : -1;
        var offIndex = _context.Turn == 0 ? 24 : -1;

        // Worked distances: turn 0 at index 20 gives (24 - 20) * 1 = 4; turn 1 at index 3 gives
        // (-1 - 3) * -1 = 4.
        int DistanceToOff(int index) => (offIndex - index) * direction;

        // Holds positions in the home line list, not board indexes, and only for occupied lines
        // the player owns.
        var mine = new List<int>();
        for (var slot = 0; slot < _context.HomeLineCount; slot++)
        {
            if (_context.GetHomeLineNutCount(slot) <= 0) continue;
            if (!_context.IsHomeLineMine(slot)) continue;
            mine.Add(slot);
        }

        for (var index = 0; index < _context.ActiveDiceCount; index++)
        {
            var dice = _context.GetDiceValue(index);

            var hasExact = false;
            for (var slot = 0; slot < mine.Count; slot++)
            {
                // True when some nut is at least the dice value away from off, so only such a nut
                // may use the dice.
                if (DistanceToOff(_context.GetHomeLineIndex(mine[slot])) >= dice)
                {
                    hasExact = true;
                    break;
                }
            }

            bool canMove;
            if (hasExact)
            {
                canMove = false;
                for (var slot = 0; slot < mine.Count; slot++)
                {
                    var home = _context.GetHomeLineIndex(mine[slot]);
                    var distance = DistanceToOff(home);
                    if (distance < dice) continue;

                    // Example for turn 0 with dice 3: a nut at 21 lands exactly on 24 and bears
                    // off, while a nut at 20 lands on 23, which must hold at most one nut or be
                    // the player's own.
                    var target = home + direction * dice;
                    if (target == offIndex || _context.IsBoardTargetOpen(target))
                    {
                        canMove = true;
                        break;
                    }
                }
            }
            else
            {
                // No nut is that far, so any of the player's nuts can bear off with this dice,
                // provided the player has one.
                canMove = mine.Count > 0;
            }

            // The line logic has the final say, so a die that activates no occupied line stays
            // blocked and the pass check can see it.
            _context.ActiveLines(dice);
            canMove = canMove && _context.AnyOccupiedBoardLineActive();

            _context.SetDiceCanMove(index, canMove);
        }

        SelectBiggestActiveDice();
    }

    private void SelectBiggestActiveDice()
    {
        // Ties go to the later dice because of >=, so with two fives the second is selected. Only
        // dice in Active mode count, so a dice already in ActiveAndSelected mode is skipped.
        var biggestIndex = -1;
        var biggestValue = int.MinValue;

        for (var index = 0; index < _context.ActiveDiceCount; index++)
        {
            if (!_context.IsDiceActive(index)) continue;

            var value = _context.GetDiceValue(index);
            if (biggestIndex < 0 || value >= biggestValue)
            {
                biggestIndex = index;
                biggestValue = value;
            }
        }

        // When no dice can move, nothing is selected and the lines stay as the last ActiveLines
        // call left them.
        if (biggestIndex < 0) return;

        _context.SelectDice(biggestIndex);
        // Re-activates lines for the chosen dice so the board shows its moves instead of the moves
        // of the dice checked last.
        _context.ActiveLines(_context.GetDiceValue(biggestIndex));
    }
}
