/*
 * Runs the quick-match waiting screen: it shows the seats of the room the local player was placed
 * in, then hands over to the game scene once the match begins. On enable it resets its state,
 * registers a global socket handler that only queues messages, and starts a three-second poll of
 * the room API; Update then hands one queued message per frame to ProcessMessage. ProcessMessage
 * shows dialogs for failed quick-match requests, rebuilds the room and player lists from room
 * messages through HandelData and UpdateData, and reacts to cancel, game-start and bot-fill
 * messages. Both the socket game-start message and the poll start the match through
 * StartQuickMatchAsync, which sets gameStart so that later triggers, the poll and the bot timer
 * stop. OnDisable cancels the poll and the bot timer and unregisters the handler, so each enable
 * starts from a clean state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Network;
using DG.Tweening;
using UIKit;
using UnityEngine;
using UnityEngine.UI;

public class PanelQuickMatch : PanelBase
{
    /// <summary>
    /// Hidden by StartQuickMatchAsync once the match starts; TryHandleHardwareBack also ignores the
    /// hardware back key while this button is hidden.
    /// </summary>
    [Space(30)]
    [Header("Top Button")]
    public Button backButton;
    [Space(20)]
    [Header("Game Information")]
    public RawImage gameRawImageIcon;
    public Text gameNameText;
    [Space(20)]
    [Header("Room Label")]
    public GameObject roomLengthTurnTime;
    public Text roomLengthTurnTimeText;
    public GameObject roomGameRound;
    public Text roomGameRoundText;
    /// <summary>
    /// Its active state follows the room's IsBot flag, and it is hidden when IsBot is null.
    /// </summary>
    public GameObject roomCanHasBot;
    public Text roomDifficultyGradeText;
    public GameObject roomIsChat;
    public GameObject roomIsVoice;
    public GameObject roomIsShow;
    
    [Space(20)]
    [Header("Present Item Config")]
    public QuickMatchPresentItem quickMatchPresentItem;
    /// <summary>
    /// The index of an item is the chair it shows: UpdateData gives item x the player whose
    /// ChairNumber equals x.
    /// </summary>
    public List<QuickMatchPresentItem> quickMatchPresentItems;
    /// <summary>
    /// Parent for newly cloned seat items; SetupPresentLayout later moves them under the parent of
    /// the chosen layout.
    /// </summary>
    public Transform QuickMatchPresentItemParent;
    [Space(20)]
    [Header("Room Chest")]
    public Sprite[] chestSprite;
    public Image chestImage;
    public Text chestNameText;
    public Text chestPriceText;
    public Button chestButton;
    /// <summary>
    /// Opened by ChestButtonClick. It is closed on enable and on match start, and the hardware back
    /// key closes it first.
    /// </summary>
    public ChestShowPanel chestShowPanel;
    [Space(20)]
    [Header("PleaseWait")]
    public GameObject pleaseWaitObject;
    [Space(20)]
    [Header("StartWithBot")]
    public GameObject startWithBotObject;
    /// <summary>
    /// Sends the same bot-fill request that the timer in FillFullBot sends, without waiting for the
    /// timer.
    /// </summary>
    public Button startWithBotButton;
    [Space(20)]
    [Header("Timer")]
    public GameObject timerObject;
    public Animator timerCircleAnimator;
    public Text timerText;
    
    [Space(30)]
    [Header("ObServer")]
    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    /// <summary>
    /// Limits the queue length: when the queue holds this many messages, the oldest one is dropped
    /// before the new one is added. With 100, the 101st queued message pushes out the first.
    /// </summary>
    [SerializeField] protected int bufferCapacity = 100;
    [Space(30)]
    [Header("Data Recive From Server")]
    public List<Room> roomsFromServer;
    public List<Present> presentFromServer;
    [Space(30)]
    [Header("Player Room And Present")]
    public Present currentPresent;
    public Room currentRoom;
    public List<Present> presentsOfCurrentRoom = new();
    /// <summary>
    /// Set by FindPlayerPresent. Game-start and bot-fill messages are acted on only while it is
    /// true, and failed quick-match responses are checked only while it is false.
    /// </summary>
    public bool thisDataIsForThisRoom;
    [Space(30)]
    public float WaitTimeToFillFullBot = 10f;
    [Space(30)]
    public List<PresentLayout> presentLayout = new List<PresentLayout>();
    /// <summary>
    /// Not null while a bot-fill timer is pending or has already run, which keeps UpdateData from
    /// starting a second timer; CancelFillFullBot resets it.
    /// </summary>
    CancellationTokenSource fillFullBotCts;
    /// <summary>
    /// Set by StartQuickMatchAsync. After that, new game starts, bot fills, the poll and the back
    /// key through the hidden button are all shut off.
    /// </summary>
    bool gameStart;

    /// <summary>
    /// One seating arrangement: parentRect is the container that is shown, and presentTransform
    /// holds one template per chair, whose rect values are copied onto the seat item with the same
    /// index.
    /// </summary>
    [Serializable]
    public class PresentLayout
    {
        public string name;
        public RectTransform parentRect;
        public List<Transform> presentTransform;
    }

    /// <summary>
    /// Listeners are added here rather than in OnEnable, so disabling and enabling the panel again
    /// does not attach duplicate handlers.
    /// </summary>
    private void Start()
    {
        backButton.onClick.AddListener(BackButtonClick);
        chestButton.onClick.AddListener(ChestButtonClick);
        startWithBotButton.onClick.AddListener(StartWithBotButtonClick);
    }

    /// <summary>
    /// async void because of the icon download at the end. All state and UI are reset before the
    /// socket handler is registered, so the first queued message is handled against empty state.
    /// </summary>
    public async void OnEnable()
    {
        gameNameText.text = Helper.GetFarsiGameName(SelvoroManager.Instance.gamesManager.ActiveGame.Id);
        currentPresent = null;
        currentRoom = null;
        // Cleared so that the poll ignores a Leave decision until the room API has reported
        // membership again for this visit.
        _seenCurrentRoomMembership = false;
        thisDataIsForThisRoom = false;
        // SetPresentUiEmpty is not awaited; it clears and hides the seat items over later frames
        // while the rest of OnEnable goes on.
        SetPresentUiEmpty();
        // Every layout is hidden so that SetupPresentLayout can show only the one that fits the
        // current game.
        PresentlayoutObjectDisable();
        chestImage.enabled = false;
        chestNameText.enabled = false;
        chestPriceText.enabled = false;
        chestShowPanel.gameObject.SetActive(false);
        timerObject.SetActive(false);
        pleaseWaitObject.SetActive(true);
        startWithBotObject.SetActive(false);
        backButton.gameObject.SetActive(true);
        gameStart = false;
        
        // Messages left over from an earlier visit are dropped so they are not replayed against
        // the reset state.
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Enable.");
        }
        // Registered before the poll starts, so socket room messages and polled room state are
        // both in play from this point on.
        SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);
        // Starts the room poll; BeginCurrentRoomWatch first stops any poll that is still running.
        BeginCurrentRoomWatch();

        // The tutorial is started from a coroutine so the one-second wait does not hold up the
        // rest of OnEnable.
        StartCoroutine(startTutorialWithDelay());
        AnalyticsManager.LogEvent("QuickMatch:"+SelvoroManager.Instance.gamesManager.ActiveGame.Name+":Start");

        // The icon is fetched last: the room messages that answer the request are already buffered
        // while the download is awaited.
        if (!string.IsNullOrEmpty(SelvoroManager.Instance.gamesManager.ActiveGame.Icon))
        {
            // The local cache path joins persistentDataPath with the icon name; the same path is
            // used for both the lookup and the save.
            string pathLocalIcon = Application.persistentDataPath + "\\\\" +
                                   SelvoroManager.Instance.gamesManager.ActiveGame.Icon;

            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(pathLocalIcon))
            {
                SelvoroManager.Instance.fileManagerController.fileManager.GetRawImageFromFile(gameRawImageIcon,
                    pathLocalIcon);
            }
            else
            {
                // Downloaded only when no cached file exists. A null result leaves the icon
                // unchanged and writes nothing, so the download is tried again on the next enable.
                var a = await SelvoroManager.Instance.appApi.DownloadImageAsync(
                    SelvoroManager.Instance.gamesManager.ActiveGame.Icon
                );

                if (a != null)
                {
                    gameRawImageIcon.texture = Utility.ByteToTexture(a);
                    SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(pathLocalIcon, a);
                }
            }
        }
    }

    /// <summary>
    /// Waits one second, then starts the "chest" tutorial through TutorialManager.
    /// </summary>
    private System.Collections.IEnumerator startTutorialWithDelay()
    {
        yield return new WaitForSeconds(1f);
        TutorialManager.Instance.StartTutorial("chest");
        TutorialManager.Instance.StartTutorial("chest");
    }
    
    
    /// <summary>
    /// Registered as a global socket handler, so it gets every message; it only queues, and
    /// ProcessMessage decides later in Update which messages matter.
    /// </summary>
    private void ReceiveMessage(ObjectForSend objectForSend)
    {
        if (buffer.Count >= bufferCapacity)
        {
            buffer.Dequeue();
            SelvoroLog.Log(name+" Buffer is Full we deleted oldest objectForSend");
        }
        buffer.Enqueue(objectForSend);
    }

    /// <summary>
    /// Handles at most one message per frame, so a burst of five queued messages takes five frames
    /// to clear.
    /// </summary>
    public void Update()
    {
        if (buffer.Count > 0)
        {
            ObjectForSend objectForSend = buffer.Dequeue();
            ProcessMessage(objectForSend);
        }
    }
    
    /// <summary>
    /// The checks below are not exclusive: one message can be matched by more than one block and is
    /// run through each block that fits it. It is async void because game start awaits
    /// StartQuickMatchAsync.
    /// </summary>
    async void ProcessMessage(ObjectForSend objectForSend)
    {
        if (objectForSend != null)
        {
            List<int> todoFilterList = new List<int>()
            {
                (int)MethodList.SendRoomWorkListGet,
                (int)MethodList.SendRoomGetAllWork,
                (int)MethodList.ReceiveJoinRoom,
                (int)MethodList.ReceiveSubscribePresentInJoinRoom,
                (int)MethodList.ReceivePresentIsReady,
                (int)MethodList.ReceivePresentInGameStart,
                (int)MethodList.ReceiveSubscribePresentIsReady,
                (int)MethodList.ReceiveSubscribePresentInGameStart,
                (int)MethodList.ReceiveIncreaseJokerNumber,
                (int)MethodList.ReceiveGetPresentActiveRoom,
                (int)MethodList.ReceiveIsPlaying,
                (int)MethodList.ReceivePresentExitRoom,
                (int)MethodList.ReceiveSubscribePresentExitRoom,
                (int)MethodList.ReceiveAddPlayerToRoomWithBot,
            };
            
            // A quick-match response is checked for errors only when it is not 200 or does not
            // belong to this room; of those, only id 400 shows a dialog and ends handling.
            if (objectForSend.todoEnum == ObjectForSend.TodoEnum.QuickMatchRequest && objectForSend.response != null)
            {
                if (objectForSend.response.id != 200 || !thisDataIsForThisRoom)
                {
                    if (objectForSend.response.id == 400)
                    {
                        // The title is compared as exact text. A match gets a dialog with a back
                        // button and a shop button, and any other 400 gets a dialog with only a
                        // back button; both back buttons call BackButtonClick.
                        if (objectForSend.response.title == "Not Enough Coin")
                        {
                            DialogRequest dialogRequest = DialogRequest.Create
                                    (
                                     "",
                                     "سکه کافی برای شروع بازی را ندارید. میتوانید از فروشگاه بازی سکه تهیه کنید"
                                    ).AddButton
                                    (
                                     "بازگشت",
                                     DialogButtonStyle.Purple,
                                     BackButtonClick,
                                     true
                                    ).AddButton
                                    (
                                     "فروشگاه",
                                     DialogButtonStyle.Yellow,
                                     ShopButtonClick,
                                     true
                                    )
                                    .Build();
                            PopupManager.Instance.ShowDialog(dialogRequest);
                        }
                        else
                        {
                            DialogRequest dialogRequest = DialogRequest.Create
                                    (
                                     "",
                                     "درخواست شما با خطا روبرو شد"
                                    ).AddButton
                                    (
                                     "بازگشت",
                                     DialogButtonStyle.Purple,
                                     BackButtonClick,
                                     true
                                    )
                                    .Build();
                            PopupManager.Instance.ShowDialog(dialogRequest);
                        }
                        // Returning here keeps the failed response from reaching the room-data and
                        // game-start blocks below.
                        return;
                    }
                }
            }
            
            // Rebuilds the room lists first and then redraws from them, so UpdateData always sees
            // the newest data.
            if (todoFilterList.Contains(objectForSend.todo))
            {
                HandelData(objectForSend);
                UpdateData();
            }
            
            // The server has confirmed the cancel request that BackButtonClick sent. The base
            // PanelBase version is called here so that the override does not send another cancel.
            if (objectForSend.todoEnum == ObjectForSend.TodoEnum.CancelQuickMatchRequest && objectForSend.response != null && objectForSend.response.id == 200)
            {
                AnalyticsManager.LogEvent("QuickMatch:"+SelvoroManager.Instance.gamesManager.ActiveGame.Name+":CancelAndGoback");
                base.BackButtonClick();
            }

            
            // Starts the match only once, and only when the latest room data belonged to this
            // player's seat.
            if (objectForSend.todoEnum == ObjectForSend.TodoEnum.RoomGameStart)
            {
                if (!gameStart && thisDataIsForThisRoom)
                {
                    await StartQuickMatchAsync();
                }
            }
         
            // The bot-fill message replaces the waiting text with the start-with-bot button, but
            // only for the room admin, whose AdminUserId matches the local seat's UserId.
            if (objectForSend.todo == (int)MethodList.HostRequestFillBot)
            {
                if (!gameStart && thisDataIsForThisRoom)
                {
                    if (currentRoom.AdminUserId == currentPresent.UserId)
                    {
                        pleaseWaitObject.SetActive(false);
                        startWithBotObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deserializes the room list from objectData[0] and the player list from objectData[1], then
    /// links each player to its room.
    /// </summary>
    private void HandelData(ObjectForSend objectForSend)
    {
        roomsFromServer.Clear();
        roomsFromServer = Serializer.Deserialize<List<Room>>(objectForSend.objectData[0]);
        
        presentFromServer.Clear();
        presentFromServer = Serializer.Deserialize<List<Present>>(objectForSend.objectData[1]);
        
        FillPresentDataInRoomClass();
    }

    /// <summary>
    /// Rebuilds each room's Presents from the player list by matching RoomId; players whose RoomId
    /// matches no room are left out. The cost is rooms times players, for example 3 rooms and 10
    /// players give 30 comparisons.
    /// </summary>
    private void FillPresentDataInRoomClass()
    {
        for (int x = 0; x < roomsFromServer.Count; x++)
        {
            if (roomsFromServer[x].Presents == null)
            {
                roomsFromServer[x].Presents = new List<Present>();
            }
            else
            {
                roomsFromServer[x].Presents.Clear();
            }
            for (int y = 0; y < presentFromServer.Count; y++)
            {
                if (roomsFromServer[x].Id == presentFromServer[y].RoomId)
                {
                    roomsFromServer[x].Presents.Add(presentFromServer[y]);
                }
            }
        }
    }

    /// <summary>
    /// Clears each seat item's contents by passing null and then hides it; each clear is awaited
    /// before the next item.
    /// </summary>
    public async void SetPresentUiEmpty()
    {
        if (quickMatchPresentItems != null)
        {
            for (int x = 0; x < quickMatchPresentItems.Count; x++)
            {
                await quickMatchPresentItems[x].UpdatePresentUi(null);
                quickMatchPresentItems[x].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// A layout's parentRect may be unset and is skipped in that case. The per-chair templates are
    /// always hidden, because SetupPresentLayout only copies their rect values.
    /// </summary>
    private void PresentlayoutObjectDisable()
    {
        for (int x = 0; x < presentLayout.Count; x++)
        {
            if (presentLayout[x].parentRect != null)
            {
                presentLayout[x].parentRect.gameObject.SetActive(false);
            }
            for (int y = 0; y < presentLayout[x].presentTransform.Count; y++)
            {
                presentLayout[x].presentTransform[y].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Stops without changing the UI when no seat record or open room is found for the local
    /// player. Otherwise it finds the room's players, grows and places the seat items, starts the
    /// admin's bot timer, publishes the room and then fills the seats.
    /// </summary>
    public async void UpdateData()
    {
        FindPlayerPresent();
        if (currentPresent != null)
        {
            FindPlayerRoom();
            if (currentRoom != null)
            {
                GetAllPresentInCurrentRoom();
                
                FixNumberOfQuickMatchPresentItem();
                
                SetupPresentLayout();

                // The room's admin asks for bots in the free seats once WaitTimeToFillFullBot has passed.
                if (fillFullBotCts == null && !gameStart && currentRoom.AdminUserId == currentPresent.UserId)
                {
                    fillFullBotCts = new CancellationTokenSource();
                    _ = FillFullBot(fillFullBotCts.Token);
                }

                // The room is published on gamesManager both as ActiveRoom and on the active game,
                // so code outside this panel can read it.
                SelvoroManager.Instance.gamesManager.ActiveRoom = currentRoom;
                SelvoroManager.Instance.gamesManager.ActiveGame.room = currentRoom;
                SelvoroLog.Log(SelvoroManager.Instance.gamesManager.ActiveGame.room.Id);
                
                // Items beyond the seat count are hidden, and chairs with no player are cleared
                // with null. With 4 seats and 6 items, items 0 to 3 are shown and items 4 and 5
                // are hidden.
                int maxInBinary = Utility.MaxValueFromBinaryList(currentRoom.MaxPlayerNumber);
                for (int x = 0; x < quickMatchPresentItems.Count; x++)
                {
                    if (x < maxInBinary)
                    {
                        quickMatchPresentItems[x].gameObject.SetActive(true);
                        bool a = false;
                        for (int y = 0; y < presentsOfCurrentRoom.Count; y++)
                        {
                            if (x == presentsOfCurrentRoom[y].ChairNumber)
                            {
                                await quickMatchPresentItems[x].UpdatePresentUi(presentsOfCurrentRoom[y]);
                                a = true;
                                break;
                            }
                        }
                        if (!a) await quickMatchPresentItems[x].UpdatePresentUi(null);
                    }
                    else
                    {
                        quickMatchPresentItems[x].gameObject.SetActive(false);
                    }
                }
               
                RoomLabelUpdate();
                ChestUIUpdate();
            }
        }
    }

    /// <summary>
    /// A record counts as active when it is seated and ready and either has no exit time or entered
    /// again after its last exit. The newest such record by EnterRoomDateTime is taken. When no
    /// record is active, currentPresent and thisDataIsForThisRoom keep their values.
    /// </summary>
    public void FindPlayerPresent()
    {
        var listOfPresentCountain = new List<Present>();
        for (int x = 0; x < roomsFromServer.Count; x++)
        {
            if (roomsFromServer[x].Presents != null)
            {
                for (int y = 0; y < roomsFromServer[x].Presents.Count; y++)
                {
                    if (SelvoroManager.Instance.userData.user.Id == roomsFromServer[x].Presents[y].UserId)
                    {
                        if (roomsFromServer[x].Presents[y].IsSeat==true
                            && roomsFromServer[x].Presents[y].IsReady==true)
                        {
                            if (roomsFromServer[x].Presents[y].ExitRoomDateTime == null)
                            {
                                listOfPresentCountain.Add(roomsFromServer[x].Presents[y]);
                            }
                            else if
                            (
                                roomsFromServer[x].Presents[y].EnterRoomDateTime != null 
                                && roomsFromServer[x].Presents[y].ExitRoomDateTime != null 
                                && roomsFromServer[x].Presents[y].EnterRoomDateTime > roomsFromServer[x].Presents[y].ExitRoomDateTime
                            )
                            {
                                listOfPresentCountain.Add(roomsFromServer[x].Presents[y]);
                            }
                        }
                    }
                }
            }
        }
        
        if (listOfPresentCountain.Count > 0)
        {
            listOfPresentCountain = listOfPresentCountain.OrderByDescending
            (
                x => x.EnterRoomDateTime
            ).ToList();

            // A record is accepted when there is none yet, when the current Id is 0, or when the
            // Ids match. For example, current Id 15 and newest Id 15 are accepted, while a newest
            // Id of 22 leaves currentPresent as it is and marks the data as not for this room.
            if (currentPresent == null || currentPresent.Id == 0 || currentPresent.Id == listOfPresentCountain[0].Id)
            {
                currentPresent = listOfPresentCountain[0];
                thisDataIsForThisRoom = true;
            }
            else
            {
                thisDataIsForThisRoom = false;
            }
        }
    }
    
    /// <summary>
    /// Reset to null first, so a room that is closed or missing ends UpdateData early. If several
    /// open rooms share the Id, the last one in the list wins.
    /// </summary>
    public void FindPlayerRoom()
    {
        currentRoom = null;
        if (currentPresent != null)
        {
            for (int x = 0; x < roomsFromServer.Count; x++)
            {
                if (roomsFromServer[x].Id == currentPresent.RoomId && roomsFromServer[x].CloseRoomDateTime == null)
                {
                    currentRoom = roomsFromServer[x];
                }
            }
        }
    }

    /// <summary>
    /// Uses the same active rule as FindPlayerPresent (seated, ready, not left or re-entered),
    /// applied to every player of the current room.
    /// </summary>
    public void GetAllPresentInCurrentRoom()
    {
        presentsOfCurrentRoom.Clear();
        if (currentRoom != null && currentRoom.Presents != null)
        {
            for (int x = 0; x < currentRoom.Presents.Count; x++)
            {
                if (currentRoom.Presents[x].IsSeat==true && currentRoom.Presents[x].IsReady==true)
                {
                    if (currentRoom.Presents[x].ExitRoomDateTime == null)
                    {
                        presentsOfCurrentRoom.Add(currentRoom.Presents[x]);
                    }
                    else if 
                    (
                        currentRoom.Presents[x].EnterRoomDateTime != null 
                        && currentRoom.Presents[x].ExitRoomDateTime != null 
                        && currentRoom.Presents[x].EnterRoomDateTime > currentRoom.Presents[x].ExitRoomDateTime
                    )
                    {
                        presentsOfCurrentRoom.Add(currentRoom.Presents[x]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Waits WaitTimeToFillFullBot seconds. A cancelled wait is logged rather than rethrown. The
    /// bot-fill request is then sent only if the panel is still active and the game has not
    /// started.
    /// </summary>
    public async UniTask FillFullBot(CancellationToken cancellationToken)
    {
        try
        {
            await UniTask.Delay(TimeSpan.FromSeconds(WaitTimeToFillFullBot), cancellationToken: cancellationToken);
        }
        catch (OperationCanceledException)
        {
            SelvoroLog.Log("FillFullBot cancelled");
        }

        if (gameObject.activeSelf && !gameStart)
            SelvoroManager.Instance.socketController.FillFulBot(currentRoom, currentPresent);
    }
    
    /// <summary>
    /// The source is cancelled, disposed and set to null, so a later UpdateData can start a new
    /// timer for the admin.
    /// </summary>
    private void CancelFillFullBot()
    {
        if (fillFullBotCts != null)
        {
            fillFullBotCts.Cancel();
            fillFullBotCts.Dispose();
            fillFullBotCts = null;
        }
    }

    /// <summary>
    /// Only ever adds items, never removes them. With 2 items and 4 seats, it clones items 2 and 3,
    /// names them "QuickMatchPresentItem 2" and "QuickMatchPresentItem 3", and leaves them hidden
    /// for UpdateData to show.
    /// </summary>
    public void FixNumberOfQuickMatchPresentItem()
    {
        if (quickMatchPresentItems == null)
        {
            quickMatchPresentItems = new List<QuickMatchPresentItem>();
        }

        if (currentRoom != null)
        {
            int maxPlayerNumber = Utility.MaxValueFromBinaryList(currentRoom.MaxPlayerNumber);
            if (quickMatchPresentItems.Count < maxPlayerNumber)
            {
                for (int x = quickMatchPresentItems.Count; x < maxPlayerNumber; x++)
                {
                    GameObject quickMatchPresentItemGO = Instantiate(quickMatchPresentItem.gameObject, QuickMatchPresentItemParent);
                    quickMatchPresentItemGO.name = "QuickMatchPresentItem "+x;
                    quickMatchPresentItems.Add(quickMatchPresentItemGO.GetComponent<QuickMatchPresentItem>());
                    quickMatchPresentItemGO.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Chooses a layout by game id and moves each seat item under it, copying the chair template's
    /// rect values. The games listed either use a fixed index or use the seat count as the index,
    /// for example 4 seats use presentLayout[4]. Any other game keeps the items where they are, and
    /// the chosen layout needs at least as many templates as there are seats.
    /// </summary>
    public void SetupPresentLayout()
    {
        int maxPlayerNumber = Utility.MaxValueFromBinaryList(currentRoom.MaxPlayerNumber);
        switch (SelvoroManager.Instance.gamesManager.ActiveGame.Id)
        {
            case (int)GameIcon.Halma_2Person:
                presentLayout[17].parentRect.gameObject.SetActive(true);
                for (int x = 0; x < maxPlayerNumber; x++)
                {
                    quickMatchPresentItems[x].transform.SetParent(presentLayout[17].parentRect.transform);
                    CopyRectTransform(presentLayout[17].presentTransform[x].gameObject.GetComponent<RectTransform>(), quickMatchPresentItems[x].gameObject.GetComponent<RectTransform>());
                }
                break;
            case (int)GameIcon.Halma_3Person:
                presentLayout[maxPlayerNumber].parentRect.gameObject.SetActive(true);
                for (int x = 0; x < maxPlayerNumber; x++)
                {
                    quickMatchPresentItems[x].transform.SetParent(presentLayout[maxPlayerNumber].parentRect.transform);
                    CopyRectTransform(presentLayout[maxPlayerNumber].presentTransform[x].gameObject.GetComponent<RectTransform>(), quickMatchPresentItems[x].gameObject.GetComponent<RectTransform>());
                }
                break;
            case (int)GameIcon.Halma_5Person:
                presentLayout[maxPlayerNumber].parentRect.gameObject.SetActive(true);
                for (int x = 0; x < maxPlayerNumber; x++)
                {
                    quickMatchPresentItems[x].transform.SetParent(presentLayout[maxPlayerNumber].parentRect.transform);
                    CopyRectTransform(presentLayout[maxPlayerNumber].presentTransform[x].gameObject.GetComponent<RectTransform>(), quickMatchPresentItems[x].gameObject.GetComponent<RectTransform>());
                }
                break;
            case (int)GameIcon.TakTak_2Person:
                presentLayout[17].parentRect.gameObject.SetActive(true);
                for (int x = 0; x < maxPlayerNumber; x++)
                {
                    quickMatchPresentItems[x].transform.SetParent(presentLayout[17].parentRect.transform);
                    CopyRectTransform(presentLayout[17].presentTransform[x].gameObject.GetComponent<RectTransform>(), quickMatchPresentItems[x].gameObject.GetComponent<RectTransform>());
                }
                break;
            case (int)GameIcon.TakTak_4Person:
                presentLayout[18].parentRect.gameObject.SetActive(true);
                for (int x = 0; x < maxPlayerNumber; x++)
                {
                    quickMatchPresentItems[x].transform.SetParent(presentLayout[18].parentRect.transform);
                    CopyRectTransform(presentLayout[18].presentTransform[x].gameObject.GetComponent<RectTransform>(), quickMatchPresentItems[x].gameObject.GetComponent<RectTransform>());
                }
                break;
            case (int)GameIcon.TakTak_6Person:
                presentLayout[18].parentRect.gameObject.SetActive(true);
                for (int x = 0; x < maxPlayerNumber; x++)
                {
                    quickMatchPresentItems[x].transform.SetParent(presentLayout[18].parentRect.transform);
                    CopyRectTransform(presentLayout[18].presentTransform[x].gameObject.GetComponent<RectTransform>(), quickMatchPresentItems[x].gameObject.GetComponent<RectTransform>());
                }
                break;
            case (int)GameIcon.Tarneb_4Person:
                presentLayout[maxPlayerNumber].parentRect.gameObject.SetActive(true);
                for (int x = 0; x < maxPlayerNumber; x++)
                {
                    quickMatchPresentItems[x].transform.SetParent(presentLayout[maxPlayerNumber].parentRect.transform);
                    CopyRectTransform(presentLayout[maxPlayerNumber].presentTransform[x].gameObject.GetComponent<RectTransform>(), quickMatchPresentItems[x].gameObject.GetComponent<RectTransform>());
                }
                break;
            case (int)GameIcon.Hokm_3Hakem:
                presentLayout[maxPlayerNumber].parentRect.gameObject.SetActive(true);
                for (int x = 0; x < maxPlayerNumber; x++)
                {
                    quickMatchPresentItems[x].transform.SetParent(presentLayout[maxPlayerNumber].parentRect.transform);
                    CopyRectTransform(presentLayout[maxPlayerNumber].presentTransform[x].gameObject.GetComponent<RectTransform>(), quickMatchPresentItems[x].gameObject.GetComponent<RectTransform>());
                }
                break;
            
            default:
                break;
        }
    }

    /// <summary>
    /// Copies values field by field, so the target keeps its own RectTransform and later changes to
    /// the template do not affect it.
    /// </summary>
    void CopyRectTransform(RectTransform source, RectTransform target)
    {
        target.anchoredPosition = source.anchoredPosition;
        target.sizeDelta = source.sizeDelta;
        target.pivot = source.pivot;
        target.anchorMin = source.anchorMin;
        target.anchorMax = source.anchorMax;
        target.localRotation = source.localRotation;
        target.localScale = source.localScale;
    }

    /// <summary>
    /// Each room option is nullable, and a null value hides its badge.
    /// </summary>
    public void RoomLabelUpdate()
    {
        if (currentRoom.GameLengthId != null)
        {
            roomLengthTurnTime.SetActive(true);
            for (int x = 0; x < SelvoroManager.Instance.gamesManager.ActiveGame.gameLengths.Count; x++)
            {
                if (SelvoroManager.Instance.gamesManager.ActiveGame.gameLengths[x].Id == currentRoom.GameLengthId)
                {
                    // For example, a LengthTime of 15000 is shown as 15.
                    roomLengthTurnTimeText.text = (SelvoroManager.Instance.gamesManager.ActiveGame.gameLengths[x].LengthTime / 1000).ToString();
                    break;
                }
            }
        }
        else
        {
            roomLengthTurnTime.SetActive(false);
        }

        if (currentRoom.GameRound != null)
        {
            // A round count of 0 hides the badge, just like a null count.
            if (currentRoom.GameRound != 0)
            {
                roomGameRound.SetActive(true);
                roomGameRoundText.text = currentRoom.GameRound.ToString();
            }
            else
            {
                roomGameRound.SetActive(false);
            }
        }
        else
        {
            roomGameRound.SetActive(false);
        }

        // The difficulty text is updated only when IsBot has a value; when IsBot is null, the text
        // is left as it was.
        if (currentRoom.IsBot != null)
        {
            roomCanHasBot.SetActive((bool)currentRoom.IsBot);
            if (currentRoom.DifficultyGrade != null)
            {
                roomDifficultyGradeText.gameObject.SetActive(true);
                roomDifficultyGradeText.text = currentRoom.DifficultyGrade.ToString();
            }
            else
            {
                roomDifficultyGradeText.gameObject.SetActive(false);
            }
        }
        else
        {
            roomCanHasBot.SetActive(false);
        }
        
        
        if (currentRoom.IsChat != null)
        {
            roomIsChat.SetActive((bool)currentRoom.IsChat);
        }
        else
        {
            roomIsChat.SetActive(false);
        }
        
        if (currentRoom.IsShow != null)
        {
            roomIsShow.SetActive((bool)currentRoom.IsShow);
        }
        else
        {
            roomIsShow.SetActive(false);
        }

        if (currentRoom.IsVoice != null)
        {
            roomIsVoice.SetActive((bool)currentRoom.IsVoice);
        }
        else
        {
            roomIsVoice.SetActive(false);
        }
    }
    
    /// <summary>
    /// The chest visuals are turned on the first time a room is known. A null ChestId becomes 0.
    /// When no chest in the game's list matches the id, the previous image, name and price stay on
    /// screen.
    /// </summary>
    public void ChestUIUpdate()
    {
        if (currentRoom != null)
        {
            if (!chestImage.enabled)
            {
                chestImage.enabled = true;
                chestPriceText.enabled = true;
                chestNameText.enabled = true;
            }

            int chestGameId = currentRoom.ChestId.GetValueOrDefault();

            List<Chest> chestListOfCurrentGame =
                Helper.GetChestListFromChestGameList(
                    Helper.GetChestGameListFromGame(SelvoroManager.Instance.gamesManager.ActiveGame));

            for (int x = 0; x < chestListOfCurrentGame.Count; x++)
            {
                if (chestGameId == chestListOfCurrentGame[x].Id)
                {
                    // The sprite index is the chest Id minus one, so chest Id 2 uses
                    // chestSprite[1].
                    chestImage.sprite = chestSprite[chestListOfCurrentGame[x].Id - 1];
                    chestPriceText.text = chestListOfCurrentGame[x].Price.GetValueOrDefault().ToString();
                    chestNameText.text = chestListOfCurrentGame[x].Name.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing until a room is known; otherwise it opens the chest panel for the room's chest,
    /// or for id 0 when ChestId is null.
    /// </summary>
    public void ChestButtonClick()
    {
        if (currentRoom != null)
        {
            chestShowPanel.gameObject.SetActive(true);
            chestShowPanel.InitializePanel(currentRoom.ChestId.GetValueOrDefault());
        }
    }
    
    /// <summary>
    /// Sends the bot-fill request right away with the current room and seat, with none of the
    /// checks FillFullBot makes.
    /// </summary>
    public void StartWithBotButtonClick()
    {
        SelvoroManager.Instance.socketController.FillFulBot(currentRoom, currentPresent);
    }

    /// <summary>
    /// Token source of the running room poll; it is null when no poll is running.
    /// </summary>
    CancellationTokenSource _currentRoomWatch;
    /// <summary>
    /// Set once the room API reports that the player is in a room, so later Leave decisions are
    /// trusted.
    /// </summary>
    bool _seenCurrentRoomMembership;

    /// <summary>
    /// Stops a pending bot-fill timer when the panel object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        CancelFillFullBot();
    }

    /// <summary>
    /// Makes sure only one poll runs at a time, and starts none while the component is inactive or
    /// disabled.
    /// </summary>
    void BeginCurrentRoomWatch()
    {
        CancelCurrentRoomWatch();
        if (!isActiveAndEnabled) return;
        _currentRoomWatch = new CancellationTokenSource();
        WatchCurrentRoomAsync(_currentRoomWatch.Token).Forget();
    }

    /// <summary>
    /// Cancels the token without disposing it; the running loop ends when its delay throws or when
    /// it next checks the token.
    /// </summary>
    void CancelCurrentRoomWatch()
    {
        if (_currentRoomWatch == null) return;
        _currentRoomWatch.Cancel();
        _currentRoomWatch = null;
    }

    /// <summary>
    /// Polls every three seconds. It stops on cancellation, when the panel is disabled, once the
    /// game starts, or when ApplyCurrentRoomCheckAsync returns true. A cancelled delay throws, and
    /// the exception is caught here.
    /// </summary>
    async UniTaskVoid WatchCurrentRoomAsync(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested && isActiveAndEnabled && !gameStart)
            {
                await System.Threading.Tasks.Task.Delay(3000, token);
                if (token.IsCancellationRequested || !isActiveAndEnabled || gameStart) return;
                if (await ApplyCurrentRoomCheckAsync(token) || gameStart) return;
            }
        }
        catch (OperationCanceledException) { }
    }

    // true = 终局（离房回退 / 开局），外层停轮。
    async System.Threading.Tasks.Task<bool> ApplyCurrentRoomCheckAsync(CancellationToken token)
    {
        // Without a room API the check is skipped and polling carries on.
        var api = SelvoroManager.Instance != null ? SelvoroManager.Instance.roomApi : null;
        if (api == null)
        {
            SelvoroLog.Warning("[QuickMatch] current-room check stay; roomApi missing", this);
            return false;
        }

        var result = await api.GetCurrentAsync(token);
        // Anything that changed while the request was waiting (cancellation, disable or game
        // start) ends the poll.
        if (token.IsCancellationRequested || !isActiveAndEnabled || gameStart) return true;

        if (result.Value != null && result.Value.InRoom)
        {
            _seenCurrentRoomMembership = true;
        }

        // CurrentRoomCheck.Decide maps the API result to leave, start or retry.
        switch (CurrentRoomCheck.Decide(result))
        {
            case CurrentRoomCheck.Decision.Leave:
                // A Leave is ignored while this visit has never seen membership and no room or
                // seat is known, so an early poll made before the join completes does not close
                // the panel.
                if (!_seenCurrentRoomMembership && currentRoom == null && currentPresent == null)
                {
                    return false;
                }
                // When the response has no room or no value, 0 and null are logged instead.
                long leaveRoomId = result.Value != null && result.Value.Room != null ? result.Value.Room.Id : 0;
                string leavePhase = result.Value != null ? result.Value.Phase : null;
                SelvoroLog.Warning($"[QuickMatch] current-room leave phase={leavePhase} roomId={leaveRoomId}", this);
                // The active room is cleared before the panel closes, so other code does not keep
                // the room the player left.
                ClearActiveRoom();
                base.BackButtonClick();
                return true;
            case CurrentRoomCheck.Decision.Start:
                // When the game started meanwhile, this returns true and the poll ends; when the
                // response has no room, it returns false and polling goes on.
                if (gameStart || result.Value == null || result.Value.Room == null)
                    return gameStart;
                var startGame = SelvoroManager.Instance != null && SelvoroManager.Instance.gamesManager != null ? SelvoroManager.Instance.gamesManager.ActiveGame : null;
                // A room that belongs to a different game than the active one is ignored, and
                // polling goes on.
                if (startGame == null || result.Value.Room.GameId != startGame.Id)
                {
                    return false;
                }
                SelvoroLog.Warning($"[QuickMatch] current-room start roomId={result.Value.Room.Id} gameId={result.Value.Room.GameId}", this);
                // The room from the server replaces currentRoom after
                // CurrentRoomCheck.KeepPresents has been given both rooms; the seat record is
                // replaced only when the response carries one.
                CurrentRoomCheck.KeepPresents(currentRoom, result.Value.Room);
                currentRoom = result.Value.Room;
                if (result.Value.Present != null)
                {
                    currentPresent = result.Value.Present;
                }
                return await StartQuickMatchAsync();
            case CurrentRoomCheck.Decision.Retry:
                if (CurrentRoomCheck.IsPlayingWithoutRoom(result))
                {
                    SelvoroLog.Error("[QuickMatch] current-room playing without room", this);
                }
                else if (result.ErrorKind != ApiErrorKind.Cancelled)
                {
                    SelvoroLog.Warning($"[QuickMatch] current-room check stay status={result.HttpStatus} code={result.ErrorCode}", this);
                }
                return false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Clears the active room on gamesManager and on the active game, doing nothing when the
    /// manager is not there.
    /// </summary>
    void ClearActiveRoom()
    {
        if (SelvoroManager.Instance == null || SelvoroManager.Instance.gamesManager == null)
            return;
        SelvoroManager.Instance.gamesManager.ActiveRoom = null;
        if (SelvoroManager.Instance.gamesManager.ActiveGame != null)
        {
            SelvoroManager.Instance.gamesManager.ActiveGame.room = null;
        }
    }

    /// <summary>
    /// Returns at once if the match has already started. The back button is hidden and the music
    /// stopped before the null checks. gameStart is set only when the room's GameId matches the
    /// active game, yet the method still goes on and returns true.
    /// </summary>
    async System.Threading.Tasks.Task<bool> StartQuickMatchAsync()
    {
        if (gameStart) return true;
        backButton.gameObject.SetActive(false);
        SoundManager.Instance.StopBackgroundMusic(true);

        if (currentRoom == null) return false;
        var game = SelvoroManager.Instance != null && SelvoroManager.Instance.gamesManager != null ? SelvoroManager.Instance.gamesManager.ActiveGame : null;
        if (game == null) return false;

        if (currentRoom.GameId == game.Id)
        {
            gameStart = true;
        }
        // A pending bot fill is stopped, because the match is starting.
        CancelFillFullBot();

        AnalyticsManager.LogEvent("QuickMatch:" + game.Name + ":StartGame");

        SelvoroManager.Instance.gamesManager.ActiveRoom = currentRoom;
        game.room = currentRoom;
        SelvoroLog.Log(SelvoroManager.Instance.gamesManager.ActiveRoom);

        chestShowPanel.gameObject.SetActive(false);

        // The counter is increased and then saved to the local data file right away.
        SelvoroManager.Instance.userData.localData.rateUsGamePlayedCounter++;
        AnalyticsManager.LogEvent("RateUsGamePlayedCounter:"+SelvoroManager.Instance.userData.localData.rateUsGamePlayedCounter);
        SelvoroManager.Instance.fileManagerController.fileManager.SaveLocalDataOnFile(SelvoroManager.Instance.userData.localData);

        // Plays a coin animation from every seat item's profile image to the chest image, hidden
        // items included.
        for (int x = 0; x < quickMatchPresentItems.Count; x++)
        {
            CurrencyAnimationManager.Instance?.PlayFromTransformToTargetTransform(
                CurrencyType.Coin,
                quickMatchPresentItems[x].profileImage.transform,
                chestImage.rectTransform,
                5,
                0, 0, () => { });
        }

        // The two-second wait lets the coin animation play before the game scene is loaded
        // additively on top of this one.
        await System.Threading.Tasks.Task.Delay(2000);
        SelvoroManager.Instance.SceneManage.loadSceneAsync(game.Name, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        return true;
    }

    /// <summary>
    /// Teardown mirrors OnEnable: the poll and the bot timer are stopped, the handler is
    /// unregistered if the locator is still registered, and the queue is cleared.
    /// </summary>
    private void OnDisable()
    {
        CancelCurrentRoomWatch();
        CancelFillFullBot();
        if (SocketServiceLocator.IsRegistered)
            SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(ReceiveMessage);
        
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Disable.");
        }
        
        AnalyticsManager.LogEvent("QuickMatch:"+SelvoroManager.Instance.gamesManager.ActiveGame.Name+":End");
    }

    /// <summary>
    /// Lets this panel take the hardware back key; TryHandleHardwareBack decides what the key does.
    /// </summary>
    protected override bool AllowHardwareBack => true;

    /// <summary>
    /// Returns false so the key is passed on when the panel is inactive or the back button is
    /// hidden (the match is starting). Otherwise the chest panel is closed first, and only a second
    /// press leaves the room.
    /// </summary>
    public override bool TryHandleHardwareBack()
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy) return false;
        if (backButton != null && !backButton.gameObject.activeInHierarchy) return false;

        if (chestShowPanel != null && chestShowPanel.gameObject.activeSelf)
        {
            chestShowPanel.gameObject.SetActive(false);
            return true;
        }

        BackButtonClick();
        return true;
    }

    /// <summary>
    /// With a seat record, this asks the server to cancel and waits for ProcessMessage to close the
    /// panel on confirmation; without one, it goes straight to the main menu. In both cases the
    /// active room is cleared at once.
    /// </summary>
    public override void BackButtonClick()
    {
        AnalyticsManager.LogEvent("QuickMatch:"+SelvoroManager.Instance.gamesManager.ActiveGame.Name+":BackButtonClick");
        if (currentPresent != null)
        {
            SelvoroManager.Instance.socketController.QuickMatchCancel
            (
                SelvoroManager.Instance.gamesManager.ActiveGame,
                currentPresent
            );
        }
        else
        {
            SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelMainMenu20, true, 1);
            gameObject.SetActive(false);
        }
        if (SelvoroManager.Instance.gamesManager.ActiveRoom != null)
        {
            SelvoroManager.Instance.gamesManager.ActiveRoom = null;
        }
        if (SelvoroManager.Instance.gamesManager.ActiveGame != null && SelvoroManager.Instance.gamesManager.ActiveGame.room != null)
        {
            SelvoroManager.Instance.gamesManager.ActiveGame.room = null;
        }
        SoundManager.Instance.Play(SoundType.BackButton);
    }
    
    /// <summary>
    /// Opens the main menu, turns on its shop toggle to switch to the shop, and hides this panel.
    /// </summary>
    public void ShopButtonClick()
    {
        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelMainMenu20, true, 1);
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelMainMenu20].gameObject.GetComponent<MainMenuPanel>().shopButton.isOn = true;
        gameObject.SetActive(false);
    }

    public void loadGameScene()
    {
    }
}
