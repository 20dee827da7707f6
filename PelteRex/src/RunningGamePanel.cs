/*
 * Lists the running rooms of the active game and rebuilds the list from socket messages. OnEnable
 * clears the queue, registers ReceiveMessage as a global socket handler and asks for the rooms.
 * ReceiveMessage only queues messages, up to bufferCapacity, and Update hands one message per
 * frame to ProcessMessage. A message of type GetRoomPeresentUserViewer carries rooms in
 * objectData[0] and presents in objectData[1]. The presents are attached to rooms by RoomId, and
 * the list is rebuilt with public rooms sorted by RoomLevel. OnDisable destroys the items,
 * unregisters the handler and empties the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RunningGamePanel : PanelBase 
{
    [Space(20), Header("Button")]
    public Button roomPanelBackButon;
    public Button refreshListButton;
    [Space(20), Header("Room Item To Build")]
    public RoomItem roomItemObj;
    public Transform roomItemParent;
    [Space(20)]
    public PanelEnterRunningGame panelEnterRunningGame;
    [Space(20)] 
    
    public List<Room> roomsFromServer;

    #region Udated Fetures
    
    [Space(30), Header("ObServer Data Recive From Server")]
    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    /// <summary>
    /// When the queue is full the oldest message is dropped first. With a capacity of 100 and 100
    /// messages queued, a new arrival removes one message and then adds itself, so the count stays
    /// at 100.
    /// </summary>
    [SerializeField] protected int bufferCapacity = 100;

    #endregion
    
    void Awake()
    {
        roomPanelBackButon.onClick.AddListener(RoomPanelBackButon);
        refreshListButton.onClick.AddListener(RefreshListButton);
    }
    
    void OnEnable()
    {
        // Clean the buffer at the start
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Enable.");

        }
        // This registration is matched by UnregisterGlobalHandler in OnDisable, so messages are
        // queued only while the panel is enabled.
        Network.SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);
        
        GetRooms();
    }

    #region ObServer Handle

    /// <summary>
    /// No UI work happens here. The message only waits in the queue until Update picks it up.
    /// </summary>
    void ReceiveMessage(ObjectForSend objectForSend)
    {
        if (buffer.Count >= bufferCapacity)
        {
            buffer.Dequeue(); // Delete the oldest objectForSend
            SelvoroLog.Log(gameObject.name + " Buffer is Full we deleted oldest objectForSend");
        }
        
        buffer.Enqueue(objectForSend);
    }
    
    /// <summary>
    /// The list is rebuilt whenever roomsFromServer is non-null, even for a message of another
    /// type. In that case the previous room list is simply drawn again.
    /// </summary>
    void ProcessMessage(ObjectForSend objectForSend)
    {
        if (objectForSend != null)
        {
            HandelData(objectForSend);
            if (roomsFromServer != null)
            {
                PreparationCreateRoomObject();
            }
        }
    }

    /// <summary>
    /// Only one message is handled per frame, so five queued messages take five frames to clear.
    /// </summary>
    void Update()
    {
        if (buffer.Count > 0)
        {
            var reciveData = buffer.Dequeue();
            ProcessMessage(reciveData);
        }
    }
    
    void HandelData(ObjectForSend reciveobjectForSend)
    {
        if (reciveobjectForSend != null)
        {
             List<ObjectForSend.TodoEnum> todoEnums = new List<ObjectForSend.TodoEnum>();
            todoEnums.Add( ObjectForSend.TodoEnum.GetRoomPeresentUserViewer);
            if (todoEnums.Contains(reciveobjectForSend.todoEnum))
            {
                
                // The message must hold at least two entries: index 0 is the room list and index 1
                // is the present list.
                roomsFromServer = Serializer.Deserialize<List<Room>>(reciveobjectForSend.objectData[0]);
                List<Present> presentFromServer = Serializer.Deserialize<List<Present>>(reciveobjectForSend.objectData[1]);

                FillPresentData(roomsFromServer, presentFromServer);
            }
           
        }
    }

    /// <summary>
    /// Each room's Presents list is reset before matching, so repeated updates do not pile up
    /// entries. Example: rooms 1 and 2 with presents whose RoomId is 1, 1 and 3 give room 1 two
    /// presents, room 2 none, and the present for room 3 is left out.
    /// </summary>
    void FillPresentData(List<Room> listRooms, List<Present> listPresents)
    {
        for (int i = 0; i < listRooms.Count; i++)
        {
            if (listRooms[i].Presents == null)
            {
                listRooms[i].Presents = new List<Present>();
            }
            else
            {
                listRooms[i].Presents.Clear();
            }

            for (int j = 0; j < listPresents.Count; j++)
            {
                if (listRooms[i].Id == listPresents[j].RoomId)
                {
                    listRooms[i].Presents.Add(listPresents[j]);
                }
            }
        }
    }

    #endregion
    
    void PreparationCreateRoomObject()
    {
        DestoryRoomObject();
        // Private rooms are left out. OrderBy is a stable sort, so rooms with the same RoomLevel
        // keep the order the server sent.
        var publicRooms = roomsFromServer
            .Where(x => x.IsPrivate == false) // Filter only without-Password
            .OrderBy(x => x.RoomLevel)      // Sort base on RoomLevel
            .ToList();                      // Convert Types
        CreateRoomObject(publicRooms);
    }

    #region Room Object Management

    void DestoryRoomObject()
    {
        // Counting down from the last child visits every index once. Destroy takes effect later in
        // the frame, so childCount does not shrink during the loop.
        for (int i = roomItemParent.childCount - 1; i >= 0; i--)
        {
            Destroy(roomItemParent.GetChild(i).gameObject);
        }
    }
    
    void CreateRoomObject(List<Room> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            GameObject obj = Instantiate(roomItemObj.gameObject, roomItemParent);
            obj.name = string.Format("Room: {0}", list[i].Id);
            obj.transform.SetParent(roomItemParent);
            obj.transform.localPosition = Vector3.zero;
            RoomItem roomItem = obj.GetComponent<RoomItem>();
            if (roomItem != null)
            {
                // The flag is set before SetData so the item already knows its mode when it is
                // filled.
                roomItem.isRunningGameRoomItem = true;
                roomItem.SetData(list[i]);
            }
        }
    }

    #endregion
    
    void GetRooms()
    {
        // Nothing is returned here. The list changes only when a matching message comes through
        // ReceiveMessage, and ActiveGame must be set for the Id to be read.
        SelvoroManager.Instance.socketController.GetRunningGameRoom(SelvoroManager.Instance.gamesManager.ActiveGame.Id);
    }
    
    #region Keyboard Back Button

    protected override bool AllowHardwareBack => true;

    /// <summary>
    /// Returns false while the panel is hidden, which leaves the back press unhandled by this
    /// panel.
    /// </summary>
    public override bool TryHandleHardwareBack()
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy) return false;
        RoomPanelBackButon();
        return true;
    }

    #endregion
    
    #region Button Listener

    /// <summary>
    /// Hides this panel and shows the PanelRoom100 panel from the UI manager's dictionary.
    /// </summary>
    public void RoomPanelBackButon()
    {
       
        gameObject.SetActive(false);
       SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelRoom100].gameObject.SetActive(true);
        SoundManager.Instance.Play(SoundType.BackButton);
    }

    public void RefreshListButton()
    {
        GetRooms();
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }

    #endregion
    
    void OnDisable()
    {
       // Items are destroyed and the handler is removed before the queue is cleared, so a later
       // enable starts with no items and an empty queue.
       DestoryRoomObject();
        // Clean the buffer at the end
        Network.SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(ReceiveMessage);
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Disable.");

        }
    }
}
