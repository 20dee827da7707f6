/*
 * Holds one player's state for the game: role and team, health, day state, votes received,
 * challenge flags, and the microphone and speaker switches. SetRole assigns a role once and
 * creates the matching night action object, which later calls reach through RoleAction. The phase
 * methods take a game state and set State and the audio switches from it, skipping dead players,
 * and GetSnapshot copies the visible state into a MafiaPlayerSnapshot.
 */
using System;
using System.Collections.Generic;

public class Mafia_Player
{
    #region Variables
    /// <summary>
    /// Starts on; only the Night voice setup for non-Bad players turns it off, and ReadyForDay and
    /// the other phases turn it back on.
    /// </summary>
    private bool _speakerActivity = true;
    public byte Index;
    public PlayerHealthState HealthState = PlayerHealthState.Alive;
    public PlayerRole Role = PlayerRole.None;
    public MafiaLogic.GameTeams Team = MafiaLogic.GameTeams.None;
    public byte JoinToCourtTime = 0;
    /// <summary>
    /// Players who voted for this one; its count is the vote count in snapshots, and ReadyForNight
    /// clears it.
    /// </summary>
    public List<Mafia_Player> VotersToPlayer = new List<Mafia_Player>();
    /// <summary>
    /// Mic setting for this player's next turn: SetMicrophoneActivity stores it when it is not this
    /// player's turn, and turn start copies it into the live mic.
    /// </summary>
    public bool defaultMicrophoneActivity = false;
    private bool _microphoneActivity = false;
    public PlayerTarget Target = PlayerTarget.none;
    public PlayerGameState State = PlayerGameState.none;
    public bool IsRequestForChallenge;
    public bool IsChallengeAccepted;
    public bool IsPlayerUseChallenge = false;
    public bool IsPlayerAccused;
    public bool IsPlayerVoted;

    /// <summary>
    /// Null until SetRole runs with a role that has an action class; GetSnapshot calls into it
    /// during Night.
    /// </summary>
    public IMafiaINightAction RoleAction;
    #endregion
    #region Enums
    public enum PlayerHealthState { Dead, Alive };
    /// <summary>
    /// With these explicit values Mute is 2, GettingVote 3, Accused 4 and KilledByShot 8.
    /// </summary>
    public enum PlayerGameState 
    {
        none = 0,
        Speaking = 1,
        Mute,
        GettingVote,
        Accused,
        Killed = 7,
        KilledByShot,

    }

