/*
 * Carries one action or state update for a mafia room: who acted, from which chair, when, and
 * details such as turn, day count, roles, player snapshots, night actions, challenges, stickers
 * and inquiry results. Nullable fields let a sender fill in only what applies to the action. The
 * interface constructor copies the current shield state, game state, next turn, player snapshot
 * and day number from a MafiaLogicInterface, leaving the rest for the caller.
 */
using System;
using System.Collections.Generic;

public class MafiaAction
{
    public long Id;
    public long RoomId;
    public int UserId;
    public byte? ChairNumber;
    public DateTime? ActionDateTime;

    public byte? Turn;
    public byte? NextTurn;
    public byte? GameState;
    public byte? DayCount;

    public List<byte> playersRole = new List<byte>();
    public List<byte> playersTeam = new List<byte>();
    public List<MafiaPlayerSnapshot> PlayersSnapshot = new List<MafiaPlayerSnapshot>();

    public bool IsArmoredLostHisSheild;

    public bool IsNegotiated;

    public byte? PlayerStickerSenderIndex;
    public byte? StickerId;
    public byte? SelectedPlayerIndexForTarget; //Just For First Day Choosing Targets For Thief & Oracle
    public byte? PlayerTargetMode;
    public List<byte> DeadPlayersAtNight = new List<byte>();

    //------ Microphone Activity
    public bool? MicrophoneAcrivity;

    //------ Challenge Activity
    public bool? ChallengeAcrivity;
    public byte? SelectedChallengePlayerIndex;

    //------ Special Actions
    public byte? GunmanMafia;
    public byte? NightActor;
    public byte? NightTarget;
    public byte? NegotiatorNightEffect;
    public bool? NegotiatorNightEffectActivity;
    public NightActionResult ActResult;

    //------ Game Finsish
    public int? FinishGame;

    // Inquiry
    public bool showInquiryAccess;
    public MafiaInquiryResult inquiryResult;

    public MafiaAction()
    {
    }

    /// <summary>
    /// Only these five values come from the interface; every other field keeps its default, and the
    /// other lists stay empty.
    /// </summary>
    public MafiaAction(MafiaLogicInterface interFace)
    {
        IsArmoredLostHisSheild = interFace.GetArmoredShield();
        GameState = interFace.GetGameState();
        NextTurn = interFace.GetNextTurn();
        PlayersSnapshot = interFace.GetPlayersSnapshot();
        DayCount = interFace.GetDayNubmer();
    }
}
