/*
 * Works out how long the current game phase should last from the linked MafiaLogic's state, day,
 * turn and player health. GetTimeLength adds a base duration for each state plus extra dialog time
 * on changes, and it remembers the last state it saw and the dead count. Because of that memory
 * the call has side effects: the extras are added only on the first call after a change, so a
 * second call in the same phase can return less.
 */
using System;
using System.Linq;

public class MafiaTimerManager
{
    /// <summary>
    /// Dead count at the last Night call; the dead-before-night extra is added only when the count
    /// has grown since.
    /// </summary>
    private int _deadCount = 0;
    private MafiaLogic _logic;
    /// <summary>
    /// Starts as Night, so a first call in any day state counts as a state change.
    /// </summary>
    private MafiaLogic.GameState _state = MafiaLogic.GameState.Night;

    private int _ShowRoleTime = 30000;
    private int _talkingTime = 7000;
    private int _challengeTime = 15000;
    private int _extraTalkingDialogTime = 3500;
    private int _voteTime = 5000;
    private int _extraVoteDialogTime = 5500;
    private int _extraNightStartDialogTime = 4000;
    private int _extraDeadBeforeNightDialogTime = 5000;
    private int _nightTime = 30000;
    private int _nightEventTime = 5000;
    private int _inquiryVoteTime = 5000;
    private int _inquiryResultTime = 5000;

    /// <summary>
    /// Overrides seven durations; the show-role time and the extra dialog times keep their
    /// defaults.
    /// </summary>
    public MafiaTimerManager(MafiaLogic logic, int talkingTime, int challengeTime, int voteTime, int nightTime, int nightEventTime, int inquiryVoteTime, int inquiryResultTime)
    {
        _logic = logic;   
        _talkingTime = talkingTime;
        _challengeTime = challengeTime;
        _voteTime = voteTime;
        _nightTime = nightTime;
        _nightEventTime = nightEventTime;
        _inquiryVoteTime = inquiryVoteTime;
        _inquiryResultTime = inquiryResultTime;
    }
    public MafiaTimerManager(MafiaLogic logic)
    {
        _logic = logic;
    }

    public int GetTimeLengthShowRole()
    {
        return _ShowRoleTime;
    }
    public int GetTimeLength()
    {
        int timeLength = 0;
        switch(_logic.gameState)
        {
            case(MafiaLogic.GameState.DayTalking):
            case(MafiaLogic.GameState.Vindication):
            case(MafiaLogic.GameState.Execution):
                timeLength += _talkingTime;
                // Intro extra only on the first call after a state change, and only on day 0.
                if (_logic.gameState != _state && _logic.Day == 0)
                    timeLength += _extraTalkingDialogTime;
                // Inquiry vote time is added when inquiry access is shown and the day is past
                // dayAccessToTarget.
                if (_logic.GetShowInquiryAccess() && _logic.Day > _logic.dayAccessToTarget){
                    timeLength += _inquiryVoteTime;
                }
                // When the player in turn holds the challenge, the whole sum is replaced: with
                // defaults, 7000 + 3500 on day 0 becomes 15000.
                if (_logic.PlayerChallenge != null && _logic.turn == _logic.PlayerChallenge.Index){
                    timeLength = _challengeTime;
                    }
                break;
            case(MafiaLogic.GameState.Vote):
            case(MafiaLogic.GameState.FinalVote):
                timeLength += _voteTime;
                // First call after a change adds the dialog extra, e.g. 5000 + 5500 = 10500;
                // repeat calls in the same state give 5000.
                if (_logic.gameState != _state)
                    timeLength += _extraVoteDialogTime;
                break;
            case(MafiaLogic.GameState.Inquiry):
                    timeLength += _nightEventTime;
                    timeLength += _inquiryVoteTime;
                break;
            case(MafiaLogic.GameState.Night):
                timeLength += _nightTime;
                timeLength += _extraNightStartDialogTime;
                // Extra is added only when more players are dead than at the last Night call, then
                // the new count is kept; with defaults 30000 + 4000 + 5000 = 39000.
                int deadPlayersCount = _logic.Players.Where(p => p.HealthState == Mafia_Player.PlayerHealthState.Dead).Count();
                if (_deadCount < deadPlayersCount)
                {
                    timeLength += _extraDeadBeforeNightDialogTime;
                    _deadCount = deadPlayersCount;
                }
                break;
            default:
                break;
        }
        // Recorded on every call, including states that return 0.
        _state = _logic.gameState;
        return timeLength;
    }

    public int GetInwuiryResultTime(){
        return _inquiryResultTime;
    }
}
