using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Receives server packets into a queue, checks and decodes them, then copies each packet's state
/// into local fields and the UI manager. Outgoing moves go to a local logic object, not over a
/// socket.
/// </summary>
public class ShelemNetwork : MonoBehaviour
{
    // ذخیره کردن ورژن جسنی گیم اکشن روی کامپیوتر سرور
    ShelemAction action;
    // ذخیره کردن ورژن جسنی تورن اوجکت روی کامپیوتر سرور
    public TurnObject turnObject;
    public List<byte> extraCards;

    // ذخیره کردن ورژن جسنی بازیکنان با اطلاعات دقیق که شامل آوتار و اکستنشن هم هست 
    public List<ShelemPlayerData> playersDataBeforeAction { get; private set; }

    // ذخیره کردن کارت های هر بازیکن برای محک زدن ورژن سرور و ورژن کلاینت جهت رهگیری باگ ها تا رفع نمودن آن
    public List<List<byte>> playersCards { get; private set; } = new List<List<byte>>();
    public int team0TotalScore;
    public int team1TotalScore;
    public int team0RoundScore;
    public int team1RoundScore;

    long? activeRoomId; 

    readonly List<ObjectForSend.TodoEnum> Todos = new List<ObjectForSend.TodoEnum>()
    {
        ObjectForSend.TodoEnum.Shelem_Client_ReadyToPlay,
        ObjectForSend.TodoEnum.Shelem_Server_SendFistBidderAndCards,
        ObjectForSend.TodoEnum.Shelem_Client_Bidding,
        ObjectForSend.TodoEnum.Shelem_Server_UpdateBidAndTurn,
        ObjectForSend.TodoEnum.Shelem_Server_SetKingAndShowExtraCards,
        ObjectForSend.TodoEnum.Shelem_Client_RemoveExtraCards,
        ObjectForSend.TodoEnum.Shelem_Server_StartPlayingCard,
        ObjectForSend.TodoEnum.Shelem_Client_PlayCardRequest,
        ObjectForSend.TodoEnum.Shelem_Server_PlayCardResponse,
        ObjectForSend.TodoEnum.Shelem_Server_ResetGameAndStartBidding,
        ObjectForSend.TodoEnum.Shelem_Server_FinishGame,
    };


    readonly List<int> OutGame_Todos = new List<int>()
    {
    };
    bool isGameLoaded = false;


    private void OnEnable()
    {

        _server = new ShelemLogicInterface(this);

        playersDataBeforeAction = new List<ShelemPlayerData>();
    }

    private void OnDestroy()
    {
        _server.CancelCurrentTimer();
    }


    #region Give Buffer and Safe according ontime disconnect over internet

    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    protected int bufferCapacity = 100;



    private void ReceiveMessage(ObjectForSend objectForSend)
    {
        //دریافت اطلاعاتی که از کلاینت ها فرستاده شده است
        //در صورتی که ظرفیت صف اطلاعات تکمیل باشد
        //دیتای قدیمی که در صف بالایی قرار دارد بدلیل داده های جدید تر حذف می شود 
        if (buffer.Count >= bufferCapacity)
        {
            buffer.Dequeue();
            SelvoroLog.Log($"{gameObject.name} Buffer is Full we deleted oldest objectForSend");
        }
        //اضافه شدن داده های الان به انتهای صف
        buffer.Enqueue(objectForSend);
    }

    private void ProcessMessage(ObjectForSend objectForSend)
    {
        if (objectForSend != null)
        {
            PacketReceiver(objectForSend);
        }
    }

    // در این تابع صف اطلاعات دریافت شده از کارسازها بررسی و پردازش می شود
    // بایستی حداکتر این تابع کال شود تا صف اطلاعات خالی شود:
    // در این تابع از یک صف استفاده شده برای این که اگر همزمان پکت های کمی وارد شوند آن هارا پردازش کند 
    // اگر در یک فریم چند پکت بیاید قادر به پردازش تک به تک آن ها خواهد بود 
    private void Update()
    {

        //اگر بافر شامل اطلاعاتی باشد
        if (buffer.Count > 0)
        {
            // در این قسمت از اطلاعات کپی گرفته شده و پردازش می شود 
            ObjectForSend objectForSend = buffer.Dequeue();
            ProcessMessage(objectForSend);
        }
    }


    #endregion

    private ShelemLogicInterface _server;

