/*
 * Shows the room list for the active game and keeps it in step with socket updates. OnEnable
 * clears the message buffer, registers a global socket handler and shows the game name and icon.
 * The icon comes from a cached file, or from a download that is then saved. OnEnable then requests
 * the room list; OnDisable unregisters the handler, clears the buffer and destroys the items.
 * ReceiveMessage filters and queues socket messages, and Update handles one per frame through
 * HandleData. HandleData rebuilds the rooms and their presents, recreates a RoomItem per public
 * room, and moves the user into a room they are still in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class RoomPanel : PanelBase
{
	private void Awake()
	{
		this.backButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.BackButtonClick));
		this.quickmatchButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.QuickMatchButtonClick));
		this.runningGameButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.ShowPanelRunningGame));
		this.creteRoomButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.ShowPanelCreateRoom));
	}

	/// <summary>
	/// This is async void. The handler is registered before the icon download is awaited, so room
	/// updates can queue during the download. When the icon is not cached, hiding the chest panel,
	/// the room request and the start event run only after the download finishes.
	/// </summary>
	private async void OnEnable()
	{
		if (this.buffer != null)
		{
			this.buffer.Clear();
			this._roomBufferOverflowLogged = false;
			SelvoroLog.Log(this.gameObject.name + " (" + base.GetType().Name + "): Buffer cleared on Enable.", null);
		}
		Network.SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(new Action<ObjectForSend>(this.ReceiveMessage));
		if (!string.IsNullOrEmpty(SelvoroManager.Instance.gamesManager.ActiveGame.Name))
		{
			this.gameNameText.text = SelvoroManager.Instance.gamesManager.ActiveGame.Name;
		}
		if (!string.IsNullOrEmpty(SelvoroManager.Instance.gamesManager.ActiveGame.Icon))
		{
			// The string literal produces two backslash characters between persistentDataPath and
			// the icon name.
			string path = Application.persistentDataPath + "\\\\" + SelvoroManager.Instance.gamesManager.ActiveGame.Icon;
			if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path))
			{
				SelvoroManager.Instance.fileManagerController.fileManager.GetRawImageFromFile(this.gameRawImageIcon, path);
			}
			else
			{
				byte[] array = await SelvoroManager.Instance.appApi.DownloadImageAsync(SelvoroManager.Instance.gamesManager.ActiveGame.Icon, default(CancellationToken));
				// A null download leaves the icon unchanged and saves nothing.
				if (array != null)
				{
					this.gameRawImageIcon.texture = Utility.ByteToTexture(array);
					SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(path, array);
				}
			}
		}
		this.chestChoicePanel.gameObject.SetActive(false);
		this.GetRooms();
		AnalyticsManager.LogEvent("RoomPanel:" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Start", null);
	}

	/// <summary>
	/// Called for every socket message; only message types in RoomListTodos are queued.
	/// </summary>
	private void ReceiveMessage(ObjectForSend objectForSend)
	{
		if (objectForSend == null || !RoomPanel.RoomListTodos.Contains(objectForSend.todoEnum))
		{
			return;
		}
		// The buffer is bounded by bufferCapacity: when it is full the oldest message is dropped,
		// e.g. with capacity 100 and 100 queued, the 101st evicts the first. The warning is logged
		// once, until OnEnable resets the flag.
		if (this.buffer.Count >= this.bufferCapacity)
		{
			this.buffer.Dequeue();
			if (!this._roomBufferOverflowLogged)
			{
				this._roomBufferOverflowLogged = true;
				SelvoroLog.Warning(this.gameObject.name + " room buffer is full; dropping the oldest room update.", null);
			}
		}
		this.buffer.Enqueue(objectForSend);
	}

	private void ProcessMessage(ObjectForSend objectForSend)
	{
		if (objectForSend != null)
		{
			this.HandleData(objectForSend);
		}
	}

	private void Update()
	{
		// At most one message is handled per frame, so 10 queued updates take 10 frames, and each
		// one rebuilds the whole list.
		if (this.buffer.Count > 0)
		{
			ObjectForSend objectForSend = this.buffer.Dequeue();
			this.ProcessMessage(objectForSend);
		}
	}

	public void CreatePresentAfterCreateRoom()
	{
		// Rooms created by this user that are still open and have a null or empty Presents list
		// get a present request so the creator enters their own room.
		for (int i = 0; i < this.roomsFromServer.Count; i++)
		{
			if (SelvoroManager.Instance.userData.user.Id == this.roomsFromServer[i].CreatorUserId && this.roomsFromServer[i].CloseRoomDateTime == null && (this.roomsFromServer[i].Presents == null || this.roomsFromServer[i].Presents.Count == 0))
			{
				SelvoroManager.Instance.socketController.CreatePresent(this.roomsFromServer[i]);
			}
		}
	}

	/// <summary>
	/// Collects the local user's presents that count as still inside a room: entered and never
	/// exited, or entered later than the last exit. For example, entered at 10:05 and exited at
	/// 10:00 counts. The panel then switches to the present-room panel for the room of the most
	/// recent entry.
	/// </summary>
	private void RouteUserToRoomFromPresent()
	{
		List<Present> list = new List<Present>();
		for (int i = 0; i < this.roomsFromServer.Count; i++)
		{
			if (this.roomsFromServer[i].Presents != null)
			{
				for (int j = 0; j < this.roomsFromServer[i].Presents.Count; j++)
				{
					if (SelvoroManager.Instance.userData.user.Id == this.roomsFromServer[i].Presents[j].UserId && this.roomsFromServer[i].Presents[j].EnterRoomDateTime != null)
					{
						if (this.roomsFromServer[i].Presents[j].ExitRoomDateTime == null)
						{
							list.Add(this.roomsFromServer[i].Presents[j]);
						}
						else
						{
							DateTime? enterRoomDateTime = this.roomsFromServer[i].Presents[j].EnterRoomDateTime;
							DateTime? exitRoomDateTime = this.roomsFromServer[i].Presents[j].ExitRoomDateTime;
							if (enterRoomDateTime != null && exitRoomDateTime != null && enterRoomDateTime.GetValueOrDefault() > exitRoomDateTime.GetValueOrDefault())
							{
								list.Add(this.roomsFromServer[i].Presents[j]);
							}
						}
					}
				}
			}
		}
		if (list.Count > 0)
		{
			// Sorting by EnterRoomDateTime descending puts the latest entry first, and only
			// list[0] is used.
			list = (from x in list
			orderby x.EnterRoomDateTime descending
			select x).ToList<Present>();
			for (int k = 0; k < this.roomsFromServer.Count; k++)
			{
				// Each room whose Id equals the chosen RoomId sets the active room, hides this
				// panel, initializes the present-room panel and shows it.
				if (this.roomsFromServer[k].Id == list[0].RoomId)
				{
					AnalyticsManager.LogEvent("SocialNetwork:MainMenuPanel:PanelRoom:" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":MoveInRoom", null);
					SelvoroManager.Instance.gamesManager.ActiveRoom = this.roomsFromServer[k];
					SelvoroManager.Instance.gamesManager.ActiveGame.room = SelvoroManager.Instance.gamesManager.ActiveRoom;
					SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelRoom100].gameObject.SetActive(false);
					SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelPresentRoom103].gameObject.GetComponent<PresentRoomPanel>().Init(this.roomsFromServer[k]);
					SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelPresentRoom103].gameObject.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Each accepted message replaces the whole room list, with objectData[0] holding the rooms and
	/// objectData[1] the presents. Presents are attached before items are built because RoomItem
	/// reads Presents to fill its seats, and routing runs last on the completed data.
	/// </summary>
	private void HandleData(ObjectForSend reciveobjectForSend)
	{
		if (reciveobjectForSend != null && RoomPanel.RoomListTodos.Contains(reciveobjectForSend.todoEnum))
		{
			this.roomsFromServer = Serializer.Deserialize<List<Room>>(reciveobjectForSend.objectData[0]);
			List<Present> listPresents = Serializer.Deserialize<List<Present>>(reciveobjectForSend.objectData[1]);
			this.FillPresentData(this.roomsFromServer, listPresents);
			this.PreparationCreateRoomObject();
			this.RouteUserToRoomFromPresent();
		}
	}

	/// <summary>
	/// Changes listRooms in place. Quick-match rooms are removed walking backwards so RemoveAt does
	/// not shift entries not yet visited. Each remaining room's Presents is emptied and refilled
	/// from listPresents by RoomId, so presents do not pile up across messages. A present whose
	/// RoomId matches no room is not attached anywhere.
	/// </summary>
	private void FillPresentData(List<Room> listRooms, List<Present> listPresents)
	{
		for (int i = listRooms.Count - 1; i >= 0; i--)
		{
			bool? isQuickMatch = listRooms[i].IsQuickMatch;
			bool flag = true;
			if (isQuickMatch.GetValueOrDefault() == flag && isQuickMatch != null)
			{
				listRooms.RemoveAt(i);
			}
		}
		for (int j = 0; j < listRooms.Count; j++)
		{
			if (listRooms[j].Presents == null)
			{
				listRooms[j].Presents = new List<Present>();
			}
			else
			{
				listRooms[j].Presents.Clear();
			}
			for (int k = 0; k < listPresents.Count; k++)
			{
				if (listRooms[j].Id == listPresents[k].RoomId)
				{
					listRooms[j].Presents.Add(listPresents[k]);
				}
			}
		}
	}

	private void PreparationCreateRoomObject()
	{
		this.DestoryRoomObject();
		// Only rooms with IsPrivate explicitly false are listed; null and true are left out.
		// OrderBy is stable, so rooms with equal RoomLevel keep server order, and null levels sort
		// first.
		List<Room> list = (from x in this.roomsFromServer
		where x.IsPrivate != null && x.IsPrivate == false
		orderby x.RoomLevel
		select x).ToList<Room>();
		this.CreateRoomObject(list);
	}

	private void DestoryRoomObject()
	{
		// Destroy takes effect later in the frame, but the list is cleared at once so the next
		// build starts from an empty list.
		if (this.roomItems != null)
		{
			for (int i = 0; i < this.roomItems.Count; i++)
			{
				UnityEngine.Object.Destroy(this.roomItems[i].gameObject);
			}
			this.roomItems.Clear();
		}
	}

	private void CreateRoomObject(List<Room> roomlist)
	{
		for (int i = 0; i < roomlist.Count; i++)
		{
			// Instantiate already parents the copy to roomItemParent; the position is then reset
			// to zero inside that parent.
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.roomItemObj.gameObject, this.roomItemParent.transform);
			gameObject.name = string.Format("Room: {0}", roomlist[i].Id);
			gameObject.transform.SetParent(this.roomItemParent);
			gameObject.transform.localPosition = Vector3.zero;
			RoomItem component = gameObject.GetComponent<RoomItem>();
			// SetData returns at its first await, so the item can be added to roomItems before its
			// creator data has loaded.
			component.SetData(roomlist[i]);
			this.roomItems.Add(component);
		}
	}

	private void GetRooms()
	{
		// This only sends the request. The reply arrives as a socket message and reaches
		// HandleData through the buffer.
		SelvoroManager.Instance.socketController.GetRoom(SelvoroManager.Instance.gamesManager.ActiveGame.Id);
	}

	private void ShowPanelRunningGame()
	{
		base.gameObject.SetActive(false);
		SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelRunningGame110].gameObject.SetActive(true);
		SoundManager.Instance.Play(SoundType.ButtonClick);
	}

	private void ShowPanelCreateRoom()
	{
		base.gameObject.SetActive(false);
		SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelRoomConfig102].gameObject.SetActive(true);
		SoundManager.Instance.Play(SoundType.ButtonClick);
	}

	public void QuickMatchButtonClick()
	{
		AnalyticsManager.LogEvent("RoomPanel:QuickMatch", null);
		// The callback is set before the panel is shown and initialized, so a chest choice arrives
		// at QuickMatchChoiceChest with its id.
		this.chestChoicePanel.SetCallback(new Action<int>(this.QuickMatchChoiceChest));
		this.chestChoicePanel.gameObject.SetActive(true);
		this.chestChoicePanel.InitializePanel(SelvoroManager.Instance.gamesManager.ActiveGame);
		SoundManager.Instance.Play(SoundType.MainMenuBottomButton);
	}

	public void QuickMatchChoiceChest(int chestId)
	{
		// Game ids 1, 3, 5, 7, 9, 11, 25 and 33 all send the same QuickMatch call; 34 and any
		// other id send nothing. The quick-match panel is shown for every id.
		switch (SelvoroManager.Instance.gamesManager.ActiveGame.Id)
		{
		case 1:
			SelvoroManager.Instance.socketController.QuickMatch(SelvoroManager.Instance.gamesManager.ActiveGame, chestId);
			break;
		case 3:
			SelvoroManager.Instance.socketController.QuickMatch(SelvoroManager.Instance.gamesManager.ActiveGame, chestId);
			break;
		case 5:
			SelvoroManager.Instance.socketController.QuickMatch(SelvoroManager.Instance.gamesManager.ActiveGame, chestId);
			break;
		case 7:
			SelvoroManager.Instance.socketController.QuickMatch(SelvoroManager.Instance.gamesManager.ActiveGame, chestId);
			break;
		case 9:
			SelvoroManager.Instance.socketController.QuickMatch(SelvoroManager.Instance.gamesManager.ActiveGame, chestId);
			break;
		case 11:
			SelvoroManager.Instance.socketController.QuickMatch(SelvoroManager.Instance.gamesManager.ActiveGame, chestId);
			break;
		case 25:
			SelvoroManager.Instance.socketController.QuickMatch(SelvoroManager.Instance.gamesManager.ActiveGame, chestId);
			break;
		case 33:
			SelvoroManager.Instance.socketController.QuickMatch(SelvoroManager.Instance.gamesManager.ActiveGame, chestId);
			break;
		case 34:
			break;
		}
		SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelQuickMatch130, true, -1);
		SoundManager.Instance.Play(SoundType.MainMenuBottomButton);
	}

	/// <summary>
	/// Lets the hardware back key act on this panel.
	/// </summary>
	protected override bool AllowHardwareBack
	{
		get
		{
			return true;
		}
	}

	public override void BackButtonClick()
	{
		base.BackButtonClick();
		SoundManager.Instance.Play(SoundType.BackButton);
	}

	private void OnDisable()
	{
		Network.SocketObserverRegistry socketObserverRegistry;
		// A new delegate over the same method is passed to unregister, and delegates with the same
		// target and method compare equal. When no registry is available, unregistering is
		// skipped.
		if (Network.SocketServiceLocator.TryGetObserverRegistry(out socketObserverRegistry))
		{
			socketObserverRegistry.UnregisterGlobalHandler(new Action<ObjectForSend>(this.ReceiveMessage));
		}
		if (this.buffer != null)
		{
			this.buffer.Clear();
		}
		this.DestoryRoomObject();
		AnalyticsManager.LogEvent("RoomPanel:" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":End", null);
	}

	[Space(30f)]
	[Header("Top Button")]
	public Button friendButton;

	public Button backButton;

	[Space(20f)]
	[Header("Game Information")]
	public RawImage gameRawImageIcon;

	public Text gameNameText;

	[Space(20f)]
	[Header("Top Information")]
	public Text userGameLevel;

	public Text userGameWin;

	[Space(10f)]
	[Header("Room Item To Build")]
	public RoomItem roomItemObj;

	public Transform roomItemParent;

	public List<RoomItem> roomItems;

	[Space(20f)]
	public Button quickmatchButton;

	public ChestChoicePanel chestChoicePanel;

	[Space(20f)]
	[Header("Bottom Button")]
	public Button creteRoomButton;

	public Button runningGameButton;

	[Space(20f)]
	[Header("Data")]
	public List<Room> roomsFromServer;

	[Space(30f)]
	[Header("ObServer Data Recive From Server")]
	protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();

	[SerializeField]
	protected int bufferCapacity = 100;

	/// <summary>
	/// Set on the first overflow so the warning appears once per enable.
	/// </summary>
	private bool _roomBufferOverflowLogged;

	/// <summary>
	/// Message types that trigger a room-list rebuild; both ReceiveMessage and HandleData check
	/// against this set.
	/// </summary>
	private static readonly HashSet<ObjectForSend.TodoEnum> RoomListTodos = new HashSet<ObjectForSend.TodoEnum>
	{
		ObjectForSend.TodoEnum.GetGameRoomPeresentUser,
		ObjectForSend.TodoEnum.GetRoomPeresentUser,
		ObjectForSend.TodoEnum.CreateRoom,
		ObjectForSend.TodoEnum.UpdateRoom,
		ObjectForSend.TodoEnum.CreatePresent,
		ObjectForSend.TodoEnum.PresentSeatTrue,
		ObjectForSend.TodoEnum.PresentSeatFalse,
		ObjectForSend.TodoEnum.PresentReadyTrue,
		ObjectForSend.TodoEnum.PresentReadyFalse,
		ObjectForSend.TodoEnum.PeresentExitRoom,
		ObjectForSend.TodoEnum.AdminSitRobot,
		ObjectForSend.TodoEnum.AdminGetUpRobot,
		ObjectForSend.TodoEnum.FillFullRobot
	};
}
