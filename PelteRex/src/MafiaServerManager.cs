/*
 * Simulates a game server on the same device. Client packets enter PacketReceiver, are read as a
 * MafiaAction and passed to a handler that asks MafiaLogicInterface to apply the change; when the
 * logic accepts it, the handler builds a reply MafiaAction plus a TurnObject and hands it to
 * SendPacketToClient, which calls Client.PacketReceiver directly. Phases form a loop:
 * DecidedWhatToDo picks a phase starter from the game state, the starter sends its packet and
 * starts a Timer coroutine, and the timer's callback ends the turn, night or inquiry and calls
 * DecidedWhatToDo again while the game goes on. TimerCoroutine is the one handle shared by the
 * starters and the packet handlers that stop it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using static MafiaLogic;
using static ObjectForSend;

/// <summary>
/// Runs the game logic locally and answers client packets by calling Client.PacketReceiver
/// directly, standing in for a real server.
/// </summary>
public class MafiaServerManager : MonoBehaviour
{
    /// <summary>
    /// Receiver of every server packet, set in the Inspector. SendPacketToClient calls it without a
    /// null check, so it must be assigned before any reply is sent.
    /// </summary>
    [SerializeField]
    Mafia_Network Client;
    /// <summary>
    /// Holds all game state; every handler reads and changes the game only through this object.
    /// </summary>
    MafiaLogicInterface LogicInterface;
    /// <summary>
    /// Holds only the latest timer. Each new phase overwrites it, and only an early end of a talk
    /// turn or a ready packet stops it.
    /// </summary>
    Coroutine TimerCoroutine;
    /// <summary>
    /// Creates the logic object once for this component, so PacketReceiver can only work after
    /// Awake has run.
    /// </summary>
    private void Awake()
    {
        LogicInterface = new MafiaLogicInterface();
    }

    private void Update()
    {
        
    }

    public void PacketReceiver(ObjectForSend receiveobjectforsend)
    {
        // A null packet is ignored without a reply.
        if (receiveobjectforsend == null)
            return;

        // Each case that reads data replaces this instance; ReadyToStart and GettingRoles never
        // read it.
        MafiaAction action = new MafiaAction();
        switch (receiveobjectforsend.todoEnum)
        {
            // The turn is ended only while a timer is running and the packet's turn matches the
            // current turn. This drops stale or duplicate end requests, and stopping the timer
            // keeps it from ending the same turn again.
            case TodoEnum.Mafia_Client_EndTalkTurnedPlayer:
                {
                    // A packet with an empty objectData makes this index throw before any check
                    // runs.
                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    if (TimerCoroutine != null)
                    {
                        if (action.Turn == LogicInterface.GetCurrentTurn())
                        {
                            StopCoroutine(TimerCoroutine);
                            // EndPlayerTurn may start the next phase, which assigns a new handle
                            // to TimerCoroutine.
                            EndPlayerTurn((byte)action.Turn);
                        }
                    }
                    break;
                }
            case TodoEnum.Mafia_Client_MicrophoneActivity:
                {
                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    // The nullable fields are cast without a check, so a packet missing them
                    // throws here.
                    ChangeMicrophoneActivity((byte)action.Turn, (bool)action.MicrophoneAcrivity);
                    break;
                }
            case TodoEnum.Mafia_Client_PlayerSelectTarget:
                {
                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    // Turn is the acting player. The logic decides whether the selection in this
                    // target mode is allowed, and a reply goes out only if it is.
                    SelectProfileTarget((byte)action.Turn, (byte)action.SelectedPlayerIndexForTarget, (byte)action.PlayerTargetMode);
                    break;
                }
            case TodoEnum.Mafia_Client_ChallengeRequest:
                {
                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    // True asks for a challenge and false cancels one; both go through the
                    // ChallengeRequest method below.
                    ChallengeRequest((byte)action.Turn, (bool)action.ChallengeAcrivity);
                    break;
                }
            case TodoEnum.Mafia_Client_AcceptChallenge:
                {
                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    // Turn is the player accepting, and SelectedChallengePlayerIndex is whose
                    // request is taken.
                    AcceptChallenge((byte)action.Turn, (byte)action.SelectedChallengePlayerIndex);
                    break;
                }
            // Every client ReadyToStart starts the current phase again, along with a new timer; the
            // running timer is stopped first so duplicate ready packets do not stack timers.
            case TodoEnum.Mafia_Client_ReadyToStart:
                {
                    if (TimerCoroutine != null)
                        StopCoroutine(TimerCoroutine);
                    // The game state decides which phase starts, so a ready packet sent mid-phase
                    // restarts that phase and its countdown from zero.
                    DecidedWhatToDo();
                    break;
                }
            case TodoEnum.Mafia_Client_GettingRoles:
                {
                    // Roles are sent on request in any state; no state check is done here.
                    SendPlayersRole();
                    break;
                }
            case TodoEnum.Mafia_Client_LikeActivity:
                {

                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    // The sender comes from PlayerStickerSenderIndex, not from Turn as in most
                    // cases.
                    ShowLikeOrDisLike((byte)action.PlayerStickerSenderIndex, (byte)action.StickerId);
                    break;
                }
            case TodoEnum.Mafia_Client_SendVote:
                {

                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    // Turn carries the index of the voting player here, not the talking turn.
                    PlayerVote((byte)action.Turn);
                    break;
                }
            case TodoEnum.Mafia_Client_CancelVote:
                {

                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    // Same field layout as a vote; only the logic call differs.
                    PlayerCancelVote((byte)action.Turn);
                    break;
                }

            case TodoEnum.Mafia_Client_SendNightAct:
                {
                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    // Night packets use NightActor and NightTarget instead of Turn.
                    SubmitNightTarget((byte)action.NightActor, (byte)action.NightTarget);
                    break;
                }
            case TodoEnum.Mafia_Client_CancelNightAct:
                {
                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    CancelNightTarget((byte)action.NightActor, (byte)action.NightTarget);
                    break;
                }
            case TodoEnum.Mafia_Client_ChangeNegotiatorNightEffect:
                {
                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    // The requested effect arrives as a byte and is turned back into a NightEffect
                    // in the handler.
                    ChangeNegotiatorNightEffect((byte)action.Turn, (byte)action.NegotiatorNightEffect);
                    break;
                }
            case TodoEnum.Mafia_Client_VoteToInquiry:
                {
                    action = Serializer.Deserialize<MafiaAction>(receiveobjectforsend.objectData[0]);
                    // Turn is the index of the player voting in the inquiry.
                    VoteInquiry((byte)action.Turn);
                    break;
                }
            default:
                break;  
        }
    }
    /// <summary>
    /// On failure both outputs are null and the method returns false; it needs the action at index
    /// 0 and the turn at index 1.
    /// </summary>
    private bool TryDeserializeGameAction(ObjectForSend packet,out MafiaAction action,out TurnObject turnObject)
    {
        // Out parameters must be set on every return path, so both start as null before the try.
        action = null;
        turnObject = null;

        try
        {
            // Fewer than two entries fails before any deserializing is tried.
            if (packet.objectData == null || packet.objectData.Count < 2)
                return false;

            action = Serializer.Deserialize<MafiaAction>(packet.objectData[0]);
            turnObject = Serializer.Deserialize<TurnObject>(packet.objectData[1]);
        }
        catch (Exception ex)
        {
            SelvoroLog.LogColor($"[Network] Deserialize failed. Todo={packet.todoEnum}, Error={ex}", Color.gold);
            return false;
        }

        return true;
    }

    #region Sweep


    /// <summary>
    /// Sends every player's role and team plus the current turn in a single packet, answering one
    /// client request.
    /// </summary>
    void SendPlayersRole()
    {
        // The first GetPlayersRole result is discarded; the initializer calls it again.
        LogicInterface.GetPlayersRole();
        MafiaAction Action = new MafiaAction(LogicInterface)
        {
            Turn = (byte)LogicInterface.GetCurrentTurn(),
            playersRole = LogicInterface.GetPlayersRole(),
            playersTeam = LogicInterface.GetPlayersTeam(),
        };
        // Tells the client the role-reveal phase lasts 12 s. No server timer is started for it.
        TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 12000 };

        // The reply type is fixed, so the client handles it apart from phase packets.
        SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_SendRoles);

    }

    /// <summary>
    /// Routes the current state to its phase starter. Any state not listed is ignored, and the game
    /// stalls.
    /// </summary>
    void DecidedWhatToDo()
    {
        // The logic reports the state as a byte, cast here to the enum.
        switch ((MafiaLogic.GameState)LogicInterface.GetGameState())
        {
            // These five states share one starter; the packet type sent is picked by
            // GetTodoByGameState.
            case MafiaLogic.GameState.DayTalking:
            case MafiaLogic.GameState.Vote:
            case MafiaLogic.GameState.Vindication:
            case MafiaLogic.GameState.FinalVote:
            case MafiaLogic.GameState.Execution:
                {
                    SendTurnAndState();
                    break;
                }
            case MafiaLogic.GameState.Night:
                {
                    // Night uses its own 30 s starter and an EndNight callback instead of a
                    // per-player turn.
                    StartNight();
                    break;
                }
            case MafiaLogic.GameState.Inquiry:
                {
                    // Inquiry has a two-step flow: a voting window, then a result display.
                    StartInquiring();
                    break;
                }
        }
    }
    void SendTurnAndState()
    {
        // State and turn are read once, so the packet and the timer callback both use these same
        // values.
        byte GameState = LogicInterface.GetGameState();
        byte Turn = (byte)LogicInterface.GetCurrentTurn();

        // Each phase packet carries the full player snapshot and the night deaths, not only what
        // changed.
        MafiaAction Action = new MafiaAction(LogicInterface)
        {
            showInquiryAccess = LogicInterface.GetShowInquiryAccess(),
            DeadPlayersAtNight = LogicInterface.GetDeadPlayersAtNight(),
            Turn = Turn,
            GameState = GameState,
            PlayersSnapshot = LogicInterface.GetPlayersSnapshot()
        };
        // The 5000 ms sent to the client must match the 5 s server timer below, or the countdowns
        // drift apart.
        TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 5000};

        SendPacketToClient(Action, turnObject, GetTodoByGameState());

        // Turn is captured now, so the timer ends this turn even if the state moves on first.
        TimerCoroutine = StartCoroutine(Timer(5, () =>
        {
            EndPlayerTurn(Turn);
        }));
    }
    /// <summary>
    /// Runs the inquiry voting window: one packet, then a 10 s timer that leads to
    /// ShowInquiryResult.
    /// </summary>
    void StartInquiring()
    {
        // Win check runs first, so a finish packet can go out before the inquiry start packet.
        FinishGame();

        // This packet and the timer go out whether or not FinishGame found a winner.
        MafiaAction Action = new MafiaAction(LogicInterface)
        {
            showInquiryAccess = LogicInterface.GetShowInquiryAccess(),
            GameState = LogicInterface.GetGameState(),
            PlayersSnapshot = LogicInterface.GetPlayersSnapshot(),
            DeadPlayersAtNight = LogicInterface.GetDeadPlayersAtNight()
        };
        // 10000 ms here matches the 10 s timer below.
        TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 10000 };

        SendPacketToClient(Action, turnObject, GetTodoByGameState());

        // Overwrites the handle; a ready packet during the window stops this timer and restarts
        // the inquiry.
        TimerCoroutine = StartCoroutine(Timer(10, () =>
        {
            ShowInquiryResult();
        }));
    }
    /// <summary>
    /// Lets the logic close the inquiry, then starts whatever state it moved to. No win check runs
    /// here; only the night and inquiry starters call FinishGame.
    /// </summary>
    void EndInquiring()
    {
        LogicInterface.EndInquiry();
        DecidedWhatToDo();
    }
    /// <summary>
    /// Handles one inquiry vote from the given player.
    /// </summary>
    void VoteInquiry(byte PlayerIndex)
    {
        // Only an accepted vote broadcasts the updated counts; rejected votes send nothing.
        if (LogicInterface.GetInquiryVote(PlayerIndex))
        {
            // Counts are read after the vote is recorded, so they include it.
            MafiaInquiryResult InquiryCounts = LogicInterface.GetInquiryVoteCount();
            MafiaAction Action = new MafiaAction(LogicInterface)
            {
                PlayersSnapshot =LogicInterface.GetPlayersSnapshot(),
                inquiryResult = InquiryCounts
            };
            // A length of 0 marks an update packet that carries no countdown; every update reply
            // in this class uses it.
            TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

            SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_GetInquiryVoteCount);
        }
    }
    /// <summary>
    /// Runs when the 10 s voting window ends.
    /// </summary>
    void ShowInquiryResult()
    {
        // The result is read after the window has closed, so only votes made in it count.
        MafiaInquiryResult isCurrectInquiry = LogicInterface.GetInquiryResult();
        MafiaAction Action;
        TurnObject turnObject;
        // Both branches send the same packet. They differ only in how long the result stays up: 10
        // s if correct, 5 s if wrong.
        if (isCurrectInquiry.IsCurrect)
        {
            Action = new MafiaAction(LogicInterface)
            {
                PlayersSnapshot = LogicInterface.GetPlayersSnapshot(),
                inquiryResult = isCurrectInquiry
            };

            turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 10000 };

            SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_InquiryResult);

            // 10 s matches the 10000 ms sent above.
            TimerCoroutine = StartCoroutine(Timer(10f, () =>
            {
                EndInquiring();
            }));
        }
        else
        {
            Action = new MafiaAction(LogicInterface)
            {
                PlayersSnapshot = LogicInterface.GetPlayersSnapshot(),
                inquiryResult = isCurrectInquiry
            };

            turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 5000 };

            SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_InquiryResult);

            // 5 s matches the 5000 ms sent above.
            TimerCoroutine = StartCoroutine(Timer(5f, () =>
            {
                EndInquiring();
            }));
        }
        
    }
    /// <summary>
    /// Sends a finish packet whenever a winner exists. The next phase starts only if the logic
    /// reports that the game continues.
    /// </summary>
    void EndPlayerTurn(byte PlayerIndex)
    {
        // False means the game is over, and no next phase is started.
        var isNotEnd = LogicInterface.EndPlayerTurn(PlayerIndex);
        // Runs either way, so a winner reached by this turn is announced even if the logic keeps
        // going.
        FinishGame();
        if (isNotEnd)
        {
            DecidedWhatToDo();
        }
    }

    /// <summary>
    /// Updates a player's microphone state; on success all clients get the new snapshot.
    /// </summary>
    void ChangeMicrophoneActivity(byte actorIndex, bool activity)
    {
        if(LogicInterface.ChangeMicroPhoneActivity(actorIndex, activity))
        {
            MafiaAction Action = new MafiaAction(LogicInterface)
            {
                PlayersSnapshot = LogicInterface.GetPlayersSnapshot(),
            };

            TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

            SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_MicrophoneActivity);
        }
    }
    /// <summary>
    /// Public, so other components can call it directly as well as through a packet.
    /// </summary>
    public void SelectProfileTarget(byte actorIndex, byte selectedIndex, byte TargetMode)
    {
        if (LogicInterface.ChangePlayerTarget(actorIndex, selectedIndex, TargetMode))
        {
            MafiaAction Action = new MafiaAction(LogicInterface)
            {
                PlayersSnapshot = LogicInterface.GetPlayersSnapshot(),
            };

            TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

            SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_PlayerSelectTarget);
        }
    }
    /// <summary>
    /// One entry point for asking for and cancelling a challenge; the reply type is the same for
    /// both.
    /// </summary>
    public void ChallengeRequest(byte actorIndex, bool activity)
    {
        bool result;
        if (activity)
            result = LogicInterface.ChallengeRequest(actorIndex);
        else
            result = LogicInterface.CancelChallenge(actorIndex);

        // A request the logic rejects sends nothing.
        if (result)
        {
            MafiaAction Action = new MafiaAction(LogicInterface)
            {
                PlayersSnapshot = LogicInterface.GetPlayersSnapshot(),
            };

            TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

            SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_ChallengeRequest);
        }
    }
    /// <summary>
    /// Sends the snapshot only when the logic accepts the challenge between the two players.
    /// </summary>
    public void AcceptChallenge(byte actorIndex, byte SelectedPlayerIndex)
    {
        if (LogicInterface.AcceptChallengeRequest(actorIndex, SelectedPlayerIndex))
        {
            MafiaAction Action = new MafiaAction(LogicInterface)
            {
                PlayersSnapshot = LogicInterface.GetPlayersSnapshot(),
            };

            TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

            SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_AcceptChallenge);
        }
    }
    /// <summary>
    /// Shows a sticker if the logic allows this player to send one now.
    /// </summary>
    public void ShowLikeOrDisLike(byte actorIndex,byte StickerId)
    {
        if (LogicInterface.CanPlayerShowSticker(actorIndex))
        {
            // This reply carries only the sender and sticker, with no snapshot.
            MafiaAction Action = new MafiaAction(LogicInterface)
            {
                PlayerStickerSenderIndex = actorIndex,
                StickerId = StickerId
            };

            TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

            SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_LikeActivity);
        }
    }
    /// <summary>
    /// Records a vote; the updated snapshot goes out only on success.
    /// </summary>
    void PlayerVote(byte PlayerIndex)
    {
        if (LogicInterface.SendVoteRequest(PlayerIndex))
        {
            MafiaAction Action = new MafiaAction(LogicInterface)
            {
                PlayersSnapshot = LogicInterface.GetPlayersSnapshot()
            };
            TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

            SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_SendVote);
        }
    }
    /// <summary>
    /// Withdraws a vote; a rejected cancel sends nothing.
    /// </summary>
    void PlayerCancelVote(byte PlayerIndex)
    {
        if (LogicInterface.CancelVote(PlayerIndex))
        {
            MafiaAction Action = new MafiaAction(LogicInterface)
            {
                PlayersSnapshot = LogicInterface.GetPlayersSnapshot()
            };
            TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

            SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_CancelVote);
        }
    }

    /// <summary>
    /// Starts the night: win check, night packet, then a 30 s timer that calls EndNight.
    /// </summary>
    void StartNight()
    {
        FinishGame();

        // GunmanMafia is sent only in this night packet.
        MafiaAction Action = new MafiaAction(LogicInterface)
        {
            GameState = LogicInterface.GetGameState(),
            PlayersSnapshot = LogicInterface.GetPlayersSnapshot(),
            GunmanMafia = LogicInterface.GetGunmanMafia()
        };
        // 30000 ms here matches the 30 s timer below.
        TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 30000 };

        SendPacketToClient(Action, turnObject, GetTodoByGameState());

        TimerCoroutine = StartCoroutine(Timer(30, () =>
        {
            EndNight();
        }));
    }
    /// <summary>
    /// The result is sent even when the submission fails, so the client always sees the outcome.
    /// </summary>
    void SubmitNightTarget(byte actor, byte target)
    {
        // The logic returns a result object instead of a bool, and it is sent back whatever it
        // holds.
        NightActionResult actionResult = LogicInterface.SubmitNightTarget(actor, target);

        MafiaAction Action = new MafiaAction(LogicInterface)
        {
            PlayersSnapshot = LogicInterface.GetPlayersSnapshot(),
            ActResult = actionResult
        };

        TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

        SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_SendNightActResult);
    }
    void CancelNightTarget(byte actor, byte target)
    {
        // Cancelling also always replies, but without a snapshot, only the result.
        NightActionResult actionResult = LogicInterface.CancelNightTarget(actor, target);

        MafiaAction Action = new MafiaAction(LogicInterface)
        {
            ActResult = actionResult
        };

        TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

        SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_CancelNightActResult);
    }
    /// <summary>
    /// Called when the 30 s night timer ends.
    /// </summary>
    void EndNight()
    {

        // Lets the logic resolve the night; false means the game has ended.
        bool isNotEnd = LogicInterface.EndNight();
        // Runs before the next phase, so deaths from the night can end the game.
        FinishGame();

        if (isNotEnd)
        {
            DecidedWhatToDo();
        }
    }
    /// <summary>
    /// Changes the negotiator's night effect and always replies with the snapshot and the effect
    /// the logic returned.
    /// </summary>
    private void ChangeNegotiatorNightEffect(byte actor, byte Effect)
    {
        // The returned effect is sent back as a byte in NegotiatorNightEffect, replacing what the
        // client asked for.
        var DefendResult = (byte)LogicInterface.ChangeNegotiatorAct(actor, (NightEffect)Effect);

        MafiaAction Action = new MafiaAction(LogicInterface)
        {
            PlayersSnapshot = LogicInterface.GetPlayersSnapshot(),
            NegotiatorNightEffect = DefendResult,
        };
        TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

        SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_ChangeNegotiatorNightEffect);
    }
    /// <summary>
    /// GetWinnerTeam returning -1 means there is no winner yet, and nothing is sent.
    /// </summary>
    void FinishGame()
    {
        // The -1 comparison means the value is signed; any other value is sent as the winning team
        // in FinishGame.
        var winnerTeam = LogicInterface.GetWinnerTeam();
        if (winnerTeam == -1)
            return;

        // Includes state and snapshot so the client can show the final board with the winner.
        MafiaAction Action = new MafiaAction(LogicInterface)
        {
            GameState = LogicInterface.GetGameState(),
            PlayersSnapshot = LogicInterface.GetPlayersSnapshot(),
            FinishGame = winnerTeam
        };
        TurnObject turnObject = new TurnObject() { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 0 };

        SendPacketToClient(Action, turnObject, TodoEnum.Mafia_Server_FinishGame);
    }


    /// <summary>
    /// Only the action's type name is listed, but objectData always holds [action, turn], in the
    /// order TryDeserializeGameAction expects.
    /// </summary>
    void SendPacketToClient(MafiaAction action, TurnObject turn, TodoEnum Todo)
    {
        // The client takes only packets of its room.
        action.RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
        // Turn data becomes index 1 and the action index 0 in objectData below.
        string turnObj = Serializer.Serialize(turn);
        string actionObj = Serializer.Serialize(action);
        // Each packet is tagged with the in-game state and the send time in UTC.
        ObjectForSend objectForSend = new ObjectForSend()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = Todo,
            stateEnum = new StateEnum []{StateEnum.Mafia_InGame},
            objectDataType = new List<string>
            {
                action.GetType().Name
            },
            objectData = new List<string> { actionObj, turnObj }
        };

        // Delivery is a direct method call, so the client handles the packet before this method
        // returns.
        Client.PacketReceiver(objectForSend);
    }

    /// <summary>
    /// Waits in scaled time, so pausing timeScale also pauses the phase countdowns.
    /// </summary>
    IEnumerator Timer(float WaitTime, [CanBeNull] Action OnComplete = null)
    {
        // If StopCoroutine is called during this wait, the callback below never runs.
        yield return  new WaitForSeconds(WaitTime);
        // A null callback makes the timer only wait.
        OnComplete?.Invoke();
    }

    /// <summary>
    /// Maps the current state to the phase packet type. Vote and FinalVote both map to
    /// SetTurnToVotting, so the client tells them apart by the GameState field in the action.
    /// </summary>
    TodoEnum GetTodoByGameState()
    {
        // States not listed fall back to the talk-turn packet.
        return (MafiaLogic.GameState)LogicInterface.GetGameState() switch
        {
            MafiaLogic.GameState.Inquiry => TodoEnum.Mafia_Server_StartInquiring,
            MafiaLogic.GameState.DayTalking => TodoEnum.Mafia_Server_TalkTurnedPlayer,
            MafiaLogic.GameState.Vote => TodoEnum.Mafia_Server_SetTurnToVotting,
            MafiaLogic.GameState.Vindication => TodoEnum.Mafia_Server_TalkAccussedPlayer,
            MafiaLogic.GameState.FinalVote => TodoEnum.Mafia_Server_SetTurnToVotting,
            MafiaLogic.GameState.Execution => TodoEnum.Mafia_Server_TalkDeadPlayer,
            MafiaLogic.GameState.Night => TodoEnum.Mafia_Server_StartNight,
            _ => TodoEnum.Mafia_Server_TalkTurnedPlayer,
        };
    }

    #endregion
}
