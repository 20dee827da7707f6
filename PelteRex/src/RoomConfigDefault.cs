/*
 * Serializable per-game default room settings. Room.CreateRoom takes the first entry whose GameId
 * equals the game's id and copies most of its fields into a new Room.
 */
using System;

[Serializable]
public class RoomConfigDefault
{
    public int Id;
    public int? GameId;
    public int? RoomLevel;
    public bool? IsPrivate;
    public bool? IsChat;
    public bool? IsVoice;
    public bool? IsShow;
    public int? MinPlayerNumber;
    public int? MaxPlayerNumber;
    public byte? GameMode;
    public byte? DifficultyGrade;

    public short? GameType;
    public int? GameRound;
    public int? ChestId;
    public int? GameLengthId;
    public bool? IsBot;
    public bool? IsQuickMatch;
    public byte? StarterChairNum;

}