    /// <summary>
    /// None is an alias of none, so the two compare equal.
    /// </summary>
    public enum PlayerTarget { none, Red, Green, None = none }
    public enum PlayerRole
    {
        None = -1,
        Citizen = 0,
        Armored = 1,
        Sniper = 2,
        Reporter = 3,
        Detective = 4,
        Doctor = 5,
        Mafia = 6,
        Negotiator = 7,
        Godfather = 8,
        // The UI's name for the plain good role.
        Good = Citizen
    }
    #endregion
    #region Getter Setter
    #region mic and speakerActivity
    public bool MicrophoneActivityValue
    {
        get
        {
            return _microphoneActivity;
        }
    }
    public bool SpeakerActivityValue
    {
        get
        {
            return _speakerActivity;
        }
    }
    #endregion
    #endregion
    #region Functions
    #region SetRole
    public void SetRole(MafiaLogic head, Mafia_Player.PlayerRole newRole)
    {
        // Only a player whose role is still None takes a new role; once set, later calls do
        // nothing.
        if (this.Role != PlayerRole.None) return;

        this.Role = newRole;
        // Team is looked up through head from the role, not chosen here.
        this.Team = head.GetTeamForRole(Role);
        switch (newRole)
        {
            case (PlayerRole.Armored):
                {
                    this.RoleAction = new Mafia_ArmoredAction(head, this);
                    break;
                }
            case (PlayerRole.Citizen):
                {
                    this.RoleAction = new Mafia_CitizenAction(head, this);
                    break;
                }
            case (PlayerRole.Detective):
                {
                    this.RoleAction = new Mafia_DetectiveAction(head, this);
                    break;
                }
            case (PlayerRole.Doctor):
                {
                    this.RoleAction = new Mafia_DoctorAction(head, this);
                    break;
                }
            case (PlayerRole.Sniper):
                {
                    this.RoleAction = new Mafia_SniperAction(head, this);
                    break;
                }
            case (PlayerRole.Godfather):
                {
                    this.RoleAction = new Mafia_GodfatherAction(head, this);
                    break;
                }
            case (PlayerRole.Mafia):
                {
                    this.RoleAction = new Mafia_MafiaAction(head, this);
                    break;
                }
            case (PlayerRole.Negotiator):
                {
                    this.RoleAction = new Mafia_NegotiationAction(head, this);
                    break;
                }
            case (PlayerRole.Reporter):
                {
                    this.RoleAction = new Mafia_ReporterAction(head, this);
                    break;
                }
            // None or any role without a case leaves RoleAction null.
            default:
                break;
        }
    }
    #endregion
    #region GetSnapShot
    public MafiaPlayerSnapshot GetSnapshot(MafiaLogic head)
    {
        MafiaPlayerSnapshot response = new MafiaPlayerSnapshot()
        {
            Index = this.Index,
            Role = this.Role,
            Health = this.HealthState,
            Team = this.Team,
            State = this.State,
            IsRequestForChallenge = this.IsRequestForChallenge,
            IsChallengeAccepted = this.IsChallengeAccepted,
            IsPlayerAccused = this.IsPlayerAccused,
            VoteCount = (byte)this.VotersToPlayer.Count,
            Target = this.Target,
            IsPlayerVoted = this.IsPlayerVoted,
            IsNightActActive = true,
        };
        // Compared with head.turn, so at most one player is marked as in turn.
        if (this.Index == head.turn)
        {
            response.IsCurrentTurn = true;
        }
        else
        {
            response.IsCurrentTurn = false;
        }
        // IsNightActActive stays true outside Night and is asked of the role action only during
        // Night; a null RoleAction then throws.
        if (head.gameState == MafiaLogic.GameState.Night)
        {
            response.IsNightActActive = this.RoleAction.IsRoleActiveForNight();
        }
        return response;
    }
    #endregion
    #region TurnFunction
    /// <summary>
    /// Dead players are skipped. Talking phases copy defaultMicrophoneActivity into the live mic
    /// and set State to Speaking or Mute from it; vote phases set GettingVote; other phases leave
    /// State alone.
    /// </summary>
    public void StartTurn(MafiaLogic.GameState gameState)
    {
        if (this.HealthState == PlayerHealthState.Dead) return;
        switch (gameState)
        {
            case (MafiaLogic.GameState.DayTalking):
            case (MafiaLogic.GameState.Vindication):
            case (MafiaLogic.GameState.Execution):
                this._microphoneActivity = defaultMicrophoneActivity;
                if (this._microphoneActivity){
                    this.State = PlayerGameState.Speaking;}
                else{
                    this.State = PlayerGameState.Mute;}
                break;
            case (MafiaLogic.GameState.Vote):
            case (MafiaLogic.GameState.FinalVote):
                this.State = PlayerGameState.GettingVote;
                break;
        }

    }

    /// <summary>
    /// Clears the voted flag, then sets State by phase; ending an Execution turn asks head to kill
    /// this player.
    /// </summary>
    public void EndTurn(MafiaLogic.GameState gameState, MafiaLogic head)
    {
        if (this.HealthState == PlayerHealthState.Dead) return;
        IsPlayerVoted = false;
        switch (gameState)
        {
            case (MafiaLogic.GameState.DayTalking):
                this.State = PlayerGameState.none;
                break;
            case (MafiaLogic.GameState.Vote):
            case (MafiaLogic.GameState.Vindication):
            case (MafiaLogic.GameState.FinalVote):
                // After Vote, Vindication or FinalVote an accused player ends as Accused, anyone
                // else as none.
                if (this.IsPlayerAccused){
                    this.State = PlayerGameState.Accused;}
                else{
                    this.State = PlayerGameState.none;};
                break;
            case (MafiaLogic.GameState.Execution):
                head.KillPlayerByExecution(this);
                break;
        }
    }
    #endregion
    #region Player Action during Day
    #region Target
    /// <summary>
    /// sets the target for a player
    /// only system ways call this function 
    /// </summary>
    /// <param name="newTarget">Red:1 OR Green:2</param>
    public void SetTarget(PlayerTarget newTarget){
        this.Target = newTarget;}
    #endregion
    #region ResetAction
    /// <summary>
    /// Clears challenge flags, the voted flag and the target; accusation and votes received are
    /// left as they are.
    /// </summary>
    public void ResetActions(){
        ResetChallenge();
        IsPlayerVoted = false;
        this.Target = PlayerTarget.none;
    }
    public void ResetChallenge(){
        this.IsRequestForChallenge = false;
        this.IsChallengeAccepted = false;
    }
    #endregion
    #region MicroPhoneState
    /// <summary>
    /// On this player's turn the live mic changes and State flips between Speaking and Mute;
    /// otherwise only the next-turn default is stored. Example: turn 3, Index 5, Activity true sets
    /// only defaultMicrophoneActivity.
    /// </summary>
    public void SetMicrophoneActivity(bool Activity, int turn)
    {
        if (HealthState == PlayerHealthState.Dead) return;
        if (Index == turn)
        {
            _microphoneActivity = Activity;
            if (!_microphoneActivity && this.State == PlayerGameState.Speaking){
                this.State = PlayerGameState.Mute;
                return;
            }
            if (_microphoneActivity && this.State == PlayerGameState.Mute){
                this.State = PlayerGameState.Speaking;
                return;
            }
        }
        else
        {
            defaultMicrophoneActivity = Activity;
        }
    }

