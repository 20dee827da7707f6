/*
 * Receives game packets for a Mafia match, keeps only those for the active room, and drives the
 * Mafia UI from them; it also builds and sends the local player's own moves. Incoming messages
 * reach ReceiveMessage through a global observer handler and wait in a bounded queue. Update hands
 * one per frame to PacketReceiver, which deserializes a MafiaAction and a TurnObject, copies state
 * into fields such as gameState, dayCount, Turn and snapshots, and calls MafiaUIGameManager.head.
 * Several phases pass through the narrator before an action_ method runs, and those methods read
 * the shared action and turnObject fields, so their callbacks are wrapped to put back the packet
 * that scheduled them. Each PostToServer_ method serializes a small payload into an ObjectForSend
 * and hands it to Post, and every one of them stops sending once FinishGame holds a result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Network;
using UnityEngine;

/// <summary>
/// Must sit on an active scene object. OnEnable registers the receive handler and Update drains the
/// queue, and Unity does not call Update while the component is disabled, so queued packets wait
/// until it is enabled again.
/// </summary>
public class Mafia_Network : MonoBehaviour
{
    /// <summary>
    /// Payload of the most recently accepted packet. The action_ methods and ShowInquiryPanelByTurn
    /// read it instead of taking it as an argument, so its value at the moment they run decides
    /// what they show.
    /// </summary>
    private MafiaAction                 action;
    /// <summary>
    /// Timing of the most recently accepted packet: the turn length in milliseconds and the turn
    /// start time. Every StartTimer call in this class reads it.
    /// </summary>
    private TurnObject                  turnObject;
    private readonly List<ObjectForSend.TodoEnum>  Todos = new()
    {
        ObjectForSend.TodoEnum.Mafia_Client_GettingRoles,
        ObjectForSend.TodoEnum.Mafia_Server_SendRoles,
        ObjectForSend.TodoEnum.Mafia_Client_ReadyToStart,
        ObjectForSend.TodoEnum.Mafia_Server_StartInquiring,
        ObjectForSend.TodoEnum.Mafia_Client_VoteToInquiry,
        ObjectForSend.TodoEnum.Mafia_Server_InquiryResult,
        ObjectForSend.TodoEnum.Mafia_Server_GetInquiryVoteCount,
        ObjectForSend.TodoEnum.Mafia_Server_TalkTurnedPlayer,
        ObjectForSend.TodoEnum.Mafia_Client_EndTalkTurnedPlayer,
        ObjectForSend.TodoEnum.Mafia_Client_MicrophoneActivity,
        ObjectForSend.TodoEnum.Mafia_Server_MicrophoneActivity,
        ObjectForSend.TodoEnum.Mafia_Client_PlayerSelectTarget,
        ObjectForSend.TodoEnum.Mafia_Server_PlayerSelectTarget,
        ObjectForSend.TodoEnum.Mafia_Client_AcceptChallenge,
        ObjectForSend.TodoEnum.Mafia_Server_AcceptChallenge,
        ObjectForSend.TodoEnum.Mafia_Client_ChallengeRequest,
        ObjectForSend.TodoEnum.Mafia_Server_ChallengeRequest,
        ObjectForSend.TodoEnum.Mafia_Client_LikeActivity,
        ObjectForSend.TodoEnum.Mafia_Server_LikeActivity,
        ObjectForSend.TodoEnum.Mafia_Server_SetTurnToVotting,
        ObjectForSend.TodoEnum.Mafia_Client_SendVote,
        ObjectForSend.TodoEnum.Mafia_Server_SendVote,
        ObjectForSend.TodoEnum.Mafia_Client_CancelVote,
        ObjectForSend.TodoEnum.Mafia_Server_CancelVote,
        ObjectForSend.TodoEnum.Mafia_Server_TalkAccussedPlayer,
        ObjectForSend.TodoEnum.Mafia_Server_TalkDeadPlayer,
        ObjectForSend.TodoEnum.Mafia_Server_StartNight,
        ObjectForSend.TodoEnum.Mafia_Client_SendNightAct,
        ObjectForSend.TodoEnum.Mafia_Server_SendNightActResult,
        ObjectForSend.TodoEnum.Mafia_Client_CancelNightAct,
        ObjectForSend.TodoEnum.Mafia_Server_CancelNightActResult,
        ObjectForSend.TodoEnum.Mafia_Client_ChangeNegotiatorNightEffect,
        ObjectForSend.TodoEnum.Mafia_Server_ChangeNegotiatorNightEffect,
        ObjectForSend.TodoEnum.Mafia_Server_FinishGame
    };
    private readonly List<int>          OutGame_Todos = new() { 173, 164, 35, 100101 };

    /// <summary>
    /// Winner code from the finish packet, where -1 means the game is still running. Every
    /// PostToServer_ method and skipTurn returns early once it is 0 or more.
    /// action_Mafia_Server_FinishGame casts it to a team for the narrator and to a byte for the
    /// victory panel.
    /// </summary>
    [Header("Data From Server")] private int FinishGame = -1;

    /// <summary>
    /// Index of the player whose turn it is, as last sent by the server. skipTurn sends it back,
    /// cast to byte, to end that turn.
    /// </summary>
    public int Turn;
    public byte dayCount;
    public byte MafiaGunman;
    public MafiaLogic.GameState gameState;

    /// <summary>
    /// The server's per-player state. Most server packets replace it wholesale with Clear and then
    /// AddRange, and IsAnyoneDead compares it with each UI player's state.
    /// </summary>
    public List<MafiaPlayerSnapshot> snapshots = new();

    /// <summary>
    /// Results taken from the finish packet's third data entry. The list starts empty, and if
    /// deserializing throws it keeps its earlier contents, which are still passed to SetGameResult.
    /// </summary>
    public  List<GameResult> result = new();

    [Space(20)] public MafiaLogicInterface _mafiaLogicInterface;
    public List<Mafia_Player> players = new();
    public List<byte> playersRole = new List<byte>();
    public List<byte> playersTeam = new List<byte>();

    public DateTime
        StartTime       = DateTime
            .UtcNow; // Start Time Must get from Server // UTC TIME ALWAYS. (UTC : Coordinated Universal
    public int  TimeToPlay = 5222;
    public int  ExtraTime = 0;

    [Space(30)]
    [Header("ObServer Data Recive From Server")]
    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    /// <summary>
    /// Once the queue holds this many packets, ReceiveMessage drops the oldest before adding the
    /// new one. With 100 stored and a 101st arriving, the first packet is lost and the count stays
    /// at 100.
    /// </summary>
    [SerializeField] protected int bufferCapacity = 100;

    /// <summary>
    /// Empties the queue before registering the handler, so packets left over from before the
    /// component was last disabled are not replayed after it is enabled again.
    /// </summary>
    private void OnEnable()
    {
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Enable.");
        }
        SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);
    }

    /// <summary>
    /// Only enqueues the packet. All parsing and UI work happens later in Update, on the main loop.
    /// </summary>
    private void ReceiveMessage(ObjectForSend objectForSend)
    {
        // Deliver the objectsForSend to the game
        if (buffer.Count >= bufferCapacity)
        {
            // Eviction happens before the enqueue, so with a capacity of at least one the queue
            // never grows past bufferCapacity.
            buffer.Dequeue();
            SelvoroLog.Log($"{gameObject.name} Buffer is Full we deleted oldest objectForSend");
        }
        buffer.Enqueue(objectForSend);
    }

    /// <summary>
    /// A null handed to ReceiveMessage is queued like any other packet, and it is dropped here
    /// before it reaches PacketReceiver.
    /// </summary>
    private void ProcessMessage(ObjectForSend objectForSend)
    {
        if (objectForSend == null) return; // Prevent null from buffer

        PacketReceiver(objectForSend);
    }

    /// <summary>
    /// Handles at most one packet per frame, so a burst of N packets takes N frames to reach the
    /// UI. For example, 10 queued packets at 60 frames per second clear in about a sixth of a
    /// second.
    /// </summary>
    private void Update()
    {
        if (buffer.Count > 0)
        {
            var objectForSend = buffer.Dequeue();
            ProcessMessage(objectForSend);
        }
        
        // Keyboard shortcut for skipTurn. Each press sends an end-turn message for the current
        // Turn, subject only to the FinishGame guard.
        if (Input.GetKeyDown(KeyCode.Q))
        {
            skipTurn();
        }
        }
    
        // PROCCCESSING All OBJECTS HERE
    
        public void PacketReceiver(ObjectForSend receiveobjectforsend)
        {
            if (receiveobjectforsend == null) return;
            if (Todos.Contains(receiveobjectforsend.todoEnum))
            {
                // action and turnObject are fields shared with the action_ methods and the
                // coroutines. Every accepted packet overwrites them, so a narrator callback that
                // runs later first puts back the packet that scheduled it.
                action = null;
                turnObject = null;

                // On failure both fields stay null, because TryDeserializeGameAction resets its
                // out values first. Callbacks scheduled by earlier packets are unaffected, since
                // WithThisPacket puts back their own copies.
                if (!TryDeserializeGameAction(receiveobjectforsend, out action, out turnObject))
                {
                    return;
                }

                // These locals pin this packet's values for the closures below. A later callback
                // that read the fields directly would see whichever packet arrived last.
                var packetAction = action;
                var packetTurnObject = turnObject;
                // Example: TalkTurnedPlayer schedules the narrator, and before it finishes a
                // LikeActivity packet overwrites action. When the wrapped callback runs, it
                // restores the TalkTurnedPlayer values, so action_Mafia_Server_DailyTalking still
                // reads that packet's NextTurn and turn length.
                Action WithThisPacket(Action next) => () => { action = packetAction; turnObject = packetTurnObject; next(); };

                // The room id comes from the active room, or from the active game's room when
                // there is no active room. The null-conditional chain yields null if
                // SelvoroManager, gamesManager or both rooms are missing.
                long? activeRoomId = SelvoroManager.Instance?.gamesManager?.ActiveRoom?.Id
                                     ?? SelvoroManager.Instance?.gamesManager?.ActiveGame?.room?.Id;

                // With no room to match against, the packet is logged and dropped even though it
                // deserialized successfully.
                if (!activeRoomId.HasValue)
                {
                    SelvoroLog.LogColor(
                        "[HokmeNetwork] Skip message: ActiveRoom / ActiveGame.room is null. Todo=" +
                        receiveobjectforsend.todoEnum,
                        Color.gold);

                    return;
                }

                // Packets for any other room are dropped silently. Only a match goes on to the
                // timing log and the switch.
                if (action.RoomId == activeRoomId.Value)
                {
                    SelvoroLog.Log("Get Time : " + turnObject.LengthTurnMiliSeconds +
                                "\n Start Time : " + turnObject.StartTurnDateTime +
                                "\n In Todo " + receiveobjectforsend.todoEnum);

                    // Cases fall into three groups. Client_ cases do nothing, some packets only
                    // refresh snapshots and counters, and phase changes run through the narrator
                    // before an action_ method applies the UI.
                    switch (receiveobjectforsend.todoEnum)
                    {
                        case ObjectForSend.TodoEnum.Mafia_Client_GettingRoles:
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Server_SendRoles:
                        {
                            // Roles and teams are copied element by element into this object's own
                            // lists, so later packets cannot change them through shared
                            // references.
                            playersRole.Clear();
                            playersRole.AddRange(action.playersRole);
                            playersTeam.Clear();
                            playersTeam.AddRange(action.playersTeam);
                            MafiaUIGameManager.head.SetplayersRole(playersRole, playersTeam);
                            MafiaUIGameManager.head.panelLoading.GetIsPlayerFirstDataReceived(true);
                            // The role panel's countdown uses the packet's turn length and start.
                            // PostToServer_GetPlayersReadyForStartGame is handed to StartTimer
                            // here instead of being called, so the ready message depends on that
                            // timer.
                            MafiaUIGameManager.head.timerManager.StartTimer(turnObject.LengthTurnMiliSeconds, turnObject.StartTurnDateTime, null, MafiaUIGameManager.head.panelSetplayersRole.timerTextCount, PostToServer_GetPlayersReadyForStartGame);

                            break;
                        }
                        // Inquiring :
                        case ObjectForSend.TodoEnum.Mafia_Server_StartInquiring:
                            // StartInquiring does not pass through the narrator. State is copied
                            // and action_Mafia_Server_StartInquiring runs at once, still reading
                            // this packet's fields.
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);
                            // GameState and DayCount are optional in the payload, and when one is
                            // absent the previous value is kept. Later cases follow the same
                            // pattern.
                            if (action.GameState.HasValue)
                                gameState = (MafiaLogic.GameState)action.GameState.Value;
                            if (action.DayCount.HasValue)
                                dayCount = action.DayCount.Value;
                            action_Mafia_Server_StartInquiring();
                            break;

                        // Updates vote tallies during the inquiry. The count is logged and pushed
                        // to the inquiry panel only when inquiryResult is present, while the
                        // players UI and state panels refresh either way.
                        case ObjectForSend.TodoEnum.Mafia_Server_GetInquiryVoteCount:
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);
                            if (action.GameState.HasValue)
                                gameState = (MafiaLogic.GameState)action.GameState.Value;

                            if (action.inquiryResult != null)
                            {
                                var count = action.inquiryResult.VottersCount.ToString();

                                SelvoroLog.Log("Vote :=>" + count);
                            }

                            MafiaUIGameManager.head.RefreshPlayersUI();
                            MafiaUIGameManager.head.DecidedForStates(gameState);
                            if (action.inquiryResult != null)
                                MafiaUIGameManager.head.panelTargetResult.UpdateVoteInInquiryPanel(
                                    action.inquiryResult.VottersCount);
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Server_InquiryResult:

                            // The result panel opens only when IsCurrect is true, but the narrator
                            // report and the log run for any non-null inquiryResult. The countdown
                            // starts in every case.
                            if (action.inquiryResult != null && action.inquiryResult.IsCurrect)
                                MafiaUIGameManager.head.panelTargetResult.ShowInquiryResultPanel("نتیجه استعلام",
                                action.inquiryResult.MafiaDeadsCount, action.inquiryResult.CitizenDeadsCount, 9);
                            if (action.inquiryResult != null)
                                MafiaUIGameManager.head.narrator.InquiryReport(action.inquiryResult.MafiaDeadsCount,
                                action.inquiryResult.CitizenDeadsCount);

                            if (action.inquiryResult != null)
                                SelvoroLog.Log("INQUIRY Result : " + (action.inquiryResult != null &&
                                                                   action.inquiryResult.IsCurrect) +
                                                               "\n DeadMafias:" +
                                                               action.inquiryResult.MafiaDeadsCount +
                                                               "\n DeadsCitizen:" +
                                                               action.inquiryResult.CitizenDeadsCount);
                            MafiaUIGameManager.head.timerManager.StartTimer(turnObject.LengthTurnMiliSeconds,
                                turnObject.StartTurnDateTime, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Timer,
                                MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Text_TimeCounter);
                            break;

                        // Discussion :

                        case ObjectForSend.TodoEnum.Mafia_Server_TalkTurnedPlayer:
                            // Starts a speaking turn. Turn, day and state are updated and any
                            // challenge display is cleared, then the night report, board log and
                            // narrator run in a chain before action_Mafia_Server_DailyTalking.
                            if (action.Turn.HasValue) Turn = action.Turn.Value;

                            if (action.DayCount.HasValue)
                                dayCount = action.DayCount.Value;
                            MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetDayNumber(dayCount);
                            if (action.GameState.HasValue)
                                gameState = (MafiaLogic.GameState)action.GameState.Value;
                            MafiaUIGameManager.head.gameState = gameState;
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);

                            MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.ChangeChallengeState(false,
                                false, "");

                            // ShowLastNightEvents calls the callback at once when
                            // showInquiryAccess is false or the day is below 2. Otherwise it hands
                            // the callback to narrator.NightReport.
                            ShowLastNightEvents(action.IsNegotiated, action.DeadPlayersAtNight, dayCount,
                                action.showInquiryAccess, WithThisPacket(() =>
                                {
                                    MafiaUIGameManager.head.panelSetplayersRole.EndFirstShowRole();
                                    // Inside the callback, action has been restored to this
                                    // TalkTurnedPlayer packet, so Turn and NextTurn here belong to
                                    // it.
                                    if (action.Turn != null)
                                        MafiaUIGameManager.head.panelDialogManager.Fillboardlogs(action.Turn,
                                            action.NextTurn, gameState);

                                    MafiaUIGameManager.head.DecidedForStates(gameState);

                                    // A second wrap is needed because the narrator can finish
                                    // after yet another packet has arrived, so DailyTalking needs
                                    // its own restore step.
                                    MafiaUIGameManager.head.narrator.TalkNarrator(gameState, WithThisPacket(action_Mafia_Server_DailyTalking));
                                }));
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Client_MicrophoneActivity:
                            break;


                        case ObjectForSend.TodoEnum.Mafia_Client_PlayerSelectTarget:
                            break;

                        // Microphone and target-select updates share one path. Snapshots and the
                        // day number always update, but the players UI is not refreshed at night
                        // when the local player is on the Bad team.
                        case ObjectForSend.TodoEnum.Mafia_Server_MicrophoneActivity:
                        case ObjectForSend.TodoEnum.Mafia_Server_PlayerSelectTarget:

                            if (action.DayCount.HasValue)
                                dayCount = action.DayCount.Value;
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);
                            MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetDayNumber(dayCount);
                            if (gameState == MafiaLogic.GameState.Night &&
                                MafiaUIGameManager.head.ownerPlayer.roleData.team == MafiaLogic.GameTeams.Bad)
                                break;
                            MafiaUIGameManager.head.RefreshPlayersUI();
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Client_AcceptChallenge:
                            break;

                        // The board log uses the stored gameState, which this packet does not
                        // change.
                        case ObjectForSend.TodoEnum.Mafia_Server_AcceptChallenge:
                            if (action.Turn != null)
                                MafiaUIGameManager.head.panelDialogManager.Fillboardlogs(action.Turn,
                                    action.NextTurn, gameState);

                            if (action.DayCount.HasValue)
                                dayCount = action.DayCount.Value;
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);
                            MafiaUIGameManager.head.RefreshPlayersUI();
                            MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetDayNumber(dayCount);
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Client_ChallengeRequest:
                            break;

                        // Follows the same rule as microphone and target select: at night a
                        // Bad-team local player gets no RefreshPlayersUI, though snapshots still
                        // change.
                        case ObjectForSend.TodoEnum.Mafia_Server_ChallengeRequest:

                            if (action.DayCount.HasValue)
                                dayCount = action.DayCount.Value;
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);
                            MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetDayNumber(dayCount);
                            if (gameState == MafiaLogic.GameState.Night &&
                                MafiaUIGameManager.head.ownerPlayer.roleData.team == MafiaLogic.GameTeams.Bad)
                                break;
                            MafiaUIGameManager.head.RefreshPlayersUI();
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Client_LikeActivity:
                            break;


                        case ObjectForSend.TodoEnum.Mafia_Server_LikeActivity:
                            if (action.DayCount.HasValue)
                                dayCount = action.DayCount.Value;

                            // The sticker is shown only when both the sender index and the sticker
                            // id are present. The index is used directly as a position in
                            // head.players, so it must fall inside that list.
                            if (action.PlayerStickerSenderIndex != null && action.StickerId != null)
                                MafiaUIGameManager.head.players[action.PlayerStickerSenderIndex.Value]
                                    .ShowHandSticker(action.StickerId.Value);

                            MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetDayNumber(dayCount);
                            break;

                        // Voting phase. Fields update now, and the UI changes after the narrator
                        // finishes, through action_Mafia_Server_SetTurnToVotting.
                        case ObjectForSend.TodoEnum.Mafia_Server_SetTurnToVotting:
                            if (action.Turn.HasValue) Turn = action.Turn.Value;

                            if (action.GameState.HasValue)
                                gameState = (MafiaLogic.GameState)action.GameState.Value;
                            MafiaUIGameManager.head.gameState = gameState;

                            if (action.DayCount.HasValue)
                                dayCount = action.DayCount.Value;
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);

                            MafiaUIGameManager.head.narrator.TalkNarrator(gameState, WithThisPacket(action_Mafia_Server_SetTurnToVotting));
                            break;

                        // Votting
                        case ObjectForSend.TodoEnum.Mafia_Client_SendVote:

                            break;

                        case ObjectForSend.TodoEnum.Mafia_Client_CancelVote:
                            break;
                        // A vote and a cancelled vote take the same path: both replace snapshots,
                        // update the day and redraw the players.
                        case ObjectForSend.TodoEnum.Mafia_Server_SendVote:
                        case ObjectForSend.TodoEnum.Mafia_Server_CancelVote:
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);

                            if (action.DayCount.HasValue)
                                dayCount = action.DayCount.Value;
                            MafiaUIGameManager.head.RefreshPlayersUI();
                            MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetDayNumber(dayCount);
                            break;

                        // After Voting Detect DeadPlayer       // NEXT STATE DAY NIGHT CONTINUE or FINISH
                        case ObjectForSend.TodoEnum.Mafia_Server_TalkAccussedPlayer:
                            // TalkAccussedPlayer and TalkDeadPlayer make the same field updates
                            // and differ only in the action_ method that runs after the narrator.
                            if (action.Turn.HasValue) Turn = action.Turn.Value;

                            if (action.GameState.HasValue)
                                gameState = (MafiaLogic.GameState)action.GameState.Value;
                            MafiaUIGameManager.head.gameState = gameState;
                            if (action.DayCount.HasValue)
                                dayCount = action.DayCount.Value;
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);

                            MafiaUIGameManager.head.narrator.TalkNarrator(gameState, WithThisPacket(action_Mafia_Server_TalkAccussedPlayer));
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Server_TalkDeadPlayer:
                            if (action.Turn.HasValue) Turn = action.Turn.Value;

                            if (action.GameState.HasValue)
                                gameState = (MafiaLogic.GameState)action.GameState.Value;
                            MafiaUIGameManager.head.gameState = gameState;
                            if (action.DayCount.HasValue)
                                dayCount = action.DayCount.Value;
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);

                            MafiaUIGameManager.head.narrator.TalkNarrator(gameState, WithThisPacket(action_Mafia_Server_TalkDeadPlayer));
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Server_StartNight:

                            // Night start. After the state updates, the narrator line is chosen in
                            // this order: the armored player survived, a player newly died, or a
                            // plain phase line. Each path then runs
                            // action_Mafia_Server_StartNight.
                            if (action.GameState.HasValue)
                                gameState = (MafiaLogic.GameState)action.GameState.Value;
                            MafiaUIGameManager.head.gameState = gameState;
                            if (action.DayCount.HasValue)
                                dayCount = action.DayCount.Value;
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);

                            if (action.IsArmoredLostHisSheild)

                            {
                                MafiaUIGameManager.head.narrator.OnAromreManExecuted(WithThisPacket(action_Mafia_Server_StartNight));

                                // The popup icon comes from the first UI player whose role is
                                // Armored.
                                MafiaUIGameManager.head.panelTargetResult.ShowPopularPanel("بازیکن زره پوش است", "بازیکن مورد نظر زره پوش بود و از بازی خارج نشد",
                                MafiaUIGameManager.head.players
                                    .Find(x => x.roleData.role == Mafia_Player.PlayerRole.Armored).roleData.icon, 5);
                                break;
                            }

                            // IsAnyoneDead reads the snapshots just replaced above and compares
                            // them with each UI player's state field. It returns -1 when no player
                            // went from Alive to Dead, and that selects the plain narrator line.
                            var dead = IsAnyoneDead();
                            if (dead == -1)
                                MafiaUIGameManager.head.narrator.TalkNarrator(gameState, WithThisPacket(action_Mafia_Server_StartNight));
                            else
                                MafiaUIGameManager.head.narrator.OnPlayerExecuted(gameState, WithThisPacket(action_Mafia_Server_StartNight), dead);
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Server_SendNightActResult:
                            // Night marks update only when ActResult is present. The day shown
                            // falls back to 0 when DayCount is missing, because GetValueOrDefault
                            // yields 0 for a byte, and the dayCount field is not touched.
                            var actResult = action.ActResult;
                            if (actResult != null)
                                MafiaUIGameManager.head.RefreshPlayersStatesAtNight(actResult);
                            MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager
                                .SetDayNumber(action.DayCount.GetValueOrDefault());
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Server_CancelNightActResult:
                            var cancelResult = action.ActResult;
                            // The cancel result is passed on as it is, whether or not it is null.
                            MafiaUIGameManager.head.CnacelNightAct(cancelResult);

                            break;

                        case ObjectForSend.TodoEnum.Mafia_Client_ChangeNegotiatorNightEffect:
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Server_ChangeNegotiatorNightEffect:

                            // Only a local Negotiator applies this packet, and every other role
                            // ignores it entirely.
                            if (MafiaUIGameManager.head.ownerPlayer.roleData.role !=
                                Mafia_Player.PlayerRole.Negotiator)
                                break;

                            // The effect byte is cast back to NightEffect. When
                            // NegotiatorNightEffectActivity is present, it also decides whether
                            // the owner can act at night.
                            if (action.NegotiatorNightEffect != null)
                                MafiaUIGameManager.head.ownerPlayer.roleData.changeNegotiationNightEffect(
                                    (NightEffect)action.NegotiatorNightEffect);
                            if (MafiaUIGameManager.head.ownerPlayer.roleData.role == Mafia_Player.PlayerRole.Negotiator &&
                                action.NegotiatorNightEffectActivity != null)
                                MafiaUIGameManager.head.ownerPlayer.CanActAtNight =
                                    action.NegotiatorNightEffectActivity.Value;

                            MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.ChangenegotiationIcon();
                            break;

                        case ObjectForSend.TodoEnum.Mafia_Server_FinishGame:
                            // Final packet. It stores snapshots and the winner, forces the state
                            // to FinishGame whatever the packet's GameState says, and reads
                            // results from the third data entry.
                            snapshots.Clear();
                            snapshots.AddRange(action.PlayersSnapshot);

                            if (action.FinishGame.HasValue)
                                FinishGame = (byte)action.FinishGame.Value;
                            gameState = MafiaLogic.GameState.FinishGame;
                            MafiaUIGameManager.head.gameState = gameState;
                            try
                            {
                                // Index 2 is beyond what TryDeserializeGameAction checks. A packet
                                // with only two entries throws here, and the catch below logs the
                                // error.
                                result = Serializer.Deserialize<List<GameResult>>(receiveobjectforsend.objectData[2]);
                            }
                            catch (Exception e)
                            {
                                SelvoroLog.Error("GameResult value was invalid !");
                                SelvoroLog.Error(e);
                            }

                            // This branch sees null only when the serializer returns null. A
                            // thrown error leaves result holding its earlier list.
                            if (result != null)
                            {
                                SelvoroManager.Instance.userData.SetGameResult(result);
                            }
                            else
                            {
                                SelvoroLog.Error("GameResult was Null !");
                            }

                            // Runs directly without WithThisPacket. action is still this packet at
                            // this point, and the closure it gives the narrator reads only
                            // FinishGame.
                            action_Mafia_Server_FinishGame();
                            break;
                    }
                }
            }
            else
            {
                SelvoroLog.Log("Packets Todo was not Including Mafias Todos");
            }
        }

        private bool TryDeserializeGameAction(ObjectForSend packet, out MafiaAction action, out TurnObject turnObject)
        {
            action = null;
            turnObject = null;

            try
            {
                if (packet.objectData.Count < 2)
                {
                    return false;
                }

                action = Serializer.Deserialize<MafiaAction>(packet.objectData[0]);
                turnObject = Serializer.Deserialize<TurnObject>(packet.objectData[1]);

                return true;
            }
            catch (Exception ex)
            {
                SelvoroLog.LogColor(
                    "[Network] Deserialize failed. Todo=" +
                    packet.todoEnum +
                    ", Error=" +
                    ex,
                    Color.gold);

                return false;
            }
        }

        #region PostToServer

        /// <summary>
        /// A post goes to the rules on the device when the scene holds them (MafiaServerManager, which answers
        /// through PacketReceiver), else to the game server.
        /// </summary>
        void Post(ObjectForSend objectForSend)
        {
            // The local server is looked up on every post, so each post takes whichever route the
            // scene offers at that moment.
            MafiaServerManager localServer = FindFirstObjectByType<MafiaServerManager>();
            if (localServer != null)
                localServer.PacketReceiver(objectForSend);
            else
                SocketService.Instance.Send(objectForSend, true);
        }

        /// <summary>
        /// Asks for role assignment. It sends the active room's id and admin id, plus the user's
        /// id, as two serialized entries in that order, with type names listed alongside.
        /// </summary>
        public void PostToServer_GetPlayersRole()
        {
            if (FinishGame > -1) return;

            Room RoomClient = new Room();
            RoomClient.Id = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
            RoomClient.AdminUserId = SelvoroManager.Instance.gamesManager.ActiveRoom.AdminUserId;
            User userClient = new User();
            userClient.Id = SelvoroManager.Instance.userData.user.Id;
            string RoomToServer = Serializer.Serialize(RoomClient);
            string userToServer = Serializer.Serialize(userClient);
            ObjectForSend objectForSend;
            objectForSend = new()
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_GettingRoles),
                stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
                objectDataType = new List<string>() { RoomClient.GetType().Name, userClient.GetType().Name },
                objectData = new List<string>() { RoomToServer, userToServer }
            };
            Post(objectForSend);
        }

        public void PostToServer_GetPlayersReadyForStartGame()
        {
            if (FinishGame > -1) return;

            Room RoomClient = new Room();
            RoomClient.Id = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
            RoomClient.AdminUserId = SelvoroManager.Instance.gamesManager.ActiveRoom.AdminUserId;
            User userClient = new User();
            userClient.Id = SelvoroManager.Instance.userData.user.Id;
            string RoomToServer = Serializer.Serialize(RoomClient);
            string userToServer = Serializer.Serialize(userClient);
            ObjectForSend objectForSend;


            objectForSend = new()
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_ReadyToStart),
                stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
                objectDataType = new List<string>() { RoomClient.GetType().Name, userClient.GetType().Name },
                objectData = new List<string>() { RoomToServer, userToServer }
            };
            Post(objectForSend);
        }

        #endregion


    



    #region TALKING and CHATS

    /// <summary>
    /// Ends the local player's speaking turn. Turn carries the owner's index and Id carries the
    /// owner's present id, next to the room and user ids.
    /// </summary>
    public void PostToServer_EndPlayerTurn(byte actorIndex)
    {
        if (FinishGame > -1) return;

        MafiaAction mafiaActionClient = new MafiaAction
        {
            Turn = MafiaUIGameManager.head.ownerPlayer.index, RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
            UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id
        };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_EndTalkTurnedPlayer),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    /// <summary>
    /// Carries the same fields as the end-turn post, plus MicrophoneAcrivity holding the new on or
    /// off value.
    /// </summary>
    public void PostToServer_MicrophoneActivity(byte actorIndex, bool activity)
    {
        if (FinishGame > -1) return;

        MafiaAction mafiaActionClient = new MafiaAction { Turn = MafiaUIGameManager.head.ownerPlayer.index, RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id, UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id, MicrophoneAcrivity = activity };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_MicrophoneActivity),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    #endregion

    #region CHALLENGE &STICKER

    /// <summary>
    /// Marks a target. SelectedPlayerIndexForTarget and PlayerTargetMode travel with the owner's
    /// index in Turn.
    /// </summary>
    public void PostToServer_SelectProfileTarget(byte actorIndex, byte selectedIndex,
        byte
            targetMode)
    {
        if (FinishGame > -1) return;
        MafiaAction mafiaActionClient = new MafiaAction
        {
            RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
            UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id,
            Turn = MafiaUIGameManager.head.ownerPlayer.index,

            SelectedPlayerIndexForTarget = selectedIndex, PlayerTargetMode = targetMode
        };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_PlayerSelectTarget),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() {actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    /// <summary>
    /// Raises or withdraws the owner's challenge request, with ChallengeAcrivity holding the flag.
    /// </summary>
    public void PostToServer_ChallengeRequest(byte actorIndex,
        bool activity)
    {
        if (FinishGame > -1) return;

        MafiaAction mafiaActionClient = new MafiaAction
        {
            RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
            UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id,
            Turn = MafiaUIGameManager.head.ownerPlayer.index, ChallengeAcrivity = activity
        };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_ChallengeRequest),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    /// <summary>
    /// Accepts a challenge. The applicant's index goes in SelectedChallengePlayerIndex, and the
    /// accepting player is identified by the owner's index in Turn.
    /// </summary>
    public void PostToServer_AcceptChallenge(byte playerAcceptorIndex,
        byte playerApplicantorIndex)
    {
        if (FinishGame > -1) return;
        MafiaAction mafiaActionClient = new MafiaAction
        {
            RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
            UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id,
            Turn = MafiaUIGameManager.head.ownerPlayer.index,

            SelectedChallengePlayerIndex = playerApplicantorIndex
        };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_AcceptChallenge),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    /// <summary>
    /// Sends a sticker. Unlike the other posts, the owner's index goes in PlayerStickerSenderIndex
    /// and Turn is left unset, which matches the LikeActivity case that reads
    /// PlayerStickerSenderIndex.
    /// </summary>
    public void PostToServer_ShowHandSticker(byte actorIndex,
        byte stickerId)
    {
        if (FinishGame > -1) return;

        MafiaAction mafiaActionClient = new MafiaAction
        {
            RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
            UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id,
            PlayerStickerSenderIndex = MafiaUIGameManager.head.ownerPlayer.index, StickerId = stickerId
        };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_LikeActivity),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    #endregion

    #region VOTE

    /// <summary>
    /// Inquiry vote. Here Turn carries the chosen player's index rather than the owner's.
    /// </summary>
    public void PostToServer_SendInquiryVote(byte index)
    {
        if (FinishGame > -1) return;
        MafiaAction mafiaActionClient = new MafiaAction { RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id, UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id, Turn = index };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_VoteToInquiry),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    /// <summary>
    /// Elimination vote with the same layout, where Turn is the voted player's index.
    /// </summary>
    public void PostToServer_SendVote(byte index)
    {
        if (FinishGame > -1) return;

        MafiaAction mafiaActionClient = new MafiaAction { RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id, UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id, Turn = index };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_SendVote),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    public void PostToServer_CancelVote(byte index)
    {
        if (FinishGame > -1) return;
        // Here Turn carries the owner's index, so the cancel names the voter.
        MafiaAction mafiaActionClient = new MafiaAction { RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id, UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id, Turn = MafiaUIGameManager.head.ownerPlayer.index };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_CancelVote),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    #endregion

    #region Night

    /// <summary>
    /// Night act. NightActor and NightTarget come from the caller, and Turn is the owner's index.
    /// </summary>
    public void PostToServer_SendNightAction(byte actorIndex, byte targetIndex)
    {
        if (FinishGame > -1) return;

        MafiaAction mafiaActionClient = new MafiaAction
        {
            RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
            UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id,
            Turn = MafiaUIGameManager.head.ownerPlayer.index, NightActor = actorIndex, NightTarget = targetIndex
        };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_SendNightAct),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    public void PostToServer_CancelNightTarget(byte actorIndex, byte targetIndex)
    {
        if (FinishGame > -1) return;

        MafiaAction mafiaActionClient = new MafiaAction
        {
            RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
            UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id,
            Turn = MafiaUIGameManager.head.ownerPlayer.index, NightActor = actorIndex, NightTarget = targetIndex
        };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_CancelNightAct),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    /// <summary>
    /// Sends the chosen effect as a raw byte in NegotiatorNightEffect. The
    /// Server_ChangeNegotiatorNightEffect case casts it back to NightEffect.
    /// </summary>
    public void PostToServer_ChangeNegotiatorEffect(byte actorIndex, byte effectMode)
    {
        if (FinishGame > -1) return;
        MafiaAction mafiaActionClient = new MafiaAction
        {
            RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
            UserId = SelvoroManager.Instance.userData.user.Id,
            Id = MafiaUIGameManager.head.ownerPlayer.present.Id, Turn = MafiaUIGameManager.head.ownerPlayer.index,
            NegotiatorNightEffect = effectMode
        };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_ChangeNegotiatorNightEffect),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    #endregion

    #region ModeCommandChanger

    private IEnumerator ShowInquiryPanelByTurn(bool NegotiateStatus, List<byte> deadPlayersIndex, byte currentDayNumber, bool showActivity, [CanBeNull] Action action)
    {
        var show = 1f;
        // This is the turn length in seconds minus the one-second delay, halved when the inquiry
        // is shown: 20000 ms gives 20 - 1 = 19, then 9.5 with showActivity. Unity runs a coroutine
        // up to its first yield inside StartCoroutine, so this reads the turnObject of the packet
        // that started it.
        var closeTime = (float)(turnObject.LengthTurnMiliSeconds / 1000) - show;
        if (showActivity)
            closeTime /= 2;
        // The night report appears after 1 s. With showActivity the inquiry panel follows
        // closeTime later and gets closeTime to run, so in the example the report comes at 1 s and
        // the inquiry at 10.5 s, lasting 9.5 s.
        yield return new WaitForSeconds(show);
        SelvoroLog.Log("[ShowInquiryPanelByTurn] NightEvent timer " + closeTime);
        ShowLastNightEvents(NegotiateStatus, deadPlayersIndex, currentDayNumber, showActivity, action, closeTime);
        SelvoroLog.Log("[ShowInquiryPanelByTurn] Show panel activity was " + showActivity);
        // Without showActivity, the ShowLastNightEvents call above has already returned at once
        // with a null callback, so the coroutine ends after the first wait.
        if (showActivity)
        {
            SelvoroLog.Log("[ShowInquiryPanelByTurn] Inquiry timer " + closeTime);
            yield return new WaitForSeconds(closeTime);
            MafiaUIGameManager.head.panelTargetResult.ShowInquiryPanel(closeTime);
            MafiaUIGameManager.head.RefreshPlayersUI();
        }
    }

    /// <summary>
    /// Skips the report and calls action at once when ShowActivity is false or dayCount is 0 or 1.
    /// For example, day 1 goes straight on, while day 2 with ShowActivity set plays the report.
    /// </summary>
    private void ShowLastNightEvents(bool NegotiateStatus, List<byte> deadPlayersIndex, byte dayCount,
        bool ShowActivity, [CanBeNull] Action action, float closeTime = 5)
    {
        if (!ShowActivity || dayCount < 2)
        {
            action?.Invoke();
            return;
        }

        // The narrator receives the continuation, and the popup built below is shown alongside it.
        MafiaUIGameManager.head.narrator.NightReport(action, deadPlayersIndex, NegotiateStatus);
        Sprite iconPopular;
        var eventText = string.Empty;
        var title = "گزارش شب گذشته";
        if (deadPlayersIndex.Count > 0)
        {
            iconPopular = MafiaUIGameManager.head.panelTargetResult.shot;
            // Each dead index is matched to a UI player by its index field, and the text uses that
            // player's indexInUI rather than the server index.
            foreach (byte player in deadPlayersIndex)
            {
                var indexInUI = MafiaUIGameManager.head.players.Find(p => p.index == player).indexInUI;
                eventText += "بازیکن" + indexInUI + "کشته شد";
            }
        }
        else
        {
            iconPopular = MafiaUIGameManager.head.panelTargetResult.quietNight;
            eventText = "شب گذشته شب آرومی بود و کسی کشته نشد";
        }

        // The negotiation note is appended in both branches, after the deaths or after the
        // quiet-night text.
        if (NegotiateStatus) eventText += " و در شب گذشته مذاکره صورت گرفت";

        MafiaUIGameManager.head.panelTargetResult.ShowPopularPanel(title, eventText, iconPopular, 4);
    }

    /// <summary>
    /// Ends the turn held in Turn, which is not necessarily the owner's. It can be triggered from
    /// the inspector context menu and from the Q key.
    /// </summary>
    [ContextMenu("SKIP")]
    public void skipTurn()
    {
        if (FinishGame > -1) return;

        MafiaAction mafiaActionClient = new MafiaAction
        {
            Turn = (byte)Turn, RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
            UserId = SelvoroManager.Instance.userData.user.Id, Id = MafiaUIGameManager.head.ownerPlayer.present.Id
        };
        string actionToServer = Serializer.Serialize(mafiaActionClient);
        ObjectForSend objectForSend;
        objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = (ObjectForSend.TodoEnum.Mafia_Client_EndTalkTurnedPlayer),
            stateEnum = new ObjectForSend.StateEnum[] { (ObjectForSend.StateEnum.Mafia_InGame) },
            objectDataType = new List<string>() { actionToServer.GetType().Name },
            objectData = new List<string>() { actionToServer }
        };
        Post(objectForSend);
    }

    #endregion

    #region ActionMethods

    /// <summary>
    /// Runs straight from the StartInquiring case, so action and turnObject are that packet's. It
    /// sets the panels, clears the board, starts the turn timer and then starts the coroutine.
    /// </summary>
    private void action_Mafia_Server_StartInquiring()
    {
        MafiaUIGameManager.head.DecidedForStates(gameState);
        MafiaUIGameManager.head.RefreshPlayersUI();
        MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetPanel_NoneAction();

        MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetDayNumber(dayCount);
        MafiaUIGameManager.head.panelDialogManager.CleanBoard();

        MafiaUIGameManager.head.panelDialogManager.Fillboardlogs(null, null, gameState);
        MafiaUIGameManager.head.timerManager.StartTimer(turnObject.LengthTurnMiliSeconds, turnObject.StartTurnDateTime, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Timer, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Text_TimeCounter);

        // The coroutine gets no callback, so after the night report nothing further is chained.
        StartCoroutine(ShowInquiryPanelByTurn(action.IsNegotiated, action.DeadPlayersAtNight, dayCount, action.showInquiryAccess, null));
    }

    /// <summary>
    /// Runs after the narrator through WithThisPacket, with the TalkTurnedPlayer packet restored.
    /// </summary>
    private void action_Mafia_Server_DailyTalking()
    {
        MafiaUIGameManager.head.panelSetplayersRole.EndFirstShowRole();
        MafiaUIGameManager.head.RefreshPlayersUI();

        // Converts the turn length to seconds for ShowYourTurn: 45000 ms gives 45.
        var timerCount = (float)(turnObject.LengthTurnMiliSeconds / 1000f);

        MafiaUIGameManager.head.timerManager.StartTimer(turnObject.LengthTurnMiliSeconds, turnObject.StartTurnDateTime, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Timer, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Text_TimeCounter);
        if (action.NextTurn != null)
            MafiaUIGameManager.head.panelTargetResult.ShowYourTurn(action.NextTurn.Value, timerCount);
    }

    /// <summary>
    /// Runs after the narrator with the SetTurnToVotting packet restored. It logs the turn,
    /// switches state panels, refreshes players, starts the timer and shows the day.
    /// </summary>
    private void action_Mafia_Server_SetTurnToVotting()
    {
        if (action.Turn != null)
            MafiaUIGameManager.head.panelDialogManager.Fillboardlogs(action.Turn, action.NextTurn, gameState);

        MafiaUIGameManager.head.DecidedForStates(gameState);
        MafiaUIGameManager.head.RefreshPlayersUI();
        MafiaUIGameManager.head.timerManager.StartTimer(turnObject.LengthTurnMiliSeconds, turnObject.StartTurnDateTime, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Timer, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Text_TimeCounter);
        MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetDayNumber(dayCount);
    }

    /// <summary>
    /// Same UI steps as the voting setup, run after the narrator with the TalkAccussedPlayer packet
    /// restored.
    /// </summary>
    private void action_Mafia_Server_TalkAccussedPlayer()
    {
        if (action.Turn != null)
            MafiaUIGameManager.head.panelDialogManager.Fillboardlogs(action.Turn, action.NextTurn, gameState);

        MafiaUIGameManager.head.DecidedForStates(gameState);
        MafiaUIGameManager.head.RefreshPlayersUI();
        MafiaUIGameManager.head.timerManager.StartTimer(turnObject.LengthTurnMiliSeconds, turnObject.StartTurnDateTime, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Timer, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Text_TimeCounter);
        MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetDayNumber(dayCount);
    }

    /// <summary>
    /// Same UI steps again, run with the TalkDeadPlayer packet restored; unlike its siblings it is
    /// public.
    /// </summary>
    public void action_Mafia_Server_TalkDeadPlayer()
    {
        if (action.Turn != null)
            MafiaUIGameManager.head.panelDialogManager.Fillboardlogs(action.Turn, action.NextTurn, gameState);

        MafiaUIGameManager.head.DecidedForStates(gameState);
        MafiaUIGameManager.head.RefreshPlayersUI();
        MafiaUIGameManager.head.timerManager.StartTimer(turnObject.LengthTurnMiliSeconds, turnObject.StartTurnDateTime, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Timer, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Text_TimeCounter);
        MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetDayNumber(dayCount);
    }
    
    /// <summary>
    /// Night setup. Gunman data is applied when present, the board shows night logs and mafia data
    /// is hidden for a Bad-team owner, then players refresh, state panels switch and the timer
    /// starts.
    /// </summary>
    private void action_Mafia_Server_StartNight()
    {
        if (action.GunmanMafia != null)
            MafiaUIGameManager.head.SetGunmanInMafiaTeam(MafiaGunman, action.GunmanMafia.Value);

        MafiaUIGameManager.head.panelDialogManager.Fillboardlogs(null, null, gameState);
        if (MafiaUIGameManager.head.ownerPlayer.roleData.team == MafiaLogic.GameTeams.Bad)
            MafiaUIGameManager.head.HideMafiaData();
        MafiaUIGameManager.head.RefreshPlayersUI();
        MafiaUIGameManager.head.DecidedForStates(gameState);
        MafiaUIGameManager.head.timerManager.StartTimer(turnObject.LengthTurnMiliSeconds, turnObject.StartTurnDateTime, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Timer, MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.Text_TimeCounter);
        MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.SetDayNumber(dayCount);
    }

    /// <summary>
    /// Closes the night panel and resets every player's effect display to ReadyForSelect with no
    /// effect, then refreshes. The narrator speaks with last night's deaths, the winner team and
    /// the negotiation flag, and its callback opens the victory panel with the winner byte.
    /// </summary>
    private void action_Mafia_Server_FinishGame()
    {
        MafiaUIGameManager.head.nightPanel.SetActive(false);
        foreach (var player in MafiaUIGameManager.head.players)
            player.mafiaUIGetPlayerEffect.RefreshState(MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect, NightEffect.None, false);
        MafiaUIGameManager.head.RefreshPlayersUI();
        MafiaUIGameManager.head.narrator.TalkBeforeFinishGame(() =>
        {
            MafiaUIGameManager.head.panelVictory.StartVictory((byte)FinishGame);
        }, action.DeadPlayersAtNight, (MafiaLogic.GameTeams)FinishGame, action.IsNegotiated);
    }

    #endregion

    /// <summary>
    /// Returns the index of the first player, in head.players order, who is Alive locally but Dead
    /// in snapshots, or -1 if there is none. Each UI player needs a snapshot with a matching Index.
    /// </summary>
    private int IsAnyoneDead()
    {
        foreach (var player in MafiaUIGameManager.head.players)
        {
            var health = snapshots.Find(s => s.Index == player.index).Health;
            if (player.state == Mafia_Player.PlayerHealthState.Alive && health == Mafia_Player.PlayerHealthState.Dead)
                return player.index;
        }

        return -1;
    }
}
