using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Network;
public class TikTokToeNetwork : MonoBehaviour
{
    public List<TikTokToePlayer> players = new List<TikTokToePlayer>();
    public TikTakToeReconnect reconnecet;
    public GamesChatManager gameschatmanager;

    /// <summary>
    /// Chair whose turn the server last reported. ResiveAction derives the player to mark from it
    /// when no explicit player is passed.
    /// </summary>
    public byte turn;
    public byte cellindex;
    public byte Player_1_Score;
    public byte Player_2_Score;
    /// <summary>
    /// Starts at 2. The result panel shows the exit button and plays the final sounds only when
    /// this holds another value, and only the end-game packet changes it here.
    /// </summary>
    public byte FinishGame = 2;
    public byte WinArrow;
    public bool GetReadyFromServer;
    public DateTime StartTime = DateTime.UtcNow;
    public int TimeToPlay = 5222;
    public int ExtraTime;
    public List<byte> Player_1_Cells = new List<byte>();
    public List<byte> Player_2_Cells = new List<byte>();
    public List<byte> cellsvalue = new List<byte>();
    public List<GameResult> result = new List<GameResult>();
    private readonly List<int> Todos = new List<int>
    { 
        (int)ObjectForSend.TodoEnum.TicTacToe_StartGameFromServer, 
        (int)ObjectForSend.TodoEnum.TicTacToe_ActionConfirmFromServer, 
        (int)ObjectForSend.TodoEnum.TicTacToe_EndGameFromServer, 
        (int)ObjectForSend.TodoEnum.TicTacToe_WaitingForActionFromServer, 
        (int)ObjectForSend.TodoEnum.TicTacToeGetStateOfTurn,
        (int)ObjectForSend.TodoEnum.TicTacToe_UpdateGameState,
    };
    private readonly List<int> OutGame_Todos = new List<int>
    {
        (int)ObjectForSend.TodoEnum.RoomIsFull,
        (int)ObjectForSend.TodoEnum.UsersInRoomIsNotEnough,
        (int)ObjectForSend.TodoEnum.InsufficientBalanceRoom_RoomManager,
        (int)ObjectForSend.TodoEnum.EntryTimeoutHasExpentiered_GameManage
    };
    [Space(30)]
    [Header("ObServer Data Recive From Server")]
    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    [SerializeField] protected int bufferCapacity = 100;
    User user;
    public void Start()
    {
        // Caches the logged-in user; SendAction takes UserId from it.
        user = SelvoroManager.Instance.userData.user;
    }
    /// <summary>
    /// Clears packets left over from an earlier activation before subscribing again; OnDisable
    /// undoes both steps.
    /// </summary>
    private void OnEnable()
    {
        // Reset buffer
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Enable.");
        }

