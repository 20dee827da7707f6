using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// All board, dice and panel work goes through backgamon_manager.head; the fields below hold the
/// last values the server sent, so they are overwritten by each matching message.
/// </summary>
public class backgamon_network : MonoBehaviour
{
    public GamesChatManager gameschatmanager;

    /// <summary>
    /// Index of the player whose turn it is; it picks the entry of backgamon_manager.head.players
    /// in LineForClick and in the end-game panel.
    /// </summary>
    public int Turn;
    /// <summary>
    /// Set from the take-dice confirm, and by Update_Dices from the value list of DicesData after a
    /// move confirm.
    /// </summary>
    public int DiceValue_0;
    public int DiceValue_1;
    /// <summary>
    /// Values 0 to 23 name board lines by position; any other value is looked up by line.index
    /// among the win or dead lines (see LineForClick).
    /// </summary>
    public int SelectedLineForClick;
    public int SelectedNutForClick;
    //Client SelectedDice index (For Player)
    public int SelectedDiceIndex;
    public bool Undo_Activity;
    public bool Done_Activity;
    /// <summary>
    /// Copied from the server on dice, move and done confirms; on dice and move confirms it also
    /// decides whether panel_Block stays visible.
    /// </summary>
    public bool IsBotMoveForPlayer;
    /// <summary>
    /// Player states arrive as nullable values and are cast here; only the full-game snapshot falls
    /// back to 0 when they are missing.
    /// </summary>
    public int Player_0_state;
    public int Player_1_state;
    public int Player_0_Score;
    public int Player_1_Score;
    /// <summary>
    /// Cube value copied into panel_douve.Coefficient on every douve message; the full-game
    /// snapshot uses 1 when the server sends none.
    /// </summary>
    public int douve_Coefficient;
    /// <summary>
    /// Chair that asked for the double; passed to panel_douve.DouveRequest.
    /// </summary>
    public int douve_turn;
    public List<List<int>> BoardLines_Nuts_ListIndex;
    public List<List<int>> WinLines_Nuts_ListIndex;
    public List<List<int>> DeadLines_Nuts_ListIndex;
    /// <summary>
    /// Two parallel lists from the server: [0] holds dice indexes and [1] the matching values;
    /// Update_Dices reads both.
    /// </summary>
    public List<List<int>> DicesData;
    /// <summary>
    /// Last undo payload from the server, handed unchanged to DiceManager.DoUndo_In_OnlineMode.
    /// </summary>
    public BackgamonLogic_Undo_Data UndoData;
    /// <summary>
    /// Assigning a new instance is what moves the nuts, because the BackgamonGameData constructor
    /// syncs the board lines at once.
    /// </summary>
    public BackgamonGameData GameData;
    //Lastnut in every lines
    public List<backgamon_nut> lastNuts = new List<backgamon_nut>();
    [Header("For Timer")]
    public int TimeToPlay;
    /// <summary>
    /// Turn start in UTC; replaced by TurnObject.StartTurnDateTime on start, done, reset and
    /// full-game messages.
    /// </summary>
    public DateTime StartTime = DateTime.UtcNow;
    /// <summary>
    /// Taken from TurnObject.DelayStartTurn for every packet that deserializes, before the room
    /// check runs.
    /// </summary>
    public int ExtraTime;
    #region TODOenum
    private readonly List<ObjectForSend.TodoEnum> AccessTodos = new List<ObjectForSend.TodoEnum>{
        ObjectForSend.TodoEnum.Backgammon_ReadyFromClient,
        ObjectForSend.TodoEnum.Backgammon_StartGameFromServer,
        ObjectForSend.TodoEnum.Backgammon_ActionTakeDiceFromClient,
        ObjectForSend.TodoEnum.Backgammon_ActionTakeDiceConfirmFromServer,
        ObjectForSend.TodoEnum.Backgammon_ActionMoveFromClient,
        ObjectForSend.TodoEnum.Backgammon_ActionMoveConfirmFromServer,
        ObjectForSend.TodoEnum.Backgammon_DoneFromClient,
        ObjectForSend.TodoEnum.Backgammon_DoneConfirmFromServer,
        ObjectForSend.TodoEnum.Backgammon_UndoFromClient,
        ObjectForSend.TodoEnum.Backgammon_UndoConfirmFromServer,
        ObjectForSend.TodoEnum.Backgammon_EndGameFromServer,
        ObjectForSend.TodoEnum.Backgammon_AllGameDataFromServer,
        ObjectForSend.TodoEnum.Backgammon_ResetFromServer,
        ObjectForSend.TodoEnum.Backgammon_PlayerDouveRequest,
        ObjectForSend.TodoEnum.Backgammon_GetDouveRequest,
        ObjectForSend.TodoEnum.Backgammon_PlayerAcceptDouve,
        ObjectForSend.TodoEnum.Backgammon_PlayerRejectDouve,
        ObjectForSend.TodoEnum.Backgammon_GetAcceptDouveRequest
    };
    private readonly List<ObjectForSend.TodoEnum> OutGame_Todos = new List<ObjectForSend.TodoEnum>{
        ObjectForSend.TodoEnum.PeresentExitRoom,
        ObjectForSend.TodoEnum.ExitViewerPresent,
        ObjectForSend.TodoEnum.GamesSticker,
        ObjectForSend.TodoEnum.AddMessage
    };
    #endregion

