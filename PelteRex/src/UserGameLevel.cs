/*
 * Serializable per-game level record with play counters. GetScore turns a level into its cube
 * root, and GetProgressValue takes the fractional part of that value.
 */
using System;

[Serializable]
public class UserGameLevel
{
    public long Id;
    public int UserId;
    public int GameId;
    public long? GameLevel;
    public int? Played;
    public int? Winner;
    public int? GameRank;
    public long? GameScore;
    public double GetScore(UserGameLevel gameLevel)
    {
        // Uses the argument rather than this instance. A level of 27 gives about 3, and a null
        // level gives 0.
        return gameLevel.GameLevel != null ? Math.Pow((double)gameLevel.GameLevel, 0.33333334f) : 0;
    }
    public void AddPlayerdGame(int value = 1)
    {
        // This is lifted addition, so a null Played stays null.
        Played += value;
    }
    public float GetProgressValue(double rootNumber)
    {
        // Returns the fractional part; for example, 3.4 gives 0.4.
        return (float)(rootNumber - (int)rootNumber);
    }
}
