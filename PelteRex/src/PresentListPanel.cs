/*
 * Lists the people in the current room and keeps the list in step with socket messages. While the
 * panel is enabled a global handler queues incoming messages in a bounded buffer and Update
 * applies one per frame. A message carrying room and present lists replaces the stored lists,
 * rebuilds each room's Presents, re-selects the current room and the local user's present, and
 * closes the panel when either is gone or the user has left. The rows are then reconciled with
 * currentRoom.Presents by present Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PresentListPanel : PanelBase {
    [Space(20)]
    public Button backButton;
    public Text titleText;

    [Space(20)] [Header("Present List Item Config")]
    public PresentListItem presentListItem;
    public Transform presentListItemParent;
    /// <summary>
    /// One row per non-bot present, matched to presents by Id; rebuilt from scratch on every
    /// enable.
    /// </summary>
    public List<PresentListItem> presentListItems;

    [Space(20)] [Header("Data")]
    public List<Room> roomsFromServer;
    public List<Present> presentFromServer;

    public Room currentRoom;
    public Present currentPresent;

    /// <summary>
    /// A room with null Presents is stored but builds no rows and leaves currentPresent unchanged.
    /// </summary>
    public void Init(Room roomTemp) {
        currentRoom = roomTemp;
        if(currentRoom != null && currentRoom.Presents != null) {
            currentPresent = currentRoom.Presents.Where(x => x.RoomId == currentRoom.Id && x.UserId == SelvoroManager.Instance.userData.user.Id).ToList().FirstOrDefault();
            UpdateUiLocal();
        }
    }

    private void Awake() {
        backButton.onClick.AddListener(BackButtonClick);

        presentListItems = new List<PresentListItem>();
    }

    private void Start() {

    }


    /// <summary>
    /// The buffer is emptied so messages queued before the panel was disabled are not applied, and
    /// every child of the row parent is destroyed so rows are rebuilt from the room.
    /// ActiveGame.room is used only when no room was set by Init or an earlier enable.
    /// </summary>
    private void OnEnable() {
        if(buffer != null) {
            buffer.Clear();
            SelvoroLog.Log(name + " (" + this.GetType().Name + "): Buffer cleared on Enable.");
        }
        Network.SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);

        if(presentListItemParent != null) {
            for(int i = presentListItemParent.transform.childCount - 1; i >= 0; i--) {
                Destroy(presentListItemParent.transform.GetChild(i).gameObject);
            }
        }
        presentListItems.Clear();

        if(currentRoom == null && SelvoroManager.Instance.gamesManager.ActiveGame.room != null) {
            currentRoom = SelvoroManager.Instance.gamesManager.ActiveGame.room;
        }
        if(currentRoom != null && currentRoom.Presents != null) {
            currentPresent = currentRoom.Presents.Where(x => x.RoomId == currentRoom.Id && x.UserId == SelvoroManager.Instance.userData.user.Id).ToList().FirstOrDefault();
            UpdateUiLocal();
        }
    }

    [Space(30)] [Header("ObServer Data Recive From Server")]
    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    /// <summary>
    /// When full the oldest message is dropped: with capacity 100 and 100 queued, the next arrival
    /// removes the oldest and the count stays 100.
    /// </summary>
    [SerializeField] protected int bufferCapacity = 100;
    void ReceiveMessage(ObjectForSend objectForSend) {

        if(buffer.Count >= bufferCapacity) {
            buffer.Dequeue();
            SelvoroLog.Log(gameObject.name + " Buffer is Full we deleted oldest objectForSend");
        }

        buffer.Enqueue(objectForSend);

    }

    void ProcessMessage(ObjectForSend objectForSend) {
        if(objectForSend != null) {
            HandelData(objectForSend);
            UpdateUiLocal();
        }
    }
    /// <summary>
    /// Only one message is handled per frame, so a burst of five messages takes five frames to
    /// apply.
    /// </summary>
    void Update() {
        if(buffer.Count > 0) {
            ObjectForSend objectForSend = buffer.Dequeue();
            ProcessMessage(objectForSend);
        }
    }

    /// <summary>
    /// The listed types carry the room list in objectData[0] and the present list in objectData[1].
    /// Any other type re-selects from the stored lists, or is ignored while no non-empty room list
    /// is stored.
    /// </summary>
    private void HandelData(ObjectForSend reciveobjectForSend) {
        if(currentRoom != null && reciveobjectForSend != null) {
            var todoEnumListRoomAndPresenceUserFromServer = new List<ObjectForSend.TodoEnum> {
                ObjectForSend.TodoEnum.GetGameRoomPeresentUser,
                ObjectForSend.TodoEnum.GetRoomPeresentUser,
                ObjectForSend.TodoEnum.UpdateRoom,
                ObjectForSend.TodoEnum.CreatePresent,
                ObjectForSend.TodoEnum.PresentSeatTrue,
                ObjectForSend.TodoEnum.PresentSeatFalse,
                ObjectForSend.TodoEnum.PresentReadyTrue,
                ObjectForSend.TodoEnum.PresentReadyFalse,
                ObjectForSend.TodoEnum.RoomGameStart,
                ObjectForSend.TodoEnum.PeresentExitRoom,
                ObjectForSend.TodoEnum.AdminSitRobot,
                ObjectForSend.TodoEnum.AdminGetUpRobot,
                ObjectForSend.TodoEnum.FillFullRobot,
            };
            if(todoEnumListRoomAndPresenceUserFromServer.Contains(reciveobjectForSend.todoEnum)) {
                roomsFromServer = Serializer.Deserialize<List<Room>>(reciveobjectForSend.objectData[0]);
                presentFromServer = Serializer.Deserialize<List<Present>>(reciveobjectForSend.objectData[1]);
                FillPresentData(roomsFromServer, presentFromServer);
            } else if(roomsFromServer == null || roomsFromServer.Count == 0) {
                return;
            }
            // currentRoom is re-pointed to the object with the same Id in the stored list, whose
            // Presents FillPresentData rebuilt; a room missing from the list closes the panel.
            currentRoom = roomsFromServer.Where(x => x.Id == currentRoom.Id).FirstOrDefault();
            if(currentRoom == null) {
                BackButtonClick();
                return;
            }

            // If Presents is null the previous currentPresent is kept.
            if(currentRoom.Presents != null) {
                currentPresent = currentRoom.Presents.Where(x => x.RoomId == currentRoom.Id && x.UserId == SelvoroManager.Instance.userData.user.Id).ToList().FirstOrDefault();
            }

            if(currentPresent == null) {
                BackButtonClick();
                return;
            }
            // Both times must be set; an exit later than the entry means the user left and the
            // panel closes, while an equal or earlier exit keeps it open.
            if(currentPresent.EnterRoomDateTime != null && currentPresent.ExitRoomDateTime != null) {
                if(currentPresent.ExitRoomDateTime > currentPresent.EnterRoomDateTime) {
                    BackButtonClick();
                }
            }
        }
    }
    /// <summary>
    /// Each room's Presents is emptied, or created when null, then filled with the presents whose
    /// RoomId equals its Id; a present matching no room is dropped.
    /// </summary>
    private void FillPresentData(List<Room> listRooms, List<Present> listPresents) {
        for(int i = 0; i < listRooms.Count; i++) {
            var temp = listPresents.Where(x => x.RoomId == listRooms[i].Id).ToList();
            if(listRooms[i].Presents == null) {
                listRooms[i].Presents = new List<Present>();
            } else {
                listRooms[i].Presents.Clear();
            }
            if(temp != null && temp.Count > 0) {
                listRooms[i].Presents.AddRange(temp);
            }
        }
    }

    /// <summary>
    /// Adds and updates rows first, then removes rows whose present is gone. When currentRoom is
    /// null, as after HandelData finds the room missing, nothing is drawn.
    /// </summary>
    public void UpdateUiLocal() {
        if(currentRoom != null && currentRoom.Presents != null) {

            CheckPresentItemListToExist();
            RemoveExtraPresentListItem();
        }
    }
    private void CheckPresentItemListToExist() {
        // Remove buttons show only when the local user's present belongs to the room admin; with
        // no such present they stay hidden.
        bool userIsAdminInThisPresent = currentPresent != null ? currentPresent.UserId == currentRoom.AdminUserId : false;
        bool presentExisting = false;
        bool isBotPresent = false;
        for(int i = 0; i < currentRoom.Presents.Count; i++) {
            presentExisting = false;
            for(int j = 0; j < presentListItems.Count; j++) {
                if(currentRoom.Presents[i].Id == presentListItems[j].present.Id) {
                    presentExisting = true;
                    presentListItems[j].SetData(currentRoom.Presents[i]);
                    if(userIsAdminInThisPresent) {
                        presentListItems[j].removeButton.gameObject.SetActive(true);
                    } else {
                        presentListItems[j].removeButton.gameObject.SetActive(false);
                    }
                    break;
                }
            }

            // New rows are created only for non-bot presents, so bots never get a row here.
            if(presentExisting == false) {
                isBotPresent = false;

                for(int j = 0; j < SelvoroManager.Instance.BotList.Count; j++) {
                    if(currentRoom.Presents[i].UserId == SelvoroManager.Instance.BotList[j].UserId) {
                        isBotPresent = true;
                        break;
                    }
                }
                if(isBotPresent == false) {

                    GameObject clone = Instantiate(presentListItem.gameObject, presentListItemParent.transform);
                    clone.name = string.Format("PresentListItem: {0}" ,currentRoom.Presents[i].Id);


                    // Instantiate already parents the clone; its local position is then reset to
                    // the parent's origin.
                    clone.transform.SetParent(presentListItemParent);
                    clone.transform.localPosition = Vector3.zero;


                    PresentListItem temp = clone.GetComponent<PresentListItem>();
                    temp.SetData(currentRoom.Presents[i]);

                    if(userIsAdminInThisPresent) {
                        temp.removeButton.gameObject.SetActive(true);
                    } else {
                        temp.removeButton.gameObject.SetActive(false);
                    }

                    presentListItems.Add(temp);
                }
            }
        }
    }
    /// <summary>
    /// i advances only when a row is kept, because RemoveAt shifts the next row into slot i. With
    /// rows A, B, C and B gone, B is removed at i = 1 and C, now at 1, is checked next.
    /// </summary>
    private void RemoveExtraPresentListItem() {
        bool presentInTransferExisting = false;
        for(int i = 0; i < presentListItems.Count;) {
            presentInTransferExisting = false;
            for(int j = 0; j < currentRoom.Presents.Count; j++) {
                if(presentListItems[i].present.Id == currentRoom.Presents[j].Id) {
                    presentInTransferExisting = true;
                    break;
                }
            }
            if(presentInTransferExisting == false) {
                Destroy(presentListItems[i].gameObject);
                presentListItems.RemoveAt(i);
            } else {
                i++;
            }
        }
    }


    protected override bool AllowHardwareBack => true;
    /// <summary>
    /// Closing is only deactivation, which runs OnDisable to unregister the handler and clear the
    /// buffer.
    /// </summary>
    public override void BackButtonClick() {
        this.gameObject.SetActive(false);
        SoundManager.Instance.Play(SoundType.BackButton);
    }

    void OnDisable() {
        Network.SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(ReceiveMessage);
        if(buffer != null) {
            buffer.Clear();
            SelvoroLog.Log(gameObject.name + " (" + this.GetType().Name + "): Buffer cleared on Disable.");
        }

    }
}
