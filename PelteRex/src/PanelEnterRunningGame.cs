/*
 * Shows a running game room's elapsed time, level, viewer count and ready players, and lets the
 * user join it as a viewer. SetData fills the labels and player rows from a Room. The confirm
 * button asks the socket controller to join, and the reply arrives through a global socket handler
 * registered only while the panel is enabled. Replies wait in a bounded queue that Update drains
 * one per frame. An EnterViewerPresent reply with id 200 replaces the room with the server's copy,
 * stores it as the active room and loads the game's scene additively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using SRF;
using Network;
using Selvoro;
using System.Linq;
using UnityEngine.EventSystems;

public class PanelEnterRunningGame : PanelBase
{
    [Space(20)]
    public Text gameStartTimeNumberText;
    public Text gameLevelNumberText;
    public Text gameViewerCountNumberText;

    [Space(20)]
    public PlayerInPanelEnterRunningGame playerInPanelEnterRunningGamePrefab;
    public Transform playerInPanelEnterRunningGamePrefabParent;

    [Space(20)]
    public Button runningGameEnterConfirmButton;
    public Button runningGameEnterCloseButton;
    public Button runningGameEnterBackPanelButton;


    [Space(20)]
    public List<Room> serverRooms;
    public Room currentRoom;
    public Present present;

    private void Awake()
    {
        runningGameEnterConfirmButton.onClick.AddListener(this.RunningGameEnterConfirmButtonClick);
        runningGameEnterCloseButton.onClick.AddListener(this.RunningGameEnterCloseButton);

        runningGameEnterBackPanelButton.onClick.AddListener(this.RunningGameEnterCloseButton);
    }

    #region Observer
    [Space(30)]
    [Header("ObServer Data Recive From Server")]
    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    [SerializeField]
    protected int bufferCapacity = 100;

    private void OnEnable()
    {
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Enable.");
        }
        // Clearing first drops messages left from an earlier opening; the handler is removed again
        // in OnDisable, so a hidden panel queues nothing.
        SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);
    }
    private void ReceiveMessage(ObjectForSend objectForSend)
    {
        // With capacity 100, the 101st queued message pushes out the first.
        if (buffer.Count >= bufferCapacity)
        {
            buffer.Dequeue();
            SelvoroLog.Log($"{gameObject.name} Buffer is Full we deleted oldest objectForSend");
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

    private void Update()
    {
        // Only one message is handled per frame, so a burst of five messages takes five frames.
        if (buffer.Count > 0)
        {
            ObjectForSend objectForSend = buffer.Dequeue();
            ProcessMessage(objectForSend);
        }
    }

    private async void HandelData(ObjectForSend reciveobjectForSend)
    {
        if (reciveobjectForSend != null)
        {
            List<ObjectForSend.TodoEnum> todoEnums = new List<ObjectForSend.TodoEnum>() {  ObjectForSend.TodoEnum.EnterViewerPresent };
            if (todoEnums.Contains(reciveobjectForSend.todoEnum))
            {

                if (reciveobjectForSend.todoEnum == ObjectForSend.TodoEnum.EnterViewerPresent)
                {
                    if (reciveobjectForSend.response.id == 200)
                    {
                        AnalyticsManager.LogEvent($"SocialNetwork:MainMenuPanel:PanelRunningGame:{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:StartGameAsViewers");
                        SoundManager.Instance.StopBackgroundMusic(true);

                        // objectData[0] holds the room list and objectData[1] the presents; the
                        // first room is taken, and only presents whose RoomId matches it are kept.
                        serverRooms = Serializer.Deserialize<List<Room>>(reciveobjectForSend.objectData[0]);
                        currentRoom = serverRooms[0];
                        currentRoom.Presents = Serializer.Deserialize<List<Present>>(reciveobjectForSend.objectData[1]).Where(x => x.RoomId == currentRoom.Id).ToList();
                        // The room is stored on the games manager before the scene loads, so the
                        // loaded scene can read it.
                        SelvoroManager.Instance.gamesManager.ActiveRoom = currentRoom;
                        SelvoroManager.Instance.gamesManager.ActiveGame.room = currentRoom;

                        string gameName = SelvoroManager.Instance.gamesManager.ActiveGame.Name;
                        await SelvoroManager.Instance.SceneManage.loadSceneAsync(gameName, LoadSceneMode.Additive);
                    }
                }

            }
        }
    }

    #endregion

    private void RunningGameEnterConfirmButtonClick()
    {
        // The join request is sent only when serverRooms is non-null, and it sends currentRoom,
        // which SetData or the last handled reply set.
        if (serverRooms != null)
        {
            SelvoroManager.Instance.socketController.JoinRunningGameAsViewer(currentRoom);

        }


    }
    public void SetData(Room _room)
    {
        currentRoom = _room;


        // Shows the time since the room started as minutes and seconds, so 3 min 7 s shows
        // "03:07". StartGameDateTime must have a value. The mm format shows only 0–59, so 65
        // minutes shows as "05:00".
        gameStartTimeNumberText.text = (DateTime.Now - currentRoom.StartGameDateTime.Value.ToLocalTime()).ToString(@"mm\:ss");
        gameLevelNumberText.text = currentRoom.RoomLevel.ToString();



        // Counts presents that are not seated and still in the room: either never exited or
        // entered again after their last exit. A null EnterRoomDateTime makes the lifted
        // comparison false, so that present is not counted.
        int viewerCount = 0;
        for (int i = 0; i < currentRoom.Presents.Count; i++)
        {

            if (currentRoom.Presents[i].IsSeat == false)
            {
                if (currentRoom.Presents[i].ExitRoomDateTime == null)
                {
                    viewerCount++;
                }
                else if (currentRoom.Presents[i].EnterRoomDateTime > currentRoom.Presents[i].ExitRoomDateTime)
                {
                    viewerCount++;
                }
            }

        }
        gameViewerCountNumberText.text = viewerCount.ToString();



        // Old rows are removed before new ones are built, so repeated SetData calls do not stack
        // rows.
        playerInPanelEnterRunningGamePrefabParent.transform.DestroyChildren();
        CreatePlayerInPanelEnterRunningGamePrefab();

    }

    /// <summary>
    /// Adds a row for each present whose IsReady is true and who has not left: either no exit time
    /// or an entry after the last exit. Unlike the viewer count, seating is not checked here.
    /// </summary>
    private void CreatePlayerInPanelEnterRunningGamePrefab()
    {

        for (int i = 0; i < currentRoom.Presents.Count; i++)
        {
            bool showPresent = false;
            if (currentRoom.Presents[i].IsReady != null && currentRoom.Presents[i].IsReady == true)
            {

                if (currentRoom.Presents[i].ExitRoomDateTime != null)
                {
                    if (currentRoom.Presents[i].EnterRoomDateTime > currentRoom.Presents[i].ExitRoomDateTime)
                    {
                        showPresent = true;
                    }
                }
                else
                {
                    showPresent = true;
                }
            }



            if (showPresent)
            {
                GameObject instantiatedPlayerInPanelEnterRunningGamePrefab = Instantiate(playerInPanelEnterRunningGamePrefab.gameObject, playerInPanelEnterRunningGamePrefabParent);
                instantiatedPlayerInPanelEnterRunningGamePrefab.name = $"User:{currentRoom.Presents[i].UserId} Present:{currentRoom.Presents[i].UserId} Room:{currentRoom.Presents[i].RoomId}";
                instantiatedPlayerInPanelEnterRunningGamePrefab.transform.SetParent(playerInPanelEnterRunningGamePrefabParent);
                instantiatedPlayerInPanelEnterRunningGamePrefab.transform.localPosition = Vector3.zero;
                PlayerInPanelEnterRunningGame playerInPanelEnterRunningGame = instantiatedPlayerInPanelEnterRunningGamePrefab.GetComponent<PlayerInPanelEnterRunningGame>();

                playerInPanelEnterRunningGame.SetData(currentRoom.Presents[i]);
            }
        }
    }

    protected override bool AllowHardwareBack => true;

    /// <summary>
    /// Returns false while the panel is hidden, so the back press is not consumed; otherwise closes
    /// the panel and reports it handled.
    /// </summary>
    public override bool TryHandleHardwareBack()
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
            return false;

        RunningGameEnterCloseButton();   // equivalent to tapping the close button
        return true;
    }

    public void RunningGameEnterCloseButton()
    {
        gameObject.SetActive(false);
    }


    private void OnDisable()
    {
        
        // The ?. skips unregistering when the registry is null. Clearing the buffer drops queued
        // messages, so none from this opening are handled after the panel is shown again.
        SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(ReceiveMessage);
        if (buffer != null)
        {
            buffer.Clear();

            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Disable.");
        }
    }
}