    public void PacketReceiver(ObjectForSend receiveobjectforsend)
    {
        // CanUsePacket also fills action and turnObject, which every case below reads; nothing
        // here may run before it.
        if (!CanUsePacket(receiveobjectforsend)) return;

        SelvoroLog.Log("Get Time : " + turnObject.LengthTurnMiliSeconds + "\n Start Time : " + turnObject.StartTurnDateTime + "\n In Todo " + receiveobjectforsend.todoEnum);

        switch (receiveobjectforsend.todoEnum)
        {
            case ObjectForSend.TodoEnum.Shelem_Server_SendFistBidderAndCards:

                // The player list is replaced, not merged, so the server's list is authoritative
                // each time.
                playersDataBeforeAction.Clear();
                playersDataBeforeAction.AddRange(action.playersDataBeforeAction);
                playersCards.Clear();
                playersCards.AddRange(action.playersCards);
                ShelemUIManager.Instance.turn = action.turn;
                ShelemUIManager.Instance.gameState = (ShelemLogic.State)action.gameState;
                ShelemUIManager.Instance.Action_SendFistBidderAndCards(action.turn);
                break;

            case ObjectForSend.TodoEnum.Shelem_Server_UpdateBidAndTurn:
                playersDataBeforeAction.Clear();
                playersDataBeforeAction.AddRange(action.playersDataBeforeAction);

                // درصورت رد کردن بیش از 4 نفر نیاز هست همان بولید قدیمی نشان داده شود
                ShelemUIManager.Instance.bidPanel.bid = action.topBidSelected;

                ShelemUIManager.Instance.gameState = (ShelemLogic.State)action.gameState;
                ShelemUIManager.Instance.turn = action.turn;
                ShelemUIManager.Instance.RefreshPlayers(playersDataBeforeAction);
                ShelemUIManager.Instance.Action_UpdateBidAndTurn(action);
                break;

            case ObjectForSend.TodoEnum.Shelem_Server_SetKingAndShowExtraCards:

                playersDataBeforeAction.Clear();
                playersDataBeforeAction.AddRange(action.playersDataBeforeAction);

                // درصورت رد کردن بیش از 4 نفر نیاز هست همان بولید قدیمی نشان داده شود
                ShelemUIManager.Instance.bidPanel.bid = action.topBidSelected;
                ShelemUIManager.Instance.gameState = (ShelemLogic.State)action.gameState;
                ShelemUIManager.Instance.turn = action.turn;
                ShelemUIManager.Instance.king = action.king;
                extraCards.Clear();
                extraCards.AddRange(action.extraCards);

                // کارت های اضافی را به کارت هائی که در دسترس بازیکنان است اضافه می کنیم
                ShelemUIManager.Instance.Action_SetKingAndShowExtraCards(action);
                break;

            case ObjectForSend.TodoEnum.Shelem_Server_StartPlayingCard:

                playersDataBeforeAction.Clear();
                playersDataBeforeAction.AddRange(action.playersDataBeforeAction);

                // درصورت رد کردن بیش از 4 نفر نیاز هست همان بولید قدیمی نشان داده شود
                ShelemUIManager.Instance.bidPanel.bid = action.topBidSelected;

                ShelemUIManager.Instance.gameState = (ShelemLogic.State)action.gameState;
                ShelemUIManager.Instance.turn = action.turn;
                ShelemUIManager.Instance.king = action.king;
                extraCards.Clear();
                extraCards.AddRange(action.extraCards);
                team0TotalScore = action.team0TotalScore;
                team1TotalScore = action.team1TotalScore;
                team0RoundScore = action.team0RoundScore;
                team1RoundScore = action.team1RoundScore;

                // شروع به بازی کردن کارت های توسط پادشاه نماینده می شود 
                StartCoroutine(ShelemUIManager.Instance.Action_StartPlayingCardFromKing(action.tableMatch));
                break;

            case ObjectForSend.TodoEnum.Shelem_Server_PlayCardResponse:

                playersDataBeforeAction.Clear();
                playersDataBeforeAction.AddRange(action.playersDataBeforeAction);

                // تنظیمات مپیش فرض
                // درصورت رد کردن بیش از 4 نفر نیاز هست همان بولید قدیمی نشان داده شود
                ShelemUIManager.Instance.bidPanel.bid = action.topBidSelected;
                ShelemUIManager.Instance.gameState = (ShelemLogic.State)action.gameState;
                ShelemUIManager.Instance.turn = action.turn;
                ShelemUIManager.Instance.king = action.king;
                team0TotalScore = action.team0TotalScore;
                team1TotalScore = action.team1TotalScore;
                team0RoundScore = action.team0RoundScore;
                team1RoundScore = action.team1RoundScore;

                // Trump is changed only when the packet carries one; a null value keeps the trump
                // already on the table.
                if (action.hokme != null)
                    ShelemUIManager.Instance.table.hokme = (ShelemCard.CardType)action.hokme.Value;
                //شروع پخش کارت ها در میز و تغییر هشت تیتر بازی
                ShelemUIManager.Instance.Action_PlayCard(action);

                break;

            case ObjectForSend.TodoEnum.Shelem_Server_ResetGameAndStartBidding:

                playersDataBeforeAction.Clear();
                playersDataBeforeAction.AddRange(action.playersDataBeforeAction);
                playersCards.Clear();
                playersCards.AddRange(action.playersCards);

                // تنظیمات مپیش فرض
                // درصورت رد کردن بیش از 4 نفر نیاز هست همان بولید قدیمی نشان داده شود
                ShelemUIManager.Instance.bidPanel.bid = action.topBidSelected;
                ShelemUIManager.Instance.gameState = (ShelemLogic.State)action.gameState;
                ShelemUIManager.Instance.turn = action.turn;
                team0TotalScore = action.team0TotalScore;
                team1TotalScore = action.team1TotalScore;
                team0RoundScore = action.team0RoundScore;
                team1RoundScore = action.team1RoundScore;

                //شروع پخش کارت ها در میز و تغییر هشت تیتر بازی و ریست کردن دور بازی و شروع داست زدن
                ShelemUIManager.Instance.Action_PlayCardAndResetAndStartBidding(action);
                SelvoroLog.Log("[RESET ROUND]");
                break;
            // The finish packet does not update turn, king or bid; the UI keeps the last values it
            // had.
            case ObjectForSend.TodoEnum.Shelem_Server_FinishGame:
                SelvoroLog.Log("Shelem_Server_FinishGame");

                playersDataBeforeAction.Clear();
                playersDataBeforeAction.AddRange(action.playersDataBeforeAction);

                ShelemUIManager.Instance.gameState = (ShelemLogic.State)action.gameState;

                team0TotalScore = action.team0TotalScore;
                team1TotalScore = action.team1TotalScore;
                team0RoundScore = action.team0RoundScore;
                team1RoundScore = action.team1RoundScore;
                //شروع پخش کارت ها در میز و تغییر هشت تیتر بازی و ریست کردن دور بازی و شروع داست زدن
                ShelemUIManager.Instance.Action_PlayCardAndFinishGame(action);

                break;
        }
    }