        // Registered as a global handler, so every packet arrives here and the filtering happens
        // later in HandleData.
        SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);
    }

    private void ReceiveMessage(ObjectForSend objectForSend)
    {

        // Bounded queue: with 100 packets waiting, the 101st evicts the oldest, so a long stall
        // loses early packets rather than growing without limit.
        if (buffer.Count >= bufferCapacity)
        {
            // برای جلوگیری از سرریز بافر
            buffer.Dequeue();
            SelvoroLog.Log(gameObject.name + " Buffer is Full we deleted oldest objectForSend");
        }
        buffer.Enqueue(objectForSend);
    }

    private void ProcessMessage(ObjectForSend objectForSend)
    {
        if (objectForSend != null)
        {
            HandleData(objectForSend); // پردازش بسته‌هایی که منتظر بودیم
        }

    }
    void Update()
    {
        // At most one packet per frame, so 5 queued packets take 5 frames to apply.
        if (buffer.Count > 0)
        {
            ObjectForSend receiveobjectforsend = buffer.Dequeue();
            ProcessMessage(receiveobjectforsend);
        }
    }
    private void OnDisable()
    {
        // سینک و خالی کردن بافر
        SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(ReceiveMessage);
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Disable.");
        }
    }
    void HandleData(ObjectForSend receiveobjectforsend)
    {
        if (receiveobjectforsend == null)
            return;

        if (Todos.Contains(receiveobjectforsend.todo))
        {
            // Needs both the action and the turn object; a short or malformed payload silently
            // drops the packet.
            if (!TryDeserializeGameAction(receiveobjectforsend, out TicTacToeAction data, out TurnObject turnobject))
            {
                return;
            }
            ExtraTime = turnobject.DelayStartTurn;
            // Continues when either id exists: both "is not long" tests must succeed to skip, so a
            // null ActiveRoom with a valid ActiveGame.room still passes.
            if (SelvoroManager.Instance?.gamesManager?.ActiveRoom?.Id is not long localRoomId &&
            SelvoroManager.Instance?.gamesManager?.ActiveGame?.room?.Id is not long fallbackRoomId)
            {
                SelvoroLog.LogColor("[TikTokToeNetwork] Skip message: ActiveRoom / ActiveGame.room is null. Todo=" + receiveobjectforsend.todoEnum, Color.gold);
                return;
            }
            // Prefers the active room's id over the game's room id. The 0 fallback cannot be
            // reached after the check above.
            long roomIdForCheck = SelvoroManager.Instance?.gamesManager?.ActiveRoom?.Id ?? SelvoroManager.Instance?.gamesManager?.ActiveGame?.room?.Id ?? 0;

            if (data.RoomId == roomIdForCheck)
            {
                switch (receiveobjectforsend.todoEnum)
                {
                    case ObjectForSend.TodoEnum.TicTacToe_StartGameFromServer:
                        StartTime = turnobject.StartTurnDateTime;
                        TimeToPlay = turnobject.LengthTurnMiliSeconds;
                        TikTokToeManager.head.StartTimer();
                        // When FinishMatch is not 2, the match state is restored and the last move
                        // applied with turn passed in explicitly. So turn 0 marks the cell for
                        // chair 0, unlike the default path. Otherwise only the your-turn hint is
                        // shown when the local player's mode equals the manager's turn.
                        if (data.FinishMatch != 2) // را براساس تعداد بازیکن تغییر بده
                        {
                            turn = data.Turn;
                            cellindex = data.CellIndex;
                            cellsvalue.Clear();
                            cellsvalue.AddRange(data.Cells);
                            Player_1_Score = data.Player1Score;
                            Player_2_Score = data.Player2Score;
                            WinArrow = data.WinArrow;
                            ResiveAction(turn);
                        }
                        else
                        {
                            if (TikTokToeManager.head.Myplayer.playermode == TikTokToeManager.head.Turn)
                            {
                                TikTokToeManager.head.YourTurn.enabled = true;
                            }
                        }
                        // Runs for both branches. With FinishMatch 2 it only hides the turn panel
                        // and sets the ready flag.
                        StartCoroutine(StartGame(data.FinishMatch));

                        break;
                    case ObjectForSend.TodoEnum.TicTacToe_ActionConfirmFromServer:

                        // A confirmed move while the turn panel is still open closes it through
                        // the same path the start packet uses.
                        if (TikTokToeManager.head.TurnPanel.gameObject.activeInHierarchy)
                        {
                            StartCoroutine(StartGame(2));
                        }
                        TimeToPlay = turnobject.LengthTurnMiliSeconds;
                        StartTime = turnobject.StartTurnDateTime;
                        turn = data.Turn;
                        cellindex = data.CellIndex;
                        cellsvalue.Clear();
                        cellsvalue.AddRange(data.Cells);
                        Player_1_Cells = data.Player1Cells;
                        Player_2_Cells = data.Player2Cells;
                        Player_1_Score = data.Player1Score;
                        Player_2_Score = data.Player2Score;
                        // Default path: the reported turn is the next mover, so the cell goes to
                        // the other chair. If the server sends turn 1, the cell is marked for
                        // chair 0.
                        ResiveAction();

                        break;
                    case ObjectForSend.TodoEnum.TicTacToe_EndGameFromServer:
                        // The end packet carries a third payload entry with the results; it is
                        // stored on the user data before the board is touched.
                        result = Serializer.Deserialize<List<GameResult>>(receiveobjectforsend.objectData[2]);
                        SelvoroManager.Instance.userData.SetGameResult(result);
                        cellindex = data.CellIndex;
                        FinishGame = data.FinishGame;
                        // Marks the last cell with FinishGame as the player value. Scores are
                        // copied after this call but before EndGame reaches EndGameState, so the
                        // result panel shows the new scores.
                        ResiveAction(FinishGame);
                        Player_1_Score = data.Player1Score;
                        Player_2_Score = data.Player2Score;
                        WinArrow = data.WinArrow;
                        StartCoroutine(EndGame());
                        break;
                    case ObjectForSend.TodoEnum.TicTacToe_UpdateGameState:
                        turn = data.Turn;
                        Player_1_Score = data.Player1Score;
                        Player_2_Score = data.Player2Score;
                        Player_1_Cells = data.Player1Cells;
                        Player_2_Cells = data.Player2Cells;
                        // Redraws the whole board from the per-player cell lists instead of
                        // applying a single move.
                        UpdateGameData();
                        break;
                }
            }
            else
            {
                SelvoroLog.LogColor(data.RoomId + "Server RoomID<___>Selvoro RoomID" + roomIdForCheck, Color.gold);
            }
        }
    }

    /// <summary>
    /// Reads payload entry 0 as the action and entry 1 as the turn info. Any serializer exception
    /// is logged and reported as false, leaving both outputs null.
    /// </summary>
    private bool TryDeserializeGameAction(ObjectForSend packet, out TicTacToeAction action, out TurnObject turnObject)
    {
        action = null;
        turnObject = null;

        try
        {
            if (packet.objectData == null || packet.objectData.Count < 2)
            {
                return false;
            }

            action = Serializer.Deserialize<TicTacToeAction>(packet.objectData[0]);
            turnObject = Serializer.Deserialize<TurnObject>(packet.objectData[1]);
            return true;
        }
        catch (Exception ex)
        {
            SelvoroLog.LogColor($"[Network] Deserialize failed. Todo={packet.todoEnum}, Error={ex}", UnityEngine.Color.gold);
            return false;
        }
    }

    /// <summary>
    /// Viewers never announce readiness. Players send the active room (id and admin only) and their
    /// own user id, listed in that order with matching type names.
    /// </summary>
    public void SendReadyToServer()
    {
        if (!TikTokToeManager.head.ClientViewer)
        {
            SelvoroLog.Log("SendReadyToServer");
            Room room = new Room { Id = SelvoroManager.Instance.gamesManager.ActiveRoom.Id, AdminUserId = SelvoroManager.Instance.gamesManager.ActiveRoom.AdminUserId, };
            User user = new User { Id = SelvoroManager.Instance.userData.user.Id, };
            string room_Serialize = Serializer.Serialize(room);
            string user_Serialize = Serializer.Serialize(user);
            ObjectForSend getcoin = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.TicTacToe_ReadyFromClient,
                stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.TicTacToe_InGame },
                objectDataType = new List<string>() { room.GetType().Name, user.GetType().Name },
                objectData = new List<string>() { room_Serialize, user_Serialize }
            };
            SocketService.Instance.Send(getcoin);
        }
    }

    public IEnumerator StartGame(byte IsRestartMatch)
    {
        SelvoroLog.Log("GetReadyAndStartGame");
        // For a value other than 2, the sequence runs on a fixed schedule. It blocks the table and
        // starts the win arrow, shows the result after 1s, then unblocks and restarts the round 2s
        // later. Only after that are the turn panel hidden and the ready flag set.
        if (IsRestartMatch != 2)
        {
            TikTokToeManager.head.StartTimer();
            StartCoroutine(TikTokToeManager.head.SetWinArrow(WinArrow));
            TikTokToeManager.head.TableBlocker.SetActive(true);
            yield return new WaitForSeconds(1f);
            TikTokToeManager.head.vectory.EndGameState(IsRestartMatch);
            TikTokToeManager.head.VectoryPanel.SetActive(true);
            yield return new WaitForSeconds(2f);
            TikTokToeManager.head.TableBlocker.SetActive(false);
            TikTokToeManager.head.RestartRound();
        }

        TikTokToeManager.head.TurnPanel.gameObject.SetActive(false);
        GetReadyFromServer = true;
    }
    /// <summary>
    /// Order-sensitive comparison: [1,2] against [2,1] is false, and lists of different lengths
    /// never match.
    /// </summary>
    public bool CheckGetAllData(List<byte> ServerCells, List<byte> ClientCells)
    {
        if (ClientCells.SequenceEqual(ServerCells))
        {
            return true;
        }
        return false;
    }

    public void SendAction(byte chairnumber, byte cell)
    {
        if (!TikTokToeManager.head.ClientViewer)
        {
            // RoomId comes from the active room and UserId from the user cached in Start.
            TicTacToeAction action = new TicTacToeAction() { RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id, UserId = user.Id, ChairNumber = chairnumber, ActionDateTime = DateTime.UtcNow, CellIndex = cell };
            string SokcetObject_Serialize = Serializer.Serialize(action);
            ObjectForSend Action_ = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.TicTacToe_ActionFromClient,
                stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.TicTacToe_InGame },
                objectDataType = new List<string>() { action.GetType().Name },
                objectData = new List<string>() { SokcetObject_Serialize }
            };
            SocketService.Instance.Send(Action_);
        }
    }
    public void ResiveAction(byte isRestart = 2)
    {

        // 2 is both the default argument and the fallback. When turn is neither 0 nor 1, the
        // default path passes 2 to the cell.
        byte playeractive = 2;
        if (isRestart == 2)
        {
            // Flips the reported turn to get the chair that just moved: turn 0 gives 1, turn 1
            // gives 0.
            if (turn == 0)
            {
                playeractive = 1;
            }
            else if (turn == 1)
            {
                playeractive = 0;
            }
        }
        else
        {
            // Explicit value, used as is; the start packet passes turn and the end packet passes
            // FinishGame.
            playeractive = isRestart;
        }

        // Lets the reconnect logic compare the stored board with the latest lists before the
        // single cell is marked. cellindex must index a real board cell.
        reconnecet.CheckAndReconnect(cellsvalue, Player_1_Cells, Player_2_Cells, cellindex);
        TikTokToeManager.head.cells[cellindex].Getvalue(playeractive);
        TikTokToeManager.head.ChangeTurn();
    }

    //End Game
    public IEnumerator EndGame()
    {
        GameResult gameResult = result.Find(x => x.StandingPriority == 1);
        // The win arrow is started first and the result panel appears 1s later, built from
        // FinishGame and the scores already set by the end packet.
        StartCoroutine(TikTokToeManager.head.SetWinArrow(WinArrow));
        yield return new WaitForSeconds(1f);
        TikTokToeManager.head.vectory.EndGameState(FinishGame);
        TikTokToeManager.head.VectoryPanel.SetActive(true);
    }
    public void GetAllGameData(bool access, Present present)
    {
        if (access)
        {
            TicTacToeAction action = new TicTacToeAction() { RoomId = present.RoomId };
            string action_Serialize = Serializer.Serialize(action);
            ObjectForSend Get_Game_State = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.TicTacToe_UpdateGameState,
                stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.TicTacToe_InGame },
                objectDataType = new List<string>() { action.GetType().Name },
                objectData = new List<string>() { action_Serialize }
            };
            SocketService.Instance.Send(Get_Game_State);
        }
    }

    /// <summary>
    /// Resets every cell and both players' cell lists, then replays chair 0's cells as value 0 and
    /// chair 1's as value 1. Each entry must be a valid board index.
    /// </summary>
    public void UpdateGameData()
    {
        foreach (var cell in TikTokToeManager.head.cells)
        {
            cell.RestartCell();
        }
        TikTokToeManager.head.Players[0].playerCell.Clear();
        TikTokToeManager.head.Players[1].playerCell.Clear();
        for (byte i = 0; i < Player_1_Cells.Count; i++)
        {
            TikTokToeManager.head.cells[Player_1_Cells[i]].Getvalue(0);
        }

        for (byte i = 0; i < Player_2_Cells.Count; i++)
        {
            TikTokToeManager.head.cells[Player_2_Cells[i]].Getvalue(1);
        }
        // Scores are written straight to the board labels, chair 1 as the player's label and chair
        // 2 as the enemy's.
        TikTokToeManager.head.PlayerScore_txt.text = Player_1_Score.ToString();
        TikTokToeManager.head.EnemyScore_txt.text = Player_2_Score.ToString();
        TikTokToeManager.head.ChangeTurn();
    }
}
