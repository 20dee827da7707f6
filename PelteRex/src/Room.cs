/*
 * Serializable room record whose nullable fields leave unset settings as null. CreateRoom builds a
 * new Room for a game from the current user's id and the matching default room config held by
 * SelvoroManager. It reads nothing from the instance it is called on.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Room
{
    public long Id;
    public int GameId;
    public int CreatorUserId;
    public int? RoomLevel;
    public bool? IsPrivate;
    public bool? IsChat;
    public bool? IsVoice;
    public bool? IsShow;
    public DateTime? CreateRoomDateTime;
    public DateTime? CloseRoomDateTime;
    public DateTime? StartGameDateTime;
    public DateTime? EndGameDateTime;
    public int? MinPlayerNumber;
    public int? MaxPlayerNumber;
    public byte? GameMode;
    public byte? DifficultyGrade;
    public short? GameType;
    public int? GameRound;
    public byte? SeatCounter;
    public byte? ReadyCounter;
    public int? StarterUserId;
    public int? AdminUserId;
    public int? ChestId;
    public int? GameLengthId;
    public bool? IsBot;
    public bool? IsQuickMatch;
    public byte? StarterChairNum;
    public List<Present> Presents;
    public User CreatorUser;

    public Room CreateRoom(Game game)
    {

        // FindIndex returns the first config whose nullable GameId equals game.Id, and a null
        // GameId never matches. With no match the index is -1, and the list indexer below throws
        // ArgumentOutOfRangeException.
        int index = SelvoroManager.Instance.userData.roomConfigDefault.FindIndex(rcd => rcd.GameId == game.Id);

        // Id, the four date fields, SeatCounter, ReadyCounter, StarterUserId, AdminUserId, IsBot,
        // IsQuickMatch, StarterChairNum, Presents and CreatorUser are not set, so they stay 0 or
        // null on the new room.
        return new Room
        {
            GameId = game.Id,
            CreatorUserId = SelvoroManager.Instance.userData.user.Id,
            RoomLevel = SelvoroManager.Instance.userData.roomConfigDefault[index].RoomLevel,
            IsPrivate = SelvoroManager.Instance.userData.roomConfigDefault[index].IsPrivate,
            IsChat = SelvoroManager.Instance.userData.roomConfigDefault[index].IsChat,
            IsVoice = SelvoroManager.Instance.userData.roomConfigDefault[index].IsVoice,
            IsShow = SelvoroManager.Instance.userData.roomConfigDefault[index].IsShow,
            MinPlayerNumber = SelvoroManager.Instance.userData.roomConfigDefault[index].MinPlayerNumber,
            MaxPlayerNumber = SelvoroManager.Instance.userData.roomConfigDefault[index].MaxPlayerNumber,
            GameMode = SelvoroManager.Instance.userData.roomConfigDefault[index].GameMode,
            DifficultyGrade = SelvoroManager.Instance.userData.roomConfigDefault[index].DifficultyGrade,
            GameType = SelvoroManager.Instance.userData.roomConfigDefault[index].GameType,
            GameRound = SelvoroManager.Instance.userData.roomConfigDefault[index].GameRound,
            GameLengthId = SelvoroManager.Instance.userData.roomConfigDefault[index].GameLengthId,
            ChestId = SelvoroManager.Instance.userData.roomConfigDefault[index].ChestId
        };
    }
}
