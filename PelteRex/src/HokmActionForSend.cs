/*
 * Carries one Hokm card game action as plain public fields: room, user and chair; time, King, Mode
 * and Winner; the cards as a string and as lists for hand, table and discarded cards; match
 * histories; per-team Dast and Round counts; and card index lists for four players.
 */
using System;
using System.Collections.Generic;

public class HokmActionForSend
{

    public long Id;

    public long RoomId;

    public int UserId;

    public byte? ChairNumber; //شماره صندلی بازیکن در اتاق

    /// <summary>
    /// Nullable fields stay null until set, so a receiver can tell an unset value from zero.
    /// </summary>
    public DateTime? ActionDateTime;

    public int? King;

    public string Cards;

    /// <summary>
    /// Lists start empty rather than null.
    /// </summary>
    public List<int> ListCards = new List<int>();
    public List<int> tableCards = new List<int>();
    public List<int> UselessCards = new List<int>();

    public List<HokmeLogicHistoryMatch> Histories = new List<HokmeLogicHistoryMatch>();

    public int? Mode;
    public List<int> PlayersCardsCount = new List<int>();
    public int? DastTeam1;
    public int? DastTeam2;
    public int? RoundTeam1;
    public int? RoundTeam2;
    public int? Winner;
    public int? Cardindex;
    public List<int> Player_0_Cardindex = new List<int>();
    public List<int> Player_1_Cardindex = new List<int>();
    public List<int> Player_2_Cardindex = new List<int>();
    public List<int> Player_3_Cardindex = new List<int>();
}
