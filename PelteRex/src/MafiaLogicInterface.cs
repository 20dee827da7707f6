using System;
using System.Collections.Generic;

/// <summary>
/// Facade over one MafiaLogic instance that converts its values to bytes and small ints for
/// callers; every method forwards to that instance.
/// </summary>
public class MafiaLogicInterface {
    #region Variables
    /// <summary>
    /// The logic is built with a null first argument and true, so each facade owns exactly one game
    /// for its whole lifetime.
    /// </summary>
    MafiaLogic _logic = new MafiaLogic(null, true);

    #endregion




    #region Retrives data
    public bool GetArmoredShield(){
        return _logic.IsArmoredLostHisSheild;
    }
    public bool GetShowInquiryAccess(){
        return _logic.GetShowInquiryAccess();
    }
    public int GetWinnerTeam(){
        // Casts the FinishGame team value to int, so callers compare against the numeric values of
        // the team enum.
        return (int)_logic.FinishGame;
    }

    /// <summary>
    ///Returns the current game state of the Logic
    /// </summary>
    public byte GetGameState(){
        // Narrowing cast; the game state enum values must stay within 0 to 255 for this to be
        // lossless.
        return (byte)_logic.gameState;
    }

    /// <summary>
    /// returns the number of current Day
    /// </summary>
    public byte GetDayNubmer(){
        // Truncates the day counter to a byte, so a day above 255 would wrap around.
        return (byte)_logic.Day;
    }


    /// <summary>
    /// returns a list of the players in the current turn
    /// </summary>
    public List<byte> GetAllTurns()
    {
        return _logic.GetAllTurns();
    }



    public List<MafiaPlayerSnapshot> GetPlayersSnapshot(){
        return _logic.GetPlayersSnapshot();
    }
    /// <summary>
    /// returns a list of players roles, indexed by the order they joined the match
    /// </summary>
    public List<byte> GetPlayersRole()
    {
        List<byte> players = new List<byte>();
        // The loop counter is a byte, so this only terminates while the player count stays at 255
        // or fewer.
        for (byte i = 0; i < _logic.Players.Count; i++){
            // A role of None (-1) casts to 255, so callers must treat 255 as "no role yet".
            players.Add((byte)_logic.Players[i].Role);
        }
        return players;
    }
    
    /// <summary>
    /// returns a list of players's team Index, indexed by the order they joined the match
    /// </summary>
    public List<byte> GetPlayersTeam()
    {
        List<byte> players = new List<byte>();
        for (byte i = 0; i < _logic.Players.Count; i++){
            // Team indices are taken in join order, matching the order used by GetPlayersRole.
            players.Add((byte)_logic.Players[i].Team);
        }
        return players;
    }

    /// <summary>
    /// Return the index of the player who is in turn
    /// </summary>
    public int GetCurrentTurn(){
        return _logic.GetTurn();}


    public byte? GetNextTurn()
    {
        // A null turn means no next turn exists, and that null is passed through unchanged instead
        // of being turned into a byte.
        int? turn = _logic.GetNextTurn();
        if (turn == null)
        {
            return null;
        }
        else
        {
            // The explicit cast truncates turn indices above 255.
            return (byte)turn;
        }
    }



    #endregion
    #region Player Actions during Day

    public bool EndPlayerTurn(byte clientIndex){
        return _logic.EndPlayerTurn(clientIndex);
    }
    #region Inquiry

    /// <summary>
    /// when the IsInquiryActice() returns true, 
    /// any player can vote for the access to next turn
    /// this function is the way to send the request
    /// playerIndex: index of player that sends the request
    /// returns true when succefully voted
    /// </summary>
    public bool GetInquiryVote(byte playerIndex)
    {
        // Despite the Get prefix, this casts a vote, so calling it changes game state.
        return _logic.VoteForInquiry(playerIndex);
    }
    public MafiaInquiryResult GetInquiryVoteCount(){
        return _logic.GetInquiryVoteCount();
    }
    public MafiaInquiryResult GetInquiryResult(){
        return _logic.GetInquiryResult();
    }

    /// <summary>
    /// Finish the Inquiry process and move to next turn
    /// </summary>
    public void EndInquiry(){
        _logic.EndInquiry();
    }
    #endregion

    #region Challenge

