using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebSocketSharp;
using Network;

public class SnakeAndLaddersNetwork : MonoBehaviour {
    public GamesChatManager gameschatmanager;



    public List<GameResult> results = new List<GameResult>();
    public int Turn;
    public int Dice;
    public List<int> TargetCellsIndex = new List<int>();
    public List<int> playersCell = new List<int>();
    public bool FinishGame;

    private readonly List<int> Todos = new List<int>() { (int)ObjectForSend.TodoEnum.SnakesAndLadders_StartGameFromServer ,
                                                (int)ObjectForSend.TodoEnum.SnakesAndLadders_ActionTakeDiceFromClient,
                                                (int)ObjectForSend.TodoEnum.SnakesAndLadders_ActionTakeDiceConfirmFromServer,
                                                (int)ObjectForSend.TodoEnum.SnakesAndLadders_EndGameFromServer,
                                                (int)ObjectForSend.TodoEnum.SnakesAndLadders_UserCantMoveFromClient
    };
    private readonly List<int> OutGame_Todos = new List<int>() {
        (int)ObjectForSend.TodoEnum.Client_Send_ServerPong,
        (int)MessageType.PlayerDisconnect,
        (int)MessageType.PlayerReConnect,
        (int)MessageType.PlayerQuiteGame
    };

    public DateTime StartTime = DateTime.UtcNow;
    public int TimeToPlay = -1;
    public int ExtraTime;

    [Space(30)]
    [Header("ObServer Data Recive From Server")]
    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    [SerializeField] protected int bufferCapacity = 100;


