/*
 * Marks which lines the current player may move a nut from for a given dice value. Board
 * activation is cleared first. Then one of three rules runs by player state: nuts on the board,
 * the nut waiting on the dead line, or bearing off from the home lines. Targets are computed on
 * line indexes and turned back into slots through FindBoardSlot. Two small predicates decide
 * whether a target line accepts the nut, and CanNutMove adds the extra limit for a line whose top
 * nut is a killer.
 */
using System.Linq;

public class BackgammonLogic_LinesActivity
{
    private readonly IBackgammonLineActivityContext _context;

    public BackgammonLogic_LinesActivity(IBackgammonLineActivityContext context)
    {
        _context = context;
    }

    public void Active_Lines(int dice)
    {
        // Clears earlier board activation so that only lines chosen by the branch below are left
        // active.
        _context.DeactivateBoardLines();
        switch (_context.PlayerState)
        {
            case BackgammonDicePlayState.InBoard:
                On_InBoard(dice);
                break;
            case BackgammonDicePlayState.Dead:
                On_Dead(dice);
                break;
            case BackgammonDicePlayState.Win:
                On_Win(dice);
                break;
        }
    }

    private void On_InBoard(int dice)
    {
        var dir = _context.Turn == 0 ? 1 : -1;
        for (var slot = 0; slot < _context.BoardLineCount; slot++)
        {
            // Only the player's own lines that hold nuts are candidates.
            if (!_context.IsBoardLineMine(slot)
                || _context.GetBoardNutCount(slot) == 0) continue;

            // A target beyond the last board line has no slot and gives -1, so the source line
            // stays inactive.
            var target = _context.FindBoardSlot(_context.GetBoardIndex(slot) + dir * dice);
            if (target < 0 || !BoardTargetAllowsEntry(target)) continue;

            // Lines that fail a check are not touched, so they keep the cleared state from
            // Active_Lines.
            _context.SetBoardLineActive(slot, CanNutMove(_context.IsBoardTopKiller(slot), false, _context.IsBoardLineMine(target)));
        }
    }

    private void On_Dead(int dice)
    {
        var dir = _context.Turn == 0 ? 1 : -1;
        // The entry point is the dead line's own index moved by the dice in the player's
        // direction.
        var target = _context.FindBoardSlot(_context.GetDeadLineIndex() + dir * dice);
        var active = target >= 0 && BoardTargetAllowsEntry(target);
        _context.SetDeadLineActive(active);
    }

    // Bearing-off: home lines whose nut is at least the dice away from the
    // off position are activated; otherwise the farthest movable nut is.
    private void On_Win(int dice)
    {
        var direction = _context.Turn == 0 ? 1 : -1;
        var offIndex = _context.Turn == 0 ? 24 : -1;

        int DistanceToOff(int index) => (offIndex - index) * direction;

        for (var slot = 0; slot < _context.HomeLineCount; slot++)
        {
            // Every home line starts inactive, so only the lines chosen below end up active.
            _context.SetHomeLineActive(slot, false);
        }

        var homeLineCount = _context.HomeLineCount;
        // Fixed-size buffer of owned, occupied home slots; only the first mineCount entries are
        // filled.
        var mineSlots = new int[homeLineCount];
        var mineCount = 0;
        for (var slot = 0; slot < homeLineCount; slot++)
        {
            if (_context.GetHomeNutCount(slot) <= 0) continue;
            if (!_context.IsHomeLineMine(slot)) continue;
            mineSlots[mineCount++] = slot;
        }

        var hasExact = false;
        for (var k = 0; k < mineCount; k++)
        {
            if (DistanceToOff(_context.GetHomeIndex(mineSlots[k])) >= dice)
            {
                hasExact = true;
                break;
            }
        }

        // When some nut is at least the dice away, only such nuts may use it, and the return skips
        // the farthest-nut fallback below.
        if (hasExact)
        {
            for (var k = 0; k < mineCount; k++)
            {
                var slot = mineSlots[k];
                var home = _context.GetHomeIndex(slot);
                if (DistanceToOff(home) < dice) continue;

                var target = home + direction * dice;
                // Exact landing on off, for example turn 0 with dice 2 and a nut at 22, bears off
                // unless the top nut is a killer.
                if (target == offIndex)
                {
                    if (CanNutMove(_context.IsHomeTopKiller(slot), true, false))
                    {
                        _context.SetHomeLineActive(slot, true);
                    }
                    continue;
                }

                var targetSlot = _context.FindBoardSlot(target);
                if (targetSlot < 0) continue;
                // A landing line inside the board is open when it holds at most one nut or belongs
                // to the player.
                if (!WinTargetIsOpen(targetSlot)) continue;
                if (!CanNutMove(_context.IsHomeTopKiller(slot), false, _context.IsBoardLineMine(targetSlot))) continue;

                _context.SetHomeLineActive(slot, true);
            }
            return;
        }

        // Fallback when every nut is closer than the dice: nuts are tried from farthest to
        // nearest, one per pass, and the first whose top is not a killer is activated. Example for
        // turn 0 with dice 6 and nuts at 20 and 22: 20 (distance 4) is tried before 22 (distance
        // 2).
        for (var pass = 0; pass < mineCount; pass++)
        {
            var bestSlot = -1;
            var bestDistance = int.MinValue;
            for (var k = 0; k < mineCount; k++)
            {
                // -1 marks entries already tried; real slots come from a loop starting at 0, so
                // they are never negative.
                if (mineSlots[k] < 0) continue;
                var distance = DistanceToOff(_context.GetHomeIndex(mineSlots[k]));
                if (bestSlot < 0 || distance > bestDistance)
                {
                    // bestSlot holds a position in mineSlots, not a home slot.
                    bestSlot = k;
                    bestDistance = distance;
                }
            }
            if (bestSlot < 0) break;

            var slot = mineSlots[bestSlot];
            mineSlots[bestSlot] = -1;

            if (CanNutMove(_context.IsHomeTopKiller(slot), true, false))
            {
                _context.SetHomeLineActive(slot, true);
                break;
            }
        }
    }

    private bool BoardTargetAllowsEntry(int targetSlot)
    {
        // Own lines and lines with no owner mode accept the nut; an opponent's line accepts it
        // only when that line holds a single nut.
        if (_context.IsBoardLineMine(targetSlot) || _context.IsBoardLineNone(targetSlot)) return true;
        return _context.GetBoardNutCount(targetSlot) == 1;
    }

    private bool WinTargetIsOpen(int targetSlot)
    {
        // Open when at most one nut is there or the line is the player's own.
        return _context.GetBoardNutCount(targetSlot) <= 1 || _context.IsBoardLineMine(targetSlot);
    }

    // A killer on top may neither move off the board nor onto a line of its own color.
    private static bool CanNutMove(bool topIsKiller, bool targetIsOff, bool targetIsMine)
    {
        // A non-killer top moves anywhere. A killer moves only to a board line that is not the
        // player's own: (true, false, false) gives true, while (true, true, false) gives false.
        if (!topIsKiller) return true;
        return !targetIsOff && !targetIsMine;
    }
}