    /// <summary>
    /// Listed in the challenge region; returns whoever died during the last night.
    /// </summary>
    public List<byte> GetDeadPlayersAtNight(){
        return _logic.GetDeadPlayersAtNight();
    }

    
    /// <summary>
    /// set turn for the player
    /// </summary>
    public bool ChallengeRequest(byte clientIndex){
        return _logic.ChallengeRequest(clientIndex);
    }

    /// <summary>
    /// disable the players request for a challenge
    /// </summary>
    public bool CancelChallenge(byte clientIndex)
    {
        return _logic.CancelChallenge(clientIndex);
    }

    /// <summary>
    /// the end player end the turn and accepts challenge
    /// </summary>
    public bool AcceptChallengeRequest(byte playerAcceptorIndex, byte playerApplicantorIndex)
    {
        return _logic.AcceptChallengeRequest(playerAcceptorIndex,playerApplicantorIndex);
    }   
    
    #endregion



    #region Accusation
    public bool SendVoteRequest(byte voterPlayerIndex)
    {
        return _logic.VotingToPlayers(voterPlayerIndex);
    }
    public bool CancelVote(byte voterPlayerIndex)
    {
        return _logic.CancelVote(voterPlayerIndex);
    }

    public bool IsPlayerInAccuseds(byte playerIndex)
    {
        return _logic.IsPlayerInAccuseds(playerIndex);
    }

    public byte PlayerVotersCount(byte playerIndex)
    {
        // Indexes Players directly, so an out-of-range index throws instead of returning false.
        // The count is truncated to a byte.
        return (byte)_logic.Players[playerIndex].VotersToPlayer.Count;
    }
    #endregion
    #region Speak
    #region Activity and Target Access
    public bool ChangePlayerTarget(byte selectorPlayerIndex, byte selectedPlayerIndex, byte targetMode)
    {
        // targetMode is passed through as a raw byte; its meaning is set by the logic, not here.
        return _logic.ChangePlayerTarget(selectorPlayerIndex, selectedPlayerIndex, targetMode);
    }//change target of a player

    public bool ChangeMicroPhoneActivity(byte playerIndex, bool activity){
        return _logic.MicroPhoneActivity(playerIndex, activity);
    }

    public bool GetPlayerMicrophoneActivity(byte playerIndex)
    {
        return _logic.GetPlayerMicrophoneActivity(playerIndex);
    }

    public bool GetPlayerSpeakerActivity(byte playerIndex)
    {
        return _logic.GetPlayerSpeakerActivity(playerIndex);
    }


    public bool CanPlayerShowSticker(byte playerIndex)
    {
        return _logic.CanPlayerShowSticker(playerIndex);
    }
    #endregion
    #endregion
    #endregion
    #region NightActions
        

    public NightActionResult SubmitNightTarget(byte actorIndex, byte targetIndex)
    {
        return _logic.SubmitNightTarget(actorIndex,targetIndex);
        
    }

    public NightActionResult CancelNightTarget(byte actorIndex, byte targetIndex)
    {
        return _logic.CancelNightTarget(actorIndex, targetIndex);
    }

    /// <summary>
    /// Returns the effect the logic actually applied, which may differ from the requested
    /// newEffect.
    /// </summary>
    public NightEffect ChangeNegotiatorAct(byte actorIndex, NightEffect newEffect)
    {
        return _logic.ChangeNegotiatorAct(actorIndex, newEffect);
    }

    public bool EndNight()
    {
        return _logic.EndNight();
    }
    
    /// <summary>
    /// Returns the index of whichever mafia member currently holds the shooting right.
    /// </summary>
    public byte GetGunmanMafia()
    {
        return _logic.GetGunmanMafia();
    }

    public bool IsNegotiateHappened()
    {
        return _logic.IsNegotiateHappened();
    }

    public bool GetNightActActivity(byte index)
    {
        return _logic.GetNightActActivity(index);
    }



    #endregion
    #region TimerActions
    /// <summary>
    /// Depends on the current game state and also updates the timer's remembered state, so call it
    /// once per phase start.
    /// </summary>
    public int GetTimeLength(){
        return _logic.GetTimeLength();
    }

    public int GetInwuiryResultTime(){
        return _logic.GetInwuiryResultTime();
    }
        public int GetTimeLengthShowTime(){
        return _logic.GetTimeLengthShowRole();
    }
    #endregion
}
