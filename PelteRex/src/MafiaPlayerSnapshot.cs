/*
 * Plain serializable record of one player's visible state, filled by Mafia_Player.GetSnapshot; its
 * fields are value types, so it holds a copy that later player changes do not touch.
 */
using System;


[Serializable]
public class MafiaPlayerSnapshot
{
    public byte Index;
    public Mafia_Player.PlayerRole Role;
    public Mafia_Player.PlayerHealthState Health;
    public Mafia_Player.PlayerTarget Target;
    public MafiaLogic.GameTeams Team;
    public Mafia_Player.PlayerGameState State;
    public bool IsNightActActive;
    public bool IsRequestForChallenge;
    public bool IsChallengeAccepted;
    public bool IsPlayerAccused;
    public bool IsPlayerVoted;
    public byte VoteCount;
    public bool IsCurrentTurn;
}
