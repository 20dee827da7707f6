/*
 * Holds a game-phase flag, the bot's player index, and int lists for its own and the enemy's win
 * and dead lines plus the board lines. MakeGameCopy has an empty body, so the lists stay empty
 * unless something sets them from outside.
 */
using System.Collections.Generic;
using static BackgamonLogicBot_GameState;

public class BackgamonLogicBot_GameState
{

    public gamestate state;
    private int _MyPlayerIndex = -1;
    public List<int> WinLine = new();
    public List<int> DeadLine = new();
    public List<int> EnemyWinLine = new();
    public List<int> EnemyDeadLine = new();
    public List<List<int>> BoardLines = new();

    public BackgamonLogicBot_GameState(int MyPlayerIndex)
    {
        _MyPlayerIndex = MyPlayerIndex;
    }
    public void MakeGameCopy(List<List<List<int>>> BoardState)
    { }
    public enum gamestate
    {
        NormalGame, PassEachOther,
    }

}
