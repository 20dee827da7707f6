/*
 * Runs a Mafia party game as a phase machine over a fixed list of players whose roles are dealt at
 * construction. The phases cycle DayTalking, Vote, Vindication, FinalVote, Execution, Night,
 * Inquiry and back to DayTalking. turnOrder holds the speakers or candidates of the current phase,
 * and EndPlayerTurn pops its head. When turnOrder empties, GameStateManager steps to the next
 * phase, whose Start_ method rebuilds the order. Night ends only through EndNight, which
 * increments Day and resolves the stored role effects into deaths before moving on.
 * CheckFinishGame runs at every step and, once a team wins, freezes the state at FinishGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class MafiaLogic
{
    public enum MafiaNightAct: int
    {
        none = 0,
        Shoot = 1,
        Negotiation = 2,
        Both = 3
    }
    /// <summary>
    /// Day counter, starting at 0 and incremented only in EndNight. Day 0 skips voting and blocks
    /// challenges, and the value picks the rotation used by GenerateTurnOrder.
    /// </summary>
    public byte Day;
    /// <summary>
    /// The numeric order is the phase cycle: GameStateManager adds 1 and wraps anything past
    /// Inquiry back to DayTalking. So none (-1) first advances to DayTalking, and FinishGame is
    /// only set directly by CheckFinishGame, never reached by stepping.
    /// </summary>
    public enum GameState : int
    {
        DayTalking = 0,
        Vote = 1,
        Vindication = 2,
        FinalVote = 3,
        Execution = 4,
        Night = 5,
        Inquiry = 6,
        FinishGame = 7,
        none = -1,
        // The UI's name for the day's talk.
        Day = DayTalking
    }
    /// <summary>
    /// Set when an Armored player is still alive after ending his Execution turn, meaning the
    /// shield absorbed the execution; cleared again in EndNight.
    /// </summary>
    public bool IsArmoredLostHisSheild = false;
    public enum GameTeams : int
    {
        None = -1,
        Good = 0,
        Bad = 1
    }

    //GameProperties
    public Mafia_Player PlayerChallenge { get; private set; } = null;
    public IReadOnlyList<Mafia_Player> Players => players;

    /// <summary>
    /// Builds a fresh list with one snapshot per player, in player order, passing this game so each
    /// snapshot can read game state.
    /// </summary>
    public List<MafiaPlayerSnapshot> GetPlayersSnapshot()
    {
        List<MafiaPlayerSnapshot> snaps = new List<MafiaPlayerSnapshot>();
        foreach (Mafia_Player p in players)
            snaps.Add(p.GetSnapshot(this));

        return snaps;
    }

    /// <summary>
    /// Players currently over the vote threshold; rebuilt by TakePlayersToVindicationByVotes and
    /// emptied again at FinalVote, Execution and Night.
    /// </summary>
    private List<Mafia_Player> accusedsPlayers = new List<Mafia_Player>();
    private List<Mafia_Player> players = new List<Mafia_Player>();
    private List<Mafia_Player> DadTeam = new List<Mafia_Player>();
    /// <summary>
    /// Head entry is the current speaker or vote candidate; emptying the list is what lets
    /// GameStateManager advance the phase.
    /// </summary>
    private List<int> turnOrder = new List<int>();
    /// <summary>
    /// Copy of the latest day order, kept so the Vote phase can walk the same players as candidates
    /// after DayTalking has consumed turnOrder.
    /// </summary>
    private List<int> turnOrderInVoteState = new List<int>();
    /// <summary>
    /// Indices of accused players in the order they crossed the threshold; Vindication and
    /// FinalVote use it as their speaking order.
    /// </summary>
    private List<int> accusedsPlayersTurn = new List<int>();
    public GameTeams FinishGame { get; private set; } = GameTeams.None;
    public GameState gameState { get; private set; } = GameState.none;
    public int turn { get; private set; } = -1;
    /// <summary>
    /// Indices of players killed by shot or execution; cleared when a night starts and when
    /// EndInquiry runs.
    /// </summary>
    public List<byte> DeadPlayersAtAnyState = new List<byte>();
    /// <summary>
    /// ChallengeRequest refuses any request while Day is below this value, so no challenges happen
    /// on Day 0.
    /// </summary>
    public readonly byte dayAccessToTarget = 1;
    /// <summary>
    /// Item1 records that a negotiation was started at night; Item2 records that
    /// IsNegotiateHappened has already reported it once.
    /// </summary>
    public (bool, bool) NegotiateState = (false, false);
    public MafiaNightAct mafiaNightAct = MafiaNightAct.none;
    private Random random = new Random();
    private int CurrentNight = 0;
    public bool MafiaActAtNight = false;
    private Mafia_Player TrialPlayer;
    private MafiaInquiry _inquiry;
    public bool showInquiryAccess = false;
    private MafiaTimerManager _timeManager;

    /// <summary>
    /// Both helpers are created before GameStateManager runs, because that first call steps from
    /// none into DayTalking for Day 0. The default list deals 10 roles, 7 Good and 3 Bad.
    /// </summary>
    public MafiaLogic(List<Mafia_Player.PlayerRole> DifferentPlayersRole = null, bool DebugMode = false)
    {
        _inquiry = new MafiaInquiry(this);
        DifferentPlayersRole ??= new List<Mafia_Player.PlayerRole>()
        {
            Mafia_Player.PlayerRole.Citizen,
            Mafia_Player.PlayerRole.Citizen,
            Mafia_Player.PlayerRole.Armored,
            Mafia_Player.PlayerRole.Sniper,
            Mafia_Player.PlayerRole.Reporter,
            Mafia_Player.PlayerRole.Detective,
            Mafia_Player.PlayerRole.Doctor,
            Mafia_Player.PlayerRole.Mafia,
            Mafia_Player.PlayerRole.Negotiator,
            Mafia_Player.PlayerRole.Godfather
        };
        _timeManager = new MafiaTimerManager(this);

        // set rol and number of players
        SetupPlayersAndRoles(DifferentPlayersRole, DebugMode);

        GameStateManager();
    }

    /// <summary>
    /// Creates one player per entry, so players[i].Index == i. The rest of the class relies on this
    /// when it indexes players by a player index. Normal mode deals roles randomly; DebugMode gives
    /// player i the role at position i.
    /// </summary>
    public void SetupPlayersAndRoles(List<Mafia_Player.PlayerRole> rolesConfig, bool DebugMode)
    {
        players.Clear();

        int playerCount = rolesConfig.Count;

        // duplicate roles
        List<Mafia_Player.PlayerRole> RolesList = new List<Mafia_Player.PlayerRole>(rolesConfig);

        for (byte i = 0; i < playerCount; i++)
        {
            Mafia_Player player = new Mafia_Player();
            player.Index = i;

            // Assume for role
            int randomIndex = random.Next(0, RolesList.Count);
            Mafia_Player.PlayerRole AssumedRole;
            if (DebugMode)
            {
                AssumedRole = RolesList[i];
                player.SetRole(this, AssumedRole);
            }
            else
            {
                AssumedRole = RolesList[randomIndex];
                player.SetRole(this, AssumedRole);

                // Remove from duplicate roles
                RolesList.RemoveAt(randomIndex);
            }

            players.Add(player);
        }

        RolesList.Clear();
        // Empties the caller's list as well, so a list passed in cannot be reused for another
        // game.
        rolesConfig.Clear();
    }


    /// <summary>
    /// Maps each known role to its side; any role not listed here gets None and is counted by
    /// neither side in CheckFinishGame.
    /// </summary>
    public GameTeams GetTeamForRole(Mafia_Player.PlayerRole role)
    {
        switch (role)
        {
            case Mafia_Player.PlayerRole.Citizen:
            case Mafia_Player.PlayerRole.Armored:
            case Mafia_Player.PlayerRole.Sniper:
            case Mafia_Player.PlayerRole.Doctor:
            case Mafia_Player.PlayerRole.Detective:
            case Mafia_Player.PlayerRole.Reporter:
                return GameTeams.Good;

            case Mafia_Player.PlayerRole.Godfather:
            case Mafia_Player.PlayerRole.Negotiator:
            case Mafia_Player.PlayerRole.Mafia:
                return GameTeams.Bad;
        }

        return GameTeams.None;
    }

    //Gameplay
    private void GenerateTurnOrder(int dayIndex)
    {
        // Orders living players by index, then rotates by dayIndex % 4. Example with alive
        // [0,2,3,5,7] (n=5, mid=2): mode 0 gives 0,2,3,5,7; mode 1 starts at position 4 going
        // down, giving 7,5,3,2,0; mode 2 starts at position 2 going up, giving 3,5,7,0,2; mode 3
        // starts at position 1 going down, giving 2,0,7,5,3.
        var alivePlayers = players
            .Where(p => p.HealthState == Mafia_Player.PlayerHealthState.Alive)
            .Select(p => p.Index)
            .OrderBy(i => i)
            .ToList();

        // With nobody alive, both orders are emptied and turn becomes -1.
        if (alivePlayers.Count == 0)
        {
            turnOrder.Clear();
            turnOrderInVoteState.Clear();
            turn = -1;
            return;
        }

        int n = alivePlayers.Count;

        int mode = dayIndex % 4;
        // Despite the name, true means walking positions upward (modes 0 and 2) and false means
        // walking downward (modes 1 and 3).
        bool isCounterClockwise = (mode % 2 == 0);

        int startPosition = 0;
        int mid = n / 2;

        switch (mode)
        {
            case 0: startPosition = 0; break;
            case 1: startPosition = n - 1; break;
            case 2: startPosition = mid; break;
            case 3: startPosition = mid - 1; break;
        }

        List<int> orderList = new List<int>(n);

        for (int i = 0; i < n; i++)
        {
            int currentIndex;

            if (isCounterClockwise)
            {
                currentIndex = (startPosition + i) % n;
            }
            else
            {
                // Adding n keeps the operand non-negative. For example, n=1 in mode 3 has start
                // -1, and (-1 - 0 + 1) % 1 = 0.
                currentIndex = (startPosition - i + n) % n;
            }

            orderList.Add(alivePlayers[currentIndex]);
        }

        turnOrder.Clear();
        turnOrderInVoteState.Clear();
        turnOrder.AddRange(orderList);
        // Both lists receive the same order; turnOrderInVoteState is only read back by
        // Start_Voting.
        turnOrderInVoteState.AddRange(orderList);

        turn = turnOrder[0];
    }

    /// <summary>
    /// Refreshes turn from the head of turnOrder when there is one; otherwise returns the last
    /// stored value.
    /// </summary>
    public int GetTurn()
    {
        if (turnOrder.Count > 0)
            turn = turnOrder[0];
        return turn;
    }
    /// <summary>
    /// The next player in line, or null when the current one is the last in the phase.
    /// </summary>
    public int? GetNextTurn()
    {
        if (turnOrder.Count > 1)
            return turnOrder[1];
        return null;
    }

    public List<byte> GetAllTurns()
    {
        return turnOrder.ConvertAll(i => (byte)i);
    }

    /// <summary>
    /// Only the player at the head of turnOrder can end a turn; anyone else gets false. Indexing
    /// turnOrder[0] needs a non-empty order. After the player's own EndTurn logic, the slot is
    /// either handed to an accepted challenger or removed. Then the phase may advance, per-player
    /// actions are reset, and the new head's turn is started.
    /// </summary>
    public bool EndPlayerTurn(byte playerIndex)
    {
        if (playerIndex == turnOrder[0])
        {
            Mafia_Player player = players.Find(p => p.Index == playerIndex);
            player.EndTurn(gameState, this);
            // Reaching this with the Armored player still alive during Execution means the
            // execution did not kill him.
            if (player.Role == Mafia_Player.PlayerRole.Armored && player.HealthState == Mafia_Player.PlayerHealthState.Alive && gameState == GameState.Execution)
            {
                IsArmoredLostHisSheild = true;
            }

            // The first time the turn ends with a challenger pending, the head is overwritten with
            // the challenger's index, so the challenger speaks in the same slot. When the
            // challenger then ends, Index equals turn, so the challenge is cleared and the slot
            // finally removed.
            if (PlayerChallenge != null && PlayerChallenge.Index != turn)
            {
                turnOrder[0] = (int)PlayerChallenge.Index;
            }
            else
            {
                PlayerChallenge = null;
                turnOrder.RemoveAt(0);
            }

            // The phase switch must come before the new head is read, because advancing rebuilds
            // turnOrder for the next phase.
            GameStateManager();
            ResetPlayersAction();
            if (turnOrder.Count > 0)
            {
                turn = turnOrder[0];
                players.Find(p => p.Index == turn).StartTurn(gameState);
            }
            return true;
        }

        return false;
    }
    /// <summary>
    /// Checks for a winner first, so a finished game never advances. Otherwise it steps to the next
    /// phase only when the current order has run out.
    /// </summary>
    private void GameStateManager()
    {
        CheckFinishGame();
        if (gameState == GameState.FinishGame)
            return;
        
        if (turnOrder.Count == 0)
        {
            // Example: Night (5) + 1 is Inquiry (6); Inquiry + 1 would be FinishGame (7), which
            // wraps to DayTalking.
            GameState newState = gameState + 1;
            if (newState > GameState.Inquiry)
                newState = GameState.DayTalking;

            DecidedForStates(newState);
        }
    }
    /// <summary>
    /// Starts the requested phase, then resets every microphone for the new state and speaker. A
    /// phase that produced no speakers is skipped by recursing into GameStateManager, except
    /// Inquiry, which waits for EndInquiring or EndInquiry.
    /// </summary>
    private void DecidedForStates(GameState newState)
    {
        switch (newState)
        {
            case GameState.Inquiry:
                Start_Inquiry();
                break;
            case GameState.DayTalking:
                Start_Day();
                break;
            case GameState.Vote:
                Start_Voting();
                break;
            case GameState.Vindication:
                Start_Vindication();
                break;
            case GameState.FinalVote:
                Start_FinalVote();
                break;
            case GameState.Execution:
                Start_Execution();
                break;
            case GameState.Night:
                Start_Night();
                break;
        }

        // set default microphone state
        foreach (Mafia_Player p in players)
            p.SetDefaultVoiceActivity(gameState, turn);

        if (turnOrder.Count == 0 && gameState != GameState.Inquiry)
            GameStateManager();
    }
    /// <summary>
    /// StartInquiry decides whether an inquiry is held; if it is not, the game goes straight to the
    /// day talk.
    /// </summary>
    private void Start_Inquiry()
    {
        if (gameState == GameState.Inquiry)
            return;
        // Set before the attempt, so it stays true even when the code falls back to Start_Day;
        // only EndInquiry turns it off.
        showInquiryAccess = true;

        if (_inquiry.StartInquiry())
        {
            gameState = GameState.Inquiry;

            turnOrder.Clear();
            GenerateTurnOrder(Day);

            // The order uses the same Day value as the following DayTalking, so both phases walk
            // players in the same sequence.
            turn = turnOrder.First();
        }
        else
        {
            Start_Day();
        }
    }
    private void Start_Day()
    {
        if (gameState == GameState.DayTalking)
            return;
        gameState = GameState.DayTalking;
        // The night's dead stay listed for the day's report; the list is cleared when the next night starts.

        turnOrder.Clear();
        GenerateTurnOrder(Day);

        // Relies on turn equalling a player index, since players[i].Index == i.
        players[turn].StartTurn(gameState);
    }
    /// <summary>
    /// Replays the day's speaking order so each living player in turn stands as the vote candidate;
    /// votes go to players[turn].
    /// </summary>
    private void Start_Voting()
    {
        if (gameState == GameState.Vote)
            return;

        // No vote on the first day: the game jumps directly to Night.
        if (Day == 0)
        {
            Start_Night();
            return;
        }

        gameState = GameState.Vote;
        turnOrder.Clear();
        turnOrder.AddRange(turnOrderInVoteState);
        turn = turnOrder.First();
    }
    /// <summary>
    /// Only accused players who are still alive speak, in the order they were accused. Clearing all
    /// votes lets FinalVote count afresh; with no accused players, the phase is skipped by
    /// DecidedForStates.
    /// </summary>
    private void Start_Vindication()
    {
        if (gameState == GameState.Vindication)
            return;

        gameState = GameState.Vindication;

        turnOrder.Clear();
        turnOrder.AddRange(accusedsPlayersTurn.Where(i => players[i].HealthState == Mafia_Player.PlayerHealthState.Alive));

        for (int i = 0; i < players.Count; i++)
            players[i].VotersToPlayer.Clear();
    }
    private void Start_FinalVote()
    {
        if (gameState == GameState.FinalVote)
            return;

        gameState = GameState.FinalVote;

        turnOrder.Clear();
        turnOrder.AddRange(accusedsPlayersTurn.Where(i => players[i].HealthState == Mafia_Player.PlayerHealthState.Alive));

        for (int i = 0; i < Players.Count; i++)
            players[i].VotersToPlayer.Clear();

        // Emptied so the final vote re-accumulates accusations. IsPlayerAccused flags stay set,
        // and VotingToPlayers uses them to stop accused players from voting.
        accusedsPlayers.Clear();
    }
    /// <summary>
    /// Picks at most one player for trial from the final-vote counts and makes that player the
    /// phase's only turn. The player's EndTurn handles the execution itself. With no trial player,
    /// turnOrder stays empty and DecidedForStates moves on to Night.
    /// </summary>
    private void Start_Execution()
    {
        if (gameState == GameState.Execution)
            return;

        gameState = GameState.Execution;
        turnOrder.Clear();

        // Threshold is half the living players with no votes against them, plus one. Example: 9
        // alive with A (5 votes) and B (4 votes) leaves 7 unvoted, so 7/2+1 = 4, and both qualify.
        int minimumVoteForAccusing = GetAverageOfPlayers(players.Where(p => p.HealthState == Mafia_Player.PlayerHealthState.Alive && p.VotersToPlayer.Count == 0).Count());
        accusedsPlayers = players.Where(p => p.VotersToPlayer.Count >= minimumVoteForAccusing).OrderBy(p => p.VotersToPlayer.Count).ToList();

        // Sorted ascending, so the last entry has the most votes. A sole qualifier is tried;
        // otherwise the top player is tried only with strictly more votes than the runner-up. In
        // the example, A (5) beats B (4); a 4–4 tie sends nobody to trial.
        if (accusedsPlayers.Count == 1)
        {
            turnOrder.Add((int)accusedsPlayers[0].Index);
            TrialPlayer = accusedsPlayers[0];
        }
        else if (accusedsPlayers.Count > 1 && accusedsPlayers[accusedsPlayers.Count - 1].VotersToPlayer.Count > accusedsPlayers[accusedsPlayers.Count - 2].VotersToPlayer.Count)
        {
            turnOrder.Add((int)accusedsPlayers.Last().Index);
            TrialPlayer = accusedsPlayers.Last();
        }

        // Every other player who received votes gets a court appearance counted and loses the
        // accused mark.
        foreach (Mafia_Player p in players)
        {
            if (p != TrialPlayer && p.VotersToPlayer.Count > 0)
            {
                p.JoinToCourtTime++;
                p.IsPlayerAccused = false;
                p.State = Mafia_Player.PlayerGameState.none;
            }
        }
        accusedsPlayers.Clear();
    }
    /// <summary>
    /// Clears the day's deaths and accusations, deals the gun, and queues every player, dead ones
    /// included, before calling ReadyForNight on each.
    /// </summary>
    private void Start_Night()
    {
        if (gameState == GameState.Night)
            return;

        gameState = GameState.Night;
        ChangeMafiaNightActMode(MafiaNightAct.none);
        DeadPlayersAtAnyState.Clear();
        accusedsPlayersTurn.Clear();
        accusedsPlayers.Clear();

        turnOrder.Clear();
        // Dealt before ReadyForNight runs, so each player's night preparation already sees the
        // current gun holder.
        SetGunToCurrectPlayer();
        foreach (Mafia_Player p in players)
        {
            turnOrder.Add((int)p.Index);
            p.ReadyForNight();
        }

        // Once any negotiation has started, every later night re-enables the Reporter's report
        // action; the cast assumes the Reporter's RoleAction is a Mafia_ReporterAction.
        if (NegotiateState.Item1)
        {
            Mafia_Player Reporter = players.Find(t => t.Role == Mafia_Player.PlayerRole.Reporter);
            if (Reporter != null)
                ((Mafia_ReporterAction)Reporter.RoleAction).CanReportAct = true;
        }

        if (turnOrder.Count > 0)
            turn = turnOrder[0];
    }
    /// <summary>
    /// A result, once set, is never recomputed. Good wins when no Bad player is alive; otherwise
    /// Bad wins as soon as living Bad players are at least as many as living Good ones. For
    /// example, 3 against 3 goes to Bad. Players with a None team count for neither side.
    /// </summary>
    private void CheckFinishGame()
    {
        if (FinishGame != GameTeams.None)
            return;

        int GoodPlayersCount = players.Where(p => p.Team == GameTeams.Good && p.HealthState == Mafia_Player.PlayerHealthState.Alive).Count();
        int BadPlayersCount = players.Where(p => p.Team == GameTeams.Bad && p.HealthState == Mafia_Player.PlayerHealthState.Alive).Count();
        if (BadPlayersCount == 0)
        {
            FinishGame = GameTeams.Good;
            gameState = GameState.FinishGame;

            foreach (Mafia_Player p in players)
            {
                if (p.HealthState == Mafia_Player.PlayerHealthState.Alive)
                    p.State = Mafia_Player.PlayerGameState.none;
            }
        }
        else if (BadPlayersCount >= GoodPlayersCount)
        {
            FinishGame = GameTeams.Bad;
            gameState = GameState.FinishGame;

            foreach (Mafia_Player p in players)
            {
                if (p.HealthState == Mafia_Player.PlayerHealthState.Alive)
                    p.State = Mafia_Player.PlayerGameState.none;
            }
        }
    }

    /// <summary>
    /// Closes the inquiry by emptying its order and advancing, which leads to DayTalking;
    /// EndInquiry does the same but also resets the inquiry flags and the death list.
    /// </summary>
    public bool EndInquiring()
    {
        if (gameState == GameState.Inquiry)
        {
            turnOrder.Clear();
            GameStateManager();
            return true;
        }
        return false;
    }

    public List<byte> GetDeadPlayersAtNight()
    {
        // Returns the field itself, so callers see later additions and clears.
        return DeadPlayersAtAnyState;
    }

    public bool VoteForInquiry(byte playerIndex)
    {
        return _inquiry.GetVote(playerIndex);
    }
    public MafiaInquiryResult GetInquiryVoteCount()
    {
        return _inquiry.GetInquiryVoteCount();
    }

    public MafiaInquiryResult GetInquiryResult()
    {
        return _inquiry.GetInquiryResult();
    }
    public void EndInquiry()
    {
        if (gameState == GameState.Inquiry)
        {
            showInquiryAccess = false;
            DeadPlayersAtAnyState.Clear();
            turnOrder.Clear();
            foreach (Mafia_Player player in Players)
                player.IsPlayerVoted = false;

            GameStateManager();
            return;
        }
    }
    public bool GetShowInquiryAccess()
    {
        return showInquiryAccess;
    }

    /// <summary>
    /// A request needs a living player, Day 1 or later, DayTalking, no active challenge, and a
    /// player who is not the current speaker and has neither used nor already sent a challenge.
    /// </summary>
    public bool ChallengeRequest(byte playerIndex)
    {
        if (players[playerIndex].HealthState == Mafia_Player.PlayerHealthState.Dead || Day < dayAccessToTarget)
            return false;

        if (playerIndex != turn && !players[playerIndex].IsPlayerUseChallenge && !players[playerIndex].IsRequestForChallenge && PlayerChallenge == null && gameState == GameState.DayTalking)
        {
            players[playerIndex].IsRequestForChallenge = true;
            return true;
        }
        return false;
    }
    /// <summary>
    /// A request can be withdrawn only before it is accepted.
    /// </summary>
    public bool CancelChallenge(byte playerIndex)
    {
        if (players[playerIndex].HealthState == Mafia_Player.PlayerHealthState.Dead)
            return false;

        if (!players[playerIndex].IsChallengeAccepted)
        {
            players[playerIndex].IsRequestForChallenge = false;
            return true;
        }

        return false;
    }
    /// <summary>
    /// Only the current speaker can accept, and only a pending, unused request while no other
    /// challenge is active. Accepting marks the challenge as used and resets every other player's
    /// challenge state.
    /// </summary>
    public bool AcceptChallengeRequest(byte PlayerAcceptorIndex, byte PlayerApplicantorIndex)
    {
        if (players[PlayerAcceptorIndex].HealthState == Mafia_Player.PlayerHealthState.Dead || players[PlayerApplicantorIndex].HealthState == Mafia_Player.PlayerHealthState.Dead)
            return false;
        if (turn == PlayerAcceptorIndex && !players[PlayerApplicantorIndex].IsPlayerUseChallenge && players[PlayerApplicantorIndex].IsRequestForChallenge && PlayerChallenge == null)
        {
            players[PlayerApplicantorIndex].IsChallengeAccepted = true;
            players[PlayerApplicantorIndex].IsPlayerUseChallenge = true;
            PlayerChallenge = players[PlayerApplicantorIndex];

            foreach (Mafia_Player player in players)
            {
                if (player != PlayerChallenge)
                    player.ResetChallenge();
            }
        }

        // Reports the applicant's accepted flag, so it also returns true for a challenge accepted
        // earlier.
        return players[PlayerApplicantorIndex].IsChallengeAccepted;
    }

    public bool IsPlayerInAccuseds(byte playerIndex)
    {
        Mafia_Player player = players.Find(p => p.Index == playerIndex);
        return accusedsPlayers.Contains(player);
    }

    /// <summary>
    /// Adds the voter to the current candidate's voters and rechecks the accusation threshold. The
    /// FinalVote branch also bars accused voters. It returns whether the voter is now among the
    /// candidate's voters, so a repeated vote also yields true.
    /// </summary>
    public bool VotingToPlayers(byte VoterPlayerIndex)
    {
        if (players[VoterPlayerIndex].HealthState == Mafia_Player.PlayerHealthState.Dead)
            return false;

        if (gameState == GameState.Vote)
        {
            if (VoterPlayerIndex != turn && !players[turn].VotersToPlayer.Contains(players[VoterPlayerIndex]))
            {
                players[VoterPlayerIndex].IsPlayerVoted = true;
                players[turn].VotersToPlayer.Add(players[VoterPlayerIndex]);
                TakePlayersToVindicationByVotes(players[turn]);
            }
        }
        else if (gameState == GameState.FinalVote && !players[VoterPlayerIndex].IsPlayerAccused && VoterPlayerIndex != turn && !players[turn].VotersToPlayer.Contains(players[VoterPlayerIndex]))
        {
            players[VoterPlayerIndex].IsPlayerVoted = true;
            players[turn].VotersToPlayer.Add(players[VoterPlayerIndex]);
            TakePlayersToVindicationByVotes(players[turn]);
        }
        return players[turn].VotersToPlayer.Contains(players[VoterPlayerIndex]);
    }
    /// <summary>
    /// No phase check: it removes the voter from the current candidate in any phase and
    /// re-evaluates the threshold.
    /// </summary>
    public bool CancelVote(byte VoterPlayerIndex)
    {
        if (players[VoterPlayerIndex].HealthState == Mafia_Player.PlayerHealthState.Dead)
            return false;

        if (players[turn].VotersToPlayer.Contains(players[VoterPlayerIndex]))
        {
            players[VoterPlayerIndex].IsPlayerVoted = false;
            players[turn].VotersToPlayer.Remove(players[VoterPlayerIndex]);
            TakePlayersToVindicationByVotes(players[turn]);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Threshold is half the living players, rounded down. With 9 alive, 4 votes accuse a player;
    /// if a cancel drops the count below 4, the accusation and its queued turn are withdrawn.
    /// </summary>
    private void TakePlayersToVindicationByVotes(Mafia_Player player)
    {
        int amount = players.Where(p => p.HealthState == Mafia_Player.PlayerHealthState.Alive).Count() / 2;
        if (player.VotersToPlayer.Count >= amount && !accusedsPlayers.Contains(player))
        {
            player.IsPlayerAccused = true;
            accusedsPlayers.Add(player);
            accusedsPlayersTurn.Add((int)player.Index);
        }
        else if (player.VotersToPlayer.Count < amount && accusedsPlayers.Contains(player))
        {
            player.IsPlayerAccused = false;
            accusedsPlayers.Remove(player);
            accusedsPlayersTurn.Remove((int)player.Index);
        }
    }
    /// <summary>
    /// Integer half plus one: 7 gives 4, 8 gives 5.
    /// </summary>
    private int GetAverageOfPlayers(int playerCount) => playerCount / 2 + 1;

    //TARGET
    public bool CanPlayerShowSticker(byte playerIndex)
    {
        // Any living player other than the current speaker may show a sticker.
        if (players[playerIndex].HealthState == Mafia_Player.PlayerHealthState.Dead || playerIndex == turn)
            return false;
        else return true;
    }
    /// <summary>
    /// Only the current speaker, while Speaking or Mute, can set a target. TargetMode is cast to
    /// PlayerTarget without a range check.
    /// </summary>
    public bool ChangePlayerTarget(byte SelectorPlayerIndex, byte SelectedPlayerIndex, byte TargetMode)
    {
        if (players[SelectorPlayerIndex].HealthState == Mafia_Player.PlayerHealthState.Dead)
            return false;

        if (turn == SelectorPlayerIndex)
        {
            if (players[turn].State == Mafia_Player.PlayerGameState.Speaking || players[turn].State == Mafia_Player.PlayerGameState.Mute)
            {
                Mafia_Player.PlayerTarget target = (Mafia_Player.PlayerTarget)TargetMode;
                players[SelectedPlayerIndex].SetTarget(target);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// During DayTalking, Vindication and Execution anyone may toggle, with turn passed along. At
    /// Night only Bad team members may toggle, through the night variant.
    /// </summary>
    public bool MicroPhoneActivity(byte PlayerIndex, bool Activity)
    {
        if (gameState == GameState.DayTalking || gameState == GameState.Vindication || gameState == GameState.Execution)
        {
            players[PlayerIndex].SetMicrophoneActivity(Activity, turn);
            return true;
        }

        if (players[PlayerIndex].Team == GameTeams.Bad && gameState == GameState.Night)
        {
            players[PlayerIndex].SetMicrophoneActivityAtNight(Activity);
            return true;
        }

        return false;
    }
    public bool GetPlayerMicrophoneActivity(byte PlayerIndex)
    {
        return players[PlayerIndex].MicrophoneActivityValue;
    }

    public bool GetPlayerSpeakerActivity(byte PlayerIndex)
    {
        return players[PlayerIndex].SpeakerActivityValue;
    }

    /// <summary>
    /// Returns null outside Night or when the actor's role has no night action left; otherwise
    /// returns the role's own result.
    /// </summary>
    public NightActionResult SubmitNightTarget(byte actorIndex, byte targetIndex)
    {
        if (gameState == GameState.Night)
        {
            if(players[actorIndex].RoleAction.IsRoleActiveForNight())
                return players[actorIndex].RoleAction.RoleExecute(players[targetIndex]);
        }
        
        return null;
    }

    /// <summary>
    /// Unlike SubmitNightTarget, outside Night it returns an empty result object instead of null.
    /// </summary>
    public NightActionResult CancelNightTarget(byte actorIndex, byte targetIndex)
    {
        if (gameState == GameState.Night)
        {
            return players[actorIndex].RoleAction.CancelNightTarget(players[targetIndex]);
        }
        return new NightActionResult();
    }

    /// <summary>
    /// Must run after the night's actions are submitted. It prepares players for day, increments
    /// Day, turns stored effects into deaths, then advances to Inquiry. The night mode and the
    /// Armored flag are cleared last.
    /// </summary>
    public bool EndNight()
    {
        if (gameState == GameState.Night)
        {
            foreach (Mafia_Player player in players)
                player.ReadyForDay();

            Day++;
            // Runs before the night's deaths are applied; GameStateManager checks again afterwards
            // and can end the game on those deaths.
            CheckFinishGame();
            RunActsByOrder();
            turnOrder.Clear();
            GameStateManager();
            ResetPlayersAction();
            ResetPlayersNightActions();
            mafiaNightAct = MafiaNightAct.none;
            IsArmoredLostHisSheild = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Scans in player order for the first living Bad player holding the gun; 255 means nobody
    /// holds it.
    /// </summary>
    public byte GetGunmanMafia()
    {
        foreach (Mafia_Player player in players)
        {
            if (player.Team == GameTeams.Bad && (player.RoleAction is Mafia_GodfatherAction godfather && godfather.IsRoleHasGun ||
                                                player.RoleAction is Mafia_NegotiationAction negotiation && negotiation.IsRoleHasGun ||
                                                player.RoleAction is Mafia_MafiaAction mafia && mafia.IsRoleHasGun))
            {
                if(player.HealthState == Mafia_Player.PlayerHealthState.Alive)
                return player.Index;
            }
        }
        return 255;
    }

    /// <summary>
    /// Resolves effects one player at a time in index order. A shot that kills the gun holder
    /// re-deals the gun partway through the loop. The action reset afterwards keeps effects from
    /// carrying into the next night.
    /// </summary>
    private void RunActsByOrder()
    {
        List<Mafia_Player> ActsOrder = players.Where(p => p.RoleAction.Effects.Count > 0).ToList();

        foreach(Mafia_Player player in ActsOrder)
        {
            bool healed = player.RoleAction.Effects.Contains(NightEffect.Healed);
            bool killedByMafia = player.RoleAction.Effects.Contains(NightEffect.Killed);
            bool killedBySniper = player.RoleAction.Effects.Contains(NightEffect.KilledBySniper);

            HandlePlayersEfffects(player, healed, killedByMafia, killedBySniper);
        }

        ResetPlayersNightActions();
        ActsOrder.Clear();
    }

    /// <summary>
    /// A heal blocks either kind of shot. A Mafia shot kills any unhealed target. A sniper shot
    /// kills an unhealed Bad target, except the Godfather, on whom it has no effect.
    /// </summary>
    private void HandlePlayersEfffects(Mafia_Player target, bool healed, bool killedByMafia, bool killedBySniper)
    {
        if (killedByMafia || killedBySniper)
        {
            if (!healed)
            {
                if((target.Team == GameTeams.Bad && killedBySniper && target.Role != Mafia_Player.PlayerRole.Godfather) || killedByMafia)
                {
                    KillPlayerByShot(target);
                }
            }

            // Shooting a Good player kills the Sniper instead, whether or not the target was
            // healed.
            if (target.Team == GameTeams.Good && killedBySniper)
            {
                Mafia_Player Sniper = players.Find(p => p.Role == Mafia_Player.PlayerRole.Sniper);
                KillPlayerByShot(Sniper);
            }
        }
    }

    public void ChangeMafiaNightActMode(MafiaNightAct newAct)
    {
        mafiaNightAct = newAct;
    }

    /// <summary>
    /// Only valid at Night; it sets the mode and records that a negotiation started, which later
    /// nights read in Start_Night.
    /// </summary>
    public void StartNegotiation()
    {
        if (gameState == GameState.Night)
        {
            mafiaNightAct = MafiaNightAct.Negotiation;
            NegotiateState.Item1 = true;
        }
    }

    /// <summary>
    /// Returns true only on the first call after a negotiation starts; later calls return false.
    /// </summary>
    public bool IsNegotiateHappened()
    {
        if (NegotiateState.Item1 && !NegotiateState.Item2)
        {
            NegotiateState.Item2 = true;
            return true;
        }
        return false;
    }

    private void ResetPlayersNightActions()
    {
        foreach (Mafia_Player player in players)
            player.RoleAction.ResetAction();
    }
    /// <summary>
    /// Takes the gun from every living Bad gun-capable player, then gives it to the one with the
    /// highest GetGunPiority. Nothing is given when none is alive.
    /// </summary>
    private void SetGunToCurrectPlayer()
    {
        var badPlayers = players
        .Where(p => p.HealthState == Mafia_Player.PlayerHealthState.Alive &&
                    p.Team == GameTeams.Bad && 
                    p.RoleAction is Mafia_GodfatherAction or Mafia_MafiaAction or Mafia_NegotiationAction)
        .ToList();

        foreach (Mafia_Player player in badPlayers)
        {
            if (player.RoleAction is Mafia_GodfatherAction godfather)
                godfather.IsRoleHasGun = false;

            if (player.RoleAction is Mafia_MafiaAction mafia)
                mafia.IsRoleHasGun = false;

            if (player.RoleAction is Mafia_NegotiationAction negotiation)
                negotiation.IsRoleHasGun = false;
        }

        // OrderByDescending is stable, so equal priorities go to the earliest player index.
        Mafia_Player currPlayer = badPlayers.OrderByDescending(p =>
        {
            if (p.RoleAction is Mafia_GodfatherAction godfather)
                return godfather.GetGunPiority;

            if (p.RoleAction is Mafia_MafiaAction mafia)
                return mafia.GetGunPiority;

            if (p.RoleAction is Mafia_NegotiationAction negotiation)
                return negotiation.GetGunPiority;

            return 0;
        }).FirstOrDefault();

        if (currPlayer == null)
            return;

        if (currPlayer.RoleAction is Mafia_GodfatherAction gf)
            gf.IsRoleHasGun = true;

        if (currPlayer.RoleAction is Mafia_MafiaAction md)
            md.IsRoleHasGun = true;

        if (currPlayer.RoleAction is Mafia_NegotiationAction ngt)
            ngt.IsRoleHasGun = true;
    }
    /// <summary>
    /// Forwards the mode change only when the player's role is the negotiator action; other roles
    /// get None.
    /// </summary>
    public NightEffect ChangeNegotiatorAct(byte index, NightEffect newEffect)
    {
        if(players[index].RoleAction is Mafia_NegotiationAction NegotiationRole)
            return NegotiationRole.ChangeActMode(newEffect);

        return NightEffect.None;
    }
    public bool GetNightActActivity(byte index)
    {
        return players[index].RoleAction.IsRoleActiveForNight();
    }

    private void ResetPlayersAction()
    {
        foreach (Mafia_Player player in players)
            player.ResetActions();
    }
    /// <summary>
    /// Marks the player dead by shot and records the death. If the victim held the gun, it is
    /// re-dealt.
    /// </summary>
    private void KillPlayerByShot(Mafia_Player player)
    {
        player.HealthState = Mafia_Player.PlayerHealthState.Dead;
        player.State = Mafia_Player.PlayerGameState.KilledByShot;

        bool PlayerHadGun = false;

        if (player.RoleAction is Mafia_GodfatherAction godfather && godfather.IsRoleHasGun)
        {
            PlayerHadGun = true;
            godfather.IsRoleHasGun = false;
        }
        else if (player.RoleAction is Mafia_MafiaAction mafia && mafia.IsRoleHasGun)
        {
            PlayerHadGun = true;
            mafia.IsRoleHasGun = false;
        }
        else if (player.RoleAction is Mafia_NegotiationAction negotiation && negotiation.IsRoleHasGun)
        {
            PlayerHadGun = true;
            negotiation.IsRoleHasGun = false;
        }

        // Re-dealt after HealthState is set to Dead, so the victim is excluded from the new
        // holder's candidates.
        if (PlayerHadGun)
            SetGunToCurrectPlayer();

        DeadPlayersAtAnyState.Add(player.Index);
    }

    /// <summary>
    /// An Armored player with a shield survives once, losing the shield; everyone else dies and is
    /// listed among the dead.
    /// </summary>
    public void KillPlayerByExecution(Mafia_Player player)
    {
        if (player.RoleAction is Mafia_ArmoredAction armored)
        {
            if (armored.HasSheild)
            {
                armored.HasSheild = false;
                player.State = Mafia_Player.PlayerGameState.none;
            }
            else
            {
                DeadPlayersAtAnyState.Add(player.Index);
                player.State = Mafia_Player.PlayerGameState.Killed;
                player.HealthState = Mafia_Player.PlayerHealthState.Dead;
            }
        }
        else
        {
            DeadPlayersAtAnyState.Add(player.Index);
            player.State = Mafia_Player.PlayerGameState.Killed;
            player.HealthState = Mafia_Player.PlayerHealthState.Dead;
        }

        // The gun is only taken away here, not passed on; Start_Night deals it again at the start
        // of the next night.
        if (player.RoleAction is Mafia_GodfatherAction godfather && godfather.IsRoleHasGun)
        {
            godfather.IsRoleHasGun = false;
        }
        else if (player.RoleAction is Mafia_MafiaAction mafia && mafia.IsRoleHasGun)
        {
            mafia.IsRoleHasGun = false;
        }
        else if (player.RoleAction is Mafia_NegotiationAction negotiation && negotiation.IsRoleHasGun)
        {
            negotiation.IsRoleHasGun = false;
        }
    }

    /// <summary>
    /// Timer lengths come straight from the timer manager built in the constructor.
    /// </summary>
    public int GetTimeLength() => _timeManager.GetTimeLength();
    public int GetInwuiryResultTime() => _timeManager.GetInwuiryResultTime();
    public int GetTimeLengthShowRole() => _timeManager.GetTimeLengthShowRole();
}
