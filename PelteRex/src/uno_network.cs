using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class uno_network : MonoBehaviour
{
    public uno_Reconnect reconnect = new uno_Reconnect();
    public GamesChatManager gameschatmanager;
    [Header("ServerData")]
    public long Id;

    public long RoomId;
    public int UserId;
    public byte ChairNumber;
    public int CardIndex;
    public int Turn;
    public int TableCard;
    public int TableTakeCardValue;
    /// <summary>
    /// Stays -1 until an end-game packet copies the finishing value from the server.
    /// </summary>
    public int FinishGame = -1;
    /// <summary>
    /// Copied as-is from each server play packet, so it becomes null when that packet carries no
    /// color.
    /// </summary>
    public int? SelectedTableColor;
    public bool ChangeColorPanel;
    public List<int> PlayersSortingByWin = new();
    public List<int> PlayerTakeCardsOnTable = new();
    public List<List<int>> PlayersCard = new();
    public List<GameResult> Results = new();
    [Space(50f)] public int SelectedCardIndex;
    /// <summary>
    /// Turn length in milliseconds, taken from TurnObject.LengthTurnMiliSeconds together with
    /// StartTime on start, play and confirm packets.
    /// </summary>
    public int TimerLengthTime;
    public DateTime StartTime = DateTime.UtcNow;
    /// <summary>
    /// Set from DelayStartTurn on every deserialized packet, even one later dropped for belonging
    /// to another room.
    /// </summary>
    public int ExtraTime;

    [Space(30f)]
    [Header("ObServer Data Recive From Server")]
    protected Queue<ObjectForSend> buffer = new();

    /// <summary>
    /// When the queue holds this many packets, the oldest is dropped before enqueueing. With 100,
    /// the 101st arrival evicts the first unprocessed one.
    /// </summary>
    [SerializeField] protected int bufferCapacity = 100;
    private readonly List<ObjectForSend.TodoEnum> AccessTodos = new()
    {
        ObjectForSend.TodoEnum.Uno_ReadyFromClient,
        ObjectForSend.TodoEnum.Uno_StartGameFromServer,
        ObjectForSend.TodoEnum.Uno_ClientPlayCard,
        ObjectForSend.TodoEnum.Uno_ServerPlayCard,
        ObjectForSend.TodoEnum.Uno_ActionTakeCardFromClient,
        ObjectForSend.TodoEnum.Uno_ActionConfirmFromServer,
        ObjectForSend.TodoEnum.Uno_EndGameFromServer,
        ObjectForSend.TodoEnum.Uno_ClientGetUpdateGame,
        ObjectForSend.TodoEnum.Uno_ServerUpdateGameState
    };

    private readonly List<ObjectForSend.TodoEnum> OutGame_Todos = new()
    {
        ObjectForSend.TodoEnum.PeresentExitRoom,
        ObjectForSend.TodoEnum.ExitViewerPresent,
        ObjectForSend.TodoEnum.GamesSticker,
        ObjectForSend.TodoEnum.AddMessage
    };

    /// <summary>
    /// Clearing before registering ensures packets queued before a disable are not replayed. If the
    /// registry is null, no handler is registered and nothing reaches the queue.
    /// </summary>
    private void OnEnable()
    {
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log(gameObject.name + " (" + GetType().Name + "): Buffer cleared on Enable.");
        }

        Network.SocketServiceLocator.GetObserverRegistry?.RegisterGlobalHandler(ReceiveMessage);
    }

    /// <summary>
    /// Accepts every packet unfiltered; type and room checks happen later in HandleData on the main
    /// thread.
    /// </summary>
    private void ReceiveMessage(ObjectForSend objectForSend)
    {
        if (buffer.Count >= bufferCapacity)
        {
            buffer.Dequeue();
            SelvoroLog.Log(gameObject.name + " Buffer is Full we deleted oldest objectForSend");
        }

        buffer.Enqueue(objectForSend);
    }

    private void ProcessMessage(ObjectForSend objectForSend)
    {
        if (objectForSend == null)
            return;
        HandleData(objectForSend);
    }

    /// <summary>
    /// Processing at most one packet per frame keeps handlers, coroutines and scene changes in
    /// arrival order.
    /// </summary>
    private void Update()
    {
        if (buffer.Count > 0)
        {
            var objToSend = buffer.Dequeue(); //oldest time must execute first
            ProcessMessage(objToSend);
        }
    }

    private void HandleData(ObjectForSend receiveObjectForSend)
    {
        var gameAction = new UnoAction();
        var turnObject = new TurnObject();
        if (receiveObjectForSend == null)
            return;
        if (!AccessTodos.Contains(receiveObjectForSend.todoEnum))
            return;

        // Needs at least two data entries: index 0 holds the UnoAction and index 1 the TurnObject.
        if (!TryDeserializeGameAction(receiveObjectForSend, out gameAction, out turnObject))
            return;

        ExtraTime = turnObject.DelayStartTurn;
        PlayersCard.Clear();

        // Uses the active room's id, or the active game's room id when there is no active room.
        var activeRoomId = SelvoroManager.Instance?.gamesManager?.ActiveRoom?.Id ??
                           SelvoroManager.Instance?.gamesManager?.ActiveGame?.room?.Id;
        if (!activeRoomId.HasValue)
        {
            SelvoroLog.LogColor("[uno_network] Skip message: ActiveRoom / ActiveGame.room is null. Todo=" + receiveObjectForSend.todoEnum,Color.gold);
            return;
        }

     
        // Packets for any other room are logged with both ids and otherwise ignored.
        if (gameAction.RoomId == activeRoomId.Value)
            switch (receiveObjectForSend.todoEnum)
            {
                // Client-originated echoes change nothing here.
                case ObjectForSend.TodoEnum.Uno_ClientPlayCard:
                case ObjectForSend.TodoEnum.Uno_ActionTakeCardFromClient:
                case ObjectForSend.TodoEnum.Uno_ClientGetUpdateGame:
                default:
                    break;
                case ObjectForSend.TodoEnum.Uno_StartGameFromServer:
                    StartTime = turnObject.StartTurnDateTime;
                    TimerLengthTime = turnObject.LengthTurnMiliSeconds;
                    PlayersCard.Clear();
                    PlayersCard.AddRange(gameAction.PlayersCard);
                    // TableCard must be present, because .Value on a null int? throws
                    // InvalidOperationException, which aborts the rest of this branch.
                    TableCard = gameAction.TableCard.Value;
                    StartCoroutine(StartGame());
                    break;
                case ObjectForSend.TodoEnum.Uno_ServerPlayCard:
                    // Hides the start-turn panel if it is still showing when play resumes.
                    Check_TurnPanel();
                    StartTime = turnObject.StartTurnDateTime;
                    TimerLengthTime = turnObject.LengthTurnMiliSeconds;
                    PlayersCard.Clear();
                    PlayersCard.AddRange(gameAction.PlayersCard);
                    PlayersCard = gameAction.PlayersCard;
                    SelectedTableColor = gameAction.SelectedTableColor;
                    TableTakeCardValue = gameAction.TableTakeCardValue.Value;
                    uno_manager.head.table.tableTakeCardValue = TableTakeCardValue;
                    CardIndex = gameAction.CardIndex.Value;
                    Turn = gameAction.Turn.Value;
                    ChangeColorPanel = gameAction.ChangeColorPanel.Value;
                    uno_manager.head.table.ChangeColorPanelActivity = ChangeColorPanel;
                    // The card animation runs only after UpdateGameState has dealt the hand and
                    // set UpdateClientData.
                    if (uno_manager.head.UpdateClientData)
                        StartCoroutine(uno_manager.head.cards[CardIndex].MoveCardToTable(true));
                    uno_manager.head.table.TurnZarib = gameAction.TableZarib.Value;
                    break;
                case ObjectForSend.TodoEnum.Uno_ActionConfirmFromServer:
                    Check_TurnPanel();
                    StartTime = turnObject.StartTurnDateTime;
                    TimerLengthTime = turnObject.LengthTurnMiliSeconds;
                    PlayersCard.Clear();
                    PlayersCard.AddRange(gameAction.PlayersCard);
                    TableTakeCardValue = gameAction.TableTakeCardValue.Value;
                    uno_manager.head.table.tableTakeCardValue = TableTakeCardValue;
                    Turn = gameAction.Turn.Value;
                    var CardsOnTake = gameAction.PlayerTakeCardsOnTable;
                    uno_manager.head.table.TakeCardAmimationActivity(false);
                    // When no cards are left in table storage, BorZadan runs before any cards are
                    // sent from storage.
                    if (uno_manager.head.table.tableStorageCards.Count == 0)
                        uno_manager.head.table.BorZadan();
                    // Overwrites the value set just above with the number of cards actually taken.
                    // For example, if the packet says 4 but the list holds 2, the table ends at 2.
                    // That count is passed to MakeHandPoint for the player whose index equals
                    // head.turn.
                    uno_manager.head.table.tableTakeCardValue = CardsOnTake.Count;
                    uno_manager.head.players.Find(x => x.index == uno_manager.head.turn).MakeHandPoint(uno_manager.head.table.tableTakeCardValue);
                    StartCoroutine(uno_manager.head.table.SenCard_FromStorageToPlayer(CardsOnTake));
                    break;
                // End packets must carry a third data entry with the results, since only the first
                // two are checked before this branch.
                case ObjectForSend.TodoEnum.Uno_EndGameFromServer:
                    CardIndex = gameAction.CardIndex.Value;
                    Turn = gameAction.FinishGame.Value;
                    StartCoroutine(uno_manager.head.cards[CardIndex].MoveCardToTable(true));
                    FinishGame = gameAction.FinishGame.Value;
                    PlayersSortingByWin = gameAction.PlayersSortingByWin;
                    Results = Serializer.Deserialize<List<GameResult>>(receiveObjectForSend.objectData[2]);
                    // Stores the deserialized results on the user data.
                    SelvoroManager.Instance.userData.SetGameResult(Results);
                    break;
                // Hides loading and shows the game panel so a viewer or rejoining player sees the
                // table restored from this state.
                case ObjectForSend.TodoEnum.Uno_ServerUpdateGameState:
                    Turn = gameAction.Turn.Value;
                    PlayersCard.Clear();
                    PlayersCard.AddRange(gameAction.PlayersCard);
                    TableCard = gameAction.TableCard.Value;
                    var CardsOnTake2 = gameAction.PlayerTakeCardsOnTable;
                    uno_manager.head.table.tableTakeCardValue = CardsOnTake2.Count;
                    uno_manager.head.table.TurnZarib = gameAction.TableZarib.Value;
                    uno_manager.head.loadingPanel.gameObject.SetActive(false);
                    uno_manager.head.gamePanel.gameObject.SetActive(true);
                    // The viewer's or rejoining player's deal from this state.
                    StartCoroutine(UpdateGameState());
                    break;
            }
        else
            SelvoroLog.LogColor(gameAction.RoomId + "Server RoomID<___>Selvoro RoomID" + activeRoomId.Value,Color.gold);
    }


    private bool TryDeserializeGameAction(ObjectForSend packet, out UnoAction action, out TurnObject turnObject)
    {
        action = null;
        turnObject = null;

        try
        {
            if (packet.objectData == null || packet.objectData.Count < 2)
                return false;

            action = Serializer.Deserialize<UnoAction>(packet.objectData[0]);
            turnObject = Serializer.Deserialize<TurnObject>(packet.objectData[1]);
            return true;
        }
        catch (Exception ex)
        {
            SelvoroLog.LogColor($"[Network] Deserialize failed. Todo={packet.todoEnum}, Error={ex}",Color.gold);
            return false;
        }
    }

    public void checkTurnPlayerCards()
    {
    }

    /// <summary>
    /// Waits one second, shows the game panel, deals seven cards through GiveCards and then hides
    /// the start-turn object.
    /// </summary>
    public IEnumerator StartGame()
    {
        yield return new WaitForSeconds(1f);
        uno_manager.head.startturn.GamePanel.SetActive(true);
        uno_manager.head.GiveCards(7);
        uno_manager.head.startturn.StartTurn.SetActive(false);
    }

    /// <summary>
    /// Waits one frame, deals seven cards and sets UpdateClientData. From then on, server play
    /// packets also animate the played card.
    /// </summary>
    public IEnumerator UpdateGameState()
    {
        yield return null;
        uno_manager.head.GiveCards(7);
        uno_manager.head.UpdateClientData = true;
    }

    /// <summary>
    /// Sends only for the client player, so viewers never report ready. The packet carries the room
    /// with its id and admin id, plus a user holding only its id.
    /// </summary>
    public void SendReadyToServer()
    {
        if (uno_manager.head.IsClientPlayer)
        {
            var room = new Room();
            room.Id = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
            room.AdminUserId = SelvoroManager.Instance.gamesManager.ActiveRoom.AdminUserId;
            var user = new User();
            user.Id = SelvoroManager.Instance.userData.user.Id;
   
            ObjectForSend objectForSend = new()
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.Uno_ReadyFromClient,
                stateEnum = new[] { ObjectForSend.StateEnum.Uno_InGameButDontNeedReciveData },
                objectDataType = new List<string> { room.GetType().Name, user.GetType().Name },
                objectData = new List<string>
                {
                    Serializer.Serialize(room),Serializer.Serialize(user)
                }
            };
            Network.SocketService.Instance.Send(objectForSend, true);
        }
    }

    /// <summary>
    /// The default -1 means no color was chosen, and SelectedTableColor is then left unset in the
    /// action. The move is sent only when the local Turn equals the owner player's index. Otherwise
    /// the call only logs both values.
    /// </summary>
    public void SendMoveCard(int cardindex, int selectedtablecolor = -1)
    {
        if (uno_manager.head.IsClientPlayer)
        {
            if (Turn == uno_manager.head.OwnerPlayer.index)
            {
                var gameAction = new UnoAction();
                gameAction.RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
                
                gameAction.UserId = SelvoroManager.Instance.userData.user.Id;
                gameAction.Id = uno_manager.head.OwnerPlayer.present.Id;
                gameAction.CardIndex = cardindex;
                if (selectedtablecolor != -1) gameAction.SelectedTableColor = selectedtablecolor;
                ObjectForSend objectForSend = new()
                {
                    sendDateTime = DateTime.UtcNow,
                    todoEnum = ObjectForSend.TodoEnum.Uno_ClientPlayCard,
                    stateEnum = new[] { ObjectForSend.StateEnum.Uno_InGameButDontNeedReciveData },
                    objectDataType = new List<string> { gameAction.GetType().Name },
                    objectData = new List<string>
                    {
                        Serializer.Serialize(gameAction)
                    }
                };
                Network.SocketService.Instance.Send(objectForSend, true);
            }
            else
            {
                SelvoroLog.Log("you Cant play couse your turn is " + uno_manager.head.OwnerPlayer.index + " but turn is " +
                       Turn);
            }
        }
    }

    /// <summary>
    /// Like SendMoveCard, sends only for the client player on their own turn, and also sends the
    /// owner's chair index as a byte. When it is not their turn, nothing is sent and nothing is
    /// logged.
    /// </summary>
    public void TakeCordOnTheTableRequest()
    {
        if (uno_manager.head.IsClientPlayer)
            if (uno_manager.head.OwnerPlayer.index == Turn)
            {
                var gameAction = new UnoAction();
                gameAction.RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
                
                gameAction.UserId = SelvoroManager.Instance.userData.user.Id;
                gameAction.Id = uno_manager.head.OwnerPlayer.present.Id;
                gameAction.ChairNumber = (byte)uno_manager.head.OwnerPlayer.index;
                ObjectForSend objectForSend = new()
                {
                    sendDateTime = DateTime.UtcNow,
                    todoEnum = ObjectForSend.TodoEnum.Uno_ActionTakeCardFromClient,
                    stateEnum = new[] { ObjectForSend.StateEnum.Uno_InGameButDontNeedReciveData },
                    objectDataType = new List<string> { gameAction.GetType().Name },
                    objectData = new List<string>
                    {
                        Serializer.Serialize(gameAction)
                    }
                };
                Network.SocketService.Instance.Send(objectForSend, true);
            }
    }

    /// <summary>
    /// Has no IsClientPlayer or turn check, so any instance can ask the server for the current game
    /// state.
    /// </summary>
    public void GetGameStateFromServer()
    {
        var gameAction = new UnoAction();
        gameAction.RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
        gameAction.UserId = SelvoroManager.Instance.userData.user.Id;
        gameAction.Id = uno_manager.head.OwnerPlayer.present.Id;
        ObjectForSend objectForSend = new()
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.Uno_ClientGetUpdateGame,
            stateEnum = new[] { ObjectForSend.StateEnum.Uno_InGameButDontNeedReciveData },
            objectDataType = new List<string> { gameAction.GetType().Name },
            objectData = new List<string>
            {
                Serializer.Serialize(gameAction)
            }
        };
        Network.SocketService.Instance.Send(objectForSend, true);
    }

    /// <summary>
    /// Unregisters before clearing so that no packet can arrive between the clear and the removal
    /// of the handler.
    /// </summary>
    private void OnDisable()
    {
        Network.SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(ReceiveMessage);
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log(gameObject.name + " (" + GetType().Name + "): Buffer cleared on Disable.");
        }
    }

    /// <summary>
    /// Hides the start-turn object only if it is active in the hierarchy.
    /// </summary>
    private void Check_TurnPanel()
    {
        if (uno_manager.head.startturn.gameObject.activeInHierarchy)
            uno_manager.head.startturn.gameObject.SetActive(false);
    }
}