    /// <summary>
    /// بررسی پک دریافتی برای پردازش
    /// </summary>
    /// <param name="receiveobjectforsend"></param>
    /// <returns></returns>
    bool CanUsePacket(ObjectForSend receiveobjectforsend)
    {
        /// اگر پکتی دریافت شده بود که هیچ مقداری در فیلد های آن نوشته نشده باشد
        if (receiveobjectforsend == null)
        {
            SelvoroLog.Log("ObjectForSend was null");
            return false;
        }
        if (!Todos.Contains(receiveobjectforsend.todoEnum))
        {
            SelvoroLog.Log("Packets Todo was not Including Mafias Todos");
            return false;
        }
        // Both fields are cleared first so a failed decode never leaves the previous packet's data
        // in place.
        action = null;
        turnObject = null;
        /// بررسی موتور بازی و زمان سنج نوبت
        if (!TryDeserializeGameAction(receiveobjectforsend, out action, out turnObject))
        {
            SelvoroLog.Log("ShelemAction or TurnObject was UnAcceptble");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Expects the action JSON at index 0 and the turn object at index 1; fewer than two entries,
    /// or any decode error, returns false with both outputs null.
    /// </summary>
    private bool TryDeserializeGameAction(ObjectForSend packet, out ShelemAction action, out TurnObject turnObject)
    {
        action = null;
        turnObject = null;

        try
        {
            if (packet.objectData.Count < 2)
                return false;

            action = Serializer.Deserialize<ShelemAction>(packet.objectData[0]);
            turnObject = Serializer.Deserialize<TurnObject>(packet.objectData[1]);

            return true;
        }
        catch (System.Exception ex)
        {
            SelvoroLog.LogColor($"[Network] Deserialize failed. Todo={packet.todoEnum}, Error={ex}", Color.gold);
            return false;
        }
    }

    public void PostToServer_ReadyForGame()
    {
        ObjectForSend objectForSend = new ObjectForSend()
        {
            sendDateTime = System.DateTime.UtcNow, // دستور تنهایی تابع داخل کلاس نت ورک به پدر کلاس می خورد و باعث عدم مطابقت نام های فیلد هشدار اشتبا می شود آدرس کد کج می شود
            todoEnum = ObjectForSend.TodoEnum.Shelem_Client_ReadyToPlay,
            stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.Shelem_InGame },
        };
        ShelemAction action = new ShelemAction();
        string actionString = Serializer.Serialize<ShelemAction>(action);
        objectForSend.objectDataType = new List<string>() { action.GetType().Name };
        objectForSend.objectData = new List<string>() { actionString };

        PostToServer(objectForSend);
    }

    public void PostToServer_BidRequest(byte actor, byte bid)
    {
        ShelemAction action = new ShelemAction()
        {
            actorId = actor,
            topBidSelected = bid
        };

        string actionString = Serializer.Serialize<ShelemAction>(action);
        ObjectForSend objectForSend = new ObjectForSend()
        {
            sendDateTime = System.DateTime.UtcNow, // دستور تنهایی تابع داخل کلاس نت ورک به پدر کلاس می خورد و باعث عدم مطابقت نام های فیلد هشدار اشتبا می شود آدرس کد کج می شود
            todoEnum = ObjectForSend.TodoEnum.Shelem_Client_Bidding,
            stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.Shelem_InGame },
            objectDataType = new List<string>() { action.GetType().Name },
            objectData = new List<string>() { actionString }
        };

        PostToServer(objectForSend);
    }
    public void PostToServer_RemoveExtraCards(byte actor, List<byte> cards)
    {
        ShelemAction action = new ShelemAction()
        {
            actorId = actor,
            extraCards = cards,
        };

        string actionString = Serializer.Serialize<ShelemAction>(action);
        ObjectForSend objectForSend = new ObjectForSend()
        {
            sendDateTime = System.DateTime.UtcNow, // دستور تنهایی تابع داخل کلاس نت ورک به پدر کلاس می خورد و باعث عدم مطابقت نام های فیلد هشدار اشتبا می شود آدرس کد کج می شود
            todoEnum = ObjectForSend.TodoEnum.Shelem_Client_RemoveExtraCards,
            stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.Shelem_InGame },
            objectDataType = new List<string>() { action.GetType().Name },
            objectData = new List<string>() { actionString }
        };