    #region OBServer

    [Space(30)]
    [Header("ObServer Data Recive From Server")]
    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    /// <summary>
    /// When the queue holds this many packets, the oldest is discarded for each new one: with 100
    /// queued, the 101st arrival removes the first.
    /// </summary>
    [SerializeField] protected int bufferCapacity = 100;

    /// <summary>
    /// Clears packets left from an earlier activation before subscribing, so none of them is
    /// replayed.
    /// </summary>
    private void OnEnable()
    {
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log(gameObject.name + " (" + GetType().Name + "): Buffer cleared on Enable.");
        }

        // The handler is global, so it receives packets for every feature; HandelData does the
        // backgammon filtering.
        Network.SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);
    }

    /// <summary>
    /// Only queues the packet; all game handling waits for Update.
    /// </summary>
    private void ReceiveMessage(ObjectForSend objectForSend)
    {
        // Drops the oldest packet first so the queue never grows past bufferCapacity.
        if (buffer.Count >= bufferCapacity)
        {
            buffer.Dequeue();
            SelvoroLog.Log(gameObject.name + " Buffer is Full we deleted oldest objectForSend");
        }
        buffer.Enqueue(objectForSend);
    }

    private void ProcessMessage(ObjectForSend objectForSend)
    {
        // A null entry in the queue is skipped without effect.
        if (objectForSend != null) HandelData(objectForSend);

    }

    /// <summary>
    /// Handles at most one packet per frame in arrival order; a burst of five packets takes five
    /// frames to apply.
    /// </summary>
    private void Update()
    {
        if (buffer.Count > 0)
        {
            var dequeueObject = buffer.Dequeue();
            ProcessMessage(dequeueObject);
        }
    }

    /// <summary>
    /// Unsubscribes first so nothing is queued after the clear; the null-conditional lets this run
    /// when the registry is not available.
    /// </summary>
    private void OnDisable()
    {
        Network.SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(ReceiveMessage);
        if (buffer != null)
        {
            // Packets still waiting are discarded, not applied.
            buffer.Clear();
            SelvoroLog.Log(gameObject.name + " (" + GetType().Name + "): Buffer cleared on Disable.");
        }
    }
    #endregion

    #region Handle Message
    private void HandelData(ObjectForSend reciveObjectForSend)
    {
        if(reciveObjectForSend != null)
        {
            if (!AccessTodos.Contains(reciveObjectForSend.todoEnum))
                return;

            // Needs at least two payload strings; a short or undeserializable packet is dropped.
            if (!TryDeserializeGameAction(reciveObjectForSend, out var backGamonAction, out var turnObject))
                return;

            ExtraTime = turnObject.DelayStartTurn;

            // ActiveRoom is preferred and ActiveGame.room is the fallback; when both are null the
            // packet cannot be matched and is skipped.
            var activeRoomId = SelvoroManager.Instance?.gamesManager?.ActiveRoom?.Id ?? SelvoroManager.Instance?.gamesManager?.ActiveGame?.room?.Id;
            if (activeRoomId is null)
            {
                SelvoroLog.LogColor("[backgamon_network] Skip message: ActiveRoom / ActiveGame.room is null. Todo=" + reciveObjectForSend.todoEnum, Color.gold);
                return;
            }

            // Only the room the client is currently in may change the board.
            if (backGamonAction.RoomId != activeRoomId.Value)
            {
                // Another room's message leaked to this socket — ignore it.
                SelvoroLog.LogColor(backGamonAction.RoomId.ToString() + "Server RoomID<___>Selvoro RoomID" + SelvoroManager.Instance.gamesManager.ActiveGame.room.Id.ToString(), Color.gold);
                return;
            }

            switch (reciveObjectForSend.todoEnum)
            {
                case ObjectForSend.TodoEnum.Backgammon_StartGameFromServer:
                    {
                        // Starts the clock for the player at backgamon_manager.head.turn, which is
                        // not the Turn field; this packet leaves Turn unchanged.
                        TimeToPlay = turnObject.LengthTurnMiliSeconds;
                        StartTime = turnObject.StartTurnDateTime;
                        backgamon_manager.head.players[backgamon_manager.head.turn].StartTimer(TimeToPlay,StartTime);
                        backgamon_manager.head.panel_turn.StartPlayWith1901();
                        break;
                    }
                case ObjectForSend.TodoEnum.Backgammon_ActionTakeDiceConfirmFromServer:
                    {
                        // Hides the turn panel if it is still showing before the board changes.
                        Check_TurnPanel();

                        // panel_Block is shown early for a bot move, but its final state is the
                        // SetActive(IsBotMoveForPlayer) at the end of this case.
                        if (backGamonAction.IsBotMove){
                            backgamon_manager.head.panel_Block.SetActive(backGamonAction.IsBotMove);
                        }

                        backgamon_manager.head.panel_douve.Douve_btn.SetActive(false);
                        backgamon_manager.head.DiceManager.ShowPanelDiceClick.SetActive(false);
                        // Board sync happens before the dice animation, so the animation starts on
                        // the server's layout.
                        GameData = new BackgamonGameData(backGamonAction.BoardLines_Nuts_ListIndex, backGamonAction.WinLines_Nuts_ListIndex, backGamonAction.DeadLines_Nuts_ListIndex);
                        Turn = (int)backGamonAction.Turn;
                        DiceValue_0 = (int)backGamonAction.DiceValue0;
                        DiceValue_1 = (int)backGamonAction.DiceValue1;
                        Player_0_state = (int)backGamonAction.Player0State;
                        Player_1_state = (int)backGamonAction.Player1State;
                        // Animates the dice of the player at head.turn; the Turn field is updated
                        // above but not read here.
                        backgamon_manager.head.DiceManager.DicesAnimation[backgamon_manager.head.turn].StartDiceAnimation();
                        IsBotMoveForPlayer = backGamonAction.IsBotMoveForPlayer;
                        backgamon_manager.head.panel_Block.SetActive(IsBotMoveForPlayer);
                        break;
                    }
                // Replays one confirmed move locally: sync board, pick the dice, highlight its
                // lines and click the selected line.
                case ObjectForSend.TodoEnum.Backgammon_ActionMoveConfirmFromServer:
                    {
                        Check_TurnPanel();

                        if (backGamonAction.IsBotMove){
                            backgamon_manager.head.panel_Block.SetActive(backGamonAction.IsBotMove);
                        }
                        GameData = new BackgamonGameData(backGamonAction.BoardLines_Nuts_ListIndex, backGamonAction.WinLines_Nuts_ListIndex, backGamonAction.DeadLines_Nuts_ListIndex);
                        // DicesData must be set before Update_Dices runs, because that method
                        // reads it.
                        DicesData = backGamonAction.Dices_Data;
                        Update_Dices();
                        Turn = (int)backGamonAction.Turn;
                        Player_0_state = (int)backGamonAction.Player0State;
                        Player_1_state = (int)backGamonAction.Player1State;
                        SelectedLineForClick = (int)backGamonAction.SelectedLineForClick;
                        SelectedDiceIndex = (int)backGamonAction.SelectedDiceIndex;

                        // Find returns null when no dice has the server's index; that case is
                        // logged and the highlight step is skipped.
                        backgamon_manager.head.DiceManager.SelectedDice = backgamon_manager.head.DiceManager.Players_Dices.Find(dice => dice.index == SelectedDiceIndex);

                        // Highlights the lines reachable with the chosen dice value before the
                        // click, so ClickBox acts on an active line.
                        if (backgamon_manager.head.DiceManager.SelectedDice != null)
                           backgamon_manager.head.DiceManager.Active_Lines(backgamon_manager.head.DiceManager.SelectedDice.dice, true);
                        else SelvoroLog.Log("SelectedDice in DiceManager was Null ! \n Server_SelectedDiceIndex : " + SelectedDiceIndex.ToString());

                        // The chosen line needs at least one nut: Last() throws on an empty list.
                        // Its top nut is recorded before ClickBox moves it.
                        backgamon_line line = LineForClick(SelectedLineForClick);
                        lastNuts.Add(line.nuts.Last());
                        line.ClickBox();
                        backgamon_manager.head.GetPlayersStates();
                        IsBotMoveForPlayer = backGamonAction.IsBotMoveForPlayer;
                        backgamon_manager.head.panel_Block.SetActive(IsBotMoveForPlayer);
                        break;
                    }
                // The turn changes: timer, board and turn are set, then every per-turn list in
                // DiceManager is emptied and the Done and Undo buttons are hidden.
                case ObjectForSend.TodoEnum.Backgammon_DoneConfirmFromServer:
                    {
                        TimeToPlay = turnObject.LengthTurnMiliSeconds;
                        StartTime = turnObject.StartTurnDateTime;
                        GameData = new BackgamonGameData(backGamonAction.BoardLines_Nuts_ListIndex, backGamonAction.WinLines_Nuts_ListIndex, backGamonAction.DeadLines_Nuts_ListIndex);
                        Turn = (int)backGamonAction.Turn;
                        Player_0_state = (int)backGamonAction.Player0State;
                        Player_1_state = (int)backGamonAction.Player1State;

                        backgamon_manager.head.DiceManager.Active_Dices.Clear();
                        backgamon_manager.head.SetTurn(Turn);
                        backgamon_manager.head.DiceManager.DiceCounters = 0;
                        backgamon_manager.head.DiceManager.Pass_Line.Clear();
                        backgamon_manager.head.DiceManager.Front_Line.Clear();
                        backgamon_manager.head.DiceManager.Selected_Nut.Clear();
                        backgamon_manager.head.DiceManager.Front_Nut.Clear();
                        backgamon_manager.head.DiceManager.PassDice.Clear();
                        backgamon_manager.head.DiceManager.Button_Done.SetActive(false);
                        backgamon_manager.head.DiceManager.Button_Undo.SetActive(false);
                        // Must run before lastNuts.Clear() below, or the glow would receive an
                        // empty list.
                        backgamon_manager.head.DiceManager.ActiveBlueGlows(lastNuts);
                        backgamon_manager.head.DiceManager.DeActiveAllActiveDices();
                        lastNuts.Clear();
                        IsBotMoveForPlayer = backGamonAction.IsBotMoveForPlayer;
                        // Hidden on every turn change, whatever IsBotMoveForPlayer holds.
                        backgamon_manager.head.panel_Block.SetActive(false);
                        break;
                    }
                case ObjectForSend.TodoEnum.Backgammon_UndoConfirmFromServer:
                    {
                        // Each undo pops the newest recorded move, keeping lastNuts aligned with
                        // the server's undo stack (a viewer who joined late has none).
                        if (lastNuts.Count > 0)
                            lastNuts.Remove(lastNuts.Last());
                        // The server's undo payload is applied as is; the client does not rebuild
                        // it from its own history.
                        UndoData = backGamonAction.UndoData;
                        backgamon_manager.head.DiceManager.DoUndo_In_OnlineMode(UndoData);
                        break;
                    }
                // The finished board is synced, the last move replayed, the victory panel filled
                // and results stored.
                case ObjectForSend.TodoEnum.Backgammon_EndGameFromServer:
                    {
                        //Server Send When game was End;
                        GameData = new BackgamonGameData(backGamonAction.BoardLines_Nuts_ListIndex, backGamonAction.WinLines_Nuts_ListIndex, backGamonAction.DeadLines_Nuts_ListIndex);
                        Player_0_Score = (int)backGamonAction.Player0Score;
                        Player_1_Score = (int)backGamonAction.Player1Score;
                        Turn = (int)backGamonAction.Turn;
                        Player_0_state = (int)backGamonAction.Player0State;
                        Player_1_state = (int)backGamonAction.Player1State;

                        // SelectedLineForClick is nullable here; the final move is only replayed
                        // when the server includes it.
                        if (backGamonAction.SelectedLineForClick != null)
                            LineForClick((int)backGamonAction.SelectedLineForClick).ClickBox();

                        backgamon_manager.head.GetPlayersStates();
                        // The victory panel gets players[Turn] first and the player whose index
                        // differs from Turn second, after a 0.7 second delay.
                        backgamon_player oppPlayer = backgamon_manager.head.players.Find(x => x.index != Turn);
                        StartCoroutine(backgamon_manager.head.panel_victory.fillVictoryPanelData(backgamon_manager.head.players[Turn], oppPlayer, 0.7f));

                        List<GameResult> gameResultList = Serializer.Deserialize<List<GameResult>>(reciveObjectForSend.objectData[2]);
                        SelvoroManager.Instance.userData.SetGameResult(gameResultList);
                        backgamon_manager.head.panel_douve.ResetDouve();

                        break;
                    }
                // Sent after the end-game packet; scores and turn are stored and the board reset
                // runs as a coroutine after 0.7 seconds.
                case ObjectForSend.TodoEnum.Backgammon_ResetFromServer:
                    {
                        TimeToPlay = turnObject.LengthTurnMiliSeconds;
                        StartTime = turnObject.StartTurnDateTime;
                        Turn = (int)backGamonAction.Turn;
                        //After Backgammon_EndGameFromServer Server Send For Us
                        SelvoroLog.Log("Reset Game  Start With Player [ " + Turn.ToString() + " ] ! ! ! ! ! ! ! !");
                        Player_0_Score = (int)backGamonAction.Player0Score;
                        Player_1_Score = (int)backGamonAction.Player1Score;
                        StartCoroutine(backgamon_manager.head.ResetGame(0.7f));
                        break;
                    }
                case ObjectForSend.TodoEnum.Backgammon_GetDouveRequest:
                    {
                        // The cube value is set on the panel before DouveRequest, so the request
                        // shows the server's value.
                        douve_turn = (int)backGamonAction.DouveTurn;
                        Turn = (int)backGamonAction.Turn;
                        douve_Coefficient = (int)backGamonAction.DouveCoefficient;
                        backgamon_manager.head.panel_douve.Coefficient = douve_Coefficient;
                        backgamon_manager.head.SetTurn(Turn);
                        backgamon_manager.head.panel_douve.DouveRequest(douve_turn);
                        break;
                    }
                // Both douve panels are closed before the accepted response is shown and the turn
                // restored.
                case ObjectForSend.TodoEnum.Backgammon_GetAcceptDouveRequest:
                    {
                        Turn = (int)backGamonAction.Turn;
                        douve_Coefficient = (int)backGamonAction.DouveCoefficient;
                        douve_turn = (int)backGamonAction.DouveTurn;
                        backgamon_manager.head.panel_douve.Panel_Answerer.SetActive(false);
                        backgamon_manager.head.panel_douve.Panel_Applicant.SetActive(false);
                        backgamon_manager.head.panel_douve.Coefficient = douve_Coefficient;
                        backgamon_manager.head.panel_douve.DouveResponse(true);
                        backgamon_manager.head.SetTurn(Turn);
                        break;
                    }
                case ObjectForSend.TodoEnum.Backgammon_AllGameDataFromServer:
                    {
                        // The whole running game, for a viewer who joins late: board, turn, scores,
                        // states, the cube and the rolled dice ([indexes, values]).
                        Check_TurnPanel();
                        TimeToPlay = turnObject.LengthTurnMiliSeconds;
                        StartTime = turnObject.StartTurnDateTime;
                        GameData = new BackgamonGameData(backGamonAction.BoardLines_Nuts_ListIndex, backGamonAction.WinLines_Nuts_ListIndex, backGamonAction.DeadLines_Nuts_ListIndex);
                        Turn = (int)backGamonAction.Turn;
                        // Snapshot fields may be missing: states and scores fall back to 0 and the
                        // cube to 1.
                        Player_0_state = backGamonAction.Player0State ?? 0;
                        Player_1_state = backGamonAction.Player1State ?? 0;
                        Player_0_Score = backGamonAction.Player0Score ?? 0;
                        Player_1_Score = backGamonAction.Player1Score ?? 0;
                        // Scores go through each player's AddScore, the same values just stored in
                        // Player_0_Score and Player_1_Score.
                        backgamon_manager.head.players[0].AddScore(Player_0_Score);
                        backgamon_manager.head.players[1].AddScore(Player_1_Score);
                        backgamon_manager.head.panel_douve.Coefficient = backGamonAction.DouveCoefficient ?? 1;
                        backgamon_manager.head.SetTurn(Turn);
                        backgamon_manager.head.GetPlayersStates();
                        // Dice come as [indexes, values]. The list is sized to Players_Dices with
                        // zeros for dice not rolled. With 4 dice and [[0,1],[3,5]], values becomes
                        // [3,5,0,0], and UpdateDices sets and activates dice 0 and 1.
                        if (backGamonAction.Dices_Data != null)
                        {
                            var values = new List<int>(new int[backgamon_manager.head.DiceManager.Players_Dices.Count]);
                            for (int i = 0; i < backGamonAction.Dices_Data[0].Count; i++)
                                values[backGamonAction.Dices_Data[0][i]] = backGamonAction.Dices_Data[1][i];
                            UpdateDices(values);
                        }
                        break;
                    }
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Indexes 0 to 23 are read by position from head.lines. Any other index is matched on
    /// line.index among Win_lines when the current player's state is Win, otherwise among
    /// Die_lines. For example, 24 with a winning player gives the win line whose index is 24, and
    /// Find returns null if none matches.
    /// </summary>
    private backgamon_line LineForClick(int index)
    {
        if (-1 < index && index < 24) return backgamon_manager.head.lines[index];
        if (backgamon_manager.head.players[Turn].state == backgamon_manager.NutState.Win)
            return backgamon_manager.head.Win_lines.Find(line => line.index == index);
        return backgamon_manager.head.Die_lines.Find(line => line.index == index);
    }

    /// <summary>
    /// Hides the turn panel only when it is active in the hierarchy; otherwise nothing changes.
    /// </summary>
    private void Check_TurnPanel()
    {
        if (backgamon_manager.head.panel_turn.gameObject.activeInHierarchy)
        {
            backgamon_manager.head.panel_turn.gameObject.SetActive(false);
        }
    }

    private bool TryDeserializeGameAction(ObjectForSend packet, out BackGamonAction backGamonAction, out TurnObject turnObject)
    {
        backGamonAction = null;
        turnObject = null;

        try
        {
            if (packet.objectData == null || packet.objectData.Count < 2)
                return false;

            backGamonAction = Serializer.Deserialize<BackGamonAction>(packet.objectData[0]);
            turnObject = Serializer.Deserialize<TurnObject>(packet.objectData[1]);
            return true;
        }
        catch (Exception ex)
        {
            SelvoroLog.LogColor($"[Network] Deserialize failed. Todo={packet.todoEnum}, Error={ex}", Color.gold);
            return false;
        }
    }
    #endregion
    #region Functions
    /// <summary>
    /// Viewers send nothing. A player sends room id, room admin and own user id as two serialized
    /// payloads with matching type names.
    /// </summary>
    public void SendReadyToServer()
    {
        if (!backgamon_manager.head.Veiwer)
        {
            var room = new Room()
            {
                Id = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
                AdminUserId = SelvoroManager.Instance.gamesManager.ActiveRoom.AdminUserId,
            };
            var user = new User()
            {
                Id = SelvoroManager.Instance.userData.user.Id
            };

            string roomString = Serializer.Serialize<Room>(room);
            string userString = Serializer.Serialize<User>(user);
            ObjectForSend objectForSend = new()
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.Backgammon_ReadyFromClient,
                stateEnum = new ObjectForSend.StateEnum[1] { ObjectForSend.StateEnum.Backgammon_InGame },
                objectDataType = new List<string>() { room.GetType().Name, user.GetType().Name },
                objectData = new List<string>() { roomString, userString }
            };
            Network.SocketService.Instance.Send(objectForSend);
        }
    }
    /// <summary>
    /// Asks the server to roll; the result comes back as
    /// Backgammon_ActionTakeDiceConfirmFromServer. Turn is filled with this player's chair number.
    /// </summary>
    public void SendDiceRequest()
    {
        if (!backgamon_manager.head.Veiwer)
        {
            BackGamonAction backGamonAction = new BackGamonAction()
            {
                Id = 0,
                UserId = backgamon_manager.head.MyPresent.UserId,
                RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
                ChairNumber = backgamon_manager.head.MyPresent.ChairNumber,
                Turn = (int)backgamon_manager.head.MyPresent.ChairNumber,
            };
            string backGamonActionString = Serializer.Serialize<BackGamonAction>(backGamonAction);
            ObjectForSend objectForSend = new()
            {
                todoEnum = ObjectForSend.TodoEnum.Backgammon_ActionTakeDiceFromClient,
                stateEnum = new ObjectForSend.StateEnum[1] { ObjectForSend.StateEnum.Backgammon_InGame },
                objectData = new List<string>() { backGamonActionString },
                objectDataType = new List<string>() { backGamonAction.GetType().Name }
            };
            Network.SocketService.Instance.Send(objectForSend);
        }
    }

    /// <summary>
    /// Only requests the move: the board changes when Backgammon_ActionMoveConfirmFromServer comes
    /// back. Dice is sent as SelectedDiceIndex, and the server echoes it back as the dice index.
    /// </summary>
    public void SendNutMoveRequest(int LineIndex, int NutIndex, int Dice)
    {
        if (!backgamon_manager.head.Veiwer)
        {
            BackGamonAction backGamonAction = new BackGamonAction()
            {
                Id = 0,
                UserId = backgamon_manager.head.MyPresent.UserId,
                RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
                ChairNumber = backgamon_manager.head.MyPresent.ChairNumber,
                Turn = (int)backgamon_manager.head.MyPresent.ChairNumber,
                SelectedDiceIndex = Dice,
                SelectedLineForClick = LineIndex,
                SelectedNutForClick = NutIndex
            };
            string backGamonActionString = Serializer.Serialize<BackGamonAction>(backGamonAction);
            ObjectForSend objectForSend = new()
            {
                todoEnum = ObjectForSend.TodoEnum.Backgammon_ActionMoveFromClient,
                stateEnum = new ObjectForSend.StateEnum[1] { ObjectForSend.StateEnum.Backgammon_InGame },
                objectData = new List<string>() { backGamonActionString },
                objectDataType = new List<string>() { backGamonAction.GetType().Name }
            };
            Network.SocketService.Instance.Send(objectForSend);
        }
    }

    /// <summary>
    /// Ends this player's turn on the server; the local reset happens in the done-confirm case.
    /// </summary>
    public void SendDoneRequest()
    {
        if (!backgamon_manager.head.Veiwer)
        {
            BackGamonAction backGamonAction = new BackGamonAction()
            {
                Id = 0,
                UserId = backgamon_manager.head.MyPresent.UserId,
                RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
                ChairNumber = backgamon_manager.head.MyPresent.ChairNumber,
                Turn = (int)backgamon_manager.head.MyPresent.ChairNumber,
            };
            string backGamonActionString = Serializer.Serialize<BackGamonAction>(backGamonAction);
            ObjectForSend objectForSend = new()
            {
                todoEnum = ObjectForSend.TodoEnum.Backgammon_DoneFromClient,
                stateEnum = new ObjectForSend.StateEnum[1] { ObjectForSend.StateEnum.Backgammon_InGame },
                objectData = new List<string>() { backGamonActionString },
                objectDataType = new List<string>() { backGamonAction.GetType().Name }
            };
            Network.SocketService.Instance.Send(objectForSend);
        }
    }

    /// <summary>
    /// The server answers with Backgammon_UndoConfirmFromServer carrying the undo payload.
    /// </summary>
    public void SendUndoRequest()
    {
        if (!backgamon_manager.head.Veiwer)
        {
            BackGamonAction backGamonAction = new BackGamonAction()
            {
                Id = 0,
                UserId = backgamon_manager.head.MyPresent.UserId,
                RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
                ChairNumber = backgamon_manager.head.MyPresent.ChairNumber,
                Turn = (int)backgamon_manager.head.MyPresent.ChairNumber,
            };
            string backGamonActionString = Serializer.Serialize<BackGamonAction>(backGamonAction);
            ObjectForSend objectForSend = new()
            {
                todoEnum = ObjectForSend.TodoEnum.Backgammon_UndoFromClient,
                stateEnum = new ObjectForSend.StateEnum[1] { ObjectForSend.StateEnum.Backgammon_InGame },
                objectData = new List<string>() { backGamonActionString },
                objectDataType = new List<string>() { backGamonAction.GetType().Name }
            };
            Network.SocketService.Instance.Send(objectForSend);
        }
    }

    public void SendDouve()
    {
        if (!backgamon_manager.head.Veiwer)
        {
            BackGamonAction backGamonAction = new BackGamonAction()
            {
                Id = 0,
                UserId = backgamon_manager.head.MyPresent.UserId,
                RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
                ChairNumber = backgamon_manager.head.MyPresent.ChairNumber,
            };
            string backGamonActionString = Serializer.Serialize<BackGamonAction>(backGamonAction);
            ObjectForSend objectForSend = new()
            {
                todoEnum = ObjectForSend.TodoEnum.Backgammon_PlayerDouveRequest,
                stateEnum = new ObjectForSend.StateEnum[1] { ObjectForSend.StateEnum.Backgammon_InGame },
                objectData = new List<string>() { backGamonActionString },
                objectDataType = new List<string>() { backGamonAction.GetType().Name }
            };
            Network.SocketService.Instance.Send(objectForSend);
        }
    }
    /// <summary>
    /// Sends acceptance; the board updates only when Backgammon_GetAcceptDouveRequest arrives.
    /// </summary>
    public void AcceptDouve()
    {
        if (!backgamon_manager.head.Veiwer)
        {
            BackGamonAction backGamonAction = new BackGamonAction()
            {
                Id = 0,
                UserId = backgamon_manager.head.MyPresent.UserId,
                RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
                ChairNumber = backgamon_manager.head.MyPresent.ChairNumber,
            };
            string backGamonActionString = Serializer.Serialize<BackGamonAction>(backGamonAction);
            ObjectForSend objectForSend = new()
            {
                todoEnum = ObjectForSend.TodoEnum.Backgammon_PlayerAcceptDouve,
                stateEnum = new ObjectForSend.StateEnum[1] { ObjectForSend.StateEnum.Backgammon_InGame },
                objectData = new List<string>() { backGamonActionString },
                objectDataType = new List<string>() { backGamonAction.GetType().Name }
            };
            Network.SocketService.Instance.Send(objectForSend);
        }
    }
    public void RejectDouve()
    {
        if (!backgamon_manager.head.Veiwer)
        {
            BackGamonAction backGamonAction = new BackGamonAction()
            {
                Id = 0,
                UserId = backgamon_manager.head.MyPresent.UserId,
                RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
                ChairNumber = backgamon_manager.head.MyPresent.ChairNumber,
            };
            string backGamonActionString = Serializer.Serialize<BackGamonAction>(backGamonAction);
            ObjectForSend objectForSend = new()
            {
                todoEnum = ObjectForSend.TodoEnum.Backgammon_PlayerRejectDouve,
                stateEnum = new ObjectForSend.StateEnum[1] { ObjectForSend.StateEnum.Backgammon_InGame },
                objectData = new List<string>() { backGamonActionString },
                objectDataType = new List<string>() { backGamonAction.GetType().Name }
            };
            Network.SocketService.Instance.Send(objectForSend);
        }
    }
    #endregion
    #region Viwer

    public void OnOwnerIsVeiwer()
    {
        
    }

    #endregion

    /// <summary>
    /// A zero entry means a dice with no value and is skipped. Other entries set that dice's value
    /// and add it to Active_Dices once, with no duplicates. This method never removes dice from
    /// Active_Dices.
    /// </summary>
    public void UpdateDices(List<int> Activedices)
    {
        for (int i = 0; i < Activedices.Count; i++)
        {
            if (Activedices[i] != 0)
            {
                backgamon_manager.head.DiceManager.Players_Dices[i].dice = Activedices[i];
                if (!backgamon_manager.head.DiceManager.Active_Dices.Contains(backgamon_manager.head.DiceManager.Players_Dices[i]))
                    backgamon_manager.head.DiceManager.Active_Dices.Add(backgamon_manager.head.DiceManager.Players_Dices[i]);
            }
        }
    }

    /// <summary>
    /// Copies up to the first two values only when the number of active dice differs from the
    /// number of indexes in DicesData. With 2 active dice and DicesData [[1],[4]], DiceValue_0
    /// becomes 4 and DiceValue_1 keeps its old value.
    /// </summary>
    public void Update_Dices()
    {
        if (backgamon_manager.head.DiceManager.Active_Dices.Count != DicesData[0].Count)
        {
            if (DicesData[1].Count > 0)
                DiceValue_0 = DicesData[1][0];
            if (DicesData[1].Count > 1)
                DiceValue_1 = DicesData[1][1];
        }
    }

    //GameData that Received from server;
    public class BackgamonGameData
    {
        /// <summary>
        /// Outer lists are new, but the inner per-line lists are the server's own objects, added by
        /// reference.
        /// </summary>
        public List<List<int>> boardLines = new List<List<int>>();
        public List<List<int>> deadlines = new List<List<int>>();
        public List<List<int>> winlines = new List<List<int>>();
        /// <summary>
        /// Parameter order is board, win, dead, while callers' field names may suggest another
        /// order. Construction syncs the scene immediately.
        /// </summary>
        public BackgamonGameData(List<List<int>> BoardLines, List<List<int>> Winlines, List<List<int>> Deadlines)
        {
            boardLines.AddRange(BoardLines);
            winlines.AddRange(Winlines);
            deadlines.AddRange(Deadlines);
            syncLines_FromServer();
        }
        /// <summary>
        /// Each group is matched position by position with its server list, so the lists must be
        /// ordered like head.lines, Win_lines and Die_lines.
        /// </summary>
        public void syncLines_FromServer()
        {
            ReplaceNutsLineData(backgamon_manager.head.lines, boardLines);
            ReplaceNutsLineData(backgamon_manager.head.Win_lines, winlines);
            ReplaceNutsLineData(backgamon_manager.head.Die_lines, deadlines);
        }
        /// <summary>
        /// Walks the scene's lines and rebuilds only those whose nut order differs from the server.
        /// Lines_data needs at least as many entries as there are lines, or indexing throws.
        /// </summary>
        public List<backgamon_line> ReplaceNutsLineData(List<backgamon_line> lines, List<List<int>> Lines_data)
        {
            List<backgamon_line> linesRef = new List<backgamon_line>();
            linesRef.AddRange(lines);
            for (int i = 0; i < linesRef.Count; i++)
            {
                List<int> _Nuts_index = new List<int>();
                // Copied so the rebuild below does not share the server's list.
                _Nuts_index.AddRange(Lines_data[i]);
                backgamon_line _linesRef = linesRef[i];
                if (!IsLineDataTrue(_linesRef, _Nuts_index))
                {
                    ChangelineNuts(_linesRef, _Nuts_index);
                }
            }
            return linesRef;
        }
        /// <summary>
        /// Order matters: a line holding nuts [3,5] does not match server data [5,3], and a count
        /// mismatch fails at once.
        /// </summary>
        public bool IsLineDataTrue(backgamon_line line, List<int> nuts_index)
        {
            if (line.nuts.Count == nuts_index.Count)
            {
                for (int j = 0; j < line.nuts.Count; j++)
                {
                    if (line.nuts[j].Index != nuts_index[j])
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The server's indexes select entries from head.nuts. Each nut's MyLine is pointed at this
        /// line, and Set_Nuts_At_Line repositions the rebuilt stack.
        /// </summary>
        public void ChangelineNuts(backgamon_line line, List<int> nuts_index)
        {
            SelvoroLog.Log("line" + line.index.ToString() + " Change Nuts in /NetWork/GameData");
            line.nuts.Clear();
            for (int i = 0; i < nuts_index.Count; i++)
            {
                line.nuts.Add(backgamon_manager.head.nuts[nuts_index[i]]);
                backgamon_manager.head.nuts[nuts_index[i]].MyLine = line;
            }
            line.Set_Nuts_At_Line();
        }
    }
}
