/*
 * Serializable timing settings for one game: a required length, optional min and max bounds for
 * players and for bots, and per-phase times.
 */
using System;

[Serializable]
public class GameLength
{
    public int Id;
    public int GameId;
    public int LengthTime;
    public int? MinLengthTime;
    public int? MaxLengthTime;
    public int? BotMinLengthTime;
    public int? BotMaxLengthTime;
    public int? FirstLengthTime;
    public int? EveryActionLengthTime;
    public int? EndTurnLengthTime;
    public int? EndRoundLengthTime;
}
