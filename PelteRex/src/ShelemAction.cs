/*
 * Plain data record of one Shelem action: who acted in which room and chair, game state, turn,
 * hands before the action, bids, the table match, team scores and round score history.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
public class ShelemAction
{
    public long Id;
    public long RoomId;
    public int UserId;
    public byte? ChairNumber;
    public byte gameState;
    public byte actorId;
    public byte turn;
    [CanBeNull] public List<byte> extraCards;
    public List<ShelemPlayerData> playersDataBeforeAction;
    public List<List<byte>> playersCards;
    public byte topBidSelected;
    public byte actorBid;
    public bool IsActorPass;
    public byte king;
    public ShelemMatch tableMatch;
    public int team0TotalScore;
    public int team1TotalScore;
    public byte team0RoundScore;
    public byte team1RoundScore;
    public byte cardId;
    public byte? hokme;
    public List<ShelemRoundScoreData> reoundScores;
}
