using System.Collections.Generic;
using System.Linq;
using static BackgamonLogic;
using static BackgamonLogicBot_SetScoreToBotMove;

/// <summary>
/// Scores a finished move sequence from the position in the game copy. A positive score is better,
/// and the pick sorts on this value.
/// </summary>
public class BackgamonLogicBot_SetScoreToBotMove
{
    private BackgamonLogic _GameClone;
    private GameTime gametime;
    private BackgamonLogic_Player _player; private BackgamonLogic_Player _enemy;
    private BackgamonLogicBot head;
    public Dictionary<string, BackgamonLogicBot_ScoringWeights> Weights;

    public BackgamonLogicBot_SetScoreToBotMove(BackgamonLogicBot Head, BackgamonLogic_Player player, BackgamonLogic_Player enemy)
    {
        // Every key used with Weights[...] below must exist here, or the lookup throws. PickMoves
        // may change these values at random.
        Weights = new Dictionary<string, BackgamonLogicBot_ScoringWeights>
            {
                // pattern  : Early, Mid, Late
                { "_BlockLine",              new(12,  10,  7) },
        { "_KillEnemyNut",           new(15,  30,  7) },
        { "_SingleNutAtLine",        new(-8, -12, -8) },
        { "_SendNutsToWinLine",      new(5,  35,  50) },
        { "_AriveToWinLines",        new(25, 35,  50) },
            };
        head = Head;
        _player = player;
        _enemy = enemy;
    }
    bool IsNutsPassEachEnemies;

