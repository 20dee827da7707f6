/*
 * One playing card: its suit, scores, owner and on-screen images. Playing uses two clicks. The
 * first click raises the card and makes it the table's SelectedCard; a second click on that same
 * card plays it. Offline, playing runs Move to animate the card and then, one second later,
 * applies the server logic. Online, the card goes to the server, and Move runs only for broadcast
 * cards. Move runs in two stages: the tween stage calls Move(true) when it finishes, and that call
 * removes the card from the hand and marks it OnTable.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PassoreCard : MonoBehaviour
{
	/// <summary>
	/// cardmedia compares these values as ints with the offline server table mode, so they must
	/// stay in step with that enum.
	/// </summary>
	public enum CardMode
	{
		Pik = 0,
		Khesht = 1,
		Ghishniz = 2,
		Del = 3,
		none = -1
	}

	public enum CardState
	{
		InStorage = 0,
		InPlayerHand = 1,
		OnTable = 2,
		InUselessCards = 3
	}

	[Header("Sounds")] public AudioClip MoveSound;

	public AudioClip Boresh;
	public AudioClip Pik;
	public AudioClip SpawnSound;

	[Space] public RectTransform trans;

	public Image FrontCard;
	public Image BackCard;
	public Image blockedcard;
	public CardMode mode;
	public CardState cardState;
	public int Score;

	public int Cardvalue;


	public int CardScore;
	public bool ishokme;
	public bool isactive;

	[Header("CardScriptGames")] [Space] public HokmePlayer Myplayer;

	public int myplayerindex;
	public int listindex;
	public bool isBroadCast;
	public bool SetCardOnHand;

	public float DoScaleSecond = 0.2f;
	private float z_RotationOnTable;

	public void OnClick()
	{
		HokmeManager._head.LogicLog();
		// Nothing happens while the owner is marked used or the card is inactive.
		if (!Myplayer.isused && isactive)
		{
			if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
			{
				// && binds tighter than ||, so this reads (card place open and this card selected)
				// or (owner is not seat 0). Other seats therefore play on a single click.
				if (HokmeManager._head.table.cardplace.gameObject.activeInHierarchy &&HokmeManager._head.table.SelectedCard == this || Myplayer.index != 0)
				{
					Move();
					// Gives the one-second tween time to finish before the server logic places the
					// card by listindex and refreshes the data.
					StartCoroutine(Wait(1));
				}
				else
				{
					ReadytoMove(true);
				}
			}

			else if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
			{
				// Broadcast cards were already accepted by the server, so they only animate.
				if (!isBroadCast)
				{
					if (HokmeManager._head.table.cardplace.gameObject.activeInHierarchy &&HokmeManager._head.table.SelectedCard == this)
					{
						StartCoroutine(sendrequestToserver());
					}
					else
					{
						ReadytoMove(true);
					}
				}
				else
				{
					Move();
				}
			}
		}
	}

	public IEnumerator sendrequestToserver()
	{
		if (HokmeManager._head.IsClientPlayer)
		{
			// The card is kept as the pending network card until Move(true) clears it.
			HokmeManager._head.network.card = this;
			HokmeManager._head.network.PostCardToServer(this);
			
		}

		yield return null;
	}
	
	public IEnumerator Wait(float time)
	{
		if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
		{
			yield return new WaitForSeconds(time);
			HokmeManager._head.UpdateData(
			HokmeManager._head.server.table.PutCardOnTable(listindex));
			HokmeManager._head.table.CancelCardMove();
			HokmeManager._head.LogicLog();
		}

		else if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
		{
			yield return new WaitForSeconds(time);
			
		}
		
	}

	
	public void Tafraghe()
	{
	}


	public void Move(bool SitAndWork = false)
	{
		if (SitAndWork)
		{
			if (HokmeManager._head.DragAndDropPanel.gameObject.activeInHierarchy)
				HokmeManager._head.DragAndDropPanel.gameObject.SetActive(false);
			HokmeManager._head.IsCardSelectForDrag = false;


			SelvoroLog.Log(" MoveCompleted And Sit Card"+ gameObject.name);
			// Snaps the tilt to the value chosen in the tween stage in case the rotate tween did
			// not land exactly on it.
			if (trans.eulerAngles.z != z_RotationOnTable)
				trans.eulerAngles = new Vector3(0, 0, z_RotationOnTable);

			if (Myplayer != null)
			{
				if (Myplayer.Cards.Contains(this))
					Myplayer.Cards.Remove(this);

				myplayerindex = Myplayer.index;
			}

			HokmeManager._head.network.card = null;

			Tafraghe();
			FrontCardActivity(true);
			trans.anchoredPosition = Vector2.zero;
			// Played cards go to UselessCard, and the game status check runs after the state is
			// set to OnTable.
			HokmeManager._head.UselessCard.Add(this);
			blockedcard.gameObject.SetActive(false);
			cardState = CardState.OnTable;
			HokmeManager._head.gamestatusdebugger.FixGameStatus();
		}
		else
		{
			SelvoroLog.Log("!Card "+ gameObject.name+ " Move To Table");
			var Active = gameObject.activeInHierarchy;
			SelvoroLog.Log("StartToMove Card"+ gameObject.name);
			blockedcard.gameObject.SetActive(false);

			// The card is added to the table before cardmedia, so the highest table score it reads
			// includes this card.
			Myplayer.table.Cards.Add(this);
			cardmedia();

			FrontCardActivity(true);

			trans.SetParent(Myplayer.TablePlace);

			// The integer Range excludes its upper bound, so the tilt is a whole number from -15
			// to 14 degrees.
			z_RotationOnTable = Random.Range(-15, 15);
			trans.localEulerAngles = Vector3.zero;
			if (Myplayer.PlayerDragCard && Myplayer.IsOwner)
			{
				// Cancels the drag on any other hand card that still holds the shared drag
				// transform, so only this card stays on the table.
				var removangle = Myplayer.Cards.Find(c => c.trans == HokmeManager._head.card_rectTransform && c != this);
				if(removangle != null)
					removangle.GetComponent<HokmeCard_Draggable>().Cancel();
			}

			Myplayer.ResetCardsActivity();

			HokmeManager._head.table.cardplace.SetActive(false);
			if (!gameObject.activeInHierarchy)
			{
				SelvoroLog.Log("Card [" + name + "] Was False ! \n Parent is [" +
				                trans.parent.name + "] \n Position [" + trans.position
				                          + "] \n Sard State [" + cardState + "]");
				gameObject.SetActive(true);
			}

			trans.DOLocalRotate(new Vector3(0, 0, z_RotationOnTable), 0.5f, RotateMode.Fast).SetEase(HokmeManager._head.table.CardMoveEase);
			// Both tweens last 0.5 seconds, and when the move finishes it calls the finishing
			// stage of Move.
			trans.DOLocalMove(Vector3.zero, 0.5f).SetEase(HokmeManager._head.table.CardMoveEase).OnComplete(delegate { Move(true); });
		}
	}

	public void cardmedia(bool IsLast = false)
	{
		// CardValue is the highest Score on the table, or 0 if the table is empty.
		var CardValue = 0;
		if (HokmeManager._head.table.Cards.Count > 0)
			CardValue = HokmeManager._head.table.Cards.OrderBy(x => x.Score).Last().Score;
		if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
		{
			// The cut sound plays only when all of these hold: the suit differs from the table
			// mode, Score is above 99, the table has cards, the first table card is not the trump
			// suit, and Score is at least CardValue. Otherwise the normal placing sound plays.
			if ((int)mode != (int)HokmeManager._head.server.table.tablemode && Score > 99 && HokmeManager._head.server.table.tablecards.Count > 0 &&
			    HokmeManager._head.server.table.tablecards[0].mode != HokmeManager._head.server.Hokme && Score >= CardValue)
			{
				HokmeManager._head.PlaySound(HokmeManager._head.Hokm_Boridan,0.1f);
				
			}
			else
			{
				HokmeManager._head.PlaySound(HokmeManager._head.PutCardOnTheTable,0.1f);
			}
			
		}
		else if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
		{
			if (mode != HokmeManager._head.table.TableMode  && Score > 99 && HokmeManager._head.table.Cards.Count > 0  &&
			    HokmeManager._head.table.Cards[0].mode != HokmeManager._head.HokmeMode && Score >= CardValue)
			{
				HokmeManager._head.PlaySound(HokmeManager._head.Hokm_Boridan,0.1f); 
				
			}else 
				HokmeManager._head.PlaySound(HokmeManager._head.PutCardOnTheTable, 0.1f); 
			
			
		}
	}

	public void ReadytoMove(bool active)
	{
		SelvoroLog.Log("> ReadytoMove !");
		if (active)
		{
			HokmeManager._head.PlaySound(HokmeManager._head.PutUpCard,0.1f);
			// The old selection must be lowered before SelectedCard is reassigned, or it would
			// stay raised.
			HokmeManager._head.table.SelectedCardUp(false);
			HokmeManager._head.table.cardplace.gameObject.SetActive(true);
			HokmeManager._head.table.SelectedCard = this;
			HokmeManager._head.table.SelectedCardUp(true);
			Myplayer.TablePlace.localRotation = Quaternion.Euler(0, 0, 0);
		}
		else
		{
			HokmeManager._head.table.cardplace.gameObject.SetActive(false);
		}
	}
	
	public void ReadyToMoveForDragging(bool active)
	{
		if (active)
		{
			HokmeManager._head.PlaySound(HokmeManager._head.PutUpCard,0.1f);
			HokmeManager._head.table.SelectedCardUpForDragging(false);
			HokmeManager._head.table.cardplace.gameObject.SetActive(true);
			HokmeManager._head.table.SelectedCard = this;
			HokmeManager._head.table.SelectedCardUpForDragging(true);
			Myplayer.TablePlace.localRotation = Quaternion.Euler(0, 0, 0);
		}
		else
		{
			HokmeManager._head.table.cardplace.gameObject.SetActive(false);
		}
	}

	public void MoveCardToTarget(RectTransform target, Ease MoveType, float Speed = 0.5f, bool playSound = true)
	{
		if(playSound)
			HokmeManager._head.PlaySound(HokmeManager._head.PutCardOnTheTable,0.1f);
		trans.SetParent(target);
		// The completion callback snaps position and rotation to exact values after both tweens
		// end.
		trans.DOAnchorPos( Vector3.zero, Speed).SetEase(MoveType).OnComplete(delegate
		{
			trans.anchoredPosition = Vector3.zero;
			trans.localRotation = Quaternion.identity;
		});
		trans.DOLocalRotateQuaternion(Quaternion.identity, Speed).SetEase(MoveType);
	}

	public void FrontCardActivity(bool enabled)
	{
		FrontCard.enabled = enabled;
	}
}
