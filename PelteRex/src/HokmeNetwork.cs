using Network;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HokmeNetwork : MonoBehaviour
{
    public readonly List<ObjectForSend.TodoEnum> AccessTodos = new List<ObjectForSend.TodoEnum>
    {
        ObjectForSend.TodoEnum.Hokm_StartGameFromServer,

        ObjectForSend.TodoEnum.Hokm_ConfirmHokmFromServer,
        ObjectForSend.TodoEnum.Hokm_ActionFromClientWasWrong,
        ObjectForSend.TodoEnum.Hokm_ActionConfirmFromServer,
        ObjectForSend.TodoEnum.Hokm_EndGameFromServer,
        ObjectForSend.TodoEnum.Hokm_PlayerConnectAgain,
        ObjectForSend.TodoEnum.Hokm_GetHistories,
    };

    private readonly List<ObjectForSend.TodoEnum> OutGame_Todos = new List<ObjectForSend.TodoEnum>
    {
        ObjectForSend.TodoEnum.PeresentExitRoom,
        ObjectForSend.TodoEnum.ExitViewerPresent,
        ObjectForSend.TodoEnum.GamesSticker,
        ObjectForSend.TodoEnum.AddMessage
    };

    public HokmeReconnectManager HokmeReconnectManager;
    public HokmeVectoryPanel win;
    public HokmePanelTimer hokmetime;
    public GamesChatManager gameschatmanager;
    /// <summary>
    /// False for the first deal. PickHokme sets it to true when it ends, so every later start
    /// message takes the restart path, which reads Winner and Cardindex and resets the table.
    /// </summary>
    public bool IsRestart;
    public bool FinishGame;
    /// <summary>
    /// Set to true when Hokm is -1 or -2. While it is true, the confirm case skips SetHokme unless
    /// no player shows a Hokme image.
    /// </summary>
    public bool SarasNaras;
    public PassoreCard card;
    /// <summary>
    /// Indexes into HokmeManager._head.PassoreCards for this client's cards. The start,
    /// confirm-hokm and reconnect messages replace the whole list.
    /// </summary>
    public List<int> Cards = new List<int>();
    /// <summary>
    /// Indexes of the cards the server reports on the table. GetSetwinnerResult reads tableCards[0]
    /// when setwinner is -1, so the list must not be empty on that path.
    /// </summary>
    public List<int> tableCards = new List<int>();
    /// <summary>
    /// Card indexes the server lists as used. OnConnected rebuilds HokmeManager._head.UselessCard
    /// from them.
    /// </summary>
    public List<int> uselesscards = new List<int>();
    public List<int> playersCardCount = new List<int>();
    /// <summary>
    /// One list per chair, 0 to 3. GetSetwinnerResult reads all four, so the list must hold four
    /// entries before that coroutine runs.
    /// </summary>
    public List<List<int>> PlayersCard_ListIndex = new List<List<int>>();
    /// <summary>
    /// Sorted by index in setPlayersindex, so Players[i] is chair i. The handlers index it with
    /// chair numbers such as Turn and oldTurn.
    /// </summary>
    public List<HokmePlayer> Players = new List<HokmePlayer>();
    public List<GameResult> Results = new List<GameResult>();
    public string Errore;
    public int team_1_round;
    public int team_2_round;
    public int team_1_dast;
    public int team_2_dast;
    /// <summary>
    /// Hokm codes: -1 and -2 switch on SarasNaras, and values above -1 are cast to
    /// PassoreCard.CardMode. The starting value of -3 matches none of these branches.
    /// </summary>
    public int Hokm = -3;
    public int Turn = -1;
    public int King = -1;
    public int TimeToPlay = -1;
    /// <summary>
    /// A value of -1 keeps play going in GetSetwinnerResult. Any other value becomes Turn and is
    /// passed to UpdateData in waitAndDeleteTableCards.
    /// </summary>
    public int setwinner = -2;
    /// <summary>
    /// Index into PassoreCards of the card the latest server message refers to. It stays at -1
    /// until a message sets it.
    /// </summary>
    public int Cardindex = -1;
    /// <summary>
    /// StartTime and TimeToPlay (milliseconds) are copied from the turn object of start,
    /// confirm-hokm and confirm-action messages.
    /// </summary>
    public DateTime StartTime = DateTime.UtcNow;
    public HokmeLogicHistoryMatch match;

    #region Server Event
    [Space(30),Header("ObServer Data Recive From Server")]
    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    /// <summary>
    /// When the queue is full, the oldest message is dropped. For example, with capacity 100 and
    /// 100 messages queued, message 101 pushes out message 1.
    /// </summary>
    [SerializeField] protected int bufferCapacity = 100;
    #endregion

    #region Init And DeInit

    void Start()
    {
        
    }
    /// <summary>
    /// Clears messages left from an earlier enable before registering. If no registry exists, the
    /// ?. operator skips registration without error.
    /// </summary>
    private void OnEnable()
    {
        if (buffer != null)
        {
            buffer.Clear();
        }
        
        SocketServiceLocator.GetObserverRegistry?.RegisterGlobalHandler(ReceiveMessage);
    }
    /// <summary>
    /// Only queues the message. All state changes wait until Update dequeues it.
    /// </summary>
    private void ReceiveMessage(ObjectForSend objectForSend)
    {
        if (buffer.Count >= bufferCapacity)
        {
            buffer.Dequeue();
        }
        buffer.Enqueue(objectForSend);
    }
    private void ProcessMessage(ObjectForSend objectForSend)
    {
        if (objectForSend != null)
        {
            HandelData(objectForSend);
        }
    }
    /// <summary>
    /// Handles at most one message per frame. A burst of five messages takes five frames, in
    /// arrival order.
    /// </summary>
    private void Update()
    {
        if (buffer.Count > 0)
        {
            var item = buffer.Dequeue();
            ProcessMessage(item);
        }
    }
    /// <summary>
    /// Unregisters first, so nothing is queued after the clear.
    /// </summary>
    private void OnDisable()
    {
        
        SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(ReceiveMessage);

        if (buffer != null)
        {
            buffer.Clear();
        }
    }
    #endregion

    #region Data Recive From Server
    private void HandelData(ObjectForSend receiveObjectForSend)
    {
        if (receiveObjectForSend != null)
        {
            var hokmActionForSend = new HokmActionForSend();
            var turnObject = new TurnObject();
            var histories = new List<HokmeLogicHistoryMatch>();
            
            if (AccessTodos.Contains(receiveObjectForSend.todoEnum))
            {
                // A payload with fewer than two entries, or one that fails to decode, ends
                // handling here after TryDeserializeGameAction has logged it.
                if (!TryDeserializeGameAction(receiveObjectForSend, out hokmActionForSend, out turnObject))
                {
                    return;
                }
                // Uses ActiveRoom's id first and falls back to ActiveGame.room's id.
                long? RoomId = SelvoroManager.Instance?.gamesManager?.ActiveRoom?.Id
                               ?? SelvoroManager.Instance?.gamesManager?.ActiveGame?.room?.Id;

                if (RoomId == null)
                {
                    SelvoroLog.LogColor("[HokmeNetwork] Skip message: ActiveRoom / ActiveGame.room is null. Todo=" + receiveObjectForSend.todoEnum,Color.gold);
                    return;
                }

                // A message for another room is logged with both ids and ignored.
                if (hokmActionForSend.RoomId != RoomId.Value)
                {
                    SelvoroLog.LogColor(hokmActionForSend.RoomId + "Server RoomID<___>Selvoro RoomID" + RoomId.Value, Color.gold);
                    return;
                }

                switch (receiveObjectForSend.todoEnum)
                {

                    #region StartGame

                    // The King chair also gets the first Turn. King must be set before
                    // SetDastsInWaittingPanel, because on restart that method compares King with
                    // player indexes.
                    case ObjectForSend.TodoEnum.Hokm_StartGameFromServer:
                        #region _____StartGame_____
                        Cards.Clear();
                        Cards.AddRange(hokmActionForSend.ListCards);
                        King = hokmActionForSend.King.Value;

                        SetDastsInWaittingPanel();

                        team_1_round = hokmActionForSend.RoundTeam1.Value;
                        team_2_round = hokmActionForSend.RoundTeam2.Value;

                        team_1_dast = hokmActionForSend.DastTeam1.Value;
                        team_2_dast = hokmActionForSend.DastTeam2.Value;


                        Turn = hokmActionForSend.King.Value;

                        TimeToPlay = turnObject.LengthTurnMiliSeconds;
                        StartTime = turnObject.StartTurnDateTime;

                        // On a restart the server also sends the previous winner and the last
                        // card, which is frozen with ReadytoMove(false) before PickHokme resets
                        // the table.
                        if (IsRestart)
                        {
                            setwinner = hokmActionForSend.Winner.Value;
                            Cardindex = hokmActionForSend.Cardindex.Value;
                            HokmeManager._head.PassoreCards[Cardindex].ReadytoMove(false);
                        }
                        StartCoroutine(PickHokme());
                        #endregion
                        break;

                    #endregion

                    #region Hokme Send To Server Data

                    // Replaces the hand and stores the chosen mode, then GetCardsAndHokme applies
                    // that mode to the card scores and sets up the turn.
                    case ObjectForSend.TodoEnum.Hokm_ConfirmHokmFromServer:

                        #region _____ConfirmHokme_____

                        TimeToPlay = turnObject.LengthTurnMiliSeconds;
                        StartTime = turnObject.StartTurnDateTime;
                        Cards.Clear();
                        Cards.AddRange(hokmActionForSend.ListCards);
                        Hokm = hokmActionForSend.Mode.Value;
                        GetCardsAndHokme();
                        #endregion

                        break;

                    #endregion

                    #region Card Wrong

                    // Only logged. No state changes, so the player keeps the same turn.
                    case ObjectForSend.TodoEnum.Hokm_ActionFromClientWasWrong:

                        #region ______ActionFromClientWasWrong______
                        Errore = "You cant use this Card ! 403";
                        SelvoroLog.Log(Errore);
                        #endregion

                        break;

                    #endregion

                    #region EveryBody Play

                    // Confirms a played card. It updates turn, score counters, per-chair hands,
                    // the table and the used cards, then resolves the outcome in
                    // GetSetwinnerResult.
                    case ObjectForSend.TodoEnum.Hokm_ActionConfirmFromServer:
                        #region _____ConfirmFromServer_____

                        Check_TurnPanel_HokmePanel();

                        // Saved before Turn is overwritten below. It names the player who just
                        // played if the card has no owner yet.
                        int oldTurn = Turn;
                        Hokm = hokmActionForSend.Mode.Value;
                        HokmePlayer pl = Players.Find(p => p.HokmeImage.gameObject.activeInHierarchy);
                        // && binds tighter than ||, so SetHokme runs when the mode is still none
                        // and SarasNaras is off, or when no player shows a Hokme image. Each
                        // SetHokme call multiplies the chosen mode's scores by 100 again.
                        if (HokmeManager._head.HokmeMode == PassoreCard.CardMode.none && !SarasNaras || pl == null)
                        {
                            SetHokme();
                        }

                        if (!HokmeManager._head.hokmewaittingforpickhokme.OnWithBtn)
                        {
                            HokmeManager._head.HokmePanel.SetActive(false);
                        }
                        TimeToPlay = turnObject.LengthTurnMiliSeconds;
                        setwinner = hokmActionForSend.Winner.Value;
                        Cardindex = hokmActionForSend.Cardindex.Value;
                        team_1_round = hokmActionForSend.RoundTeam1.Value;
                        team_2_round = hokmActionForSend.RoundTeam2.Value;
                        team_1_dast = hokmActionForSend.DastTeam1.Value;

                        team_2_dast = hokmActionForSend.DastTeam2.Value;

                        Turn = turnObject.chairNumber;
                        StartTime = turnObject.StartTurnDateTime;
                        // Null lists from the server become empty lists, so GetSetwinnerResult
                        // always finds four lists to check hands against.
                        PlayersCard_ListIndex = new List<List<int>> {
                            hokmActionForSend.Player_0_Cardindex ?? new List<int>(),
                            hokmActionForSend.Player_1_Cardindex ?? new List<int>(),
                            hokmActionForSend.Player_2_Cardindex ?? new List<int>(),
                            hokmActionForSend.Player_3_Cardindex ?? new List<int>()
                        };

                        // The same null-safe list fills tableCards and goes to the reconnect
                        // check.
                        List<int> safeTableCards = hokmActionForSend.tableCards ?? new List<int>();
                        tableCards.Clear();
                        tableCards.AddRange(safeTableCards);
                        HokmeReconnectManager.CheckAndReconnect(PlayersCard_ListIndex, safeTableCards);

                        // An ownerless card is given to the player whose turn it was before this
                        // message, so the IsOwner check below has a player to read.
                        if (HokmeManager._head.PassoreCards[Cardindex].Myplayer == null)
                        {
                            HokmeManager._head.PassoreCards[Cardindex].Myplayer = Players[oldTurn];
                        }
                        // If the local owner is dragging a different card from the one the server
                        // confirmed, that drag is cancelled so only the confirmed card moves.
                        if (HokmeManager._head.table.SelectedCard != null && HokmeManager._head.PassoreCards[Cardindex].Myplayer.IsOwner && HokmeManager._head.PassoreCards[Cardindex] != HokmeManager._head.table.SelectedCard)
                        {
                            HokmeManager._head.table.SelectedCard.GetComponent<HokmeCard_Draggable>().Cancel();
                        }
                        HokmeManager._head.PassoreCards[Cardindex].ReadytoMove(false);
                        uselesscards.Clear();
                        uselesscards.AddRange(hokmActionForSend.UselessCards);

                        // Only the first history entry is kept. An empty list leaves match
                        // unchanged.
                        if(hokmActionForSend.Histories.Count > 0)
                        {
                            match = hokmActionForSend.Histories[0];
                        }

                        StartCoroutine(GetSetwinnerResult(false));
                        #endregion
                        break;

                    #endregion

                    #region EndGame

                    // Results come from payload index 2, so end-game messages must carry at least
                    // three entries. They are stored in userData before the win panel is filled.
                    case ObjectForSend.TodoEnum.Hokm_EndGameFromServer:

                        #region _____EndGame_____

                        setwinner = hokmActionForSend.Winner.Value;
                        Cardindex = hokmActionForSend.Cardindex.Value;
                        team_1_round = hokmActionForSend.RoundTeam1.Value;
                        team_2_round = hokmActionForSend.RoundTeam2.Value;
                        team_1_dast = hokmActionForSend.DastTeam1.Value;
                        team_2_dast = hokmActionForSend.DastTeam2.Value;
                        Results = Serializer.Deserialize<List<GameResult>>(receiveObjectForSend.objectData[2]);
                        SelvoroManager.Instance.userData.SetGameResult(Results);

                        StartCoroutine(GetSetwinnerResult(true));

                        #endregion

                        break;

                    #endregion

                    #region ReconnectAgain


                    // Rebuilds the state after a reconnect. When this client is not a player, each
                    // chair is dealt the card count the server reports, which needs four counts.
                    // OnConnected then rebuilds the used cards and the table.
                    case ObjectForSend.TodoEnum.Hokm_PlayerConnectAgain:

                        #region ReconnectAgain

                        Cards.Clear();
                        Cards.AddRange(hokmActionForSend.ListCards);
                        Hokm = hokmActionForSend.Mode.Value;
                        tableCards.Clear();
                        tableCards.AddRange(hokmActionForSend.tableCards);
                        team_1_round = hokmActionForSend.RoundTeam1.Value;
                        team_2_round = hokmActionForSend.RoundTeam2.Value;
                        team_1_dast = hokmActionForSend.DastTeam1.Value;
                        team_2_dast = hokmActionForSend.DastTeam2.Value;
                        Turn = turnObject.chairNumber;

                        if (!HokmeManager._head.IsClientPlayer)
                        {
                            playersCardCount.Clear();
                            playersCardCount.AddRange(hokmActionForSend.PlayersCardsCount);

                            HokmeManager._head.GiveCardSingle(Players[0], playersCardCount[0]);
                            HokmeManager._head.GiveCardSingle(Players[1], playersCardCount[1]);
                            HokmeManager._head.GiveCardSingle(Players[2], playersCardCount[2]);
                            HokmeManager._head.GiveCardSingle(Players[3], playersCardCount[3]);

                        }
                        OnConnected();

                        #endregion

                        break;

                    #endregion

                    #region Get Histories
                    // Histories are read from payload index 2. This only happens after the action
                    // and turn entries have decoded and the room id has matched.
                    case ObjectForSend.TodoEnum.Hokm_GetHistories:
                        histories.Clear();
                        histories.AddRange(Serializer.Deserialize<List<HokmeLogicHistoryMatch>>(receiveObjectForSend.objectData[2]));
                        HokmeManager._head.menu.CreateMatch(histories);
                        break;
                        #endregion
                }
            }
        }
    }
    private bool TryDeserializeGameAction(ObjectForSend packet,out HokmActionForSend action,out TurnObject turnObject)
    {
        action = null;
        turnObject = null;

        try
        {
            if (packet.objectData == null || packet.objectData.Count < 2)
                return false;

            action = Serializer.Deserialize<HokmActionForSend>(packet.objectData[0]);
            turnObject = Serializer.Deserialize<TurnObject>(packet.objectData[1]);
            return true;
        }
        catch (Exception e)
        {
            SelvoroLog.LogColor($"[Network] Deserialize failed. Todo={packet.todoEnum}, Error={e}", Color.gold);
            return false;
        }
    }
    /// <summary>
    /// Copies the Dasts of PlayerList[0] and [1] as the two team counts. On a restart, the king's
    /// team gets one more (positions 0 and 2 against 1 and 3), capped at 7. For example, 6 with the
    /// king at position 2 becomes 7, and 7 would become 8, which is clamped back to 7.
    /// </summary>
    private void SetDastsInWaittingPanel()
    {
        HokmeManager._head.hokmewaittingforpickhokme.Team_0_DastNumber = HokmeManager._head.PlayerList[0].Dasts;
        HokmeManager._head.hokmewaittingforpickhokme.Team_1_DastNumber = HokmeManager._head.PlayerList[1].Dasts;

        if (IsRestart)
        {
            if(King == HokmeManager._head.PlayerList[0].index || King == HokmeManager._head.PlayerList[2].index)
            {
                HokmeManager._head.hokmewaittingforpickhokme.Team_0_DastNumber++;
            }
            else if(King == HokmeManager._head.PlayerList[1].index || King == HokmeManager._head.PlayerList[3].index)
            {
                HokmeManager._head.hokmewaittingforpickhokme.Team_1_DastNumber++;
            }

            if(HokmeManager._head.hokmewaittingforpickhokme.Team_0_DastNumber >= 7)
            {
                HokmeManager._head.hokmewaittingforpickhokme.Team_0_DastNumber = 7;
            }
            if (HokmeManager._head.hokmewaittingforpickhokme.Team_1_DastNumber >= 7)
            {
                HokmeManager._head.hokmewaittingforpickhokme.Team_1_DastNumber = 7;
            }
        }
    }
    /// <summary>
    /// Hides the turn panel and the hokm panel if they are shown, before a confirmed action is
    /// applied.
    /// </summary>
    private void Check_TurnPanel_HokmePanel()
    {
        if (HokmeManager._head.turn_panel.gameObject.activeInHierarchy)
        {
            HokmeManager._head.turn_panel.gameObject.SetActive(false);
        }

        if (HokmeManager._head.HokmePanel.gameObject.activeInHierarchy)
        {
            HokmeManager._head.HokmePanel.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// On a restart, it first resolves the previous result, blocks input, and waits frame by frame
    /// until the table has no cards. Then it resets scores, cards, the king icon and table mode. In
    /// every case it gives the turn to King. The king's client gets the choice panel and timer, and
    /// others get the waiting panel, before five cards are shown.
    /// </summary>
    public IEnumerator PickHokme()
    {
        if (IsRestart)
        {
            // Started without waiting. With a setwinner other than -1 this leads to
            // waitAndDeleteTableCards, and the loop below waits for the table to empty.
            StartCoroutine(GetSetwinnerResult(false));
            HokmeManager._head.PanelBlocker.SetActive(true);

            while (HokmeManager._head.table.Cards.Count > 0)
            {
                yield return null;
            }

            SarasNaras = false;

            HokmeManager._head.table.addScoretxt(team_1_round, team_2_round);
            HokmeManager._head.table.team_1[0].Setdast(team_1_dast);
            HokmeManager._head.table.team_1[1].Setdast(team_1_dast);
            HokmeManager._head.table.team_2[0].Setdast(team_2_dast);
            HokmeManager._head.table.team_2[1].Setdast(team_2_dast);

            HokmeManager._head.UselessCard.Clear();

            HokmeManager._head.RestartCards();
            HokmeManager._head.RestartKingIcon();
            HokmeManager._head.turn_panel.NextMatchKing(true);
            
            HokmeManager._head.table.Cards.Clear();
            HokmeManager._head.table.TableMode = PassoreCard.CardMode.none;

            // Clears the broadcast flag on every card so nothing from the last hand counts as
            // already played.
            foreach (var card in HokmeManager._head.PassoreCards)
            {
                card.isBroadCast = false;
            }

            HokmeManager._head.PanelBlocker.SetActive(false);

            Players[0].ResetCardsActivity();
            Players[1].ResetCardsActivity();
            Players[2].ResetCardsActivity();
            Players[3].ResetCardsActivity();
        }
        // The king picks the hokm, so the turn goes to that chair whatever it was before.
        Turn = King;

        if (HokmeManager._head.Client_Index == King)
        {
            HokmeManager._head.ChoiceHokmeOpition.SetActive(true);
            HokmeManager._head.WaitingForHokme.SetActive(false);
            hokmetime.startTime();
        }
        else
        {
            Players[HokmeManager._head.Client_Index].Timer.gameObject.SetActive(false);
            HokmeManager._head.ChoiceHokmeOpition.SetActive(false);
            HokmeManager._head.WaitingForHokme.SetActive(true);
        }

        // Called with 5 here and with 13 in GetCardsAndHokme after the hokm is confirmed.
        HokmeManager._head.SetPlayersCard(5);
        IsRestart = true;
    }
    //Send Data To Server
    public void PostHokmeMode(int Hokme)
    {
        if (HokmeManager._head.IsClientPlayer)
        {
            HokmActionForSend HokmeModeData = new HokmActionForSend();
            HokmeModeData.RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
            HokmeModeData.UserId = SelvoroManager.Instance.userData.user.Id;
            HokmeModeData.Id = HokmeManager._head.Client_ID;
            HokmeModeData.Mode = Hokme;
            string PackedHokmeMode = Serializer.Serialize(HokmeModeData);
            var sendobject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.Hokm_ChooseHokmFromClient,
                objectDataType = new List<string> { HokmeModeData.GetType().Name },
                stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.Hokm_InGame },
                objectData = new List<String> { PackedHokmeMode },
            };
            SocketService.Instance.Send(sendobject, true);
        }
    }
    /// <summary>
    /// Sends the card's list index and its owner's chair, cast to byte. The server's reply arrives
    /// later as a confirm or a wrong-action message.
    /// </summary>
    public void PostCardToServer(PassoreCard card)
    {
        if (HokmeManager._head.IsClientPlayer)
        {
            HokmActionForSend HokmeActData = new HokmActionForSend();
            HokmeActData.RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
            HokmeActData.UserId = SelvoroManager.Instance.userData.user.Id;
            HokmeActData.Id = HokmeManager._head.Client_ID;
            HokmeActData.ChairNumber = (byte)card.Myplayer.index;
            HokmeActData.Cardindex = card.listindex;
            string PackedCardsListMessage = Serializer.Serialize(HokmeActData);
            var sendobject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.Hokm_ActionFromClient,
                objectDataType = new List<string> { HokmeActData.GetType().Name },
                stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.Hokm_InGame },
                objectData = new List<String> { PackedCardsListMessage },
            };
            SocketService.Instance.Send(sendobject, true);
        }
    }

    /// <summary>
    /// Sent whether or not this client is a player. The reply is handled by the Hokm_GetHistories
    /// case in HandelData.
    /// </summary>
    public void GetHistoryRequest()
    {
        HokmActionForSend HokmeModeData = new HokmActionForSend();
        HokmeModeData.RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
        HokmeModeData.UserId = SelvoroManager.Instance.userData.user.Id;
        string PackedHokmeMode = Serializer.Serialize(HokmeModeData);
        var sendobject = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.Hokm_GetHistories,
            objectDataType = new List<string> { HokmeModeData.GetType().Name },
            stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.Hokm_InGame },
            objectData = new List<String> { PackedHokmeMode },
        };
        SocketService.Instance.Send(sendobject, true);
    }
    public void GetGameData(Present present)
    {
        string PackedPresent = Serializer.Serialize(present);

        var sendobject = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.Hokm_PlayerConnectAgain,
            objectDataType = new List<string> { present.GetType().Name },
            stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.Hokm_InGame },
            objectData = new List<String> { PackedPresent },
        };
        SocketService.Instance.Send(sendobject, true);


    }
    #endregion

    #region Card And Hokme Afer Get Data

    /// <summary>
    /// Applies the confirmed Hokm code. -1 sets SarasNaras and icon 4. -2 sets SarasNaras, mode
    /// none, and rescores every card. Codes 0 and up multiply the matching cards' scores by 100.
    /// Then the starter player takes the turn and 13 cards are shown.
    /// </summary>
    public void GetCardsAndHokme()
    {
        if (Hokm == -1)
        {
            SarasNaras = true;
            PassoreCard.CardMode mode = (PassoreCard.CardMode)Hokm;
            HokmeManager._head.HokmeMode = mode;

            if (HokmeManager._head.StarterPlayer != null)
            {
                HokmeManager._head.StarterPlayer.SetHokmeIcon(4, true);
            }
        }
        else if (Hokm == -2)
        {
            SarasNaras = true;
            PassoreCard.CardMode mode = PassoreCard.CardMode.none;
            HokmeManager._head.HokmeMode = mode;
            // Scores run 13 down to 1 and wrap: cards 0 to 12 get 13 to 1, and card 13 starts
            // again at 13.
            int cardscore = 13;
            for (int i = 0; i < HokmeManager._head.PassoreCards.Count; i++)
            {
                HokmeManager._head.PassoreCards[i].Score = cardscore;
                cardscore--;
                if (cardscore == 0)
                {
                    cardscore = 13;
                }
            }
            if (HokmeManager._head.StarterPlayer != null)
            {
                HokmeManager._head.StarterPlayer.SetHokmeIcon(5, true);
            }
        }
        else if (Hokm > -1)
        {
            PassoreCard.CardMode mode = (PassoreCard.CardMode)Hokm;
            HokmeManager._head.HokmeMode = mode;
            foreach (var card in HokmeManager._head.PassoreCards)
            {
                if (card.mode == mode)
                {
                    // For example, a matching card with score 12 becomes 1200. Non-matching cards
                    // keep their score.
                    card.Score *= 100;
                }
            }
            if (HokmeManager._head.StarterPlayer != null)
            {
                HokmeManager._head.StarterPlayer.SetHokmeIcon(Hokm, true);
            }
        }

        if (HokmeManager._head.StarterPlayer != null)
        {
            Turn = HokmeManager._head.StarterPlayer.index;
        }
        HokmeManager._head.SetPlayersCard(13);
        HokmeManager._head.HokmePanel.SetActive(false);
        HokmeManager._head.SetTurnOnTable();
    }
    /// <summary>
    /// Matches each chair's hand with the server's index lists, then moves the confirmed card. If
    /// the server reports more than one used card beyond the local count, it only logs this. When
    /// play goes on and no winner is set, it fixes the table mode and the starter; otherwise it
    /// clears the table, and at the end also fills the win panel.
    /// </summary>
    public IEnumerator GetSetwinnerResult(bool Finish)
    {
        for (int i = 0; i < 4; i++)
        {
            Players[i].CheckCardsOnHand(PlayersCard_ListIndex[i]);
        }

        HokmeManager._head.PassoreCards[Cardindex].isBroadCast = true;
        HokmeManager._head.PassoreCards[Cardindex].isactive = true;
        HokmeManager._head.PassoreCards[Cardindex].Move();

        if (uselesscards.Count > HokmeManager._head.UselessCard.Count + 1)
        {
            SelvoroLog.Log("Connect Again ... server Useless: " + uselesscards.Count + " And GameUseless: " + (HokmeManager._head.UselessCard.Count + 1));
            SelvoroLog.Log("(   ");
            SelvoroLog.Log("   )");
        }

        if (!Finish)
        {
            if (setwinner == -1)
            {
                // With fewer than two cards on the table, this runs first. The line after it needs
                // tableCards to have at least one entry.
                if(tableCards.Count < 2)
                {
                    HokmeManager._head.table.CheckUseLessCardsOnTable();
                }
                HokmeManager._head.table.TableMode = HokmeManager._head.PassoreCards[tableCards[0]].mode;
                // If the server's first card gives mode none but local table cards exist, the
                // first local card's mode is used and the hand is logged.
                if(HokmeManager._head.table.Cards.Count>0 && HokmeManager._head.table.TableMode == PassoreCard.CardMode.none)
                {
                    HokmeManager._head.table.TableMode = HokmeManager._head.table.Cards[0].mode;
                    SelvoroLog.Log("_______________________________________________________________________");
                    SelvoroLog.Log("Frist Card On the Table [ " + HokmeManager._head.table.Cards[0].name + " ] ");
                    SelvoroLog.Log("table Mode [ " + HokmeManager._head.table.TableMode.ToString() + " ] ");
                    SelvoroLog.Log("Player Cards count [ " + Players[Turn].Cards.Count.ToString() + " ] ");
                    foreach (var item in Players[Turn].Cards)
                    {
                        SelvoroLog.Log(" [ " + (item.name) + " ] ");
                    }
                    SelvoroLog.Log("_______________________________________________________________________");
                }
                HokmeManager._head.StarterPlayer = Players[Turn];
                HokmeManager._head.SetTurnOnTable();
            }
            else
            {
                StartCoroutine(waitAndDeleteTableCards());
            }
        }
        else
        {
            StartCoroutine(waitAndDeleteTableCards());

            fillWinPanel();
            yield return null;
        }
    }

    /// <summary>
    /// Moves to the next chair and wraps: Turn 3 becomes 0.
    /// </summary>
    public int nextTutn()
    {
        Turn++;
        if (Turn >= 4)
        {
            Turn = 0;
        }
        return Turn;
    }

    /// <summary>
    /// Sorting by index makes Players[i] chair i, which every handler relies on when it indexes
    /// Players by chair number.
    /// </summary>
    public void setPlayersindex()
    {
        Players = HokmeManager._head.PlayerList.OrderBy(p => p.index).ToList();
        HokmeManager._head.SetTeam();
    }

    /// <summary>
    /// Calls UpdateData(-1), then reads Results[i] for each player, so Results needs at least
    /// Players.Count entries. The panel gets the result whose ChairNumber matches the local
    /// ClientPlayer; Find returns null if none does.
    /// </summary>
    public void fillWinPanel()
    {
        List<String> namelist = new List<String>();
        List<String> Coinlist = new List<String>();
        HokmeManager._head.UpdateData(-1);

        for (int i = 0; i < Players.Count; i++)
        {
            namelist.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[Players[0].index].user.Name);
            namelist.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[Players[1].index].user.Name);
            namelist.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[Players[2].index].user.Name);
            namelist.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[Players[3].index].user.Name);

            Coinlist.Add(Results[i].Score.ToString());
        }
        win.FillWinPanel(
            Results.Find(result => result.ChairNumber == HokmeManager._head.ClientPlayer.ChairNumber));

    }

    /// <summary>
    /// Rebuilds the scene from the reconnect state. It marks the used cards, ends the game if a
    /// team has 7 rounds, applies the hokm if it is not applied yet, restores or clears the table
    /// cards, and gives out the turn.
    /// </summary>
    public void OnConnected()
    {
        if (!HokmeManager._head.IsClientPlayer)
        {
            HokmeManager._head.IsClientGetAllData = true;
        }

        HokmeManager._head.UselessCard.Clear();

        foreach (var listindex in uselesscards)
        {
            HokmeManager._head.UselessCard.Add(HokmeManager._head.PassoreCards[listindex]);
            HokmeManager._head.PassoreCards[listindex].cardState = PassoreCard.CardState.InUselessCards;
        }

        // For example, team_1_round of 7 goes straight to the finish path and skips the table
        // rebuild.
        if (team_1_round >= 7 || team_2_round >= 7)
        {
            StartCoroutine(GetSetwinnerResult(true));
            return;
        }

        if (HokmeManager._head.HokmeMode == PassoreCard.CardMode.none && !SarasNaras || HokmeManager._head.HokmePanel.activeInHierarchy)
        {
            // Unlike GetCardsAndHokme, the -1 and -2 branches here set no hokm icon.
            if (Hokm > -1)
            {
                SetHokme();
            }
            else if (Hokm == -1)
            {
                SarasNaras = true;
                PassoreCard.CardMode mode = (PassoreCard.CardMode)Hokm;
                HokmeManager._head.HokmeMode = mode;
            }
            else if (Hokm == -2)
            {
                SarasNaras = true;
                PassoreCard.CardMode mode = PassoreCard.CardMode.none;
                HokmeManager._head.HokmeMode = mode;
                int cardscore = 13;
                for (int i = 0; i < HokmeManager._head.PassoreCards.Count; i++)
                {
                    HokmeManager._head.PassoreCards[i].Score = cardscore;
                    cardscore--;
                    if (cardscore == 0)
                    {
                        cardscore = 13;
                    }
                }
            }
            if (!HokmeManager._head.hokmewaittingforpickhokme.OnWithBtn)
            {
                HokmeManager._head.HokmePanel.SetActive(false);
            }
        }
        // Only a seated player restores the table. Table cards are taken out of the used list
        // before the remaining used cards are removed, so they stay visible and move back onto the
        // table.
        if (tableCards.Count > 0 && HokmeManager._head.IsClientPlayer)
        {
            foreach (var listindex in tableCards)
            {
                HokmeManager._head.PassoreCards[listindex].gameObject.SetActive(true);
                HokmeManager._head.UselessCard.Remove(HokmeManager._head.PassoreCards[listindex]);
                SelvoroLog.Log("[ " + listindex + " ]");
            }
            HokmeManager._head.removeuesedcards(HokmeManager._head.UselessCard);
            for (int i = 0; i < tableCards.Count; i++)
            {
                HokmeManager._head.PassoreCards[tableCards[i]].Move(true);
            }
        }
        else
        {
            SelvoroLog.Log("Table is Clear !" );
            HokmeManager._head.removeuesedcards(HokmeManager._head.UselessCard);
        }
        HokmeManager._head.SetTurnOnTable();
    }
    /// <summary>
    /// Marks the last card, resets the table mode and gives the turn to setwinner. After the wait
    /// (0.75 seconds by default) it calls UpdateData with that chair.
    /// </summary>
    public IEnumerator waitAndDeleteTableCards(float WaitTime = 0.75f)
    {
        HokmeManager._head.PassoreCards[Cardindex].cardmedia(true);
        HokmeManager._head.table.TableMode = PassoreCard.CardMode.none;
        Turn = setwinner;
        yield return new WaitForSeconds(WaitTime);
        HokmeManager._head.UpdateData(setwinner);
    }
    /// <summary>
    /// Casts Hokm to a mode, multiplies the matching card scores by 100 and shows the icon on the
    /// king. King must match an index in PlayerList, or Find returns null and the icon call throws.
    /// </summary>
    public void SetHokme()
    {
        PassoreCard.CardMode mode = (PassoreCard.CardMode)Hokm;
        HokmeManager._head.HokmeMode = mode;
        foreach (var card in HokmeManager._head.PassoreCards)
        {
            if (card.mode == mode)
            {
                card.Score *= 100;
            }
        }
        HokmeManager._head.PlayerList.Find(p => p.index == King).SetHokmeIcon(Hokm, true);
    }
    #endregion
}