    /// <summary>
    /// Players are looked up again by index in the copy passed in, so that scores read that copy
    /// and not the game they were built with.
    /// </summary>
    public void SetScore(BackgamonLogicBot_BotMove botmove, BackgamonLogic GameClone)
    {
        // The state text is cleared for each sequence and then added to ScoreState.
        state = "";
        int score = 0;
        _GameClone = GameClone;
        _player = _GameClone.players[_player.index];
        _enemy = _GameClone.players[_enemy.index];
        SetGameTime();
        // Contact terms are skipped once the two sides have passed each other, because blocking
        // and hitting no longer change the result.
        IsNutsPassEachEnemies = IsNoContactMode(_GameClone.board_lines, _GameClone.dead_lines);
        if (!IsNutsPassEachEnemies)
        {
            score += _BlockLine();
            score += _BlockLine_SideBySide(_GameClone.board_lines);
            score += _KillEnemyNut();
            score += _SingleNutAtLine();
        }
        score += _SendNutsToWinLine();
        score += _AriveToWinLines();
        score += _PlayerNutsSpaceToWin();
        botmove.Score = score;
        botmove.ScoreState += state;
    }
    private bool IsNoContactMode(List<BackgamonLogic_Line> boardLines, List<BackgamonLogic_Line> deadLines)
    {
        // Any nut on either dead line means the sides are still in contact.
        if (deadLines[0].nuts.Count > 0 || deadLines[1].nuts.Count > 0)
            return false;

        // The names and the Nutmode filters do not match. The test below compares the highest
        // black line with the lowest white line. It throws if either color has no nuts left.
        var WhiteLastNut = _GameClone.nuts
                .Where(n => n.Mode == Nutmode.black)
                .OrderBy(n => n.MyLine.index)
                .Last();
        var BlackLastNut = _GameClone.nuts
                .Where(n  => n.Mode == Nutmode.wite)
                .OrderBy(n=>n.MyLine.index)
                .First();

        // Horizontal:0 | Backward:1
        if (WhiteLastNut.MyLine.index < BlackLastNut.MyLine.index)
            return true;

        return false;
    }
    private int _BlockLine()
    {
        if (head._pickmoves.HumanMistakeChance())
        {
            state += "\n BlockLine = Human Problem !";
            return 0;
        }

        int score = 0;

        int scoringWeights = Weights["_BlockLine"].GetValue(gametime);
        // Counts lines with two or more nuts whose first nut is the player's.
        int countLines = _GameClone.board_lines.Where(l => l.nuts.Count > 1 && l.nuts[0].Mode == _player.mode).ToList().Count;
        score = countLines * scoringWeights;
        state += "\n BlockLine = " + countLines + " : " + score;
        return score;
    }
    /// <summary>
    /// Finds sequences of 2+ consecutive owned lines that are not separated by a critical empty line.
    /// This prevents an algorithmic bias towards one side of the board and encourages stacking on all
    /// available contiguous safe lines.
    /// </summary>
    private int _BlockLine_SideBySide(List<BackgamonLogic_Line> boardLines)
    {
        int totalScore = 0;
        int currentSequenceLength = 0;
        // Later code reads the value 0 as white, moving up, and 1 as black, moving down.
        int playerModeValue = (int)_player.mode; // 0 for White, 1 for Black

        // --- Simplified & Direction-Agnostic Logic to find the Key Line ---
        bool suppressSequences = false;
        // For white, -1 disallows every line when no enemy is on the board. For black, the default
        // of 24 does the same.
        int keyEmptyLineIndex = -1; // -1 means not found

        int enemyModeValue = (playerModeValue == 0) ? 1 : 0;

        // Rule 1: If an enemy is on the bar, it's always critical, regardless of direction.
        if (_GameClone.dead_lines[enemyModeValue].nuts.Count > 0)
        {
            // When the enemy has a nut on the dead line, every owned line with two or more nuts
            // counts, whatever its position.
            suppressSequences = true;
        }
        else
        {
            // Rule 2: If enemy is not on the bar, find the key line practically.
            if (playerModeValue == 0) // ***PLAYER IS WHITE (Moving UP)***
            {
                // Find the HIGHEST index that contains an enemy (Black) nut.
                keyEmptyLineIndex = -1; // Default if no enemies are on the board
                for (int i = 23; i >= 0; i--)
                {
                    if ((int)boardLines[i].line_Mode == enemyModeValue && boardLines[i].nuts.Count > 0)
                    {
                        keyEmptyLineIndex = i;
                        break; // Found the highest enemy line
                    }
                }
            }
            else // ***PLAYER IS BLACK (Moving DOWN)***
            {
                // Find the LOWEST index that contains an enemy (White) nut.
                keyEmptyLineIndex = 24; // Default if no enemies are on the board
                for (int i = 0; i < 24; i++)
                {
                    if ((int)boardLines[i].line_Mode == enemyModeValue && boardLines[i].nuts.Count > 0)
                    {
                        keyEmptyLineIndex = i;
                        break; // Found the lowest enemy line
                    }
                }
            }
        }
        // --- End of Simplified Logic ---

        // Iterate through all 24 board lines to build sequences.
        for (int i = 0; i < boardLines.Count; i++)
        {
            var currentLine = boardLines[i];

            // Check if the line is ours and has at least 2 nuts.
            bool isValidStackLine = (int)currentLine.line_Mode == playerModeValue && currentLine.nuts.Count >= 2;

            bool isLineAllowedForSequence = false;

            if (isValidStackLine)
            {
                if (suppressSequences)
                {
                    isLineAllowedForSequence = true;
                }
                // Directional check only runs if suppression is off.
                else if (playerModeValue == 0)
                {
                    // White player (Horizontal): Check if keyEmptyLineIndex is AFTER current line
                    if (keyEmptyLineIndex > i)
                    {
                        isLineAllowedForSequence = true;
                    }
                }
                else // Black player (Backward)
                {
                    // Black player (Backward): Check if keyEmptyLineIndex is BEFORE current line
                    if (keyEmptyLineIndex < i)
                    {
                        isLineAllowedForSequence = true;
                    }
                }
            }

            if (isLineAllowedForSequence)
            {
                // This line is part of a valid, uninterrupted sequence, so increment the count.
                currentSequenceLength++;
            }
            else
            {
                // This line is NOT part of a valid sequence.
                // First, check if the sequence we just finished was good.
                if (currentSequenceLength >= 2)
                {
                    totalScore += GetScoreForSequence(currentSequenceLength);
                }
                // Now, reset the counter to start fresh.
                currentSequenceLength = 0;
            }
        }

        // After the loop, check one last time in case the sequence ended right at the last line.
        if (currentSequenceLength >= 2)
        {
            totalScore += GetScoreForSequence(currentSequenceLength);
        }

        // This prints only the final run length, not every run that was scored.
        state += $"\n _BlockLine_SideBySide = {currentSequenceLength} : {totalScore}";
        return totalScore;
    }
    private int _KillEnemyNut()
    {
        if (head._pickmoves.HumanMistakeChance())
        {
            state += "\n BlockLine = Human Problem !";
            return 0;
        }

        int score = 0;
        int scoringWeights = Weights["_KillEnemyNut"].GetValue(gametime);
        int countNuts = _enemy.DeadLine.nuts.Count;
        score = countNuts * scoringWeights;
        state += "\n KillEnemyNut = " + countNuts + " : " + score;

        // Each win line that holds a single nut of the player costs 24.
        int scoringWeights1 = -24;
        int countWLines = _player.WinLine.Where(wl => wl.nuts.Count == 1 && wl.nuts[0].Mode == _player.mode).ToList().Count;

        countWLines *= scoringWeights1;
        score += countWLines;
        return score;
    }
    private int _SingleNutAtLine()
    {
        if (head._pickmoves.HumanMistakeChance())
        {
            state += "\n BlockLine = Human Problem !";
            return 0;
        }

        int totalScore = 0;
        int scoringWeight = Weights["_SingleNutAtLine"].GetValue(gametime);
        // Single nuts on any line are included, whether a board, win or dead line.
        var singleNuts = _GameClone.nuts.Where(n => n.MyLine.nuts.Count == 1 && n.Mode == _player.mode).ToList();

        foreach (var nut in singleNuts)
        {
            bool isThreatened = false;
            int nutLineIndex = nut.MyLine.index;

            // White player moves UP (index increases)
            if (_player.mode == Nutmode.wite)
            {
                // Check if there's a dead enemy nut anywhere (always a threat)
                if (_GameClone.dead_lines[1].nuts.Count > 0)
                {
                    isThreatened = true;
                }
                else
                {
                    // Check if there's a black player nut AHEAD of the nut
                    for (int i = nutLineIndex + 1; i < 24; i++)
                    {
                        // Only line_Mode is checked here, not whether the line holds nuts.
                        if (_GameClone.board_lines[i].line_Mode == Nutmode.black)
                        {
                            isThreatened = true;
                            break;
                        }
                    }
                }
            }
            // Black player moves DOWN (index decreases)
            else if (_player.mode == Nutmode.black)
            {
                // Check if there's a dead enemy nut anywhere (always a threat)
                if (_GameClone.dead_lines[0].nuts.Count > 0)
                {
                    isThreatened = true;
                }
                else
                {
                    // Check if there's a white player nut BEHIND the nut
                    for (int i = nutLineIndex - 1; i >= 0; i--)
                    {
                        if (_GameClone.board_lines[i].line_Mode == Nutmode.wite)
                        {
                            isThreatened = true;
                            break;
                        }
                    }
                }
            }

            // Only apply penalty if a real threat was found
            if (isThreatened)
            {
                // On top of the weight, the penalty grows with distance traveled. Example: for a
                // white nut on line 20 in the Mid phase, -12 - 20 = -32.
                totalScore += scoringWeight;
                if (_player.mode == Nutmode.wite)
                    totalScore -= nutLineIndex;
                else
                    totalScore -= (24 - nutLineIndex);
            }
        }

        state += $"\n SingleNutAtLine (Threats Only) : {totalScore}";
        return (totalScore);
    }
    /// <summary>
    /// Always returns 0. The lists it builds are never used.
    /// </summary>
    private int _EscapeNut()
    {
        if (_player.index == 0)
        {
            List<BackgamonLogic_Line> NotAccessPlayerLines = new List<BackgamonLogic_Line>();
            NotAccessPlayerLines.Add(_GameClone.board_lines[0]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[1]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[2]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[3]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[4]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[5]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[6]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[7]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[8]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[9]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[10]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[11]);
        }

        if (_player.index == 1)
        {
            List<BackgamonLogic_Line> NotAccessPlayerLines = new List<BackgamonLogic_Line>();
            NotAccessPlayerLines.Add(_GameClone.board_lines[23]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[22]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[21]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[20]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[19]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[18]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[17]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[16]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[15]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[14]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[13]);
            NotAccessPlayerLines.Add(_GameClone.board_lines[12]);
        }
        return 0;
    }
    private int _SendNutsToWinLine()
    {
        if (head._pickmoves.HumanMistakeChance())
        {
            state += "\n BlockLine = Human Problem !";
            return 0;
        }

        // scoring weight
        int totalScore = 0;
        int scoringWeight = Weights["_SendNutsToWinLine"].GetValue(gametime);

        // count nuts already in the player’s Victory lane
        int countNuts = _player.Vectory_line.nuts.Count;

        // contribution = (# nuts locked in) × (weight for current phase)
        totalScore = countNuts * scoringWeight;
        state += "\n SendNutsToWinLine = " + countNuts + " : " + totalScore;

        // bonus in no-contact mode
        if (IsNutsPassEachEnemies)
            totalScore *= 2;

        return totalScore;
    }
    private int _PlayerNutsSpaceToWin()
    {
        if (head._pickmoves.HumanMistakeChance())
        {
            state += "\n BlockLine = Human Problem !";
            return 0;
        }

        // The multiplier is reset for each nut, so a nut outside every band uses the starting
        // value.
        float totalDistance = 0.0f;
        float distanceMultiplier = -1;
        if (_player.mode == Nutmode.black)
        {
            foreach (var nut in _player.nuts)
            {
                float distance = nut.MyLine.index;
                distanceMultiplier = -1;
                // The second test overrides the first for lines 18 to 20. For black, lines 21 to
                // 23 give -3, lines 18 to 20 give -2, and lines 12 to 17 give -1.
                if (nut.MyLine.index > 17)
                {
                    distanceMultiplier = -3;
                }
                if ((nut.MyLine.index <= 20) && nut.MyLine.index > 17)
                {
                    distanceMultiplier = -2;
                }
                if ((nut.MyLine.index <= 17 && nut.MyLine.index > 11))
                {
                    distanceMultiplier = -1;
                }
                totalDistance += distance * distanceMultiplier;
            }
        }
        else if (_player.mode == Nutmode.wite)
        {
            foreach (var nut in _player.nuts)
            {
                float distance = 23 - nut.MyLine.index;
                distanceMultiplier = -1;
                // For white, lines 0 to 2 give -3, lines 3 to 5 give -2, and lines 6 to 10 give
                // -1. Example: a nut on line 4 adds (23 - 4) × -2 = -38.
                if (nut.MyLine.index < 6)
                {
                    distanceMultiplier = -3;
                }
                if ((nut.MyLine.index < 6 && nut.MyLine.index >= 3))
                {
                    distanceMultiplier = -2;
                }
                if ((nut.MyLine.index >= 6 && nut.MyLine.index < 11))
                {
                    distanceMultiplier = -1;
                }
                totalDistance += distance * distanceMultiplier;
            }
        }

        state += $"\n _PlayerNutsSpaceToWin = " + (int)totalDistance;
        return (int)totalDistance;
    }
    public int _AriveToWinLines()
    {
        if (head._pickmoves.HumanMistakeChance())
        {
            state += "\n BlockLine = Human Problem !";
            return 0;
        }

        int score = 0;
        int scoringWeights = Weights["_AriveToWinLines"].GetValue(gametime);

        foreach (var wl in _player.WinLine)
        {
            score += wl.nuts.Count;
        }

        return score * scoringWeights;
    }
    /// <summary>
    /// Scores a sequence of consecutive lines based on its length, reflecting its strength.
    /// </summary>
    private int GetScoreForSequence(int length)
    {
        switch (length)
        {
            case 2: return 10;   // Minor sequence
            case 3: return 25;   // Good defensive shape
            case 4: return 50;   // Strong wall
            case 5: return 90;   // Very dominant sequence
            case 6: return 200;  // Overwhelming formation (magnet)
            default: return length * 5; // Any sequence longer than 6
        }
    }
    /// <summary>
    /// Calculates the total distance of all nuts on the board from their finishing side.
    /// A smaller number means the game is closer to completion.
    /// </summary>
    /// <returns>The sum of distances for all nuts.</returns>
    private int GetNutsSpaceToWin()
    {
        int totalScore = 0;

        // Iterate over every single nut
        foreach (var nut in _GameClone.nuts)
        {
            if (nut.Mode == Nutmode.wite)
            {
                totalScore += 24 - nut.MyLine.index;
            }
            else if (nut.Mode == Nutmode.black)
            {
                totalScore += nut.MyLine.index + 1;
            }
        }
        return totalScore;
    }
    /// <summary>
    /// Sets the current game phase from the total remaining travel distance of all nuts.
    /// </summary>
    private void SetGameTime()
    {
        // Early is 224 or more, Mid is 114 to 223, and Late is below 114. Example: a total of 150
        // gives Mid.
        int nutsSpaceToWin = GetNutsSpaceToWin();
        if (nutsSpaceToWin >= 224)
        {
            gametime = GameTime.Early;
            return;
        }
        if (nutsSpaceToWin >= 114 && nutsSpaceToWin < 224)
        {
            gametime = GameTime.Mid;
            return;
        }
        if (nutsSpaceToWin < 114)
        {
            gametime = GameTime.Late;
            return;
        }
    }
    public enum GameTime { Early, Mid, Late }


    private string state = "";
}
