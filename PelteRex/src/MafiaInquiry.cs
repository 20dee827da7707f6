/*
 * Manages an inquiry vote in a mafia game. StartInquiry opens a vote and sets the majority
 * threshold, GetVote records each alive player's vote once, and GetInquiryResult reports whether
 * the threshold was met, along with dead counts per team. The calls go in that order, since only
 * StartInquiry clears the voter list and sets the threshold. An inquiry can start only after day
 * dayAccessToTarget and while successful inquiries remain from a limit of two.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static MafiaLogic;

public class MafiaInquiry
{
    MafiaLogic _logic;

    int PlayersVoteCount;
    int averagecountForGetResult;
    List<byte> _votters = new List<byte>();
    int InquiryRequestLimit = 2;

    public MafiaInquiry(MafiaLogic logic)
    {
        _logic = logic;
    }

    public bool StartInquiry()
    {
        if (InquiryRequestLimit > 0 && _logic.Day > _logic.dayAccessToTarget)
        {
            _votters.Clear();
            // Integer half of the alive players plus one gives a strict majority: 7 alive gives 3
            // + 1 = 4 votes, and 6 alive also gives 3 + 1 = 4.
            averagecountForGetResult = _logic.Players.Where(p => p.HealthState == Mafia_Player.PlayerHealthState.Alive).Count() / 2;
            averagecountForGetResult += 1; // Because We Need More Than Half
            return true;
        }
        return false;
    }

    public bool GetVote(byte votterIndex)
    {
        // A repeated vote, or a vote from a player who is not alive, is rejected with false.
        if (_votters.Contains(votterIndex) == false && _logic.Players[(int)votterIndex].HealthState == Mafia_Player.PlayerHealthState.Alive)
        {
            _logic.Players[(int)votterIndex].IsPlayerVoted = true;
            _votters.Add(votterIndex);
            return true;
        }
        return false;
    }

    public MafiaInquiryResult GetInquiryVoteCount()
    {
        var result = new MafiaInquiryResult()
        {
            VottersCount = (byte)_votters.Count
        };
        return result;
    }

    public MafiaInquiryResult GetInquiryResult()
    {
        var result = new MafiaInquiryResult();
        if (_votters.Count >= averagecountForGetResult)
        {
            // Only a successful inquiry uses up one of the allowed requests.
            InquiryRequestLimit--;
            result.IsCurrect = true;
            result.MafiaDeadsCount = (byte)_logic.Players.Where(p => p.HealthState == Mafia_Player.PlayerHealthState.Dead && p.Team == GameTeams.Bad).Count();
            result.CitizenDeadsCount = (byte)_logic.Players.Where(p => p.HealthState == Mafia_Player.PlayerHealthState.Dead && p.Team == GameTeams.Good).Count();
        }
        else
        {
            result.IsCurrect = false;
        }

        return result;
    }

}

/// <summary>
/// VottersCount is filled only by GetInquiryVoteCount, and the dead counts are filled only when
/// IsCurrect is true.
/// </summary>
public class MafiaInquiryResult
{
    public bool IsCurrect;
    public byte VottersCount;
    public byte MafiaDeadsCount;
    public byte CitizenDeadsCount;
}