    /// <summary>
    /// Changes the live mic with no turn check and leaves the default alone.
    /// </summary>
    public void SetMicrophoneActivityAtNight(bool Activity)
    {
        if (HealthState == PlayerHealthState.Dead) {return;}
        _microphoneActivity = Activity;
        if (!Activity && this.State == PlayerGameState.Speaking)
        {
            this.State = PlayerGameState.Mute;
            return;
        }
        if (Activity && this.State == PlayerGameState.Mute)
        {
            this.State = PlayerGameState.Speaking;
        }
    }
    #endregion
    #endregion

    #region NightActions
    /// <summary>
    /// Clears day-only data before night: accusation, challenge flags and votes received;
    /// IsPlayerVoted and Target are left as they are.
    /// </summary>
    public void ReadyForNight()
    {
        this.IsPlayerAccused = false;
        this.IsPlayerUseChallenge = false;
        this.IsChallengeAccepted = false;
        this.IsRequestForChallenge = false;
        this.VotersToPlayer.Clear();
    }

    /// <summary>
    /// Resets State and turns the speaker back on for living players; the mic is left as it was.
    /// </summary>
    public void ReadyForDay()
    {
        if (this.HealthState == PlayerHealthState.Dead) {return;}
        this.State = PlayerGameState.none;
        this._speakerActivity = true;
    }

    /// <summary>
    /// Sets the live mic and speaker for a phase; turnedPlayer defaults to -1, which no byte Index
    /// can match, so in talking phases nobody gets the mic then.
    /// </summary>
    public void SetDefaultVoiceActivity(MafiaLogic.GameState gameState, int turnedPlayer = -1)
    {
        if (this.HealthState == PlayerHealthState.Dead) {return;}
        switch (gameState)
        {
            case (MafiaLogic.GameState.Inquiry):
            case (MafiaLogic.GameState.FinishGame):
                this._microphoneActivity = false;
                this._speakerActivity = true;
                break;
            case (MafiaLogic.GameState.DayTalking):
            case (MafiaLogic.GameState.Vindication):
            case (MafiaLogic.GameState.Execution):
                if (this.Index == turnedPlayer){
                    this._microphoneActivity = defaultMicrophoneActivity;}
                else{
                    this._microphoneActivity = false;}
                this._speakerActivity = true;
                break;
            case (MafiaLogic.GameState.Vote):
            case (MafiaLogic.GameState.FinalVote):
                this._microphoneActivity = false;
                this._speakerActivity = true;
                break;
            case (MafiaLogic.GameState.Night):
                // At night only the Bad team hears and speaks. Everyone else loses the speaker,
                // and their mic is turned off.
                if (this.Team == MafiaLogic.GameTeams.Bad)
                {
                    // Bad-team players use their stored default, e.g. a default of off gives Mute.
                    this._microphoneActivity = defaultMicrophoneActivity;
                    this._speakerActivity = true;
                    if (this._microphoneActivity){
                        this.State = PlayerGameState.Speaking;}
                    else{
                        this.State = PlayerGameState.Mute;}
                }
                else
                {
                    this._microphoneActivity = false;
                    this._speakerActivity = false;
                    this.State = PlayerGameState.none;
                }
                break;
        }

    }
    #endregion

    #endregion
}