    private void OnEnable() {
        buffer?.Clear();
        SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);
    }

    private void ReceiveMessage(ObjectForSend objectForSend) {
        if (buffer.Count >= bufferCapacity) {
            buffer.Dequeue();
        }

        buffer.Enqueue(objectForSend);
    }
    private void ProcessMessage(ObjectForSend objectForSend) {
        if (objectForSend != null) {
            HandelData(objectForSend);
        }
    }
    private void Update() {
        if (buffer.Count > 0) {

            var message = buffer.Dequeue();
            ProcessMessage(message);
        }
    }

    private void HandelData(ObjectForSend recive_objectforsend) {
        if (recive_objectforsend == null) return;
        if (!Todos.Contains(recive_objectforsend.todo)) return;
        if (!TryDeserializeGameAction(recive_objectforsend, out var action, out var turnObject)) {
            return;
        }
        ExtraTime = turnObject.DelayStartTurn;
        long? activeRoomId = SelvoroManager.Instance?.gamesManager?.ActiveRoom?.Id
            ?? SelvoroManager.Instance?.gamesManager?.ActiveGame?.room?.Id;
        if (activeRoomId == null) {
#if UNITY_EDITOR
            SelvoroLog.LogColor("[SnakeAndLaddersNetwork] Skip message: ActiveRoom / ActiveGame.room is null. Todo=" + recive_objectforsend.todoEnum);
#endif
            return;
        }

        if (action.RoomId != activeRoomId.Value) {
            SelvoroLog.LogColor(action.RoomId + "Server RoomID<___>Selvoro RoomID" + activeRoomId.Value, Color.gold);
            return;
        }
        switch (recive_objectforsend.todoEnum) {
            case ObjectForSend.TodoEnum.SnakesAndLadders_StartGameFromServer:
                Turn = turnObject.chairNumber;
                SelvoroLog.Log("Turn    " + Turn);
                SnakeAndLaddersManager.Head.turn = Turn;
                SnakeAndLaddersManager.Head.turn_panel.Turn = Turn;
                TimeToPlay = turnObject.LengthTurnMiliSeconds;
                StartTime = turnObject.StartTurnDateTime;
                SelvoroLog.Log("1111: StartTime:" + StartTime + "    TimeToPlay:" + TimeToPlay);
                SnakeAndLaddersManager.Head.Dice.ResetDiceTimer();
                SnakeAndLaddersManager.Head.ChangeTurn();
                break;
            case ObjectForSend.TodoEnum.SnakesAndLadders_ActionTakeDiceFromClient:
                break;
            case ObjectForSend.TodoEnum.SnakesAndLadders_ActionTakeDiceConfirmFromServer:
                SnakeAndLaddersManager.Head.Dice.turn_text.SetActive(false);
                SnakeAndLaddersManager.Head.Dice.Blocker.SetActive(true);

                Turn = turnObject.chairNumber;
                Dice = action.TargetCellsIndex[0];
                TargetCellsIndex.Clear();
                TargetCellsIndex.AddRange(action.TargetCellsIndex);
                playersCell.Clear();
                playersCell.AddRange(action.Players_Cell_Index);
                SnakeAndLaddersManager.Head.turn = action.Turn;
                SetRealPositionsplayers(action.Players_Cell_Index);
                SnakeAndLaddersManager.Head.Dice.GetDiceResultFromnetwork(Dice);
                TimeToPlay = turnObject.LengthTurnMiliSeconds;
                StartTime = turnObject.StartTurnDateTime;
                SelvoroLog.Log("TurnObject  " + Turn + "______action.Turn  " + action.Turn);

                break;
            case ObjectForSend.TodoEnum.SnakesAndLadders_EndGameFromServer:

                results = Serializer.Deserialize<List<GameResult>>(recive_objectforsend.objectData[2]);
                SelvoroManager.Instance.userData.SetGameResult(results); ;

                FinishGame = action.FinishGame;
                SnakeAndLaddersManager.Head.turn = action.Turn;
                Dice = action.Dice;
                TargetCellsIndex.Clear();
                TargetCellsIndex.AddRange(action.TargetCellsIndex);
                playersCell.Clear();
                playersCell.AddRange(action.Players_Cell_Index);
                SetRealPositionsplayers(action.Players_Cell_Index);
                SnakeAndLaddersManager.Head.Dice.GetDiceResultFromnetwork(Dice);
                break;
            case ObjectForSend.TodoEnum.SnakesAndLadders_UserCantMoveFromClient:
                Turn = turnObject.chairNumber;
                SnakeAndLaddersManager.Head.ChangeTurn();
                TimeToPlay = turnObject.LengthTurnMiliSeconds;
                StartTime = turnObject.StartTurnDateTime;
                SnakeAndLaddersManager.Head.Dice.ResetDiceTimer();
                break;
            default:
                break;
        }



    }

    private bool TryDeserializeGameAction(ObjectForSend packet, out SnakeAndLaddersAction action, out TurnObject turnObject) {
        action = null;
        turnObject = null;
        try {
            if (packet.objectData == null || packet.objectData.Count < 2) {
                return false;
            }
            action = Serializer.Deserialize<SnakeAndLaddersAction>(packet.objectData[0]);
            turnObject = Serializer.Deserialize<TurnObject>(packet.objectData[1]);
            return true;
        } catch (Exception ex) {
            SelvoroLog.LogColor($"[Network] Deserialize failed. Todo={packet.todoEnum}, Error={ex}");
            return false;
        }
    }


    public void SendDiceRequest() {
        if (!SnakeAndLaddersManager.Head.IsViewer) {
            SnakeAndLaddersAction action = new SnakeAndLaddersAction();
            action.Turn = SnakeAndLaddersManager.Head.players.Find(p => p.IsOwner == true).index;
            action.RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
            action.ChairNumber = SnakeAndLaddersManager.Head.MyPresent.ChairNumber;

            string actionMsg = Serializer.Serialize(action);
            Network.SocketService.Instance.Send(new ObjectForSend {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.SnakesAndLadders_ActionTakeDiceFromClient,
                stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.SnakesAndLadders_InGame },
                objectDataType = new List<string> { action.GetType().Name },
                objectData = new List<string> { actionMsg },
            });
        }
    }
    public void SendReadyToServer() {
        if (!SnakeAndLaddersManager.Head.IsViewer) {
            Room room = new Room();
            room.Id = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
            room.AdminUserId = SelvoroManager.Instance.gamesManager.ActiveRoom.AdminUserId;
            User user = new User();
            user.Id = SelvoroManager.Instance.userData.user.Id;


            string roomMsg = Serializer.Serialize(room);
            string userMsg = Serializer.Serialize(user);
            Network.SocketService.Instance.Send(new ObjectForSend {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.SnakesAndLadders_ReadyFromClient,
                stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.SnakesAndLadders_InGame },
                objectDataType = new List<string> { room.GetType().Name, user.GetType().Name },
                objectData = new List<string> { roomMsg, userMsg },
            });
        }
    }


    public void SetRealPositionsplayers(List<int> players_cells_index) {
        for (int i = 0; i < SnakeAndLaddersManager.Head.players.Count; i++) {
            SnakeAndLaddersPlayer player = SnakeAndLaddersManager.Head.players[i];
            if (player.MyCell == null && players_cells_index[i] != -1 || players_cells_index[i] != -1 && player.MyCell != null && player.MyCell.Cellindex != players_cells_index[i] && player.index != Turn) {
                if (players_cells_index[i] >= 0 && !player.intro_Game) {
                    player.trans.parent = SnakeAndLaddersManager.Head.Board;
                }
                player.trans.localPosition = SnakeAndLaddersManager.Head.cells[players_cells_index[i]].MyTrans.localPosition;
                if (player.MyCell != null) {
                    player.MyCell.MyPlayers.Remove(player);
                }
                player.MyCell = SnakeAndLaddersManager.Head.cells[ players_cells_index[i]];
                player.MyCell.MyPlayers.Add(player);
            }
        }
    }
}