        PostToServer(objectForSend);
    }

    /// <summary>
    /// Hokme is null for an ordinary card and set only when the played card also declares trump.
    /// </summary>
    public void PostToServer_PlayHokmeDeclaringCard(byte actor, byte cardId, byte? Hokme = null)
    {
        ShelemAction action = new ShelemAction()
        {
            actorId = actor,
            cardId = cardId,
            hokme = Hokme
        };

        string actionString = Serializer.Serialize<ShelemAction>(action);
        ObjectForSend objectForSend = new ObjectForSend()
        {
            sendDateTime = System.DateTime.UtcNow, // دستور تنهایی تابع داخل کلاس نت ورک به پدر کلاس می خورد و باعث عدم مطابقت نام های فیلد هشدار اشتبا می شود آدرس کد کج می شود
            todoEnum = ObjectForSend.TodoEnum.Shelem_Client_PlayCardRequest,
            stateEnum = new ObjectForSend.StateEnum[] { ObjectForSend.StateEnum.Shelem_InGame },
            objectDataType = new List<string>() { action.GetType().Name },
            objectData = new List<string>() { actionString }
        };

        PostToServer(objectForSend);
    }

    /// <summary>
    /// Serializes and then decodes again here, so every outgoing action goes through the same JSON
    /// round trip a network message would take.
    /// </summary>
    void PostToServer(ObjectForSend objectForSend)
    {
        var action = Serializer.Deserialize<ShelemAction>(objectForSend.objectData[0]);
        _server.HandleData(action, objectForSend.todoEnum);
    }

}
