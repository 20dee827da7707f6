/*
 * Runs the waiting-room screen where the local user sits in a room before a game starts. Each time
 * the panel is enabled, it builds one seat item per chair, asks the socket for the game's rooms,
 * and starts a three-second poll of the user's current-room status. Socket messages are queued by
 * ReceiveMessage and taken one per frame in Update by HandelData, which rebuilds the room and
 * present snapshot, sends the user back to the room list when they are no longer present, and may
 * start the match before it refreshes voice and UI. The poll and the socket path share
 * currentRoom, currentPresent and gameStart. Once gameStart is set, the game scene loads
 * additively, polling stops and voice changes are suppressed until OnDisable cleans up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Network;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PresentRoomPanel : PanelBase
{
    #region FildForInspector
    [Space(20)]
    [Header("Top Button")]
    public Button menuButton;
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
    public GameObject roomCanHasBot;
    public Text roomDifficultyGradeText;
    public GameObject roomIsChat;
    public GameObject roomIsVoice;
    public GameObject roomIsShow;
    [Space(20)]
    [Header("Room Level")]
    public GameObject roomLevel;
    public Text roomLevelText;
    [Space(20)]
    [Header("Room Chest")]
    public Sprite[] chestSprite;
    public Image chestImage;
    public Text chestPriceText;
    public GameObject[] chestLevel;
    public Button chestButton;
    public ChestShowPanel chestShowPanel;
    [Space(20)]
    [Header("Watching Room")]
    public Text watchingRoomUsers;
    [Space(20)]
    [Header("Present Item Config")]
    public GameObject PresentItem;
    public Transform PresentItemParent;
    [Space(20)]
    [Header("!!!!!")]
    public List<PresentItem> presentPlayerItems;
    #endregion

    #region Field
    /// <summary>
    /// Must be set through Init before the panel is enabled, because OnEnable reads MaxPlayerNumber
    /// from it with no null check. Later it is replaced by the server's copy from a socket snapshot
    /// or a poll result, and it becomes null when the room disappears from a snapshot.
    /// </summary>
    Room currentRoom;
    /// <summary>
    /// Holds the local user's present record in currentRoom. HandelData recomputes it, and a poll
    /// Start result may replace it.
    /// </summary>
    Present currentPresent;
    /// <summary>
    /// Only StartPresentMatchAsync sets this to true, and OnEnable resets it. While it is true, the
    /// poll loop ends and CheckVoiceStreamState and LeaveVoiceIfNeeded do nothing.
    /// </summary>
    bool gameStart = false;

    /// <summary>
    /// Owns the single running poll loop. BeginCurrentRoomWatch replaces it, and it is cancelled
    /// and nulled on disable.
    /// </summary>
    CancellationTokenSource _currentRoomWatch;
    /// <summary>
    /// Guards the poll's Leave decision, so a "not in room" answer that arrives before any
    /// membership was seen does not eject the user.
    /// </summary>
    bool _seenCurrentRoomMembership;

    /// <summary>
    /// Set when the seated branch of CheckVoiceStreamState runs. LeaveVoiceIfNeeded then calls
    /// EnsureLeft even if the stream already reports Disconnected.
    /// </summary>
    bool isLocalUserSeatedInVoice;
    /// <summary>
    /// Set when a match starts, so OnDisable keeps the voice session instead of leaving it.
    /// </summary>
    bool preserveVoiceOnDisable;
    /// <summary>
    /// Starts at -10 so the first join is never throttled: any unscaledTime minus -10 is at least
    /// the 2-second retry gap.
    /// </summary>
    float lastVoiceJoinAttemptTime = -10f;
    const float VoiceJoinRetrySeconds = 2f;

    private List<WatchingRoomUsers> watchingUsers { get; set; }

    [Space(30)]
    [Header("Menu")]
    public GameObject presentRoomMenuPanel;
    public Button menuBackgroundCloseButton;
    public Button menuItemStoreButton;
    public Button menuItemSupportButton;
    public Button menuItemPresentListButton;
    public Button menuItemFillFullBotButton;
    public Button menuItemRoomConfigButton;
    /// <summary>
    /// Holds the last room and present lists deserialized from a socket snapshot. FillPresentData
    /// fills each room's Presents from the present list.
    /// </summary>
    public List<Room> roomsFromServer { get; set; }
    public List<Present> presentFromServer { get; set; }
    #endregion

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }

    /// <summary>
    /// Call this before activating the panel. OnEnable depends on the room it stores.
    /// </summary>
    public void Init(Room roomTemp)
    {
        currentRoom = roomTemp;
    }

    /// <summary>
    /// Listeners are added here and not in OnEnable, so hiding and showing the panel again does not
    /// attach each handler twice.
    /// </summary>
    private void Awake()
    {
        #region ListerForButtonClick
        watchingUsers = new List<WatchingRoomUsers>();
        menuButton.onClick.AddListener(MenuButtonClick);
        backButton.onClick.AddListener(BackButtonClick);
        chestButton.onClick.AddListener(ChestButtonClick);
        menuBackgroundCloseButton.onClick.AddListener(MenuBackgroundCloseButtonClick);
        menuItemStoreButton.onClick.AddListener(MenuItemStoreButtonClick);
        menuItemSupportButton.onClick.AddListener(MenuItemSupportButtonClick);
        menuItemPresentListButton.onClick.AddListener(MenuItemPresentListButtonClick);
        menuItemFillFullBotButton.onClick.AddListener(MenuItemFillFullBotButtonClick);
        menuItemRoomConfigButton.onClick.AddListener(MenuItemRoomConfigButton);
        #endregion
    }

    async void OnEnable()
    {
        AnalyticsManager.LogEvent("ChooseRoom" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":EnteringRoom");
        presentRoomMenuPanel.SetActive(false);
        // Messages queued during a previous visit are dropped, so they are not applied to the new
        // room.
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Enable.");
        }
        // Registered on every enable and unregistered in OnDisable, so at most one registration
        // exists while the panel is shown.
        SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);

        if(SelvoroManager.Instance.gamesManager.ActiveGame != null)
        {
            if(!string.IsNullOrEmpty(SelvoroManager.Instance.gamesManager.ActiveGame.Name))
            {
                gameNameText.text = SelvoroManager.Instance.gamesManager.ActiveGame.Name;
            }
        }

        chestShowPanel.gameObject.SetActive(false);

        gameStart = false;
        // If Init already supplied a room, membership counts as seen, and a Leave result from the
        // first poll can eject the user at once.
        _seenCurrentRoomMembership = currentRoom != null || currentPresent != null;
        preserveVoiceOnDisable = false;
        isLocalUserSeatedInVoice = false;
        lastVoiceJoinAttemptTime = -10f;

        if(PresentItemParent != null)
        {
            // Removes the seat items from the previous visit, walking backwards over the children.
            // Destroy only takes effect at the end of the frame, so the fresh items created below
            // coexist with the old ones until then.
            for (int i = PresentItemParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(PresentItemParent.transform.GetChild(i).gameObject);
            }
        }

        presentPlayerItems.Clear();

        // One empty seat item is made for each chair index 0 to n-1, where n is what
        // Utility.MaxValueFromBinaryList returns for the room's MaxPlayerNumber.
        var maxPlayerNumber = Utility.MaxValueFromBinaryList(currentRoom.MaxPlayerNumber);
        for (int i = 0; i < maxPlayerNumber; i++)
        {
            CreateEmptyPresentItem(currentRoom, i);
        }
        GetRooms();
        BeginCurrentRoomWatch();

        // The icon is fetched last: the room request, the watch and the flags the panel's OnDisable reads are set before the
        // download is awaited, as the panel may be hidden (and the active game cleared) while it is.
        if (!string.IsNullOrEmpty(SelvoroManager.Instance.gamesManager.ActiveGame.Icon))
        {
            // The icon is cached under the persistent data path. The first visit downloads and
            // saves it, and later visits read the file.
            var iconPath = $"{Application.persistentDataPath}\\\\{SelvoroManager.Instance.gamesManager.ActiveGame.Icon}";
            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(iconPath))
            {
                SelvoroManager.Instance.fileManagerController.fileManager.GetRawImageFromFile(gameRawImageIcon, iconPath);
            }
            else
            {
                var data = await SelvoroManager.Instance.appApi.DownloadImageAsync(SelvoroManager.Instance.gamesManager.ActiveGame.Icon);
                if (data != null)
                {
                    gameRawImageIcon.texture = Utility.ByteToTexture(data);
                    SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(iconPath, data);
                }
            }
        }
    }

    private void GetRooms()
    {
        // Only sends the request. The snapshot that comes back is handled by HandelData.
        SelvoroManager.Instance.socketController.GetRoom(SelvoroManager.Instance.gamesManager.ActiveGame.Id);
    }

    void BeginCurrentRoomWatch()
    {
        // Any earlier loop is cancelled first, so only one poll runs at a time.
        CancelCurrentRoomWatch();
        if (!isActiveAndEnabled) return;
        _currentRoomWatch = new CancellationTokenSource();
        WatchCurrentRoomAsync(_currentRoomWatch.Token).Forget();
    }

    void CancelCurrentRoomWatch()
    {
        if (_currentRoomWatch == null)
            return;

        // Cancelling makes a pending Task.Delay in the loop throw OperationCanceledException,
        // which the loop catches and ends on.
        _currentRoomWatch.Cancel();
        _currentRoomWatch = null;
    }

    /// <summary>
    /// Polls every 3 seconds until one of these happens: the token is cancelled, the panel is
    /// disabled, gameStart is set, or a check returns true because the user was routed out or the
    /// match started.
    /// </summary>
    private async UniTaskVoid WatchCurrentRoomAsync(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested && isActiveAndEnabled && !gameStart)
            {
                await Task.Delay(3000, token);
                if (token.IsCancellationRequested || !isActiveAndEnabled || gameStart)
                    return;

                if (await ApplyCurrentRoomCheckAsync(token) || gameStart)
                    return;
            }
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Returns true when polling should stop and false to keep polling. CurrentRoomCheck.Decide
    /// picks Leave, Start or Retry from the API result.
    /// </summary>
    async Task<bool> ApplyCurrentRoomCheckAsync(CancellationToken token)
    {
        var roomApi = SelvoroManager.Instance != null ? SelvoroManager.Instance.roomApi : null;
        if (roomApi == null)
        {
            SelvoroLog.Warning("[PresentRoom] current-room check stay; roomApi missing");
            return false;
        }

        var result = await roomApi.GetCurrentAsync(token);
        // The panel may have been hidden or the match started while the request was awaited.
        // Returning true stops the loop without acting on a stale result.
        if (token.IsCancellationRequested || !isActiveAndEnabled || gameStart)
            return true;

        if (result.Value?.InRoom == true)
            _seenCurrentRoomMembership = true;

        switch (CurrentRoomCheck.Decide(result))
        {
            case CurrentRoomCheck.Decision.Leave:
                // Leave is ignored while nothing ties this panel to a room. With no membership
                // seen and currentRoom and currentPresent both null, the result is false and
                // polling continues.
                if (!_seenCurrentRoomMembership && currentRoom == null && currentPresent == null)
                    return false;

                // These fall back to 0 and null and are used only in the log line.
                long roomId = result.Value != null && result.Value.Room != null ? result.Value.Room.Id : 0L;
                string phase = result.Value != null ? result.Value.Phase : null;
                SelvoroLog.Warning($"[PresentRoom] current-room leave phase={phase} roomId={roomId}");
                RouteUserToExitRoomFromPresent();
                return true;

            case CurrentRoomCheck.Decision.Start:
                // Returns true if a match already started, which stops the loop. Otherwise it
                // returns false, so a result without room data keeps polling.
                if (gameStart || result.Value == null || result.Value.Room == null)
                    return gameStart;

                SelvoroLog.Warning($"[PresentRoom] current-room start roomId={result.Value.Room.Id} gameId={result.Value.Room.GameId}");
                // Gets the previous and the server room before currentRoom is overwritten with the
                // server's copy.
                CurrentRoomCheck.KeepPresents(currentRoom, result.Value.Room);
                currentRoom = result.Value.Room;
                if (result.Value.Present != null)
                    currentPresent = result.Value.Present;
                return await StartPresentMatchAsync();

            case CurrentRoomCheck.Decision.Retry:
                // Retry always keeps polling. A cancelled request is not logged.
                if (CurrentRoomCheck.IsPlayingWithoutRoom(result))
                    SelvoroLog.Error("[PresentRoom] current-room playing without room");
                else if (result.ErrorKind != ApiErrorKind.Cancelled)
                    SelvoroLog.Warning($"[PresentRoom] current-room check stay status={result.HttpStatus} code={result.ErrorCode}");
                return false;

            default:
                return false;
        }
    }

    /// <summary>
    /// Shared by the poll path and the RoomGameStart socket path. gameStart is set before the scene
    /// load is awaited, so a second caller returns true at the first check and does not load the
    /// game again. It returns false when there is no active game or it has no name, because the
    /// scene is loaded by that name.
    /// </summary>
    async Task<bool> StartPresentMatchAsync()
    {
        if (gameStart || currentRoom == null)
            return gameStart;

        var activeGame = SelvoroManager.Instance != null && SelvoroManager.Instance.gamesManager != null
            ? SelvoroManager.Instance.gamesManager.ActiveGame
            : null;
        if (activeGame == null || string.IsNullOrEmpty(activeGame.Name))
            return false;

        gameStart = true;
        // Keeps voice alive when loading the game scene hides this panel.
        preserveVoiceOnDisable = true;
        AnalyticsManager.LogEvent("SocialNetwork:MainMenuPanel:PanelPresentGame:" + activeGame.Name + ":StartGame");

        SelvoroManager.Instance.gamesManager.ActiveRoom = currentRoom;
        activeGame.room = currentRoom;
        SoundManager.Instance.PlayBackgroundMusic(MusicType.MainMenu, loop: true);
        SelvoroManager.Instance.userData.localData.rateUsGamePlayedCounter++;
        AnalyticsManager.LogEvent("RateUsGamePlayedCounter:" + SelvoroManager.Instance.userData.localData.rateUsGamePlayedCounter);
        SelvoroManager.Instance.fileManagerController.fileManager.SaveLocalDataOnFile(SelvoroManager.Instance.userData.localData);
        // The additive load leaves this scene loaded. OnDisable and LeaveVoiceIfNeeded use a scene
        // count above 1 as a sign that the game is running.
        await SelvoroManager.Instance.SceneManage.loadSceneAsync(activeGame.Name, mode: UnityEngine.SceneManagement.LoadSceneMode.Additive);
        return true;
    }

    private void OnDisable()
    {
        CancelCurrentRoomWatch();
        CancelInvoke();

        // Voice is left only when the user is returning to the menu: no match is starting and only
        // one scene is loaded. Otherwise only the local flag is cleared.
        if (!preserveVoiceOnDisable && !gameStart && UnityEngine.SceneManagement.SceneManager.sceneCount <= 1)
        {
            LeaveVoiceIfNeeded();
        }
        else
        {
            isLocalUserSeatedInVoice = false;
        }
        // Reset so that the next visit starts without a pending preserve request.
        preserveVoiceOnDisable = false;

        watchingUsers.Clear();
        presentPlayerItems.Clear();
        SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(ReceiveMessage);

        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Disable.");
        }
    }
    /// <summary>
    /// The queue is bounded. When it already holds bufferCapacity messages, the oldest is dropped,
    /// so with 100 the 101st arrival evicts the first.
    /// </summary>
    private void ReceiveMessage(ObjectForSend objectForSend)
    {
        if (buffer.Count >= bufferCapacity)
        {
            buffer.Dequeue();
            SelvoroLog.Log($"{gameObject.name} Buffer is Full we deleted oldest objectForSend");
        }
        buffer.Enqueue(objectForSend);

    }
    void ProcessMessage(ObjectForSend objectForSend)
    {
        if (objectForSend != null)
        {
            HandelData(objectForSend);
        } 
    }

    /// <summary>
    /// Only one message is handled per frame, so a backlog of five takes five frames to apply.
    /// </summary>
    private void Update()
    {
        if (buffer.Count > 0)
        {
            ObjectForSend receivedObjectForSend = buffer.Dequeue();
            ProcessMessage(receivedObjectForSend);
        }
    }

    #region ConfigData
    /// <summary>
    /// Handles one queued socket message. It is async void, so a later message can run while an
    /// earlier one is still awaiting.
    /// </summary>
    private async void HandelData(ObjectForSend reciveobjectForSend)
    {
        if (reciveobjectForSend != null)
        {
            // These message kinds carry a full snapshot: a room list in objectData[0] and a
            // present list in objectData[1].
            List<ObjectForSend.TodoEnum> chaeck = new List<ObjectForSend.TodoEnum>();
            chaeck.Add(ObjectForSend.TodoEnum.GetGameRoomPeresentUser);
            chaeck.Add(ObjectForSend.TodoEnum.GetRoomPeresentUser);
            chaeck.Add(ObjectForSend.TodoEnum.UpdateRoom);
            chaeck.Add(ObjectForSend.TodoEnum.CreatePresent);
            chaeck.Add(ObjectForSend.TodoEnum.PresentSeatTrue);
            chaeck.Add(ObjectForSend.TodoEnum.PresentSeatFalse);
            chaeck.Add(ObjectForSend.TodoEnum.PresentReadyTrue);
            chaeck.Add(ObjectForSend.TodoEnum.PresentReadyFalse);
            chaeck.Add(ObjectForSend.TodoEnum.RoomGameStart);
            chaeck.Add(ObjectForSend.TodoEnum.PeresentExitRoom);
            chaeck.Add(ObjectForSend.TodoEnum.AdminSitRobot);
            chaeck.Add(ObjectForSend.TodoEnum.AdminGetUpRobot);
            chaeck.Add(ObjectForSend.TodoEnum.FillFullRobot);

            if (chaeck.Contains(reciveobjectForSend.todoEnum))
            {
                if (reciveobjectForSend.response != null)
                {
                    // A response id of 400 ends handling before any state change and before the
                    // voice and UI refresh at the end.
                    if (reciveobjectForSend.response.id == 400)
                    {
                        return;
                    }
                }

                roomsFromServer = Serializer.Deserialize<List<Room>>(reciveobjectForSend.objectData[0]);
                presentFromServer = Serializer.Deserialize<List<Present>>(reciveobjectForSend.objectData[1]);
                // Presents are attached to the new room objects before the lookup, so the
                // refreshed currentRoom already has its seat data.
                FillPresentData(roomsFromServer, presentFromServer);
                if (currentRoom != null && roomsFromServer != null)
                {
                    // If the room is missing from the snapshot, this yields null and the user is
                    // routed out below.
                    currentRoom = roomsFromServer.FirstOrDefault(x => x.Id == currentRoom.Id);
                }
                else
                {
                    currentRoom = null;
                }

            }

            // For message kinds outside the snapshot list, currentRoom is unchanged but membership
            // is still rechecked.
            if (currentRoom == null)
            {
                RouteUserToExitRoomFromPresent();
            }
            else
            {
                if (currentRoom.Presents != null)
                {
                    // When the room has no Presents, the previous currentPresent is kept.
                    currentPresent = currentRoom.Presents.Where(x => x.RoomId == currentRoom.Id && x.UserId == SelvoroManager.Instance.userData.user.Id).ToList().FirstOrDefault();
                }

                // The user is sent out when there is no present record, no enter time, or an exit
                // time later than the enter time. With enter at t=5 and exit at t=3, from an
                // earlier visit, the user stays. With exit at t=7, the user is routed out.
                if (currentPresent == null)
                {
                    RouteUserToExitRoomFromPresent();
                    return;
                }
                else if (currentPresent.EnterRoomDateTime.HasValue)
                {
                    if (currentPresent.ExitRoomDateTime.HasValue)
                    {
                        if (currentPresent.ExitRoomDateTime > currentPresent.EnterRoomDateTime)
                        {
                            RouteUserToExitRoomFromPresent();
                            return;
                        }
                    }
                }
                else
                {
                    RouteUserToExitRoomFromPresent();
                    return;
                }

                switch (reciveobjectForSend.todo)
                {
                    case ((int)ObjectForSend.TodoEnum.EnterViewerPresent):
                        {
                            if (currentPresent != null)
                            {
                                WatchingRoomUsers watchingRoomUsers = new WatchingRoomUsers(currentPresent.UserId, currentPresent.user.Username, currentPresent.user.Avatar);
                                // currentPresent is the local user's record, so this adds the
                                // local user to the viewers once, skipping duplicates by UserId.
                                if (watchingUsers.Where(x => x.UserId == currentPresent.UserId).ToList().Count <= 0)
                                {
                                    watchingUsers.Add(watchingRoomUsers);
                                }
                            }
                        }
                        break;
                    case ((int)ObjectForSend.TodoEnum.ExitViewerPresent):
                        {
                            if (currentPresent != null)
                            {
                                WatchingRoomUsers watchingRoomUsers = new WatchingRoomUsers(currentPresent.UserId, currentPresent.user.Username, currentPresent.user.Avatar);
                                if (watchingUsers.Where(x => x.UserId == currentPresent.UserId).ToList().Count > 0)
                                {
                                    watchingUsers.Remove(watchingRoomUsers);
                                }
                            }


                        }
                        break;
                    case ((int)ObjectForSend.TodoEnum.RoomGameStart):
                        {
                            if (currentRoom != null)
                            {
                                SelvoroManager.Instance.gamesManager.ActiveRoom = currentRoom;
                                if (SelvoroManager.Instance.gamesManager.ActiveGame != null)
                                {
                                    SelvoroManager.Instance.gamesManager.ActiveGame.room = currentRoom;
                                }
                                // A start is acted on only when StarterUserId is nonzero. If the
                                // match starts, the return skips the voice and UI refresh.
                                if (currentRoom.StarterUserId != 0)
                                {
                                    if (await StartPresentMatchAsync())
                                        return;
                                }
                            }

                        }
                        break;
                    default:break;
                }
            }
        }
        // Reached for every message that did not route the user out or start the match.
        CheckVoiceStreamState();
        UpdateUiLocal();
    }

    /// <summary>
    /// Hiding this panel runs OnDisable, which stops polling and unregisters the socket handler,
    /// before the room list panel is shown.
    /// </summary>
    void RouteUserToExitRoomFromPresent()
    {
        LeaveVoiceIfNeeded();
        AnalyticsManager.LogEvent("SocialNetwork:MainMenuPanel:PanelPresentGame:" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":BackToPanelRoom");
        presentPlayerItems.Clear();
        this.gameObject.SetActive(false);
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelRoom100].gameObject.SetActive(true);
    }

    /// <summary>
    /// Rebuilds each room's Presents in place from the flat list, matching on RoomId. Presents
    /// whose RoomId matches no room are dropped, and rooms with none get an empty list.
    /// </summary>
    private void FillPresentData(List<Room> listRooms, List<Present> listPresents)
    {
        for (int i = 0; i < listRooms.Count; i++)
        {
            var presntForRoom = listPresents.Where(x => x.RoomId == listRooms[i].Id).ToList();
            if (listRooms[i].Presents == null)
            {
                listRooms[i].Presents = new List<Present>();
            }
            else
            {
                listRooms[i].Presents.Clear();
            }
            if (presntForRoom != null)
            {
                if (presntForRoom.Count > 0)
                {
                    listRooms[i].Presents.AddRange(presntForRoom);
                }
            }
        }
    }

    /// <summary>
    /// Names the item with its index but does not add it to presentPlayerItems or set a chair
    /// number.
    /// </summary>
    private void CreateNewPresentitem(Room room, int index)
    {
        var item = Instantiate(PresentItem, PresentItemParent, false);
        item.name = $"Room {room.Id} PresentItem {index}";
        item.transform.SetParent(PresentItemParent);
    }

    

    /// <summary>
    /// Stamps the local record's exit time and sends the exit over the socket. The panel is not
    /// hidden here; it closes when HandelData or the poll sees the user is gone.
    /// </summary>
    private void ExitRoom()
    {

        if (currentRoom.Presents != null)
        {
            var present = currentRoom.Presents.Where(x => x.RoomId == currentRoom.Id && x.UserId == SelvoroManager.Instance.userData.user.Id).ToList().FirstOrDefault();
            if (present != null)
            {
                present.ExitRoomDateTime = DateTime.UtcNow;
                SelvoroManager.Instance.socketController.ExitRoom(currentRoom, present);
                AnalyticsManager.LogEvent("ChooseRoom" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":ExitRoom");
            }
        }
    }

    /// <summary>
    /// The chair number is the index cast to byte. Instances without a PresentItem component are
    /// created but not tracked.
    /// </summary>
    private void CreateEmptyPresentItem(Room room, int id)
    {
        if(presentPlayerItems == null)
        {
            presentPlayerItems = new List<PresentItem>();
        }
        var currentitem = Instantiate(PresentItem, PresentItemParent, false);
        currentitem.name = $"Room {room.Id}";
        currentitem.transform.SetParent(PresentItemParent);
        var presentItem = currentitem.GetComponent<PresentItem>();
        if (presentItem != null)
        {
            presentItem.ChairNumber = (byte)id;
            presentItem.room = room;
            presentPlayerItems.Add(presentItem);
        }
    }

    /// <summary>
    /// Seat items are updated one after another, each awaited. Other message handling can
    /// interleave between them.
    /// </summary>
    public async void UpdateUiLocal()
    {
        if (currentRoom != null)
        {
            CheckVoiceStreamState();
            #region IntThatWeUseIt
            int maxPlayers = Utility.MaxValueFromBinaryList(currentRoom.MaxPlayerNumber);
            #endregion

            #region PresentList
            // Grows the seat list to the current maximum. Items beyond the maximum are hidden, not
            // destroyed, so they can be reused if the count rises again.
            if (presentPlayerItems.Count < maxPlayers)
            {
                for (int i = presentPlayerItems.Count; i < maxPlayers; i++)
                {
                    CreateEmptyPresentItem(currentRoom, i);
                }
            }
            for (int i = 0; i < presentPlayerItems.Count; i++)
            {
                if (i < maxPlayers)
                {
                    presentPlayerItems[i].gameObject.SetActive(true);
                    presentPlayerItems[i].room = currentRoom;
                    if (currentRoom.Presents != null)
                    {
                        // A seat shows only a present on that chair with IsSeat true. This local
                        // variable shadows the field, which stays unchanged here.
                        var currentPresent = currentRoom.Presents.FirstOrDefault(p => p.ChairNumber == presentPlayerItems[i].ChairNumber && p.IsSeat == true);
                        presentPlayerItems[i].present = currentPresent;
                    }
                    else
                    {
                        presentPlayerItems[i].present = null;
                    }
                    await presentPlayerItems[i].UpdatePresent();
                }
                else
                {
                    presentPlayerItems[i].gameObject.SetActive(false);
                }
            }
            #endregion

            #region CheckFild

            if (currentRoom.GameLengthId.HasValue)
            {
                roomLengthTurnTime.SetActive(true);
                for (int i = 0; i < SelvoroManager.Instance.gamesManager.ActiveGame.gameLengths.Count; i++)
                {
                    if (SelvoroManager.Instance.gamesManager.ActiveGame.gameLengths[i].Id == currentRoom.GameLengthId)
                    {
                        // Shown divided by 1000, so 15000 displays as 15. If no game length
                        // matches, the label keeps its previous text.
                        roomLengthTurnTimeText.text = (SelvoroManager.Instance.gamesManager.ActiveGame.gameLengths[i].LengthTime / 1000).ToString();
                        break;
                    }
                }
            }
            else
            {
                roomLengthTurnTime.SetActive(false);
            }

            if (currentRoom.GameRound.HasValue)
            {
                // A round count of 0 is treated like no value and hides the label.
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

            if (currentRoom.IsBot.HasValue)
            {
                // The difficulty text is only shown or hidden when IsBot has a value. Otherwise it
                // keeps its previous state.
                roomCanHasBot.SetActive(currentRoom.IsBot.Value);
                if (currentRoom.DifficultyGrade.HasValue)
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
            if (currentRoom.IsChat.HasValue)
            {
                roomIsChat.SetActive(currentRoom.IsChat.Value);
            }
            else
            {
                roomIsChat.SetActive(false);
            }
            if (currentRoom.IsShow.HasValue)
            {
                roomIsShow.SetActive(currentRoom.IsShow.Value);
            }
            else
            {
                roomIsShow.SetActive(false);

            }
            if (currentRoom.IsVoice.HasValue)
            {
                roomIsVoice.SetActive(currentRoom.IsVoice.Value);
            }
            else
            {
                roomIsVoice.SetActive(false);
            }

            // A missing chest id becomes 0. The sprite index is Id - 1, so chest 1 uses
            // chestSprite[0]. If no chest matches, the image and price keep their earlier values.
            var chestId = currentRoom.ChestId.GetValueOrDefault();
            var chestInGame = Helper.GetChestListFromChestGameList(Helper.GetChestGameListFromGame(SelvoroManager.Instance.gamesManager.ActiveGame));
            for (int i = 0; i < chestInGame.Count; i++)
            {
                if (chestId == chestInGame[i].Id)
                {
                    chestImage.sprite = chestSprite[chestInGame[i].Id - 1];
                    chestPriceText.text = chestInGame[i].Price.GetValueOrDefault().ToString();
                }
            }
            #endregion
        }
    }

    /// <summary>
    /// Called from both HandelData and UpdateUiLocal, so it runs twice per handled message. Joins
    /// are throttled: after an attempt at t=10, a Disconnected state at t=11 is skipped, and the
    /// next try happens at t=12.
    /// </summary>
    void CheckVoiceStreamState()
    {
        if (gameStart)
            return;

        if (currentRoom == null)
        {
            LeaveVoiceIfNeeded();
            return;
        }

        bool localUserSeated = IsLocalUserSeated();
        MediaStreamController streamClient = ResolveVoiceClient();

        if (localUserSeated)
        {
            if (SelvoroManager.Instance?.gamesManager != null)
            {
                SelvoroManager.Instance.gamesManager.ActiveRoom = currentRoom;
                if (SelvoroManager.Instance.gamesManager.ActiveGame != null)
                {
                    SelvoroManager.Instance.gamesManager.ActiveGame.room = currentRoom;
                }
            }

            if (streamClient == null)
            {
                SelvoroLog.Error("[PresentRoomPanel] MediaStreamController is not in the scene — cannot send todo 520.");
                return;
            }

            if (streamClient.CurrentState == MediaStreamController.VoiceState.Disconnected &&
                Time.unscaledTime - lastVoiceJoinAttemptTime >= VoiceJoinRetrySeconds)
            {
                lastVoiceJoinAttemptTime = Time.unscaledTime;
                // Uses the room's game id when it is positive, then the active game's id, and 0
                // when neither is available.
                int joinGameId = currentRoom.GameId > 0
                    ? currentRoom.GameId
                    : SelvoroManager.Instance?.gamesManager?.ActiveGame?.Id ?? 0;
                streamClient.RequestJoin(currentRoom.Id, joinGameId);
                SelvoroLog.Log($"[PresentRoomPanel] Voice join 520 requested room={currentRoom.Id} game={joinGameId}");
            }

            // Set whether a join was just requested or the stream was already connected or
            // connecting.
            isLocalUserSeatedInVoice = true;
        }
        else
        {
            LeaveVoiceIfNeeded();
        }
    }

    bool IsLocalUserSeated()
    {
        // Falls back to 0 when no user is loaded. It then matches only presents whose UserId is 0.
        int localUserId = SelvoroManager.Instance?.userData?.user?.Id ?? 0;

        if (currentPresent != null &&
            currentPresent.UserId == localUserId &&
            currentPresent.IsSeat == true)
        {
            return true;
        }

        if (currentRoom?.Presents == null)
            return false;

        // This second check catches a seated record when currentPresent is stale or null.
        return currentRoom.Presents.Any(p =>
            p.UserId == localUserId &&
            p.IsSeat == true);
    }

    static MediaStreamController ResolveVoiceClient()
    {
        return MediaStreamController.Resolve();
    }

    void LeaveVoiceIfNeeded()
    {
        // While a match is starting or the game scene is loaded, voice is left alone and only the
        // flag is cleared.
        if (gameStart || UnityEngine.SceneManagement.SceneManager.sceneCount > 1)
        {
            isLocalUserSeatedInVoice = false;
            return;
        }

        MediaStreamController streamClient = ResolveVoiceClient();
        // EnsureLeft is skipped only when the user was never marked seated and the stream is
        // absent or already disconnected.
        if (!isLocalUserSeatedInVoice &&
            (streamClient == null || streamClient.CurrentState == MediaStreamController.VoiceState.Disconnected))
        {
            isLocalUserSeatedInVoice = false;
            return;
        }

        streamClient?.EnsureLeft();
        isLocalUserSeatedInVoice = false;
    }

    public void ChestButtonClick()
    {
        chestShowPanel.gameObject.SetActive(true);
        // Passes chest id 0 when the room has no chest.
        chestShowPanel.InitializePanel(currentRoom.ChestId.GetValueOrDefault());
    }
    #endregion
    #region PanelMenuButtonListener

    protected override bool AllowHardwareBack => true;

    /// <summary>
    /// Closes the topmost overlay first: the menu, then the chest panel, and only then runs the
    /// back action. It returns false while the panel is inactive, so the press is left for other
    /// panels.
    /// </summary>
    public override bool TryHandleHardwareBack()
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
            return false;

        if (presentRoomMenuPanel != null && presentRoomMenuPanel.activeSelf)
        {
            presentRoomMenuPanel.SetActive(false);
            return true;
        }

        if (chestShowPanel != null && chestShowPanel.gameObject.activeSelf)
        {
            chestShowPanel.gameObject.SetActive(false);
            return true;
        }

        BackButtonClick();
        return true;
    }

    public override void BackButtonClick()
    {
        // Only requests the exit. The panel switch follows from the server state.
        ExitRoom();
        SoundManager.Instance.Play(SoundType.BackButton);
    }
    public void MenuButtonClick()
    {
        presentRoomMenuPanel.SetActive(true);
        SoundManager.Instance.Play(SoundType.BackButton);
    }
    private void MenuBackgroundCloseButtonClick()
    {
        presentRoomMenuPanel.SetActive(false);
    }
    private void MenuItemStoreButtonClick()
    {
        
    }
    private void MenuItemSupportButtonClick()
    {
    }
    private void MenuItemPresentListButtonClick()
    {
        presentRoomMenuPanel.SetActive(false);
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelPresentList104].gameObject.SetActive(true);
        // The list panel is activated before Init, so it receives the room after its own enable
        // logic has run.
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelPresentList104].gameObject.GetComponent<PresentListPanel>().Init(currentRoom);
    }
    private void MenuItemFillFullBotButtonClick()
    {
        presentRoomMenuPanel.SetActive(false);
        // Sends the current room and the local present record with the fill request.
        SelvoroManager.Instance.socketController.FillFulBot(currentRoom, currentPresent);
    }
    private void MenuItemRoomConfigButton()
    {
        
    }
    #endregion

    [Space(30)]
    [Header("ObServer Data Recive From Server")]
    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    /// <summary>
    /// The serialized value set in the Inspector overrides this default of 100.
    /// </summary>
    [SerializeField] protected int bufferCapacity = 100;
}
