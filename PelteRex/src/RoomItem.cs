/*
 * Renders one room entry in a room list and reacts to taps on it. SetData stores the room and
 * resolves its creator: the local user is used directly, and anyone else comes from an awaited
 * user lookup. It then switches each label object on or off from the room's nullable fields, picks
 * the chest sprite and level markers, and calls UpdateSeatItem to size and fill the seat row. A
 * tap either sends a present request for the room or, when isRunningGameRoomItem is set, opens the
 * running-game panel with the same room. Both paths read the room that SetData last stored.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RoomItem : MonoBehaviour
{
	private void Awake()
	{
		// The listener is attached once in Awake, so it stays attached when the item is disabled
		// and re-enabled; OnEnable adds nothing.
		this.roomItemButton.onClick.AddListener(new UnityAction(this.RoomItemButtonClick));
	}

	private void OnEnable()
	{
	}

	private void RoomItemButtonClick()
	{
		// isRunningGameRoomItem is set in the inspector. When it is false, the tap sends
		// CreatePresent for the room; when it is true, the tap opens the running-game panel
		// instead.
		if (!this.isRunningGameRoomItem)
		{
			SelvoroManager.Instance.socketController.CreatePresent(this.room);
			// The event name is built by appending the active game's name, e.g. a game named
			// "Chess" logs "ChooseRoomChess".
			AnalyticsManager.LogEvent("ChooseRoom" + SelvoroManager.Instance.gamesManager.ActiveGame.Name, null);
		}
		else
		{
			AnalyticsManager.LogEvent("ChooseRunGame" + SelvoroManager.Instance.gamesManager.ActiveGame.Name, null);
			// The panel is activated first, then SetData is called on its PanelEnterRunningGame
			// component; both lines reach it through the same PanelDictionary entry.
			SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelEnterRunningGame111].gameObject.SetActive(true);
			SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelEnterRunningGame111].gameObject.GetComponent<PanelEnterRunningGame>().SetData(this.room);
		}
		// The click sound plays after either branch.
		SoundManager.Instance.Play(SoundType.RoomItemClick);
	}

	/// <summary>
	/// This is async void, so callers cannot await it. For rooms not created by the local user,
	/// everything after the user lookup runs once the lookup completes. Any exception in the body
	/// is swallowed by the empty catch, which leaves the item filled only up to the failing step.
	/// </summary>
	public async void SetData(Room _room)
	{
		try
		{
			this.room = _room;
			User user;
			// When the local user created the room, the cached user object is attached to the room
			// with no request. The avatar is loaded only when Avatar is non-empty.
			if (SelvoroManager.Instance.userData.user.Id == this.room.CreatorUserId)
			{
				this.room.CreatorUser = SelvoroManager.Instance.userData.user;
				user = this.room.CreatorUser;
				if (!string.IsNullOrEmpty(user.Avatar))
				{
					this.profileImage.SetImageByUser(user);
				}
			}
			else
			{
				user = await SelvoroManager.Instance.userApi.GetUserById(this.room.CreatorUserId, default(CancellationToken));
				// A null lookup result leaves CreatorUser and the profile image as they were.
				if (user != null)
				{
					if (!string.IsNullOrEmpty(user.Avatar))
					{
						this.profileImage.SetImageByUser(user);
					}
					this.room.CreatorUser = user;
				}
			}
			if (this.room.GameLengthId != null)
			{
				this.roomLengthTurnTime.SetActive(true);
				// Finds the game length whose Id matches GameLengthId and shows LengthTime divided
				// by 1000 using integer division, e.g. 30000 shows "30" and 1500 shows "1". If no
				// entry matches, the object stays active with its previous text.
				for (int i = 0; i < SelvoroManager.Instance.gamesManager.ActiveGame.gameLengths.Count; i++)
				{
					int id = SelvoroManager.Instance.gamesManager.ActiveGame.gameLengths[i].Id;
					int? gameLengthId = this.room.GameLengthId;
					if (id == gameLengthId.GetValueOrDefault() && gameLengthId != null)
					{
						Text text = this.roomLengthTurnTimeText;
						int lengthTime = SelvoroManager.Instance.gamesManager.ActiveGame.gameLengths[i].LengthTime;
						text.text = (lengthTime / 1000).ToString();
						break;
					}
				}
			}
			else
			{
				this.roomLengthTurnTime.SetActive(false);
			}
			// The round label shows only for a non-null, non-zero GameRound; both null and 0 hide
			// it.
			if (this.room.GameRound != null)
			{
				int? gameRound = this.room.GameRound;
				int num = 0;
				if (!(gameRound.GetValueOrDefault() == num && gameRound != null))
				{
					this.roomGameRound.SetActive(true);
					this.roomGameRoundText.text = this.room.GameRound.ToString();
				}
				else
				{
					this.roomGameRound.SetActive(false);
				}
			}
			else
			{
				this.roomGameRound.SetActive(false);
			}
			// The bot badge follows IsBot. The difficulty text is only touched when IsBot has a
			// value, so with IsBot null it keeps whatever active state it had before.
			if (this.room.IsBot != null)
			{
				this.roomCanHasBot.SetActive(this.room.IsBot.Value);
				if (this.room.DifficultyGrade != null)
				{
					this.roomDifficultyGradeText.gameObject.SetActive(true);
					this.roomDifficultyGradeText.text = this.room.DifficultyGrade.ToString();
				}
				else
				{
					this.roomDifficultyGradeText.gameObject.SetActive(false);
				}
			}
			else
			{
				this.roomCanHasBot.SetActive(false);
			}
			// Chat, show and voice badges all follow the same rule: a null flag hides the badge,
			// and otherwise the badge follows the value.
			if (this.room.IsChat != null)
			{
				this.roomIsChat.SetActive(this.room.IsChat.Value);
			}
			else
			{
				this.roomIsChat.SetActive(false);
			}
			if (this.room.IsShow != null)
			{
				this.roomIsShow.SetActive(this.room.IsShow.Value);
			}
			else
			{
				this.roomIsShow.SetActive(false);
			}
			if (this.room.IsVoice != null)
			{
				this.roomIsVoice.SetActive(this.room.IsVoice.Value);
			}
			else
			{
				this.roomIsVoice.SetActive(false);
			}
			if (this.room.RoomLevel != null)
			{
				this.roomLevel.SetActive(true);
				// The level is shown with a leading plus sign, e.g. RoomLevel 3 shows "+3".
				this.roomLevelText.text = "+" + this.room.RoomLevel.ToString();
			}
			else
			{
				this.roomLevel.SetActive(false);
			}
			this.chestImage.gameObject.SetActive(true);
			// A null ChestId becomes 0. When no chest in the game's list has that id, nothing
			// below runs and the chest image stays active with its previous sprite.
			int num2 = this.room.ChestId.GetValueOrDefault();
			List<Chest> chestListFromChestGameList = Helper.GetChestListFromChestGameList(Helper.GetChestGameListFromGame(SelvoroManager.Instance.gamesManager.ActiveGame));
			for (int i = 0; i < chestListFromChestGameList.Count; i++)
			{
				if (num2 == chestListFromChestGameList[i].Id)
				{
					// The sprite is picked by Id - 1, so chestSprite is indexed as if chest ids
					// start at 1. The number of level markers shown is the chest's position in the
					// list plus one, e.g. a chest at index 2 turns on chestLevel[0] to
					// chestLevel[2] and hides the rest.
					this.chestImage.sprite = this.chestSprite[chestListFromChestGameList[i].Id - 1];
					for (int j = 0; j < this.chestLevel.Length; j++)
					{
						if (j < i + 1)
						{
							this.chestLevel[j].SetActive(true);
						}
						else
						{
							this.chestLevel[j].SetActive(false);
						}
					}
				}
			}
			// This runs inside the try, so a failure while building seats is swallowed as well.
			this.UpdateSeatItem();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Makes the number of seat items equal the room's maximum player count, keeping existing
	/// items. It then fills those items in order with seated presents and clears the remaining
	/// ones.
	/// </summary>
	private void UpdateSeatItem()
	{
		// num is the wanted seat count minus the current item count, e.g. 4 wanted with 6 existing
		// gives -2, so items 4 and 5 are destroyed and removed.
		int num = Utility.MaxValueFromBinaryList(this.room.MaxPlayerNumber) - this.seatPlayerItems.Count;
		if (num > 0)
		{
			for (int i = 0; i < num; i++)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.SeatPlayerItemPrefab);
				// The name uses the loop index, which restarts at 0 on each call, so seats added
				// by a later call can repeat earlier names.
				gameObject.name = string.Format("Seat:{0} Room{1}", i, this.room.Id);
				gameObject.transform.SetParent(this.SeatPlayerItemParent);
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				SeatPlayerItem component = gameObject.GetComponent<SeatPlayerItem>();
				this.seatPlayerItems.Add(component);
			}
		}
		else if (num < 0)
		{
			// The surplus seats' GameObjects are destroyed, then RemoveRange takes them out of the list.
			for (int i = this.seatPlayerItems.Count + num; i < this.seatPlayerItems.Count; i++)
			{
				UnityEngine.Object.Destroy(this.seatPlayerItems[i].gameObject);
			}
			this.seatPlayerItems.RemoveRange(this.seatPlayerItems.Count + num, num * -1);
		}
		if (this.room != null)
		{
			int num2 = 0;
			// Only the first min(Presents.Count, seat count) presents are checked, e.g. with 5
			// presents and 4 seats only presents 0 to 3 are looked at.
			int count = (this.room.Presents.Count < this.seatPlayerItems.Count) ? this.room.Presents.Count : this.seatPlayerItems.Count;
			for (int j = 0; j < count; j++)
			{
				bool? isSeat = this.room.Presents[j].IsSeat;
				// Seated presents are packed into consecutive seat items through num2, skipping
				// unseated ones; every seat after the last filled one gets null.
				if (isSeat.GetValueOrDefault() && isSeat != null)
				{
					this.seatPlayerItems[num2].SetData(this.room, this.room.Presents[j]);
					num2++;
				}
			}
			for (int i = num2; i < this.seatPlayerItems.Count; i++)
			{
				this.seatPlayerItems[i].SetData(this.room, null);
			}
		}
	}

	[Space(20f)]
	[Header("RoomItem Config")]
	public Button roomItemButton;

	public ProfileImage profileImage;

	[Space(20f)]
	[Header("Seat Config")]
	public Transform SeatPlayerItemParent;

	public GameObject SeatPlayerItemPrefab;

	/// <summary>
	/// Kept across SetData calls and resized by UpdateSeatItem rather than rebuilt.
	/// </summary>
	public List<SeatPlayerItem> seatPlayerItems = new List<SeatPlayerItem>();

	[Space(20f)]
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

	[Space(20f)]
	[Header("Room Level")]
	public GameObject roomLevel;

	public Text roomLevelText;

	[Space(20f)]
	[Header("Room Chest")]
	public Sprite[] chestSprite;

	public Image chestImage;

	/// <summary>
	/// The count of entries left active reflects the chest's position in the game's chest list.
	/// </summary>
	public GameObject[] chestLevel;

	[Space(20f)]
	[Header("Is Running Game Room Item")]
	public bool isRunningGameRoomItem;

	[NonSerialized]
	[Space(30f)]
	private Room room;

	[NonSerialized]
	private Present present;
}
